/*
 * Abstract base for uGUI forms. It finds its Canvas lazily and adds a ShowHideController on first
 * use, and the show and hide calls go through that controller. It provides a coroutine that slides
 * panels, and factory helpers that instantiate layout and control prefabs under the form or its
 * canvas. Awake attaches a screen-size CanvasScaler when the canvas lacks one. Command and mode
 * handlers only log warnings until a subclass overrides them.
 */
using System;
using System.Collections;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using IxvoNo.UI.Common;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;
using Object = UnityEngine.Object;
using UIBase = IxvoNo.UI.Forms.Base;


namespace IxvoNo.uGUIForms
{
    public abstract class Base : UIBase
    {
        private Canvas _canvas;
        private ShowHideController _showHideController;
        /// <summary>
        /// Every MovePanel call increments this value. An older coroutine sees the mismatch and
        /// stops, so only the newest slide on this form runs, whichever panel the older slide
        /// moved.
        /// </summary>
        private int panelMoveRun;

        public static StateNode stateController;
        /// <summary>
        /// Found on first access and cached. Unity's null check also triggers a new lookup if the
        /// cached canvas has been destroyed.
        /// </summary>
        public Canvas Canvas => _canvas ? _canvas : _canvas = GetComponentInChildren<Canvas>();

        /// <summary>
        /// The component is added on first access, so forms need no ShowHideController in their
        /// prefab.
        /// </summary>
        public ShowHideController ShowHideController =>
            _showHideController ? _showHideController : _showHideController = gameObject.AddComponent<ShowHideController>();

        public virtual bool IgnoreHideAllForms => false;

        #region Show / Hide methods

        public virtual void ShowButNoInteraction(Action onComplete = null)
        {
            ShowHideController.ShowButNoInteraction(onComplete);
        }

        public virtual void Show(Action onComplete = null)
        {
            ShowHideController.Show(onComplete);
        }

        public virtual void Hide(Action onComplete = null, bool instant = false)
        {
            ShowHideController.Hide(onComplete, instant);
        }

        public virtual void SetInteractable(bool interactable)
        {
            ShowHideController.SetInteractable(interactable);
        }

        #endregion Show / Hide methods

        protected void ShowLeftPanel(RectTransform panel)
        {
            StartCoroutine(MovePanel(panel, Vector2.zero, Defaults.ShowHideAnimationTime));
        }

        /// <summary>
        /// Shown panels rest at anchored position zero, which is the same target the left-panel
        /// variant uses.
        /// </summary>
        protected void ShowRightPanel(RectTransform panel)
        {
            StartCoroutine(MovePanel(panel, Vector2.zero, Defaults.ShowHideAnimationTime));
        }

        /// <summary>
        /// Hiding shifts the panel left by its width. Instant hiding passes zero time, which snaps
        /// the panel on the coroutine's first step.
        /// </summary>
        protected void HideLeftPanel(RectTransform panel, bool instant)
        {
            StartCoroutine(MovePanel(panel, new Vector2(-panel.rect.width, 0),
                instant ? 0 : Defaults.ShowHideAnimationTime));
        }

        /// <summary>
        /// Mirrors HideLeftPanel, shifting the panel right by its width.
        /// </summary>
        protected void HideRightPanel(RectTransform panel, bool instant)
        {
            StartCoroutine(MovePanel(panel, new Vector2(panel.rect.width, 0), 
                instant ? 0 : Defaults.ShowHideAnimationTime));
        }

        /// <summary>
        /// Interpolates linearly from the current position to the target. With a time of 0.3
        /// started at t=10.0, a frame at t=10.15 gives progress 0.5 and puts the panel halfway. The
        /// end check comes before the division, so a zero time sets the target at once and never
        /// divides by zero.
        /// </summary>
        private IEnumerator MovePanel(RectTransform panel, Vector2 target, float transitionTime)
        {
            var startTime = Time.time;
            var endTime = startTime + transitionTime;
            var startValue = panel.anchoredPosition;
            var run = ++panelMoveRun;

            while (true)
            {
                // A newer MovePanel has started, so this one yields control and stops without
                // touching the panel.
                if (run != panelMoveRun)
                    yield break;

                if (Time.time >= endTime)
                {
                    panel.anchoredPosition = target;
                    yield break;
                }

                var progress = (Time.time - startTime) / transitionTime;
                panel.anchoredPosition = Vector2.Lerp(startValue, target, progress);

                yield return null;
            }
        }

        protected virtual T CreateLayout<T>() where T : Layouts.Base
        {
            // The layout prefab is looked up by its type and parented to the form's transform.
            var layout = Instantiate(Root.Root.LocalResources.GetPrefab<T>());
            layout.transform.SetParent(transform);
            return layout;
        }

        protected T GetControlPrefab<T>() where T : Controls.Base
        {
            // A control type with its own ResourcesPath attribute loads its own prefab. Any other
            // type is taken from the shared ControlsContainer prefab.
            return AttributeUtil.GetAttributeOfType<ResourcesPathAttribute>(typeof(T)) != null
                ? Root.Root.LocalResources.GetPrefab<T>()
                : Root.Root.LocalResources.GetPrefab<ControlsContainer>().GetControl<T>();
        }

        protected T InstantiateControl<T>(Transform parent) where T : Controls.Base
        {
            var prefab = GetControlPrefab<T>();
            var instance = Instantiate(prefab);
            // Parenting with worldPositionStays false keeps the prefab's local layout values. The
            // scale is then copied back from the prefab.
            instance.transform.SetParent(parent, false);
            instance.transform.localScale = prefab.transform.localScale;
            return instance;
        }

        protected T InstantiateControl<T>(Transform parent, Anchor anchor) where T : Controls.Base
        {
            var instance = InstantiateControl<T>(parent);
            instance.GetComponent<RectTransform>().SetAnchor(anchor, Defaults.RoundButtonOffset);
            return instance;
        }

        /// <summary>
        /// offsetScale multiplies the default corner offset, so 2 places the button twice as far
        /// from the anchored corner.
        /// </summary>
        protected T AddRoundButton<T>(Anchor anchor, float offsetScale = 1) where T : RoundButton
        {
            var button = InstantiateControl<T>(Canvas.transform);
            button.GetComponent<RectTransform>().SetAnchor(anchor, Defaults.RoundButtonOffset * offsetScale);
            return button;
        }

        protected RadioButton AddRadioButton(Anchor anchor)
        {
            var button = InstantiateControl<RadioButton>(Canvas.transform);
            button.GetComponent<RectTransform>().SetAnchor(anchor, Defaults.RoundButtonOffset);
            return button;
        }

        protected T AddLayoutGroup<T>(Transform parent) where T : HorizontalOrVerticalLayoutGroup
        {
            var go = new GameObject(typeof(T).Name);
            // SetParent keeps the world transform here, so the local scale is reset to one
            // afterwards.
            go.transform.SetParent(parent);
            go.transform.localScale = Vector3.one;
            return go.AddComponent<T>();
        }

        protected TextLabel AddTextLabel(Transform parent, Anchor anchor)
        {
            // A null parent places the label on the form's canvas.
            var label = InstantiateControl<TextLabel>(parent ?? Canvas.transform);
            label.GetComponent<RectTransform>().SetAnchor(anchor, Defaults.RoundButtonOffset);
            // The text alignment follows the anchor corner. Any anchor value not listed keeps the
            // prefab's alignment.
            switch (anchor)
            {
                case Anchor.UpperLeft:
                    label.LabelText.alignment = TextAnchor.UpperLeft;
                    break;
                case Anchor.UpperCenter:
                    label.LabelText.alignment = TextAnchor.UpperCenter;
                    break;
                case Anchor.UpperRight:
                    label.LabelText.alignment = TextAnchor.UpperRight;
                    break;
                case Anchor.MiddleLeft:
                    label.LabelText.alignment = TextAnchor.MiddleLeft;
                    break;
                case Anchor.MiddleCenter:
                    label.LabelText.alignment = TextAnchor.MiddleCenter;
                    break;
                case Anchor.MiddleRight:
                    label.LabelText.alignment = TextAnchor.MiddleRight;
                    break;
                case Anchor.LowerLeft:
                    label.LabelText.alignment = TextAnchor.LowerLeft;
                    break;
                case Anchor.LowerCenter:
                    label.LabelText.alignment = TextAnchor.LowerCenter;
                    break;
                case Anchor.LowerRight:
                    label.LabelText.alignment = TextAnchor.LowerRight;
                    break;
            }

            return label;
        }

        /// <summary>
        /// Builds a horizontal group that holds two vertical columns. Each column has a minimum
        /// width and does not force its children to expand in height.
        /// </summary>
        protected Row AddRow(Transform parent)
        {
            var result = new Row
            {
                horizontalPanel = AddLayoutGroup<HorizontalLayoutGroup>(parent)
            };
            result.horizontalPanel.spacing = Defaults.HorizontalInterGroupSpacing;

            result.leftPanel = AddLayoutGroup<VerticalLayoutGroup>(result.horizontalPanel.transform);
            result.leftPanel.spacing = Defaults.LayoutGroupSpacing;
            result.leftPanel.childForceExpandHeight = false;
            result.leftPanel.gameObject.AddComponent<LayoutElement>().minWidth = Defaults.LeftLayoutGroupWidth;

            result.rightPanel = AddLayoutGroup<VerticalLayoutGroup>(result.horizontalPanel.transform);
            result.rightPanel.spacing = Defaults.LayoutGroupSpacing;
            result.rightPanel.childForceExpandHeight = false;
            result.rightPanel.gameObject.AddComponent<LayoutElement>().minWidth = Defaults.RightLayoutGroupWidth;
            return result;
        }

        protected virtual void Awake()
        {
            AttachCanvasScaler();
        }

        /// <summary>
        /// Safe to call repeatedly: it returns early when there is no canvas or when a scaler
        /// already exists. A match value of 0.5 weighs screen width and height equally when scaling
        /// to the reference resolution.
        /// </summary>
        protected void AttachCanvasScaler()
        {
            if (Canvas == null)
            {
                return;
            }

            if (Canvas.gameObject.GetComponent<CanvasScaler>() != null)
            {
                return;
            }

            var canvasScaler = Canvas.gameObject.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = Defaults.CanvasReferenceResolution;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            canvasScaler.matchWidthOrHeight = 0.5f;
            canvasScaler.referencePixelsPerUnit = 100;
        }

        /// <summary>
        /// Default handling only logs a warning. Forms that react to commands override this.
        /// </summary>
        protected internal virtual void HandleCommand(InputConfig.Command command)
        {
            LogHelper.Collector.LogWarning(this,
                $"command {command} received by window {GetType().Name} but not handled");
        }

        /// <summary>
        /// Same fallback for mode changes, which are logged with their on or off state.
        /// </summary>
        protected internal virtual void HandleModeChanged(InputConfig.Mode mode, bool state)
        {
            LogHelper.Collector.LogWarning(this,
                $"change mode {mode}:{state} received by window {GetType().Name} but not handled");
        }
    }
}
