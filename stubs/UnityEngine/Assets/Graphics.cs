// Stand-in for UnityEngine.Graphics and UnityEngine.GL (Unity engine): no drawing; Blit copies the source (scaled) into the target, GL.Clear fills the active target.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            if (source != null) dest.CopyFrom(source);
            else dest.Create();
        }

        /// <summary>
        /// Here the material and pass are ignored and this is a plain scaled copy, unlike Unity,
        /// which draws the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
        public static void Blit(Texture source, Material mat) { }

        public static void CopyTexture(Texture src, Texture dst)
        {
            // Unity copies between textures of matching size and format, and reports an error on a
            // mismatch. This stub scales any source into a RenderTexture target, and it silently
            // skips Texture2D pairs whose sizes differ.
            if (dst is RenderTexture rt) rt.CopyFrom(src);
            else if (dst is Texture2D t2 && src is Texture2D s2 && s2.width == t2.width && s2.height == t2.height) t2.SetPixels32(s2.GetPixels32());
        }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void TexCoord(Vector3 v) { }
        public static void Color(Color c) { }
        public static void Flush() { }
        public static void Viewport(Rect pixelRect) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }
    }
}
