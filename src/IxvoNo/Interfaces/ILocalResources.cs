using UnityEngine;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// prefabs and settings assets by type: from customPath, else the type's [ResourcesPath], else its namespace and class name
    /// </summary>
    public interface ILocalResources
    {
        /// <summary>
        /// the prefab itself (not to be changed); null when it can't be had, logged when mandatory
        /// </summary>
        T GetPrefab<T>(bool mandatory = true, string customPath = null) where T : Component;

        /// <summary>
        /// a new instance of the prefab under parent
        /// </summary>
        T GetInstance<T>(Transform parent = null, bool mandatory = true, string customPath = null) where T : Component;

        /// <summary>
        /// Found by the same rule as the prefabs: customPath first, then the type's
        /// [ResourcesPath], then its namespace and class name.
        /// </summary>
        T GetScriptableObject<T>(string customPath = null) where T : ScriptableObject;
    }
}
