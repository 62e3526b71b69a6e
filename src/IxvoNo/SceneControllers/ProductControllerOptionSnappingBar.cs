/*
 * Turns each consecutive pair of SnappingLine transforms into an anchor bar and registers the bars
 * with the snapping controller under an id unique to this component. Awake builds the bars once;
 * ValueBool then re-registers that same list when switched on, or unregisters it and hides the
 * bars when switched off. OnDestroy removes the registration. In the editor, OnDrawGizmos draws
 * the same segments as green lines.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;
using IxvoNo.Root;
using static BelnoMex.Core;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;

namespace IxvoNo.SceneControllers
{
    public class ProductControllerOptionSnappingBar : ProductControllerOptionBase, ISnappingSwitcher
    {
        public LocalizationKeyKeeper NameKey;
        public bool DefaultValue;
        [SerializeField]
        public Transform[] SnappingLine;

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
        /// <summary>
        /// Unique per component instance, so several snapping options on one product register
        /// separately.
        /// </summary>
        string instanceId = Guid.NewGuid().ToString();
        List<Anchor> snappingAnchorBars;

        protected override void Awake()
        {
            base.Awake();
            // Copying the lazy sequence into a list creates the bars exactly once; re-enumerating
            // the iterator would create new instances each time.
            snappingAnchorBars = new List<Anchor>(this.CreateSnappingBars());
            SnappingController.Register(this.ProductController, instanceId, snappingAnchorBars);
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
                // Unregistering first makes this a replacement of any existing registration rather
                // than an addition.
                SnappingController.Unregister(instanceId);
                if (value == true)
                {
                    SnappingController.Register(this.ProductController, instanceId, snappingAnchorBars);
                }
                else
                {
                    // Bars that are no longer registered are hidden.
                    HideAllSnappingBars();
                }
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

        void OnDrawGizmos()
        {
            if (this.SnappingLine == null)
                return;

            Gizmos.color = Color.green;
            // Skips any segment with a missing end, as CreateSnappingBars does.
            for (int i = 1; i < this.SnappingLine.Length; i++)
            {
                var start = this.SnappingLine[i - 1];
                var end = this.SnappingLine[i];
                if (start != null && end != null)
                    Gizmos.DrawLine(start.position, end.position);
            }
            Gizmos.color = Color.white;
        }

        void HideAllSnappingBars()
        {
            foreach (AnchorBar bar in snappingAnchorBars)
            {
                bar.SetState(Anchor.States.Hidden);
            }
        }

        /// <summary>
        /// Point i-1 to point i forms one bar, so N points give N-1 bars; a segment with a missing
        /// end is logged and skipped. The sequence is lazy, so bars are made only as it is
        /// enumerated.
        /// </summary>
        private IEnumerable<Anchor> CreateSnappingBars()
        {
            for (int i = 1; i < this.SnappingLine.Length; i++)
            {
                var start = this.SnappingLine[i - 1];
                var end = this.SnappingLine[i];
                if (start != null && end != null)
                {
                    // The bar is instantiated at the segment's start transform and initialized
                    // with the end transform and the clamp settings.
                    var bar = Root.Root.LocalResources.GetInstance<AnchorBar>(start);
                    bar.Initialize(end, this.clampConfigs, clampRotationPriority);
                    bar.SetState(Anchor.States.Hidden);
                    yield return bar;
                }
                else
                {
                    Debug.LogError("Product ID " + ProductController.ID + " has snapping bar option attached but some snap points are missed, please check and fix.");
                }
            }
        }

        public LocalizationKeyKeeper GetLocalization()
        {
            return NameKey;
        }
    }
}
