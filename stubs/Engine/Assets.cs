// Stand-in for the engine's assets and rendering: textures (pixels in memory, PNG through the
// BigGustave package), render textures and Graphics.Blit as a copy, sprites, materials,
// renderers, canvases, immediate-mode GUI (draw calls recorded) and audio (plays recorded).
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w, h;
        internal Color[] pixels;
        public int width => w;
        public int height => h;
        internal void Resize(int width, int height) { w = width; h = height; pixels = new Color[width * height]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// This stub ignores format and mipChain. Every texture holds one plain array of Color
        /// values with no mip levels, whatever format is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels: wrong number of pixels");
            Array.Copy(colors, pixels, colors.Length);
        }
        public Color GetPixel(int x, int y) => pixels[y * w + x];
        public void SetPixel(int x, int y, Color c) => pixels[y * w + x] = c;
        /// <summary>
        /// Apply does nothing in this stub. SetPixel and SetPixels write straight into the array
        /// that GetPixel, EncodeToPNG and Blit read, so changes show at once. In Unity, Apply is
        /// what uploads pending pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes a PNG; the texture takes the image's size. Row 0 is the bottom row.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            Png png;
            try { png = Png.Open(new MemoryStream(data)); }
            catch (Exception) { return false; }
            Resize(png.Width, png.Height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Pixel p = png.GetPixel(x, h - 1 - y);
                    pixels[y * w + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var builder = PngBuilder.Create(w, h, true);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    builder.SetPixel(new Pixel(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a), false), x, h - 1 - y);
                }
            var ms = new MemoryStream();
            builder.Save(ms);
            return ms.ToArray();
        }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);

        /// <summary>Copies a block of RenderTexture.active into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.w && sy < src.h && dx < w && dy < h) pixels[dy * w + dx] = src.pixels[sy * src.w + sx];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; }
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { Resize(width, height); this.depth = depth; }
    }

    public static class Graphics
    {
        /// <summary>Copies the source into the destination, scaled by nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.h; y++)
                for (int x = 0; x < dest.w; x++)
                    dest.pixels[y * dest.w + x] = source.pixels[(y * source.h / dest.h) * source.w + x * source.w / dest.w];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// This stub ignores pivot and pixelsPerUnit and keeps only the texture, the rect and the
        /// texture's name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material materialValue;
        public Material material { get => materialValue ?? (materialValue = new Material()); set => materialValue = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    /// <summary>
    /// UnityEngine.Random has no members in this stub.
    /// </summary>
    public static class Random { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>Every clip that would have played, in order.</summary>
        public static readonly List<AudioClip> Played = new List<AudioClip>();
        public void Play() => Played.Add(clip);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Played.Add(clip);
    }

    /// <summary>Immediate-mode GUI: draw calls are recorded with the matrix and color in force.</summary>
    public static class GUI
    {
        public struct DrawCall
        {
            public Rect rect;
            public Texture texture;
            public Matrix4x4 matrix;
            public Color color;
        }

        public static readonly List<DrawCall> Drawn = new List<DrawCall>();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawTexture(Rect position, Texture image) =>
            Drawn.Add(new DrawCall { rect = position, texture = image, matrix = matrix, color = color });
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector3 p = pivotPoint;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = pivotPoint;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
