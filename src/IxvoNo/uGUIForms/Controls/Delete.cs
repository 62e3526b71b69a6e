/*
 * Round button for deleting by dragging onto it. It shows either the delete sprite or the cancel
 * sprite tilted 45°. It checks whether a dragged button's world-space box overlaps its own and
 * marks that hover by selecting or deselecting its button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class Delete : RoundButton
    {
        public Image icon;

        public Sprite deleteSprite;
        public Sprite cancelSprite;

        public void SetDeleteMode(bool state)
        {
            if (state)
            {
                icon.sprite = deleteSprite;
                icon.rectTransform.localRotation = Quaternion.Euler(Vector3.zero);
            }
            else
            {
                icon.sprite = cancelSprite;
                icon.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
            }
        }

        /// <summary>
        /// Shared corner buffer overwritten by each GetWorldCorners call, so the first bounds must
        /// be read out before the second call.
        /// </summary>
        private Vector3[] cache = new Vector3[4];
        /// <summary>
        /// Compares axis-aligned boxes around each rect's world corners, so a rotated rect is
        /// tested by its bounding box; boxes that only touch count as overlapping because the tests
        /// use strict greater-than.
        /// </summary>
        public bool DraggableButtonCloseEnoughToDelete(RectTransform draggableButtonRectTransform)
        {
            //Dynamic bounds for draggable button.
            draggableButtonRectTransform.GetWorldCorners(cache);
            GetMinMax(cache, out float xMin1, out float xMax1, out float yMin1, out float yMax1);

            //Static bounds for this button.
            GetComponent<RectTransform>().GetWorldCorners(cache);
            GetMinMax(cache, out float xMin2, out float xMax2, out float yMin2, out float yMax2);

            //Bounds check.
            if (xMin1 > xMax2)
                return false;
            if (xMin2 > xMax1)
                return false;
            if (yMin1 > yMax2)
                return false;
            if (yMin2 > yMax1)
                return false;

            //Pass.
            return true;
        }

        /// <summary>
        /// Expects at least one point; here it always receives the four corners.
        /// </summary>
        private void GetMinMax(Vector3[] points, out float xMin, out float xMax, out float yMin, out float yMax)
        {
            xMin = points[0].x;
            xMax = points[0].x;
            yMin = points[0].y;
            yMax = points[0].y;

            for (int i = 1; i < points.Length; i++)
            {
                xMin = Mathf.Min(xMin, points[i].x);
                xMax = Mathf.Max(xMax, points[i].x);
                yMin = Mathf.Min(yMin, points[i].y);
                yMax = Mathf.Max(yMax, points[i].y);
            }
        }

        /// <summary>
        /// Clearing the EventSystem selection deselects whatever is selected, not only this button.
        /// </summary>
        public void SomethingOverButtonForDeletionExists(bool isOverDeleteButton)
        {
            if (isOverDeleteButton)
            {
                button.Select();
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
