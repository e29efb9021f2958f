// Stand-in for UnityEngine.Gradient and its key structs (Unity engine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys;
        [SerializeField] GradientAlphaKey[] m_AlphaKeys;

        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone(); Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone(); Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Always blends linearly between neighbouring keys. This stub has no mode, whereas Unity's
        /// Gradient can also be set to step from key to key with GradientMode.Fixed.
        /// </summary>
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys ?? new GradientColorKey[0];
            if (ck.Length > 0)
            {
                int i = Find(ck.Length, j => ck[j].time, time);
                if (i < 0) c = ck[0].color;
                else if (i >= ck.Length - 1) c = ck[ck.Length - 1].color;
                else c = Color.LerpUnclamped(ck[i].color, ck[i + 1].color, Frac(ck[i].time, ck[i + 1].time, time));
            }
            float alpha = 1f;
            GradientAlphaKey[] ak = m_AlphaKeys ?? new GradientAlphaKey[0];
            if (ak.Length > 0)
            {
                int i = Find(ak.Length, j => ak[j].time, time);
                if (i < 0) alpha = ak[0].alpha;
                else if (i >= ak.Length - 1) alpha = ak[ak.Length - 1].alpha;
                else alpha = Mathf.LerpUnclamped(ak[i].alpha, ak[i + 1].alpha, Frac(ak[i].time, ak[i + 1].time, time));
            }
            c.a = alpha;
            return c;
        }

        // Index of the last key at or before time (-1 when time is before the first key).
        static int Find(int count, Func<int, float> timeOf, float time)
        {
            int i = -1;
            while (i + 1 < count && timeOf(i + 1) <= time) i++;
            return i;
        }

        static float Frac(float a, float b, float t) => b > a ? (t - a) / (b - a) : 1f;
    }
}
