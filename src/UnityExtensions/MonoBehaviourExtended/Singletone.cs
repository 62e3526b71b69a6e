using UnityEngine;

namespace UnityExtensions.MonoBehaviourExtended
{
    public class Singletone<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance => instance ? instance : (instance = FindObjectOfType<T>());
    }
}
