using UnityEngine;

namespace IxvoNo.Extensions
{
    public static class GameObjectExtensions
    {
        public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        // The first component that is a T (T may be an interface), on the object or, if asked, on its children.
        public static T GetComponentAs<T>(this GameObject gameObject, bool includeChildren) where T : class
        {
            var components = includeChildren ? gameObject.GetComponentsInChildren<Component>(true) : gameObject.GetComponents<Component>();
            foreach (var component in components)
                if (component is T result)
                    return result;
            return null;
        }
    }
}
