/*
 * Serializable record locating a prefab by path, with an id and a name.
 */
using System;
using UnityEngine;

namespace BelnoMex.Products
{
	[Serializable]
	public struct PrefabInfo
	{
		public string prefabPath;
		public string id;
		public string name;
	}
}
