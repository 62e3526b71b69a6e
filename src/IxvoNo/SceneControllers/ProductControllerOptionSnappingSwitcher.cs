/*
 * Registers an anchor point with the snapping controller for every marker in the serialized
 * extended list, followed by every marker in SnappingPoints, under an id unique to this component.
 * Anchors are cached per marker transform, so re-registering reuses existing anchors and creates
 * new ones only for new markers. Code that changes SnappingPoints at runtime calls
 * NotifyAboutSnapPointsUpdate to replace the registration. ValueBool is stored and serialized but
 * does not affect registration.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Products.Options;
using static BelnoMex.Core;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    public class ProductControllerOptionSnappingSwitcher : ProductControllerOptionBase, ISnappingSwitcher
    {
        public LocalizationKeyKeeper NameKey;
        public bool DefaultValue;
        public List<Transform> SnappingPoints;

        /// <summary>
        /// configurations for a clamp that can be applied to the product that is being snapped to this product
        /// </summary>
        [SerializeField]
        public ClampConfig[] clampConfigs;

        /// <summary>
        /// a product will rotate to this angle if clamped to this product.
        /// This is done in order to snap product faces in the most opportune way.
        /// </summary>
        [SerializeField]
        public float clampRotationPriority;


        bool CurrentValue;
        string instanceId = Guid.NewGuid().ToString();

		protected override void Awake()
        {
            base.Awake();
            // The sequence is lazy, so anchors are created only as the controller enumerates it.
            SnappingController.Register(this.ProductController, instanceId, CreateSnappingPoints());
        }

        private void OnDestroy()
        {
            SnappingController.Unregister(instanceId);
        }

        public bool ValueBool
        {
            get
            {
                return CurrentValue;
            }
            set
            {
                this.CurrentValue = value;
            }
        }
        protected override string GetValue()
        {
            return Serializator.BoolToString(ValueBool);
        }

        protected override void SetValue(string newValue)
        {
            bool boolValue;
            ValueBool = Serializator.TryStringToBool(newValue, out boolValue) ? boolValue : DefaultValue;
        }

        public void NotifyAboutSnapPointsUpdate()
        {
            // Replaces the registration with a sequence built from the current lists. Cached
            // anchors for markers that were removed stay in the cache.
            SnappingController.Unregister(instanceId);
            SnappingController.Register(this.ProductController, instanceId, CreateSnappingPoints());
        }

        private IEnumerable<Anchor> CreateSnappingPoints()
        {
            // Extended entries come first and carry activation objects; plain transforms follow
            // without them.
            if (this.snappingPointsExtended != null)
            {
                foreach (var snapPoint in this.snappingPointsExtended)
                {
                    if (snapPoint.snapPointMarker)
                    {
                        yield return this.GetAnchor(snapPoint);
                    }
                    else
                    {
                        Debug.LogError("Product ID " + ProductController.ID + " has snapping option attached but some snap points are missed, please check and fix.");
                    }
                }
            }

            if (this.SnappingPoints != null)
            {
                foreach (var snapPoint in this.SnappingPoints)
                {
                    if (snapPoint)
                    {
                        yield return this.GetAnchor(snapPoint);
                    }
                    else
                    {
                        Debug.LogError("Product ID " + ProductController.ID + " has snapping option attached but some snap points are missed, please check and fix.");
                    }
                }
            }
        }

        /// <summary>
        /// Maps each marker transform to its anchor, so each marker gets one anchor for the
        /// component's lifetime.
        /// </summary>
        Dictionary<Transform, Anchor> snappingAnchorPointsCache = new Dictionary<Transform, Anchor>();

        Anchor GetAnchor(Transform pointMarker)
        {
            // A plain marker is wrapped with no activation objects.
            return this.GetAnchor(new SnappingPointInfo() { snapPointMarker = pointMarker });
        }

        /// <summary>
        /// The first request for a marker creates, initializes and hides its anchor. If the same
        /// marker appears in both lists, the first entry's activation settings are kept.
        /// </summary>
        Anchor GetAnchor(SnappingPointInfo pointInfo)
        {
            if (!this.snappingAnchorPointsCache.ContainsKey(pointInfo.snapPointMarker))
            {
                var anchorPoint = Root.Root.LocalResources.GetInstance<AnchorPoint>(pointInfo.snapPointMarker);
                anchorPoint.Initialize(pointInfo.activateOnlyWhenFree, pointInfo.activateOnlyWhenSnapped, clampConfigs, clampRotationPriority);
                anchorPoint.SetState(AnchorPoint.States.Hidden);
                this.snappingAnchorPointsCache.Add(pointInfo.snapPointMarker, anchorPoint);
            }

            return this.snappingAnchorPointsCache[pointInfo.snapPointMarker];
        }

        public LocalizationKeyKeeper GetLocalization()
        {
            return NameKey;
        }

        [SerializeField]
        private List<SnappingPointInfo> snappingPointsExtended;

        /// <summary>
        /// Marker plus optional objects handed to the anchor's Initialize for its free and snapped
        /// states.
        /// </summary>
        [Serializable]
        private struct SnappingPointInfo
        {
            public Transform snapPointMarker;
            public GameObject activateOnlyWhenFree;
            public GameObject activateOnlyWhenSnapped;
        }
    }
}
