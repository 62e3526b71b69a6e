/*
 * Records a thumbnail path and MD5 for each bundle id. It uses the same JsonUtility round trip as
 * BundlePackMetaData: the dictionary is authoritative, GetAsJson refills the serialized list from
 * it, and GetFromJson rebuilds the dictionary from that list. Set replaces an entry as a whole.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxvoNo.ProductsBank
{
	public class LocalBundlesIndex
	{
		[Serializable]
		public class BundleInfo
		{
			public string BundleId;
			public string ThumbnailPath;
			public byte[] MD5;
		}
		[SerializeField] private List<BundleInfo> _allBundles = new List<BundleInfo>();

		private Dictionary<string, BundleInfo> allBundles = new Dictionary<string, BundleInfo>();
		
		public String GetAsJson()
		{
			_allBundles = new List<BundleInfo>(allBundles.Values);
			return JsonUtility.ToJson(this);
		}

		/// <summary>
		/// Used on the client side since the unity json parsers cannot parse a dictionary
		/// </summary>
		public static LocalBundlesIndex GetFromJson(string json)
		{
			try
			{
				var oInstance = JsonUtility.FromJson<LocalBundlesIndex>(json);
				// A repeated or null BundleId makes Add throw, and the catch below then returns an
				// empty index.
				oInstance._allBundles.ForEach((x) => oInstance.allBundles.Add(x.BundleId, x));
				return oInstance;
			}
			catch (Exception ex)
			{
				Core_old.GetLogKeeper().LogError(typeof(LocalBundlesIndex),
					CommonLogGroupsV1.Error,
					"json parse error: {0}, json contents: {1}", ex.Message, json);
				return new LocalBundlesIndex();
			}
		}

		public bool Exists(string bundleId)
		{
			return allBundles.ContainsKey(bundleId);
		}

		public bool ExistsAll(List<Guid> bundleIds)
		{
			// Guids are matched through ToString(), the lowercase hyphenated form, so stored keys
			// must use that form. An empty list returns true.
			return bundleIds.TrueForAll(x => Exists(x.ToString()));
		}
		
		public BundleInfo GetBundleInfo(string bundleId)
		{
			return Exists(bundleId) ? allBundles[bundleId] : null;
		}
		
		public void Remove(string bundleId)
		{
			if (Exists(bundleId))
				allBundles.Remove(bundleId);
		}

		public void Set(string bundleId, string thumbnailPath, byte[] md5)
		{
			// Removing first lets Add succeed when the id is already stored.
			Remove(bundleId);
			allBundles.Add(bundleId, new BundleInfo()
			{ 
				BundleId = bundleId, 
				ThumbnailPath = thumbnailPath, 
				MD5 = md5 
			});
		}

		public HashSet<string> GetAllStoredBundleIds()
		{
			return new HashSet<string>(allBundles.Keys);
		}
		
		public int GetStoredBundlesCount()
		{
			return allBundles.Count;
		}
	}
}
