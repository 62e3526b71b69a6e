/*
 * Animates the alpha of a Graphic or CanvasGroup towards a target over a given time, returning a
 * promise; the start value may be null.
 */
using IxvoNo.Common.Promises;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.RootInterfaces
{
	public interface IValueAnimator
	{
        IPromise AnimateAlpha(Graphic graphicComponent, float? fromValue, float targetValue, float transitionTime);
        IPromise AnimateAlpha(CanvasGroup canvasGroup, float? fromValue, float targetValue, float transitionTime);
    }
}
