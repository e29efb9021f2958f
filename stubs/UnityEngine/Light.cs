// Stand-in for UnityEngine.Light, LightType, LensFlare, RenderSettings and QualitySettings (Unity engine): values held, nothing lit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;

        // The enabled lights of a type whose culling mask takes in the layer.
        public static Light[] GetLights(LightType type, int layer)
        {
            List<Light> found = new List<Light>();
            foreach (Light l in FindObjectsOfType<Light>())
                if (l.type == type && (l.cullingMask & (1 << layer)) != 0) found.Add(l);
            return found.ToArray();
        }
    }

    /// <summary>
    /// Empty here, while Unity's LensFlare has members such as brightness, color, fadeSpeed and
    /// flare, so code that sets them has nothing to reach in this stub.
    /// </summary>
    public sealed class LensFlare : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Material skybox { get; set; }

        static RenderSettings() { ResetState(); }

        internal static void ResetState()
        {
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            skybox = null;
        }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;

        internal static void ResetState() { shadowDistance = 150f; }
    }
}
