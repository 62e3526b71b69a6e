/*
 * Stores per-bundle metadata (thumbnail path, group name, MD5 bytes) keyed by bundle id, and
 * round-trips it through Unity's JsonUtility. The dictionary is the working store. The serialized
 * list mirrors it only around serialization: GetAsJson copies the dictionary values into the list
 * before ToJson, and GetFromJson rebuilds the dictionary from the list after FromJson. The Add
 * methods create an entry the first time an id is seen. The lookups and Differs read an entry
 * without creating one.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxvoNo.ProductsBank
{
	public class BundlePackMetaData
	{
		[Serializable]
		private class BundleInfo
		{
			public string BundleID;
			public string ThumbnailPath;
			public string GroupName;
			public byte[] md5;
		}
		
		/// <summary>
		/// Only GetAsJson writes this list and only GetFromJson reads it, so between those calls it
		/// may not match the dictionary.
		/// </summary>
		[SerializeField] private List<BundleInfo> _allBundles = new List<BundleInfo>();

		private Dictionary<string, BundleInfo> allBundles = new Dictionary<string, BundleInfo>();
		
		public String GetAsJson()
		{
			// JsonUtility serializes only the list field, not the dictionary, so the dictionary
			// must be copied in before ToJson.
			_allBundles = new List<BundleInfo>(allBundles.Values);
			return JsonUtility.ToJson(this);
		}

		/// <summary>
		/// Used on the client side since the unity json parsers cannot parse a dictionary
		/// </summary>
		public static BundlePackMetaData GetFromJson(string json)
		{
			try
			{
				var oInstance = JsonUtility.FromJson<BundlePackMetaData>(json);
				// Dictionary.Add throws on a repeated or null BundleID; the catch below then turns
				// the whole parse into an empty instance.
				oInstance._allBundles.ForEach((x) => oInstance.allBundles.Add(x.BundleID, x));
				return oInstance;
			}
			catch (Exception ex)
			{
				Core_old.GetLogKeeper().LogError(typeof(BundlePackMetaData),
					CommonLogGroupsV1.Error,
					"json parse error: {0}, json contents: {1}", ex.Message, json);
				// Callers always receive an object, never null, even when parsing fails.
				return new BundlePackMetaData();
			}
		}
		
		public void AddThumbnailPath(string bundleId, string thumbnailPath)
		{
			GetBundleInfo(bundleId, true).ThumbnailPath = thumbnailPath;
		}
		public void AddGroup(string bundleId, string groupName)
		{
			GetBundleInfo(bundleId, true).GroupName = groupName;
		}
		public void AddMD5(string bundleId, byte[] md5)
		{
			GetBundleInfo(bundleId, true).md5 = md5;
		}

		/// <summary>
		/// With createIfNotExists false, an unknown id returns null. With it true, a new entry
		/// holding only the id is stored and returned.
		/// </summary>
		private BundleInfo GetBundleInfo(string bundleId, bool createIfNotExists)
		{
			if (BundleExists(bundleId))
				return allBundles[bundleId];

			if (createIfNotExists)
			{
				var bundleInfo = new BundleInfo() { BundleID = bundleId };
				allBundles.Add(bundleId, bundleInfo);
				return bundleInfo;
			}

			return null;
		}
		
		
		/// <summary>
		/// Returns true on any mismatch. The path comparison ignores case, so "A/b.png" and
		/// "a/B.png" with identical MD5 bytes give false. A missing entry, or a null or
		/// different-length MD5 on either side, gives true.
		/// </summary>
		public bool Differs(string bundleId, string thumbnailPath, byte[] md5)
		{
			var server_bundle = GetBundleInfo(bundleId, false);
			if (server_bundle == null)
			{
				Core_old.GetLogKeeper().LogError(this.GetType(),
					CommonLogGroups.UnexpectedError,
					"bundle with id {0} not found on server - should not call \"Differs\" method",
					bundleId
				);
				return true;
			}
			
			if (!String.Equals(thumbnailPath, server_bundle.ThumbnailPath, StringComparison.CurrentCultureIgnoreCase))
				return true;
			

			byte[] serverMd5 = server_bundle.md5;
			if (md5 == null || serverMd5 == null || md5.Length != serverMd5.Length)
				return true;

			for (int i = 0; i < md5.Length; i++)
			{
				if (md5[i] != serverMd5[i])
					return true;
			}
			
			return false;
		}	
		
		public List<string> GetAllBundleIds()
		{
			return new List<string>(allBundles.Keys);
		}

		public string GetGroupForBundle(string bundleId)
		{
			// Precondition: the id must exist (see BundleExists), otherwise GetBundleInfo returns
			// null and this dereference throws.
			return GetBundleInfo(bundleId, false).GroupName;
		}
		
		public string GetThumbnailPathForBundle(string bundleId)
		{
			return GetBundleInfo(bundleId, false).ThumbnailPath;
		}
		
		public List<string> GetGroupBundles(string groupName)
		{
			// Group names are compared ignoring case, and the result follows dictionary
			// enumeration order.
			return new List<BundleInfo>(allBundles.Values).FindAll(x =>
				String.Equals(x.GroupName, groupName, StringComparison.CurrentCultureIgnoreCase)).ConvertAll(x => x.BundleID);
		}

		public bool BundleExists(string bundleId)
		{
			return allBundles.ContainsKey(bundleId);
		}
	}
}
