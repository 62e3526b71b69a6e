using BelnoMex.Products.Clamps;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	/// <summary>
	/// a snapping bar from this object's place to an end marker
	/// </summary>
	public class AnchorBar : Anchor
	{
		private Transform end;

		/// <summary>
		/// with no end, or a destroyed one, the bar collapses to a point and IsBar is false.
		/// </summary>
		public override Vector3 EndPoint => end ? end.position : transform.position;

		public void Initialize(Transform end, ClampConfig[] clampConfigs, float clampRotationPriority)
		{
			this.end = end;
			ClampConfigs = clampConfigs;
			ClampRotationPriority = clampRotationPriority;
		}
	}
}
