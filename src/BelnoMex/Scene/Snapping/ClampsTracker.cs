/*
 * Each UpdateClamps call destroys the clamps from the previous call and builds a new set from the
 * given matches, one clamp per fitting setup, placed at the match's snap point.
 */
using System.Collections.Generic;
using BelnoMex.Products.Clamps;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	/// <summary>
	/// puts clamps where snapped anchors meet, as the anchors' clamp configurations say
	/// </summary>
	public class ClampsTracker : MonoBehaviour
	{
		private readonly List<Clamp> clamps = new List<Clamp>();

		public void UpdateClamps(List<Controller.SnapMatchInfo> matches)
		{
			clamps.ForEach(x => { if (x) Destroy(x.gameObject); });
			clamps.Clear();
			foreach (var match in matches)
			{
				if (match.anchor1 == null || match.anchor1.ClampConfigs == null)
					continue;
				// A match between two bars takes the parallel clamp; any other match takes the
				// intersection clamp.
				bool parallel = match.anchor1.IsBar && match.anchor2.IsBar;
				foreach (var config in match.anchor1.ClampConfigs)
				{
					if (config == null || config.ClampSetups == null)
						continue;
					foreach (var setup in config.ClampSetups)
					{
						float limit = Mathf.Max(setup.maxDistanceBetweenSnapsHorizontal, setup.maxDistanceBetweenSnapsVertical);
						Clamp prefab = parallel ? setup.parallelClamp : setup.intersectionClamp;
						// The larger limit is squared and compared with the squared distance:
						// limits 0.1 and 0.3 give 0.09, so a snap 0.2 away (0.04) gets a clamp.
						if (prefab == null || match.snapDistanceSquared > limit * limit)
							continue;
						Clamp clamp = Instantiate(prefab);
						clamp.transform.position = match.snapPoint;
						clamps.Add(clamp);
					}
				}
			}
		}
	}
}
