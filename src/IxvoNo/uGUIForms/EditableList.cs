/*
 * Base for lists whose rows switch together between open and delete mode. Initialize builds the
 * layout: menu button, optional delete toggle, server-status button, search panel and a trailing
 * empty element. SetElements runs a coroutine that trims or reinitializes existing rows and then
 * appends new ones. Up to a configured count appear straight away. Each further row waits until
 * the trailing empty element is on screen, so rows are added as the user scrolls toward the end.
 * Subclasses fill each row from its index through InitializeElement.
 */
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using IxvoNo.Data;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
    public abstract class EditableList<ET> : BaseLayouted<MinimizableList> where ET : EditableListElement<ET>
    {
        /// <summary>
        /// Rows in layout order. A row's position in this list is the index passed to
        /// InitializeElement.
        /// </summary>
        protected List<ET> elements = new List<ET>();
        protected EditableListMode mode = EditableListMode.Open;
        protected IxvoNo.uGUIForms.Controls.Delete deleteButton;
        public IxvoNo.uGUIForms.Controls.Delete DeleteButton { get { return deleteButton; } }

        private RectTransform emptyListElementRectTransform;                //For optimization purposes new elements are created only while this element is visible
        /// <summary>
        /// Four-corner buffer reused by every visibility check.
        /// </summary>
        private Vector3[] rectTransformWorldCornersCache;

        /// <summary>
        /// The running row-creation coroutine. SetElements stops it before starting another, so two
        /// passes never add rows at the same time.
        /// </summary>
        private Coroutine currentElementCreator = null;

        protected abstract IPromise InitializeElement(ET listElement, int index);

        public ScrollRect ContentScrollRect { get { return Layout.contentScrollRect; } }

        protected void Initialize(
            Action onMenuButton,
            Action<string> onSearchFilterTextChanged,
            bool showDeleteButton = true
        )
        {
            CreateLayout();

            Layout.menuButton.onClick.AddListener(() =>
            {
                onMenuButton();
            });

            // The delete toggle is left out in viewer mode or when the caller passes false. Rows
            // still receive the mode through SetMode.
            if (!Core_old.GetConfiguration().DocViewerMode && showDeleteButton)
            {
                deleteButton = this.AddRoundButton<IxvoNo.uGUIForms.Controls.Delete>(Anchor.LowerCenter, 1.0f);
                deleteButton.Initialize(callbacks =>
                {
                    // The toggle flips between Open and Delete and reports back at once.
                    SetMode(mode == EditableListMode.Delete ? EditableListMode.Open : EditableListMode.Delete);
                    callbacks.ProcessedAndReturnToThisForm();
                });
                deleteButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            }

            var serverStatusSwitcher = this.AddRoundButton<IxvoNo.uGUIForms.Controls.ServerStatus>(Anchor.LowerCenter, 1.0f);
            serverStatusSwitcher.Initialize(false);

            var searchPanel = this.AddToLayout<IxvoNo.uGUIForms.Controls.SearchPanel>();
            searchPanel.Initialize((newValue) => onSearchFilterTextChanged(newValue), onSearchFilterTextChanged);

            // The empty element stays the last sibling, and whether it is visible on screen drives
            // lazy row creation. It is added while emptyListElementRectTransform is still unset,
            // so it does not move itself.
            var emptyListElement = this.AddToLayout<IxvoNo.uGUIForms.Controls.EmptyListElement>();
            emptyListElement.Initialize(this, null);
            emptyListElementRectTransform = emptyListElement.GetComponent<RectTransform>();
            rectTransformWorldCornersCache = new Vector3[4];
        }

        /// <summary>
        /// Adding without initializing
        /// </summary>
        protected T AddToLayout<T>() where T : Controls.Base
        {
            var control = InstantiateControl<T>(Layout.fullLayoutGroup.transform);
            // Only controls of type ET become rows. Other controls, such as the search panel or a
            // subclass's extra entry, stay in the layout but are not counted or reinitialized.
            if (control is ET)
            {
                elements.Add(control as ET);
            }
            if (emptyListElementRectTransform)
            {
                emptyListElementRectTransform.SetAsLastSibling();           //To lazy add elements after it;
            }
            return control;
        }

        /// <summary>
        /// The returned promise resolves when the instant batch exists, not when every row exists.
        /// A pass stopped here never resolves its own promise unless it had already done so.
        /// </summary>
        protected IPromise SetElements(int elementsCount)
        {
            if (currentElementCreator != null)
            {
                StopCoroutine(currentElementCreator);
            }

            var instantElementsSpawnPromise = new Deferred();
            currentElementCreator = StartCoroutine(SetElements(elementsCount, instantElementsSpawnPromise));
            return instantElementsSpawnPromise;
        }

        private IEnumerator SetElements(int elementsTotal, Deferred instantElementsSpawnPromise)
        {
            bool instantElementsSpawnPromiseResolved = false;

            //Destroying unneded elements
            while (elements.Count > elementsTotal)
            {
                int idx = elements.Count - 1;
                Destroy(elements[idx].gameObject);
                elements.RemoveAt(idx);
            }

            //Setting existing elements
            for (int i = 0; i < elements.Count; i++)
            {
                bool completed = false;
                InitializeElement(elements[i], i).Done(() => completed = true);
                while (!completed)
                {
                    yield return null;
                }
            }

            //Creating new elements
            yield return null;
            while (elements.Count < elementsTotal)
            {
                bool completed;
                // Example: if the default count were 10 and 25 rows were needed starting from
                // none, rows 0–9 would be created back to back. The promise would then resolve,
                // and each of the remaining 15 would wait until the empty element shows on screen.
                if (elements.Count >= Data.Defaults.EditableListElementsToShowInstantlyOnOpen)
                {
                    if (!instantElementsSpawnPromiseResolved)
                    {
                        instantElementsSpawnPromise.Resolve();
                        instantElementsSpawnPromiseResolved = true;
                    }

                    yield return null;
                    completed = false;
                    IxvoNo.Common.Timers.Timers.WaitForTrue(EmptyListElementIsVisibleForUser).Done(() => completed = true);
                    while (!completed)
                    {
                        yield return null;
                    }
                }

                completed = false;
                int index = elements.Count;
                InitializeElement(AddToLayout<ET>(), index).Done(() => completed = true);
                while (!completed)
                {
                    yield return null;
                }
            }
            // Covers passes that needed no lazy wait, including ones that only trimmed or
            // reinitialized rows.
            if (!instantElementsSpawnPromiseResolved)
                instantElementsSpawnPromise.Resolve();
        }

        /// <summary>
        /// With no camera, each world corner's x and y are used directly as screen coordinates,
        /// which fits a screen-space overlay canvas. One corner strictly inside the screen is
        /// enough.
        /// </summary>
        private bool EmptyListElementIsVisibleForUser()
        {
            if (emptyListElementRectTransform)
            {
                emptyListElementRectTransform.GetWorldCorners(rectTransformWorldCornersCache);
                for (int i = 0; i < rectTransformWorldCornersCache.Length; i++)
                {
                    var screenPoint = RectTransformUtility.WorldToScreenPoint(null, rectTransformWorldCornersCache[i]);
                    if (screenPoint.x > 0 && screenPoint.x < Screen.width
                        && screenPoint.y > 0 && screenPoint.y < Screen.height)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the mode for rows created later, updates the delete toggle and every existing
        /// row. The toggle receives true whenever the new mode is not Delete.
        /// </summary>
        public virtual void SetMode(EditableListMode state)
        {
            mode = state;
            if (deleteButton != null)
            {
                deleteButton.SetDeleteMode(mode != EditableListMode.Delete);
            }

            foreach (var control in elements)
            {
                control.SetMode(mode);
            }
        }

        /// <summary>
        /// Returns the first row whose mainContainer contains the point, or null if none does.
        /// </summary>
        public EditableListElement<ET> GetElementAtScreenPosition(Vector2 screenPoint)
        {
            foreach (var element in elements)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(element.mainContainer, screenPoint))
                {
                    return element;
                }
            }
            return null;
        }
    }
}
