/*
 * Coordinates snapping anchors that are registered per product option. At the start of a move,
 * CreateSnapObjects marks each anchor as moving or fixed and shows it. During the move,
 * RefreshSnapPointsIndicators finds the nearest moving-to-fixed match, highlights it and returns
 * its offset. ProductsMovingFinished hides the anchors and recomputes matches at once. After
 * registration changes, matches are recomputed in LateUpdate, so several changes in one frame
 * share a single pass, in which matches between anchors of different owners flag snapped
 * neighbours and are passed to ClampsTracker.
 */
using System.Collections.Generic;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	public class Controller : MonoBehaviour
	{
		#region Private fields

		/// <summary>
		/// The maximum distance for a snap during a move. It is compared squared, so 0.5 becomes
		/// 0.25.
		/// </summary>
		[SerializeField] private float snapDistance = .5f;
		/// <summary>
		/// Matches within this distance count as snapped neighbours. It is compared squared, so 0.1
		/// becomes 0.01.
		/// </summary>
		[SerializeField] private float neighbourDetectDistance = .1f;
		[SerializeField] private float maxAngleBetweenBarsForParralelMatch = 5;

		/// <summary>
		/// Consumed and reset in LateUpdate.
		/// </summary>
		private bool neighboursRecalculationScheduled;
		
		private readonly List<SnapMatchInfo> cache_SnapMatchInfo = new List<SnapMatchInfo> (); 
		private readonly List<SnappingAnchorInfo> cache_SnappingAnchorInfo = new List<SnappingAnchorInfo> (); 
		private readonly List<Anchor> cache_Anchor = new List<Anchor> ();
		
		private AnchorCollection anchorCollection;
		private ClampsTracker clampsTracker;
		
		#endregion
		
		#region Unity methods

		private void Awake()
		{
			anchorCollection = gameObject.GetComponent<AnchorCollection>();
			if (anchorCollection == null) anchorCollection = gameObject.AddComponent<AnchorCollection>();
			clampsTracker = gameObject.GetComponent<ClampsTracker>();
			if (clampsTracker == null) clampsTracker = gameObject.AddComponent<ClampsTracker>();
		}
		
		private void LateUpdate()
		{
			if (this.neighboursRecalculationScheduled) {
				// Reset before the refresh runs, so a request made during the refresh stays set
				// for the next frame.
				this.neighboursRecalculationScheduled = false;
				this.RefreshAnchorMatches();
			}
		}

		#endregion
		
		#region Public methods
		
		
		public void CreateSnapObjects(IEnumerable<ProductController> movingProducts)
		{
			anchorCollection.ClearNulls();
			foreach (SnappingAnchorInfo anchorInfo in anchorCollection.AllSnappingAnchors)
			{
				// Inactive anchors are hidden, and their IsMovingObject flag is left as it was.
				if (!anchorInfo.Anchor.gameObject.activeInHierarchy) 
					anchorInfo.Anchor.SetState(Anchor.States.Hidden);
				else {
					bool isMovingObject = false;
					// Compares owners by reference, enumerating movingProducts once for each
					// active anchor.
					foreach (ProductController movingProduct in movingProducts)
						if (anchorInfo.Owner == movingProduct) {
							isMovingObject = true;
							break;
						}
					anchorInfo.IsMovingObject = isMovingObject;
					anchorInfo.Anchor.SetState(Anchor.States.Normal);
				}
			}
		}

		public float GetMaxAngleBetweenBarsForParralelMatch()
		{
			return maxAngleBetweenBarsForParralelMatch;
		}

		public void ProductsMovingFinished()
		{
			anchorCollection.ClearNulls();
			foreach (SnappingAnchorInfo anchorInfo in anchorCollection.AllSnappingAnchors)
				anchorInfo.Anchor.SetState(Anchor.States.Hidden);
			this.RefreshAnchorMatches();
		}

		public void RefreshSnapPointsIndicators(out bool snapSuccess, out Vector3 snapOffset)
		{
			anchorCollection.ClearNulls();
			SnapMatchInfo matchInfo = new SnapMatchInfo();
			// Starts with the threshold as its distance, so only matches strictly closer than
			// snapDistance can win. With 0.5, candidates at 0.3 (0.09) and 0.6 (0.36) give 0.09;
			// 0.36 never beats 0.25.
			matchInfo.snapDistanceSquared = snapDistance * snapDistance;
			matchInfo.success = false;
			// Checks every pair of active moving and fixed anchors. The nearest match wins, and on
			// a tie the first one found is kept.
			foreach (SnappingAnchorInfo movingAnchor in anchorCollection.ActiveMovingSnappingAnchors)
				foreach (SnappingAnchorInfo fixedAnchor in anchorCollection.ActiveFixedSnappingAnchors)
				{
					SnapMatchInfo anchorMatch = fixedAnchor.Anchor.GetMatchInfo(movingAnchor.Anchor);
					if (anchorMatch.success && anchorMatch.snapDistanceSquared < matchInfo.snapDistanceSquared)
						matchInfo = anchorMatch;
				}
			if (matchInfo.success)
			{
				// On success, the two matched anchors are highlighted and all other active anchors
				// are set to normal.
				foreach (SnappingAnchorInfo activeSnappingAnchor in anchorCollection.ActiveSnappingAnchors)
				{
					bool activeAnchor = activeSnappingAnchor.Anchor == matchInfo.anchor1 || activeSnappingAnchor.Anchor == matchInfo.anchor2;
					activeSnappingAnchor.Anchor.SetState(activeAnchor ? Anchor.States.Highlighted : Anchor.States.Normal);
				}
			}
			else
			{
				foreach (SnappingAnchorInfo activeSnappingAnchor in anchorCollection.ActiveSnappingAnchors)
					activeSnappingAnchor.Anchor.SetState(Anchor.States.Normal);
			}
			snapSuccess = matchInfo.success;
			// On failure this is the zero vector from the freshly created struct.
			snapOffset = matchInfo.snapOffset;
		}

		public void Register(ProductController productController, string optionInstanceId, IEnumerable<Anchor> snappingAnchors)
		{
			anchorCollection.Register(productController, optionInstanceId, snappingAnchors);
			// The neighbour pass is deferred to the next LateUpdate.
			neighboursRecalculationScheduled = true;
		}

		public void Unregister(string optionInstanceId)
		{
			anchorCollection.Unregister(optionInstanceId);
			neighboursRecalculationScheduled = true;
		}
		
		/// <summary>
		/// Call this method when you need to update neighbours soon, but not necessarily right now. 
		/// </summary>
		public void ScheduleNeighboursRecalculation()
		{
			neighboursRecalculationScheduled = true;
		}

		#endregion

		#region Private methods
		
		/// <summary>
		/// The matches are gathered into a list first, because both the neighbour notification and
		/// the clamp update need the whole set; the list is cleared afterwards for reuse.
		/// </summary>
		private void RefreshAnchorMatches()
		{
			this.cache_SnapMatchInfo.AddRange(this.GrabAllAnchorMatches());
			this.NotifyAnchorPointsAboutNeighbours(this.cache_SnapMatchInfo);
			this.clampsTracker.UpdateClamps(this.cache_SnapMatchInfo);
			this.cache_SnapMatchInfo.Clear();
		}
		
		/// <summary>
		/// An iterator that fills the cache when enumeration starts and clears it only when
		/// enumeration ends, so it must be enumerated fully, which AddRange does. Each pair is
		/// checked once; with A and B owned by P and C owned by Q, only A-C and B-C are checked.
		/// </summary>
		private IEnumerable<SnapMatchInfo> GrabAllAnchorMatches()
		{
			this.cache_SnappingAnchorInfo.AddRange(this.anchorCollection.AllSnappingAnchors);
			for (int i = 0; i < this.cache_SnappingAnchorInfo.Count; ++i)
			{
				SnappingAnchorInfo neighboursSearcher = this.cache_SnappingAnchorInfo[i];
				for (int j = i + 1; j < this.cache_SnappingAnchorInfo.Count; ++j)
				{
					SnappingAnchorInfo otherAnchorInfo = this.cache_SnappingAnchorInfo[j];
					if (neighboursSearcher.Owner != otherAnchorInfo.Owner)
					{
						SnapMatchInfo anchorMatch = neighboursSearcher.Anchor.GetMatchInfo(otherAnchorInfo.Anchor);
						if (anchorMatch.success)
							yield return anchorMatch;
					}
				}
			}
			this.cache_SnappingAnchorInfo.Clear();
		}

		private void NotifyAnchorPointsAboutNeighbours(List<SnapMatchInfo> allKnownMatches)
		{
			// Uses <= here, unlike the strict < used in the move check.
			float neighboursMatchesDistanceSquared = this.neighbourDetectDistance * this.neighbourDetectDistance;
			// Every anchor starts as unsnapped. Each anchor found in a close match is removed and
			// told true, and the anchors left over are told false.
			foreach (SnappingAnchorInfo anchorInfo in this.anchorCollection.AllSnappingAnchors)
				this.cache_Anchor.Add(anchorInfo.Anchor);
			foreach (SnapMatchInfo match in allKnownMatches)
			{
				if (match.snapDistanceSquared <= neighboursMatchesDistanceSquared)
				{
					// The Contains check makes an anchor that appears in several matches get
					// notified only once.
					if (this.cache_Anchor.Contains(match.anchor1))
					{
						this.cache_Anchor.Remove(match.anchor1);
						match.anchor1.NotifyAboutSnappedNeighbour(true);
					}
					if (this.cache_Anchor.Contains(match.anchor2))
					{
						this.cache_Anchor.Remove(match.anchor2);
						match.anchor2.NotifyAboutSnappedNeighbour(true);
					}
				}
			}
			foreach (Anchor anchor in this.cache_Anchor)
				anchor.NotifyAboutSnappedNeighbour(false);
			this.cache_Anchor.Clear();
		}
		#endregion

		#region Public structs

		/// <summary>
		/// Filled by Anchor.GetMatchInfo. snapDistanceSquared holds the squared distance between
		/// the two anchors.
		/// </summary>
		public struct SnapMatchInfo
		{
			public bool success;
			public Anchor anchor1;
			public Anchor anchor2;
			public float snapDistanceSquared;
			public Vector3 snapOffset;
			public bool hasSnapLine;
			public Vector3 snapPoint;
			public Vector3 snapLineStart;
			public Vector3 snapLineEnd;
		}

		#endregion
	}
}
