using BelnoMex.Products.Clamps;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	/// <summary>
	/// a snapping point; it shows one object while nothing is snapped to it and another once something is
	/// </summary>
	public class AnchorPoint : Anchor
	{
		private GameObject activateOnlyWhenFree;
		private GameObject activateOnlyWhenSnapped;

		public void Initialize(GameObject activateOnlyWhenFree, GameObject activateOnlyWhenSnapped, ClampConfig[] clampConfigs, float clampRotationPriority)
		{
			this.activateOnlyWhenFree = activateOnlyWhenFree;
			this.activateOnlyWhenSnapped = activateOnlyWhenSnapped;
			ClampConfigs = clampConfigs;
			ClampRotationPriority = clampRotationPriority;
			// starts in the free state, so the free object shows before any neighbour check.
			NotifyAboutSnappedNeighbour(false);
		}

		public override void NotifyAboutSnappedNeighbour(bool snapped)
		{
			base.NotifyAboutSnappedNeighbour(snapped);
			// either object may be absent; destroyed ones are skipped too.
			if (activateOnlyWhenFree)
				activateOnlyWhenFree.SetActive(!snapped);
			if (activateOnlyWhenSnapped)
				activateOnlyWhenSnapped.SetActive(snapped);
		}
	}
}
