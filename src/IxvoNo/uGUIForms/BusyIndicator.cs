/*
 * Shows a busy overlay while the server connection is lost or failed, and can turn its label into
 * a retry button. Initialize builds a bottom-centred label, puts an animation on top of it and
 * fetches the busy-state aggregator. Initialize must run first, because Update reads the
 * aggregator every frame. Each frame, Update decides whether to show the form interactively, show
 * it without interaction, or hide it. ConvertToRetryButton swaps the label's click handler for a
 * one-shot handler that restores busy mode and then calls the retry callback.
 */
using System;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.RootInterfaces;
using IxvoNo.uGUIForms.Controls;

namespace IxvoNo.uGUIForms
{
	using IxvoNo.Attributes.LocalResources;
	using Common.Promises;
	using UnityEngine;
	using Object = UnityEngine.Object;

	[ResourcesPath("UI/Forms/BusyIndicator")]
	public class BusyIndicator : Base
	{
		private IBusyStatesAggregator busyStatesAggregator;

		private TextLabel numberLabel;
		private BusyAnimation busyAnimation;

		public override UILayers myUILayer => UILayers.BusyIndicator;

		public override bool IgnoreHideAllForms => true;

		private Action onNumberButtonClick;
		private bool isRetryButton;

		public IPromise Initialize()
		{
			this.numberLabel = AddTextLabel(this.transform, Anchor.LowerCenter);
			// The click goes through the onNumberButtonClick field rather than a fixed action, so
			// ConvertToRetryButton can install or clear the handler later without touching the
			// label.
			this.numberLabel.Initialize(() =>
			{
				if (onNumberButtonClick != null)
					onNumberButtonClick();
			});
			this.numberLabel.SetLabelEmpty();
			this.numberLabel.LabelText.alignment = TextAnchor.MiddleCenter;

			
			// The animation is parented to the label's RectTransform, so it is centred on the
			// label and moves with it.
			RectTransform busyAnimationAnchor = this.numberLabel.GetComponent<RectTransform>();

			this.busyAnimation = InstantiateControl<BusyAnimation>(busyAnimationAnchor, Anchor.MiddleCenter);
			this.busyAnimation.SetActive(true);
			this.busyStatesAggregator = Core_old.GetBusyStatesAggregator();
			
			return new Deferred().Resolve();
		}

		void Update()
		{
			float? busyProgress = busyStatesAggregator.GetBusyProgress();
			
			ConnectionState connState = Root.Root.ServerConnector.State.Value;
			bool showBusyIndicatorMaybe = connState == ConnectionState.ConnectionLost || connState == ConnectionState.ConnectionFailed;	
			// The form is shown only on a lost or failed connection, and then only in retry mode
			// or while some busy progress is reported.
			bool showBusyIndicator = showBusyIndicatorMaybe && (this.isRetryButton || busyProgress.HasValue);
			bool showRetryButton = showBusyIndicatorMaybe && this.isRetryButton;
			
			if (showBusyIndicator)
			{
				// In retry mode the form must be interactable so the button can be clicked;
				// otherwise ShowButNoInteraction is applied again if the form is hidden or still
				// interactable.
				if (showRetryButton)
				{
					if (!ShowHideController.IsShown || !ShowHideController.IsInteractable)
						Show(null);
				}
				else if (!ShowHideController.IsShown || ShowHideController.IsInteractable)
					ShowButNoInteraction(null);
			}
			else
			{
				if (ShowHideController.IsShown)
					Hide(null, false);
			}

			// P1 formats a fraction as a percentage with one decimal, e.g. 0.4567 becomes 45.7%
			// (the exact symbol spacing depends on culture).
			if (busyProgress != null)
				this.numberLabel.SetLabel("{0:P1}", busyProgress.Value);
		}

		public void ConvertToRetryButton(Action onRetry)
		{
			this.isRetryButton = true;
			this.busyAnimation.SetActive(false);
			this.numberLabel.SetLabel(LocalizationKey.retry_content);

			// When clicked, the handler leaves retry mode, restores the animation and blanks the
			// label.
			this.onNumberButtonClick = () =>
			{
				this.isRetryButton = false;
				this.busyAnimation.SetActive(true);
				this.numberLabel.SetLabelEmpty();
				// Clearing the field makes later clicks do nothing until ConvertToRetryButton is
				// called again.
				onNumberButtonClick = null;
				if (onRetry != null)
					onRetry();
			};
		}
	}
}
