/*
 * Fills one row of a product list with the product's name and a preview texture, and routes
 * pointer events from its open button. A plain click opens the product. A long tap opens it in
 * drag mode, and the following Drag and Up events then go to the drag callbacks. Drag and scroll
 * events are also passed to the surrounding ScrollRect so the list still scrolls under the finger.
 * ResetControl installs an empty handler so a reused row fires none of the old callbacks.
 */
using System;
using IxvoNo.Common;
using static IxvoNo.DTS.ProductsList;
using IxvoNo.Data.Enums;
using IxvoNo.Root;
using BelnoMex.Common;
using static BelnoMex.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public class ProductsListElement : Base
	{
		public RawImage PreviewRawImage;

		public Text Name;

		public IxvoNo.uGUIForms.Overrides.ButtonDraggable ButtonOpen;

		/// <summary>
		/// Set by a long tap and cleared on the next Up; it decides whether Drag and Up reach the
		/// product drag callbacks.
		/// </summary>
		private bool sentLongTap;

		protected override Text MainTextLabel => Name;

		public void SetDataFromProduct(ProductInfo productInfo, Action onOpenProductCommand, Action onOpenProductWithDragCommand, Action<PointerEventTypes, PointerEventData> onDragProductButton, Action onDragFinishedCommand, ScrollRect scrollRect)
		{
			// For meters or feet the label is filled later, once the asynchronous customized-name
			// lookup completes. Any other unit shows the raw product name at once.
			if (MetaController.GetMeasurementUnit() == MeasurementUnits.Meters)
			{
				Root.Root.Data.Products.GetCustomizedName(productInfo.id, MeasurementUnit.Centimeter).Done(delegate(string name)
				{
					SetLabel(name);
				});
			}
			else if (MetaController.GetMeasurementUnit() == MeasurementUnits.Feet)
			{
				Root.Root.Data.Products.GetCustomizedName(productInfo.id, MeasurementUnit.InchFractional).Done(delegate(string name)
				{
					SetLabel(name);
				});
			}
			else
			{
				SetLabel(productInfo.name);
			}
			ButtonOpen.onEvent = delegate(PointerEventTypes eType, PointerEventData eData)
			{
				switch (eType)
				{
				case PointerEventTypes.Click:
					onOpenProductCommand();
					break;
				case PointerEventTypes.LongTap:
					onOpenProductWithDragCommand();
					sentLongTap = true;
					break;
				case PointerEventTypes.Up:
					if (sentLongTap)
					{
						// The release after a long tap goes to the drag callback first, then the
						// flag is cleared and the finish command runs.
						onDragProductButton(eType, eData);
						sentLongTap = false;
						onDragFinishedCommand();
					}
					break;
				case PointerEventTypes.BeginDrag:
					ExecuteEvents.Execute<IBeginDragHandler>(scrollRect.gameObject, eData, ExecuteEvents.beginDragHandler);
					break;
				case PointerEventTypes.Drag:
					ExecuteEvents.Execute<IDragHandler>(scrollRect.gameObject, eData, ExecuteEvents.dragHandler);
					if (sentLongTap)
					{
						onDragProductButton(eType, eData);
					}
					break;
				case PointerEventTypes.EndDrag:
					ExecuteEvents.Execute<IEndDragHandler>(scrollRect.gameObject, eData, ExecuteEvents.endDragHandler);
					break;
				case PointerEventTypes.Scroll:
					ExecuteEvents.Execute<IScrollHandler>(scrollRect.gameObject, eData, ExecuteEvents.scrollHandler);
					break;
				}
			};
		}

		public void SetProductImage(Texture2D image)
		{
			PreviewRawImage.SetTexture(image);
		}

		public override void ResetControl()
		{
			ButtonOpen.onEvent = delegate
			{
			};
		}
	}
}
