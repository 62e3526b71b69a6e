// Stand-in for UnityEngine.Font (Unity engine): a named font handle; no glyphs.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; set; } = 16;
        public int lineHeight => (int)(fontSize * 1.15f);
        public bool dynamic => true;
        public string[] fontNames { get; set; } = new string[0];
        public Material material { get; set; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size, fontNames = fontnames };
        /// <summary>
        /// Always returns just Arial here, unlike Unity, which lists the fonts installed on the
        /// machine.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };

        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }
}
