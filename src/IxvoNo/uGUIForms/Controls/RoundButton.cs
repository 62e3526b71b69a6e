/*
 * Base for round buttons that guard their click callback and can show a busy spinner. After a
 * click, the callback cannot run again until it invokes the completion delegate it was given.
 * IsBusy disables the button while showing an animation that is created on demand.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.Utility;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public abstract class RoundButton : Base
	{
		public Button button;

		/// <summary>
		/// Cleared on click and set again only by the delegate handed to
		/// ButtonProcessResultCallbacks. Until that delegate runs, further clicks are ignored.
		/// </summary>
		private bool sendOnClick = true;

		private BusyAnimation busyAnimation;

		private bool isBusy;

		protected override Text MainTextLabel => null;

		public virtual bool IsBusy
		{
			get
			{
				return isBusy;
			}
			set
			{
				if (isBusy != value)
				{
					isBusy = value;
					button.interactable = !isBusy;
					// The spinner is created on the first change of busy state and anchored to the
					// button's center.
					if (busyAnimation == null)
					{
						busyAnimation = InstantiateControl<BusyAnimation>(transform);
						busyAnimation.GetComponent<UnityEngine.RectTransform>().SetAnchor(UnityExtensions.Anchor.MiddleCenter);
					}
					busyAnimation.SetActive(isBusy);
				}
			}
		}

		public virtual void Initialize(Action<ButtonProcessResultCallbacks> onClick)
		{
			if (onClick != null)
			{
				button.onClick.AddListener(delegate
				{
					if (sendOnClick)
					{
						sendOnClick = false;
						onClick(new ButtonProcessResultCallbacks(delegate
						{
							sendOnClick = true;
						}));
					}
				});
			}
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
			IsBusy = false;
		}
	}
}
