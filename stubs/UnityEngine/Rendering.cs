// Stand-in for Unity's rendering settings and helpers: render textures, Graphics, GL, Gizmos,
// RenderSettings, QualitySettings, SystemInfo, Matrix4x4 and Gradient. Nothing is drawn; the
// values the code sets are kept and reported back.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int antiAliasing { get; set; } = 1;
        public bool isPowerOfTwo { get; set; }
        public bool useMipMap { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }

        /// <summary>
        /// Depth and format are ignored and no storage is made; Unity keeps both as the texture's
        /// depth and format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Unity allocates the texture on the GPU here; this stub allocates nothing and always
        /// reports success.
        /// </summary>
        public bool Create() { return true; }
        public void DiscardContents() { }
        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unity renders source into dest through the material; this empty body leaves dest
        /// unchanged.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    /// <summary>This machine's description, as Unity reports it on a desktop player.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                return OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows
                    : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Other;
            }
        }

        /// <summary>Megabytes of memory.</summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }

        /// <summary>-1: no battery level on this machine.</summary>
        public static float batteryLevel { get { return -1f; } }

        /// <summary>
        /// Unity answers from what the graphics device supports; this stub says true for every
        /// format.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m33;

        public static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 }; } }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = (1 - 2 * (y * y + z * z)) * s.x, m01 = 2 * (x * y - z * w) * s.y, m02 = 2 * (x * z + y * w) * s.z, m03 = pos.x,
                m10 = 2 * (x * y + z * w) * s.x, m11 = (1 - 2 * (x * x + z * z)) * s.y, m12 = 2 * (y * z - x * w) * s.z, m13 = pos.y,
                m20 = 2 * (x * z - y * w) * s.x, m21 = 2 * (y * z + x * w) * s.y, m22 = (1 - 2 * (x * x + y * y)) * s.z, m23 = pos.z,
                m33 = 1,
            };
        }
    }

    /// <summary>Unity's default gradient, opaque white: no scene gives one keys.</summary>
    [Serializable]
    public class Gradient
    {
        public Color Evaluate(float time)
        {
            return Color.white;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum DepthBits { Depth8 = 8 }
}
