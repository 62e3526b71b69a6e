/*
 * Holds one entry per anchor, with the product and option instance id that registered it. The
 * query properties return new lists, so callers may register or unregister while going through
 * them.
 */
using System.Collections.Generic;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	/// <summary>
	/// the snapping anchors of all products in the scene, by the option that registered them
	/// </summary>
	public class AnchorCollection : MonoBehaviour
	{
		private readonly List<SnappingAnchorInfo> anchors = new List<SnappingAnchorInfo>();

		public IEnumerable<SnappingAnchorInfo> AllSnappingAnchors => anchors.ToArray();
		public IEnumerable<SnappingAnchorInfo> ActiveSnappingAnchors => anchors.FindAll(IsActive);
		public IEnumerable<SnappingAnchorInfo> ActiveMovingSnappingAnchors => anchors.FindAll(x => IsActive(x) && x.IsMovingObject);
		public IEnumerable<SnappingAnchorInfo> ActiveFixedSnappingAnchors => anchors.FindAll(x => IsActive(x) && !x.IsMovingObject);

		private static bool IsActive(SnappingAnchorInfo info)
		{
			// Anchors set to Hidden, or under an inactive object, are left out of every Active
			// list.
			return info.Anchor.State != Anchor.States.Hidden && info.Anchor.gameObject.activeInHierarchy;
		}

		public void ClearNulls()
		{
			// Destroyed Unity objects compare equal to null, so this drops entries whose anchor or
			// owner was destroyed.
			anchors.RemoveAll(x => x.Anchor == null || x.Owner == null);
		}

		public void Register(ProductController owner, string optionInstanceId, IEnumerable<Anchor> snappingAnchors)
		{
			// Appends without checking for repeats; Unregister removes every entry with the given
			// id.
			foreach (var anchor in snappingAnchors)
				anchors.Add(new SnappingAnchorInfo { Owner = owner, OptionInstanceId = optionInstanceId, Anchor = anchor });
		}

		public void Unregister(string optionInstanceId)
		{
			anchors.RemoveAll(x => x.OptionInstanceId == optionInstanceId);
		}
	}
}
