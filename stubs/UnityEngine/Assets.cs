// Stand-in for Unity's asset types. Art is missing, so these are blank placeholders that keep
// the values the code sets.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void Apply() { }

        public bool Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
            return true;
        }

        public bool Reinitialize(int w, int h) { return Resize(w, h); }

        /// <summary>Nothing is rendered, so the active render texture holds no pixels to read.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; } = new Rect(0, 0, 2, 2);
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect, name = texture != null ? texture.name : "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot);
        }
    }

    public class Shader : Object
    {
        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// Copies only color, and a null source gives white, whereas Unity's copy constructor
        /// copies every property and the shader.
        /// </summary>
        public Material(Material source) { color = source?.color ?? Color.white; }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        /// <summary>
        /// These keep nothing, whereas Unity stores the values on the material, so setting "_Color"
        /// here leaves color unchanged.
        /// </summary>
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void SetTexture(string name, Texture value) { }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts one second unless set.
        /// </summary>
        public float length { get; set; } = 1f;
        public int samples { get; set; }
        public int frequency { get; set; } = 44100;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public void RecalculateNormals() { }
    }
}
