/*
 * Fades an alpha value by handing getter and setter delegates, for a Graphic's color alpha or a
 * CanvasGroup's alpha, to a single coroutine. The coroutine interpolates linearly each frame and
 * then sets the exact target. The returned promise resolves when the fade ends; it resolves early
 * if the target is destroyed midway, and at once if the target is already gone. A null fromValue
 * starts the fade from the current alpha.
 */
using System;
using System.Collections;
using IxvoNo.Common.Promises;
using IxvoNo.RootInterfaces;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.ValueAnimator
{
    /// <summary>
    /// fades the alpha of a graphic or a canvas group over a time; resolved at the end, or at once when the target is gone
    /// </summary>
    public class ValueAnimator : MonoBehaviour, IValueAnimator
    {
        public IPromise AnimateAlpha(Graphic graphicComponent, float? fromValue, float targetValue, float transitionTime)
        {
            return Animate(graphicComponent, () => graphicComponent.color.a, alpha =>
            {
                var color = graphicComponent.color;
                color.a = alpha;
                graphicComponent.color = color;
            }, fromValue, targetValue, transitionTime);
        }

        public IPromise AnimateAlpha(CanvasGroup canvasGroup, float? fromValue, float targetValue, float transitionTime)
        {
            return Animate(canvasGroup, () => canvasGroup.alpha, alpha => canvasGroup.alpha = alpha, fromValue, targetValue, transitionTime);
        }

        private IPromise Animate(UnityEngine.Object target, Func<float> get, Action<float> set, float? fromValue, float targetValue, float transitionTime)
        {
            var deferred = new Deferred();
            if (!target)
                return deferred.Resolve();
            StartCoroutine(Run(target, get, set, fromValue ?? get(), targetValue, transitionTime, deferred));
            return deferred;
        }

        private IEnumerator Run(UnityEngine.Object target, Func<float> get, Action<float> set, float from, float to, float time, Deferred deferred)
        {
            // Example: a fade from 0 to 1 over 0.5 s with 0.1 s frames sets about 0, 0.2, 0.4, 0.6
            // and 0.8 before the final 1. A time of zero or less skips the loop and goes straight
            // to the target.
            for (float passed = 0f; passed < time && target; passed += Time.deltaTime)
            {
                set(Mathf.Lerp(from, to, passed / time));
                yield return null;
            }
            // The end value is set only if the target still exists, but the promise is resolved
            // either way.
            if (target)
                set(to);
            deferred.Resolve();
        }
    }
}
