/*
 * Base for image controls with an optional caption and border; Initialize shows a sprite or a
 * texture and sets the click handler. The button is interactable, and the caption visible, only
 * when a click handler is given; a null handler leaves the button with no listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public abstract class BaseImage : Base
	{
		[SerializeField] protected RectTransform imageContainer;
		[SerializeField] protected RawImage image;
		[SerializeField] protected Button button;
		[SerializeField] protected Text caption;
		[SerializeField] protected GameObject border;

		protected override Text MainTextLabel => caption;

		public void Initialize(Sprite sprite, Action onClick)
		{
			image.SetSprite(sprite);
			SetOnClick(onClick);
		}

		public void Initialize(Texture2D texture, Action onClick)
		{
			SetImage(texture);
			SetOnClick(onClick);
		}

		public void SetImage(Texture texture)
		{
			image.SetTexture(texture);
		}

		public void SetTexture(Texture texture)
		{
			SetImage(texture);
		}

		public void SetEditable(bool editable)
		{
			button.interactable = editable;
			if (caption != null)
				caption.gameObject.SetActive(editable);
		}

		public void SetBorder(bool visible)
		{
			if (border != null)
				border.SetActive(visible);
		}

		private void SetOnClick(Action onClick)
		{
			// Old listeners are removed first, so repeated Initialize calls don't stack handlers.
			button.onClick.RemoveAllListeners();
			if (onClick != null)
				button.onClick.AddListener(() => onClick());
			SetEditable(onClick != null);
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
		}
	}
}
