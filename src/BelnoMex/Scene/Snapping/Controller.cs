using System.Collections.Generic;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
	public class Controller : MonoBehaviour
	{
		#region Private fields

		[SerializeField] private float snapDistance = .5f;
		[SerializeField] private float neighbourDetectDistance = .1f;
		[SerializeField] private float maxAngleBetweenBarsForParralelMatch = 5;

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
				this.neighboursRecalculationScheduled = false;
				this.RefreshAnchorMatches();
			}
		}

		#endregion
		
		#region Public methods
		
		
		public void CreateSnapObjects(IEnumerable<ProductController> movingProducts)
		{
			anchorCollection.ClearNulls();
			foreach (SnappingAnchorInfo allSnappingAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.AllSnappingAnchors)
			{
				if (!allSnappingAnchor.Anchor.gameObject.activeInHierarchy) 
					allSnappingAnchor.Anchor.SetState(Anchor.States.Hidden);
				else {
					bool isMovingObject = false;
					foreach (ProductController movingProduct in movingProducts)
						if ((Object) allSnappingAnchor.Owner == (Object) movingProduct) {
							isMovingObject = true;
							break;
						}
					allSnappingAnchor.IsMovingObject = isMovingObject;
					allSnappingAnchor.Anchor.SetState(Anchor.States.Normal);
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
			foreach (SnappingAnchorInfo allSnappingAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.AllSnappingAnchors)
				allSnappingAnchor.Anchor.SetState(Anchor.States.Hidden);
			this.RefreshAnchorMatches();
		}

		public void RefreshSnapPointsIndicators(out bool snapSuccess, out Vector3 snapOffset)
		{
			anchorCollection.ClearNulls();
			SnapMatchInfo matchInfo = new SnapMatchInfo();
			matchInfo.snapDistanceSquared = snapDistance * snapDistance;
			matchInfo.success = false;
			foreach (SnappingAnchorInfo movingAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.ActiveMovingSnappingAnchors)
				foreach (SnappingAnchorInfo fixedAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.ActiveFixedSnappingAnchors)
				{
					SnapMatchInfo anchorMatch = fixedAnchor.Anchor.GetMatchInfo(movingAnchor.Anchor);
					if (anchorMatch.success && (double)anchorMatch.snapDistanceSquared < (double)matchInfo.snapDistanceSquared)
						matchInfo = anchorMatch;
				}
			if (matchInfo.success)
			{
				foreach (SnappingAnchorInfo activeSnappingAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.ActiveSnappingAnchors)
				{
					bool activeAnchor = (Object) activeSnappingAnchor.Anchor == (Object) matchInfo.anchor1 || (Object) activeSnappingAnchor.Anchor == (Object) matchInfo.anchor2;
					activeSnappingAnchor.Anchor.SetState(activeAnchor ? Anchor.States.Highlighted : Anchor.States.Normal);
				}
			}
			else
			{
				foreach (SnappingAnchorInfo activeSnappingAnchor in (IEnumerable<SnappingAnchorInfo>) anchorCollection.ActiveSnappingAnchors)
					activeSnappingAnchor.Anchor.SetState(Anchor.States.Normal);
			}
			snapSuccess = matchInfo.success;
			snapOffset = matchInfo.snapOffset;
		}

		public void Register(ProductController productController, string optionInstanceId, IEnumerable<Anchor> snappingAnchors)
		{
			anchorCollection.Register(productController, optionInstanceId, snappingAnchors);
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
		
		private void RefreshAnchorMatches()
		{
			this.cache_SnapMatchInfo.AddRange(this.GrabAllAnchorMatches());
			this.NotifyAnchorPointsAboutNeighbours(this.cache_SnapMatchInfo);
			this.clampsTracker.UpdateClamps(this.cache_SnapMatchInfo);
			this.cache_SnapMatchInfo.Clear();
		}
		
		private IEnumerable<SnapMatchInfo> GrabAllAnchorMatches()
		{
			this.cache_SnappingAnchorInfo.AddRange(this.anchorCollection.AllSnappingAnchors);
			int productsCount;
			for (int i = 0; i < this.cache_SnappingAnchorInfo.Count; i = productsCount + 1)
			{
				SnappingAnchorInfo neighboursSearcher = this.cache_SnappingAnchorInfo[i];
				for (int j = i + 1; j < this.cache_SnappingAnchorInfo.Count; ++j)
				{
					SnappingAnchorInfo anchorInfo2 = this.cache_SnappingAnchorInfo[j];
					if (!((Object) neighboursSearcher.Owner == (Object) anchorInfo2.Owner))
					{
						SnapMatchInfo anchorMatch = neighboursSearcher.Anchor.GetMatchInfo(anchorInfo2.Anchor);
						if (anchorMatch.success)
							yield return anchorMatch;
					}
				}
				productsCount = i;
			}
			this.cache_SnappingAnchorInfo.Clear();
		}

		private void NotifyAnchorPointsAboutNeighbours(List<SnapMatchInfo> allKnownMatches)
		{
			float neighboursMatchesDistanceSquared = this.neighbourDetectDistance * this.neighbourDetectDistance;
			foreach (SnappingAnchorInfo allSnappingAnchor in (IEnumerable<SnappingAnchorInfo>)this.anchorCollection.AllSnappingAnchors)
				this.cache_Anchor.Add(allSnappingAnchor.Anchor);
			foreach (SnapMatchInfo allKnownMatch in allKnownMatches)
			{
				if ((double)allKnownMatch.snapDistanceSquared <= (double)neighboursMatchesDistanceSquared)
				{
					if (this.cache_Anchor.Contains(allKnownMatch.anchor1))
					{
						this.cache_Anchor.Remove(allKnownMatch.anchor1);
						allKnownMatch.anchor1.NotifyAboutSnappedNeighbour(true);
					}
					if (this.cache_Anchor.Contains(allKnownMatch.anchor2))
					{
						this.cache_Anchor.Remove(allKnownMatch.anchor2);
						allKnownMatch.anchor2.NotifyAboutSnappedNeighbour(true);
					}
				}
			}
			foreach (Anchor cacheAnchor in this.cache_Anchor)
				cacheAnchor.NotifyAboutSnappedNeighbour(false);
			this.cache_Anchor.Clear();
		}
		#endregion

		#region Public structs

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
