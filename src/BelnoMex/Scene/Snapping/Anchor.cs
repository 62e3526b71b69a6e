/*
 * Snapping anchors are points or bars. GetMatchInfo measures how far another anchor must move
 * sideways to meet this one, and SetState and NotifyAboutSnappedNeighbour track how the anchor is
 * shown and whether something is snapped to it.
 */
using BelnoMex.Products.Clamps;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	/// <summary>
	/// a place on a product where another product's anchor can snap to: a point, or a bar from this object to an end
	/// </summary>
	public class Anchor : MonoBehaviour
	{
		public enum States { Hidden, Normal, Highlighted }

		public States State { get; private set; } = States.Normal;
		public ClampConfig[] ClampConfigs { get; protected set; }
		public float ClampRotationPriority { get; protected set; }
		public bool SnappedToNeighbour { get; private set; }

		public virtual Vector3 StartPoint => transform.position;
		public virtual Vector3 EndPoint => transform.position;
		/// <summary>
		/// A bar needs a length above 0.0001 (squared length above 1e-8); anything shorter counts
		/// as a point.
		/// </summary>
		public bool IsBar => (EndPoint - StartPoint).sqrMagnitude > 1e-8f;

		public void SetState(States state)
		{
			State = state;
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
				renderer.enabled = state != States.Hidden;
		}

		public virtual void NotifyAboutSnappedNeighbour(bool snapped)
		{
			SnappedToNeighbour = snapped;
		}

		/// <summary>
		/// how the other (moving) anchor would snap to this one: the flat offset that brings it here
		/// </summary>
		public Controller.SnapMatchInfo GetMatchInfo(Anchor other)
		{
			var info = new Controller.SnapMatchInfo { anchor1 = this, anchor2 = other };
			Vector3 from, to;
			if (IsBar && other.IsBar)
			{
				Vector3 a = (EndPoint - StartPoint).normalized, b = (other.EndPoint - other.StartPoint).normalized;
				float angle = Vector3.Angle(a, b);
				// Taking the smaller of the angle and 180 minus it ignores bar direction, so bars
				// at 170° count as 10° apart; too wide an angle returns the info with success left
				// unset.
				if (Mathf.Min(angle, 180f - angle) > Core.SnappingController.GetMaxAngleBetweenBarsForParralelMatch())
					return info;
				from = (other.StartPoint + other.EndPoint) * 0.5f;
				to = ClosestPoint(StartPoint, EndPoint, from);
				info.hasSnapLine = true;
				info.snapLineStart = StartPoint;
				info.snapLineEnd = EndPoint;
			}
			else if (IsBar)
			{
				from = other.StartPoint;
				to = ClosestPoint(StartPoint, EndPoint, from);
			}
			else
			{
				to = StartPoint;
				from = other.IsBar ? ClosestPoint(other.StartPoint, other.EndPoint, to) : other.StartPoint;
			}
			Vector3 offset = to - from;
			// Height is dropped, so the offset and its squared distance are horizontal only: from
			// at the origin and to at (3,2,4) give offset (3,0,4) and distance squared 25.
			offset.y = 0;
			info.success = true;
			info.snapOffset = offset;
			info.snapDistanceSquared = offset.sqrMagnitude;
			info.snapPoint = to;
			return info;
		}

		private static Vector3 ClosestPoint(Vector3 start, Vector3 end, Vector3 point)
		{
			Vector3 line = end - start;
			// t is clamped to 0..1 so the result stays on the segment: start (0,0,0), end (2,0,0)
			// and point (3,1,0) give t = 6/4 = 1.5, clamped to 1, so (2,0,0). A zero-length
			// segment gives start.
			float t = line.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(point - start, line) / line.sqrMagnitude) : 0;
			return start + line * t;
		}
	}
}
