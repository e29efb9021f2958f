// Stand-in for UnityEngine.Canvas, CanvasGroup and RenderMode (Unity engine): hold their values; draw nothing.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float scaleFactor = 1f;

        public bool isRootCanvas
        {
            get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; }
        }
    }

    /// <summary>
    /// Unity's CanvasGroup also has blocksRaycasts and ignoreParentGroups; this one lacks them.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}
