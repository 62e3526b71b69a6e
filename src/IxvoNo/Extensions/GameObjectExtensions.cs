using UnityEngine;

namespace IxvoNo.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>the component of type T on this object, or also on its children when includeChildren</summary>
        public static T GetComponentAs<T>(this GameObject gameObject, bool includeChildren) where T : Component
        {
            // The children search also checks this object and inactive children. It returns null
            // when nothing is found.
            return includeChildren ? gameObject.GetComponentInChildren<T>(true) : gameObject.GetComponent<T>();
        }
    }
}
