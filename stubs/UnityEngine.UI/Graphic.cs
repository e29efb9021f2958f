// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask, BaseMeshEffect, Shadow) (Unity UI): hold their values; draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultGraphicMaterial;
        Material assigned;

        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual Material material
        {
            get { return assigned != null ? assigned : defaultGraphicMaterial ?? (defaultGraphicMaterial = new Material(Shader.Find("UI/Default"))); }
            set { assigned = value; }
        }

        /// <summary>
        /// Only sizeDelta is set; Unity's SetNativeSize also sets anchorMax to anchorMin, so
        /// stretched anchors give a different size here.
        /// </summary>
        protected static void SetSize(Graphic g, float width, float height)
        {
            RectTransform rt = g.rectTransform;
            if (rt != null) rt.sizeDelta = new Vector2(width, height);
        }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

        // As Unity: the sprite's pixel size at the canvas' 100 reference pixels per unit.
        public override void SetNativeSize()
        {
            if (sprite == null) return;
            float scale = 100f / sprite.pixelsPerUnit;
            SetSize(this, sprite.rect.width * scale, sprite.rect.height * scale);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override void SetNativeSize()
        {
            // Unity rounds each side to whole pixels, while this keeps fractions: a width of 256
            // with uvRect width 0.3 gives 76.8, not 77.
            if (texture != null) SetSize(this, texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}
