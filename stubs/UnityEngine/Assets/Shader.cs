// Stand-in for UnityEngine.Shader (Unity engine): a named handle, no GPU program.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader(string name) { this.name = name; }

        public static Shader Find(string name) => new Shader(name);

        public static int PropertyToID(string name) => name.GetHashCode();

        public bool isSupported => true;
    }
}
