// Stand-in for UnityEngine.Camera (Unity engine): a perspective/orthographic projection from its transform and the screen size; renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        float[] cullDistances = new float[32];

        public float[] layerCullDistances
        {
            get { return (float[])cullDistances.Clone(); }
            set { cullDistances = new float[32]; if (value != null) System.Array.Copy(value, cullDistances, System.Math.Min(32, value.Length)); }
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        float HalfHeightAt(float depth) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeightAt(local.z);
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * hh * aspect), 0.5f + local.y / (2f * hh), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        /// <summary>
        /// Renders nothing and always returns false, whereas Unity renders the scene from the
        /// camera's position into the six faces of the cubemap and returns true when that succeeds.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) { return false; }
    }
}
