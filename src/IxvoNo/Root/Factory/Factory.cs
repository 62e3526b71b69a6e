/*
 * Instantiates service prefabs assigned in the Inspector and hands back the component on each
 * clone that implements that service's type. Every Create method makes a new clone parented under
 * this object's transform, so repeated calls give separate instances. Callers keep the result if
 * they want one shared copy.
 */
using IxvoNo.Interfaces;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Root.Factory
{
	[Serializable]
	public class Factory : MonoBehaviour
	{
		/// <summary>
		/// Prefab references set in the Inspector, one per Create method below; each prefab is
		/// expected to carry a component of the type its method returns.
		/// </summary>
		[SerializeField] private GameObject cameraController;
		[SerializeField] private GameObject clipboard;
		[SerializeField] private GameObject data;
		[SerializeField] private GameObject eventSystem;
		[SerializeField] private GameObject fileSystemIO;
		[SerializeField] private GameObject inputManager;
		[SerializeField] private GameObject localCache;
		[SerializeField] private GameObject localResources;
		[SerializeField] private GameObject profile;
		[SerializeField] private GameObject serverConnector;

		/// <summary>
		/// GetComponent searches only the clone's root object and returns null when no component
		/// there implements the requested type.
		/// </summary>
		internal ICameraController	CreateCameraController()
			{ return Instantiate(cameraController, transform).GetComponent<ICameraController>(); }
		internal IClipboard			CreateClipboard()
			{ return Instantiate(clipboard, transform).GetComponent<IClipboard>(); }
		internal IData				CreateData()
			{ return Instantiate(data, transform).GetComponent<IData>(); }
		internal EventSystem		CreateEventSystem()
			{ return Instantiate(eventSystem, transform).GetComponent<EventSystem>(); }
		internal IFileSystemIO		CreateFileSystemIO()
			{ return Instantiate(fileSystemIO, transform).GetComponent<IFileSystemIO>(); }
		internal IInputManager		CreateInputManager()
			{ return Instantiate(inputManager, transform).GetComponent<IInputManager>(); }
		internal ILocalCache		CreateLocalCache()
			{ return Instantiate(localCache, transform).GetComponent<ILocalCache>(); }
		internal ILocalResources	CreateLocalResources()
			{ return Instantiate(localResources, transform).GetComponent<ILocalResources>(); }
		internal IProfile			CreateProfile()
			{ return Instantiate(profile, transform).GetComponent<IProfile>(); }
		internal IServerConnector	CreateServerConnector()
			{ return Instantiate(serverConnector, transform).GetComponent<IServerConnector>(); }
	}
}
