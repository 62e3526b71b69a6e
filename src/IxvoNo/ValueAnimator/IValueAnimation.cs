/*
 * A steppable animation: Play advances it by a time delta, and it can be finalized or broken,
 * checked for overlap and awaited.
 */
using IxvoNo.Common.Promises;

namespace IxvoNo.ValueAnimator
{
    public interface IValueAnimation
    {
        void Play(float deltaTime);
        bool EndReached { get; }
        void FinalizeAnimation();
        void BreakAnimation();
        bool IntersectsWith(IValueAnimation other);
        IPromise GetPromise();
    }
}
