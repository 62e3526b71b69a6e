/*
 * Fades the CanvasGroup on this object in or out and runs completion callbacks when a fade ends.
 * Show, ShowButNoInteraction, Hide and SetInteractable only set target flags and mark a change in
 * progress. Update then moves alpha toward 1 or 0, runs and clears the matching callback chain on
 * arrival, and sets input handling from alpha and IsInteractable. Starting one direction runs the
 * callbacks still pending from the opposite direction at once.
 */
using System;
using IxvoNo.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Common {
    public class ShowHideController : MonoBehaviour {
        /// <summary>
        /// Callback chains collected from Show and Hide calls. Each chain runs once and is then
        /// replaced with an empty delegate, either when its fade finishes or when the opposite call
        /// cuts it short.
        /// </summary>
        private Action onShow = () => { };
        private Action onHide = () => { };

        private CanvasGroup _canvasGroup;
        private bool showHideInProgress;

        public bool IsShown { get; private set; }
        public bool IsInteractable { get; private set; }

        /// <summary>
        /// Finds the CanvasGroup on first use and adds one if the object has none, then caches it.
        /// </summary>
        private CanvasGroup canvasGroup {
            get {
                if (!_canvasGroup) {
                    _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                    
                }
                if (!_canvasGroup) {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }

        public void ShowButNoInteraction(Action onComplete = null, bool instant = false) {
            IsInteractable = false;
            ShowInternal(onComplete, instant);
        }

        public void Show(Action onComplete = null, bool instant = false) {
            IsInteractable = true;
            ShowInternal(onComplete, instant);
        }

        private void ShowInternal(Action onComplete, bool instant) {
            IsShown = true;
            showHideInProgress = true;

            if (onComplete != null) {
                onShow += onComplete;
            }

            if (instant) {
                if (canvasGroup) {
                    canvasGroup.alpha = 1;
                }
            }

            // A pending hide is cut short here: its callbacks run now, before the fade-in, and are
            // dropped so they cannot fire again when alpha later reaches 1.
            onHide();
            onHide = () => { };
        }

        public void SetInteractable(bool interactable) {
            IsInteractable = interactable;
            // Marking progress makes Update reapply the interactable and raycast flags, even when
            // alpha is already at its target.
            showHideInProgress = true;
        }

        public void Hide(Action onComplete = null, bool instant = false) {
            IsShown = false;
            showHideInProgress = true;

            if (onComplete != null) {
                onHide += onComplete;
            }
            if (instant) {
                if (canvasGroup) {
                    canvasGroup.alpha = 0;
                }
            }

            onShow();
            onShow = () => { };
        }

        private void Update() {
            if (showHideInProgress && canvasGroup) {
                float needToShow = IsShown ? 1f : 0f;
                float current = canvasGroup.alpha;

                // On arrival the callbacks for the current direction run once and per-frame work
                // stops until the next Show, Hide or SetInteractable.
                if (Mathf.Approximately(current, needToShow)) {
                    if (IsShown) {
                        onShow();
                        onShow = () => { };
                    } else {
                        onHide();
                        onHide = () => { };
                    }
                    showHideInProgress = false;
                } else {
                    // Step size is one full fade per ShowHideAnimationTime seconds. For example,
                    // with 0.5 s at 60 fps each frame moves alpha by 2 × 0.0167 ≈ 0.033, so 0 to 1
                    // takes about 30 frames.
                    current = Mathf.MoveTowards(current, needToShow, (1f / Defaults.ShowHideAnimationTime) * Time.deltaTime);
                    canvasGroup.alpha = current;
                }

                // Below alpha 0.01 the group neither takes input nor blocks raycasts, whatever
                // IsInteractable says.
                canvasGroup.interactable = current > 0.01f && IsInteractable;
                canvasGroup.blocksRaycasts = current > 0.01f && IsInteractable;
            }
        }
    }
}
