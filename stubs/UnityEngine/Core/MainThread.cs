// Stand-in for the Unity engine's main-thread dispatch: work posted from other threads (finished web requests) runs at the start of the next frame.
using System;
using System.Collections.Concurrent;

namespace UnityEngine
{
    internal static class MainThread
    {
        private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();

        internal static void Post(Action action) => s_Queue.Enqueue(action);

        internal static void RunPending()
        {
            while (s_Queue.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
