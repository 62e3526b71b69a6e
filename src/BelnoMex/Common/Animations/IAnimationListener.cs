/*
 * Declares the two animation events and the callback interface through which a listener receives
 * them.
 */
using UnityEngine;

namespace BelnoMex.Common.Animations
{
    public enum AnimationEventTypes
    {
        OnShown, OnHidden
    }

    public interface IAnimationListener
    {
        void OnAnimationEvent(AnimationEventTypes animationEventType);
    }
}
