/*
 * Toggle-style category entry whose on/off state is stored only as the MultimodeButton mode,
 * Selected or Regular, with no separate field. Each click flips the state and passes the new value
 * to the callback. The thumbnail is hidden at Initialize and reappears only when
 * SetThumbnailSprite receives a non-null sprite. ResetControl removes the click listeners and
 * switches the entry off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;

namespace IxvoNo.uGUIForms.Controls
{
	public class ProductsListCategory : Base
	{
		public Text label;
		public MultimodeButton button;
		public Image ThumbnailPlaceholder;

		protected override Text MainTextLabel => label;
		
		public bool isOn
		{
			get { return button.mode == MultimodeButton.Mode.Selected; }
			set
			{
				if (value)
					button.SetMode(MultimodeButton.Mode.Selected);
				else
					button.SetMode(MultimodeButton.Mode.Regular);
			}
		}

		public void Initialize(bool isOn, Action<bool> onClick)
		{
			this.isOn = isOn;

			if (ThumbnailPlaceholder)
			{
				ThumbnailPlaceholder.gameObject.SetActive(false);
			}
			
			button.onClick.AddListener(() =>
			{
				// Flips the state first, so the callback receives the new value: off becomes true
				// and on becomes false.
				this.isOn = !this.isOn;
				onClick(this.isOn);
			});
		}

		public void SetThumbnailSprite(Sprite thumbnailImage)
		{
			ThumbnailPlaceholder.gameObject.SetActive(thumbnailImage!=null);

			ThumbnailPlaceholder.sprite = thumbnailImage;
		}

		public void AlignTextToCenter()
		{
			label.alignment = TextAnchor.MiddleCenter;
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
			isOn = false;
		}
	}
}
