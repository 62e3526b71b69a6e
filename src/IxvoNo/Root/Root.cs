/*
 * Keeps one root object alive across scene loads and exposes configuration and application
 * services through static properties. Awake records the instance, draws a session id and finds the
 * sibling factory. Each service property creates its service through that factory on first access
 * and then caches it. RunBaseServices and then RunDataServices initialise the services in
 * dependency order, handing each one the services it relies on.
 */
using IxvoNo.Common.LogHelper;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using ILocalization = IxvoNo.Interfaces.Legacy.ILocalization;
using IxvoNo.Root.Factory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Root
{
	public class Root : MonoBehaviour
	{
		/// <summary>
		/// These static getters read through instance, so Awake must have run first; before that,
		/// instance is null and the access throws.
		/// </summary>
		public static GlobalConfig GlobalConfig { get { return instance.globalConfig; } }
		[SerializeField] private GlobalConfig globalConfig;
		public static ClientConfig ClientConfig { get { return instance.clientConfig; } }
		[SerializeField] private ClientConfig clientConfig;
		private static Root	   instance;
		private static Factory.Factory factory;

		private void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);

			// The integer overload of Random.Range excludes its upper bound, so the id lies
			// between 1 and int.MaxValue minus 1 and is never zero.
			SessionId = Random.Range(1, int.MaxValue);

			factory = GetComponent<Factory.Factory>();
			if (factory == null)
				Collector.LogError(this, "Factory was not found at: " + gameObject.name);
		}

		public static void RunBaseServices()
		{
			// Reading Clipboard and EventSystem here creates them if they were not accessed
			// before, and LocalCache is initialised before ServerConnector receives it.
			InputManager.Init(GlobalConfig.input, Clipboard, EventSystem);
			LocalCache.Init(GlobalConfig);
			ServerConnector.Init(SessionId, GlobalConfig, ClientConfig, LocalCache);
		}

		public static void RunDataServices(IProductsProvider productsProvider, ILocalization localization)
		{
			// Data is initialised before Profile, which takes it as an argument.
			Data.Init(ServerConnector, LocalCache, productsProvider);
			Profile.Init(Data, ServerConnector, LocalCache, ClientConfig);
			FileSystemIO.Init(localization);
		}

		#region Data & services
		public static int SessionId { get; private set; }

		private ICameraController cameraController;
		public static ICameraController CameraController
			{ get { return instance.cameraController = instance.cameraController ?? factory.CreateCameraController(); } }

		private IClipboard clipboard;
		public static IClipboard Clipboard
			{ get { return instance.clipboard = instance.clipboard ?? factory.CreateClipboard(); } }

		private IData data;
		public static IData Data
			{ get { return instance.data = instance.data ?? factory.CreateData(); } }

		private EventSystem eventSystem;
		public static EventSystem EventSystem
			{ get { return instance.eventSystem = instance.eventSystem ?? factory.CreateEventSystem(); } }

		private IFileSystemIO fileSystemIO;
		public static IFileSystemIO FileSystemIO
			{ get { return instance.fileSystemIO = instance.fileSystemIO ?? factory.CreateFileSystemIO(); } }

		private IInputManager inputManager;
		public static IInputManager InputManager
			{ get { return instance.inputManager = instance.inputManager ?? factory.CreateInputManager(); } }

		private ILocalCache localCache;
		public static ILocalCache LocalCache
			{ get { return instance.localCache = instance.localCache ?? factory.CreateLocalCache(); } }

		private ILocalResources localResources;
		public static ILocalResources LocalResources
			{ get { return instance.localResources = instance.localResources ?? factory.CreateLocalResources(); } }

		private IProfile profile;
		public static IProfile Profile
			{ get { return instance.profile = instance.profile ?? factory.CreateProfile(); } }

		private IServerConnector serverConnector;
		public static IServerConnector ServerConnector
			{ get { return instance.serverConnector = instance.serverConnector ?? factory.CreateServerConnector(); } }
		#endregion
	}
}
