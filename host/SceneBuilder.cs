using System.Reflection;
using IxvoNo.Common;
using IxvoNo.Configuration;
using IxvoNo.LocalResources;
using IxvoNo.NodeSystem;
using IxvoNo.SceneControllers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Host
{
    // What the Unity scene held, built in code: the Root object with its Factory (one prefab per service) and the
    // configs from Resources/, and the object carrying Scenario and FlowController, whose ScenarioStarter runs the
    // scenario on the first frame.
    public static class SceneBuilder
    {
        private const string GlobalConfigPath = "IxvoNo/Configuration/GlobalConfig";
        private const string ClientConfigPath = "IxvoNo/Common/BuildConfig";

        private static GameObject prefabs;

        public static void BuildScene()
        {
            // prefabs live under an inactive object, as assets do outside the scene
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Object.DontDestroyOnLoad(prefabs);

            var rootObject = new GameObject("Root");
            var factory = rootObject.AddComponent<Root.Factory.Factory>();
            SetField(factory, "cameraController", CameraPrefab());
            SetField(factory, "clipboard", Prefab<Clipboard.Clipboard>());
            SetField(factory, "data", Prefab<Data.Data>());
            SetField(factory, "eventSystem", Prefab<EventSystem>(typeof(StandaloneInputModule)));
            SetField(factory, "fileSystemIO", Prefab<FileSystemIO.StandaloneIO.FileSystemIOStandalone>());
            SetField(factory, "inputManager", Prefab<InputManager.InputManager>());
            SetField(factory, "localCache", Prefab<LocalCache.LocalCache>());
            SetField(factory, "localResources", Prefab<LocalResources.LocalResources>());
            SetField(factory, "profile", Prefab<Profile.Profile>());
            SetField(factory, "serverConnector", Prefab<ServerConnector.ServerConnector>());
            var root = rootObject.AddComponent<Root.Root>();
            SetField(root, "globalConfig", AssetLoader.Load<GlobalConfig>(GlobalConfigPath));
            SetField(root, "clientConfig", AssetLoader.Load<BuildConfig>(ClientConfigPath));

            // Scenario and FlowController sit on one object; the starter runs the scenario once the scene is up
            var scenarioObject = new GameObject("Scenario");
            scenarioObject.SetActive(false);
            scenarioObject.AddComponent<Scenario>();
            var flowController = scenarioObject.AddComponent<FlowController>();
            var localResources = Root.Root.LocalResources;
            flowController.RotationRingPrefab = localResources.GetPrefab<RotationRing>();
            flowController.ScaleHandlerPrefab = localResources.GetPrefab<ScaleHandler>();
            flowController.SceneEnvironmentPrefab = localResources.GetPrefab<BelnoMex.Scene.Environment.Controller>().gameObject;
            scenarioObject.AddComponent<ScenarioStarter>();
            scenarioObject.SetActive(true);
        }

        private static GameObject Prefab<T>(params System.Type[] more) where T : Component
        {
            var prefab = new GameObject(typeof(T).Name);
            prefab.transform.SetParent(prefabs.transform);
            prefab.AddComponent<T>();
            foreach (var type in more)
                prefab.AddComponent(type);
            return prefab;
        }

        // the scene camera: CameraController on an object with a Camera and its skybox, and the selection camera as its child
        private static GameObject CameraPrefab()
        {
            var prefab = Prefab<CameraController.CameraController>();
            var camera = prefab.GetComponent<Camera>();
            prefab.AddComponent<Skybox>().material = AssetLoader.Load<Material>("IxvoNo/Scene/Skybox");
            SetField(prefab.GetComponent<CameraController.CameraController>(), "camera", camera);
            var selection = new GameObject("SelectionCamera");
            selection.transform.SetParent(prefab.transform);
            SetField(prefab.GetComponent<CameraController.CameraController>(), "selectionCamera", selection.AddComponent<Camera>());
            return prefab;
        }

        private static void SetField(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }
}
