// Stand-in for UnityEngine.Texture, Texture2D, Cubemap, RenderTexture and their enums (Unity engine): sizes and pixels held in memory; images are not decoded.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, RGB565 = 7 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public class Texture : Object
    {
        protected int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public TextureWrapMode wrapMode { get; set; }

        internal static Color[] Blank(int count) { return new Color[Math.Max(0, count)]; }

        // Box-filters a w*h pixel block down mip times (each level halves, not below 1).
        internal static Color[] Mip(Color[] src, int sw, int sh, int mip)
        {
            for (; mip > 0 && (sw > 1 || sh > 1); mip--)
            {
                int dw = Math.Max(1, sw / 2), dh = Math.Max(1, sh / 2);
                Color[] dst = new Color[dw * dh];
                for (int y = 0; y < dh; y++)
                    for (int x = 0; x < dw; x++)
                    {
                        int x0 = Math.Min(sw - 1, x * 2), x1 = Math.Min(sw - 1, x * 2 + 1);
                        int y0 = Math.Min(sh - 1, y * 2), y1 = Math.Min(sh - 1, y * 2 + 1);
                        dst[y * dw + x] = (src[y0 * sw + x0] + src[y0 * sw + x1] + src[y1 * sw + x0] + src[y1 * sw + x1]) * 0.25f;
                    }
                src = dst; sw = dw; sh = dh;
            }
            return (Color[])src.Clone();
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        readonly bool mips;

        public TextureFormat format { get; private set; }
        int mipmapCount { get { int n = 1; for (int s = Math.Max(w, h); mips && s > 1; s /= 2) n++; return n; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat; mips = mipChain;
        }

        public Color[] GetPixels() { return GetPixels(0); }
        /// <summary>
        /// Lower levels are box-filtered from level 0 on each read, whereas Unity returns the
        /// stored level data.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            if (miplevel < 0 || miplevel >= mipmapCount) throw new ArgumentException("Texture2D.GetPixels: invalid miplevel " + miplevel);
            if (pixels == null || pixels.Length != w * h) pixels = Blank(w * h);
            return Mip(pixels, w, h, miplevel);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < w * h) throw new ArgumentException("Texture2D.SetPixels: array size must be at least width*height");
            pixels = new Color[w * h];
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Empty, so nothing is uploaded and no mip levels are rebuilt, unlike Unity, which sends
        /// the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Raw data is not decoded: the pixels stay blank.
        public void LoadRawTextureData(byte[] bytes) { }

        // Reads the size from a PNG or JPEG header; the pixels stay blank.
        public bool LoadImage(byte[] bytes)
        {
            int iw, ih;
            if (!ReadImageSize(bytes, out iw, out ih)) return false;
            w = iw; h = ih; pixels = null;
            return true;
        }

        static bool ReadImageSize(byte[] b, out int iw, out int ih)
        {
            iw = ih = 0;
            if (b == null || b.Length < 24) return false;
            if (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                iw = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                ih = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return iw > 0 && ih > 0;
            }
            if (b[0] != 0xFF || b[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < b.Length)
            {
                if (b[i] != 0xFF) { i++; continue; }
                int marker = b[i + 1];
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                int len = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    ih = (b[i + 5] << 8) | b[i + 6];
                    iw = (b[i + 7] << 8) | b[i + 8];
                    return iw > 0 && ih > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];

        public TextureFormat format { get; private set; }

        /// <summary>
        /// The mipChain argument is ignored.
        /// </summary>
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { w = h = width; format = textureFormat; }

        public void SetPixels(Color[] colors, CubemapFace face) { SetPixels(colors, face, 0); }
        public void SetPixels(Color[] colors, CubemapFace face, int miplevel)
        {
            int size = Math.Max(1, w >> miplevel);
            if (colors == null || colors.Length < size * size) throw new ArgumentException("Cubemap.SetPixels: array size must be at least width*height");
            // Only mip level 0 is kept: other levels are size-checked and then dropped, unlike
            // Unity, which stores them.
            if (miplevel != 0) return;
            faces[(int)face] = new Color[size * size];
            Array.Copy(colors, faces[(int)face], size * size);
        }

        public Color[] GetPixels(CubemapFace face) { return faces[(int)face] != null ? (Color[])faces[(int)face].Clone() : Blank(w * h); }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; private set; }

        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }

        /// <summary>
        /// Always makes a new texture, whereas Unity hands out pooled ones that it reuses.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public void Release() { }
    }
}
