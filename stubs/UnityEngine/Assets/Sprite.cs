// Stand-in for UnityEngine.Sprite (Unity engine): an image asset handle; ClientConfig's splash screen refers to one.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite() { }
    }
}
