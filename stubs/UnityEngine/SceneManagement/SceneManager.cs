// Stand-in for UnityEngine.SceneManagement (Unity engine): the one scene the host builds; loading a scene destroys all but DontDestroyOnLoad objects.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int rootCount => Lifecycle.RootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            return Array.FindAll(Lifecycle.RootGameObjects(), go => !Lifecycle.IsDontDestroyOnLoad(go));
        }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => 1;

        public static Scene GetActiveScene() => new Scene();

        // Called by the host to build the scene anew: objects not marked DontDestroyOnLoad are destroyed, then build runs.
        public static Action BuildScene { get; set; }

        public static void LoadScene(int sceneBuildIndex) => LoadScene("Main", LoadSceneMode.Single);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var go in new Scene().GetRootGameObjects()) Lifecycle.DestroyNow(go);
            Time.MarkLevelLoad();
            BuildScene?.Invoke();
            sceneLoaded?.Invoke(new Scene(), mode);
        }
    }
}
