using System.Collections.Generic;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.LocalResources
{
	/// <summary>
	/// prefabs built in code from their type (PrefabBuilder), settings assets from Resources (AssetLoader); both kept once loaded
	/// </summary>
	public class LocalResources : MonoBehaviour, ILocalResources
	{
		private readonly Dictionary<string, Component> prefabs = new Dictionary<string, Component>();

		public T GetPrefab<T>(bool mandatory = true, string customPath = null) where T : Component
		{
			var key = typeof(T).FullName + "|" + customPath;
			if (!prefabs.TryGetValue(key, out var prefab) || !prefab)
				prefabs[key] = prefab = PrefabBuilder.Build(typeof(T), GetPrefab);
			if (!prefab && mandatory)
				Collector.LogError(this, "prefab can't be had: " + AssetLoader.PathOf(typeof(T), customPath));
			return prefab as T;
		}

		public T GetInstance<T>(Transform parent = null, bool mandatory = true, string customPath = null) where T : Component
		{
			var prefab = GetPrefab<T>(mandatory, customPath);
			return prefab ? Instantiate(prefab, parent) : null;
		}

		public T GetScriptableObject<T>(string customPath = null) where T : ScriptableObject
		{
			return (T)AssetLoader.Load(AssetLoader.PathOf(typeof(T), customPath), typeof(T));
		}

		private Component GetPrefab(System.Type type)
		{
			var key = type.FullName + "|";
			if (!prefabs.TryGetValue(key, out var prefab) || !prefab)
				prefabs[key] = prefab = PrefabBuilder.Build(type, GetPrefab);
			return prefab;
		}
	}
}
