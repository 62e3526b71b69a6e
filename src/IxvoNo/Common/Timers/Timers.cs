/*
 * Turns waiting into promises. Each public method builds an iterator that ends after a delay,
 * after one frame, or once a condition first returns true. Run starts that iterator as a coroutine
 * on one hidden component that survives scene loads, and resolves a Deferred when the iterator
 * finishes. When an owner is passed, the promise is resolved only if that Unity object still
 * exists at the end; otherwise it stays pending. No path in this class rejects a promise.
 */
using System;
using System.Collections;
using IxvoNo.Common.Promises;
using UnityEngine;

namespace IxvoNo.Common.Timers
{
    /// <summary>
    /// promises resolved by the player loop: after a time, after a frame, or once a condition holds
    /// </summary>
    public class Timers : MonoBehaviour
    {
        /// <summary>
        /// Created lazily by the Instance getter and reused by every later call.
        /// </summary>
        private static Timers instance;

        private static Timers Instance
        {
            get
            {
                // Unity's overloaded null check is also true when the component was destroyed, so
                // a fresh holder object and component are made in that case.
                if (instance == null)
                {
                    var go = new GameObject(nameof(Timers));
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Timers>();
                }
                return instance;
            }
        }

        /// <summary>
        /// resolved after the given scaled time; never resolved if the owner is destroyed meanwhile
        /// </summary>
        public static IPromise Wait(float seconds, UnityEngine.Object owner = null) =>
            Run(WaitRoutine(() => Time.time, seconds), owner);

        /// <summary>
        /// Works like Wait but reads Time.unscaledTime, so a changed Time.timeScale does not
        /// stretch or shrink the delay.
        /// </summary>
        public static IPromise WaitUnscaled(float seconds, UnityEngine.Object owner = null) =>
            Run(WaitRoutine(() => Time.unscaledTime, seconds), owner);

        public static IPromise WaitOneFrame() => Run(WaitFrameRoutine(), null);

        /// <summary>
        /// The condition is polled once per frame, and it is first checked as soon as the coroutine
        /// starts.
        /// </summary>
        public static IPromise WaitForTrue(Func<bool> condition) => Run(WaitForTrueRoutine(condition), null);

        private static IPromise Run(IEnumerator routine, UnityEngine.Object owner)
        {
            var result = new Deferred();
            // ReferenceEquals tells "no owner passed" apart from "owner passed". Unity's bool test
            // on the next check then separates a live owner from a destroyed one.
            bool hasOwner = !ReferenceEquals(owner, null);
            Instance.StartCoroutine(Complete(routine, () =>
            {
                if (!hasOwner || owner)
                    result.Resolve();
            }));
            return result;
        }

        private static IEnumerator Complete(IEnumerator routine, Action done)
        {
            // Yielding the inner iterator makes the coroutine wait until that iterator finishes
            // before done runs.
            yield return routine;
            done();
        }

        private static IEnumerator WaitRoutine(Func<float> clock, float seconds)
        {
            // The end time is fixed once from the clock. For example, a clock at 10.0 with seconds
            // 2 gives an end of 12, and the loop yields each frame until the clock reaches 12.
            // With zero or negative seconds the loop ends without yielding.
            float end = clock() + seconds;
            while (clock() < end)
                yield return null;
        }

        private static IEnumerator WaitFrameRoutine()
        {
            yield return null;
        }

        private static IEnumerator WaitForTrueRoutine(Func<bool> condition)
        {
            while (!condition())
                yield return null;
        }
    }
}
