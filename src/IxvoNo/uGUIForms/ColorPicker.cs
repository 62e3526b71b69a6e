/*
 * HSV colour picker: dragging on a ring sets hue, and dragging elsewhere shifts saturation and
 * value. The current colour lives in the hue, saturation and value fields. Initialize seeds these
 * fields from the given colour and wires the handlers. OnDragEvent changes the fields from pointer
 * input, and UpdateUIColors pushes them to the marker, gradient material, swatch and text after
 * each change. Submit converts the fields back to a Color only when it is clicked, so it always
 * reports the latest values.
 */
using System;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
	using IxvoNo.Attributes.LocalResources;
	using Common.Promises;
	
	[ResourcesPath("UI/Forms/ColorPicker")]
	public class ColorPicker : BasePopup<BasePopup>
	{
		public ButtonDraggable HueSlider;
		public RectTransform HueAnchor;
		public RectTransform HueSlideArea;

		public Material ColorPickerSelectedColorGradientMaterial;
		public Image ColorIndicator;
		public Text ColorInformer;

		public ButtonDraggable ColorPalette;
		public Button SubmitButton;
		
		public float MinHueRingRadius;
		public float MaxHueRingRadius;

		private float hue;
		private float saturation;
		private float value;
		/// <summary>
		/// Set when a press starts inside the hue ring, and cleared on release; it decides whether
		/// drags rotate hue or move saturation and value.
		/// </summary>
		private bool hueRotatingMode;
		
		public IPromise Initialize(Color currentColor, Action<Color> onColorSelected)
		{
			HueSlider.onEvent = OnDragEvent;
			// Gives the palette an empty handler so its pointer events are consumed without
			// effect.
			ColorPalette.onEvent = (_, __) => {};
			SubmitButton.onClick.AddListener(() => onColorSelected(UnityExtensions.Extensions.ColorExtensions.FromHSV(hue, saturation, value)));

			float[] hsv = currentColor.ToHSV();
			hue = hsv[0];
			saturation = hsv[1];
			value = hsv[2];
			
			UpdateUIColors();
			
			return new Deferred().Resolve();
		}

		private void OnDragEvent(PointerEventTypes pType, PointerEventData pData)
		{
			// The pointer's screen position is converted into HueAnchor's local space, so the ring
			// test and angle are measured around HueAnchor's pivot.
			Vector2 pos = HueAnchor.InverseTransformPoint(pData.position);
			if (pType == PointerEventTypes.Down)
			{
				// A press counts as on the ring only strictly between the two radii. With Min 50
				// and Max 80, a local position of (0, 60) has squared length 3600, which lies
				// between 2500 and 6400.
				if (pos.sqrMagnitude > MinHueRingRadius * MinHueRingRadius &&
				    pos.sqrMagnitude < MaxHueRingRadius * MaxHueRingRadius)
				{
					hueRotatingMode = true;
				}
			}
			else if (pType == PointerEventTypes.Drag)
			{
				if (hueRotatingMode)
				{
					// The unsigned angle from up is signed by the x side, giving degrees in the
					// range -180 to 180. For example, (1, 0) gives 90 and (-1, 0) gives -90.
					hue = Vector3.Angle(Vector3.up, pos) * Mathf.Sign(pos.x);
					UpdateUIColors();
				}
				else
				{
					// The pixel delta is divided by the area's on-screen size (rect size times
					// canvas scale), so a drag across the full width changes saturation by 1. With
					// width 200, scale 2 and delta.x 40, the change is +0.1, clamped to 0..1.
					saturation = Mathf.Clamp01(saturation + pData.delta.x / (Canvas.scaleFactor * (HueSlideArea.rect.xMax - HueSlideArea.rect.xMin)));
					value = Mathf.Clamp01(value + pData.delta.y / (Canvas.scaleFactor * (HueSlideArea.rect.yMax - HueSlideArea.rect.yMin)));
					UpdateUIColors();
				}
			}
			else if (pType == PointerEventTypes.Up)
			{
				hueRotatingMode = false;
			}
		}

		private void UpdateUIColors()
		{
			var color = UnityExtensions.Extensions.ColorExtensions.FromHSV(this.hue, this.saturation, this.value);

			// The marker sits at the saturation/value point inside the slide area. For example,
			// with xMin -100, xMax 100 and saturation 0.25, x is -50.
			HueAnchor.anchoredPosition = new Vector2(
				Mathf.Lerp(HueSlideArea.rect.xMin, HueSlideArea.rect.xMax, saturation),
				Mathf.Lerp(HueSlideArea.rect.yMin, HueSlideArea.rect.yMax, value)
			);
			// The gradient material is tinted with the pure hue, so the area behind the marker
			// shows that hue's shades.
			ColorPickerSelectedColorGradientMaterial.SetColor("_Color", UnityExtensions.Extensions.ColorExtensions.ColorFromHue(this.hue));
			
			ColorIndicator.color = color;
			ColorInformer.text = UnityExtensions.Extensions.ColorExtensions.ToWebString(color);

		}
	}
}
