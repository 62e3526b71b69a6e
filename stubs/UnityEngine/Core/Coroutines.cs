// Stand-in for the Unity engine's coroutine scheduler: steps IEnumerators started by MonoBehaviours, honouring yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();
        private static readonly object s_NextFrame = new object();
        private static readonly object s_EndOfFrame = new object();

        internal static bool InEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine continue failure: routine is null");
                return null;
            }
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c == null || c.m_Owner != owner) return;
            Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_Running.ToArray())
                if (c.m_Owner == (object)owner && c.m_Routine == routine) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var c in s_Running.ToArray())
                if (c.m_Owner == (object)owner && c.m_MethodName == methodName) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_Running.ToArray())
                if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Running.Remove(c);
        }

        // Resumes the coroutines whose wait is over: the end-of-frame ones when endOfFrame, the others otherwise.
        internal static void Resume(bool endOfFrame)
        {
            InEndOfFrame = endOfFrame;
            try
            {
                foreach (var c in s_Running.ToArray())
                {
                    if (c.m_Done) continue;
                    if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                    if ((c.m_Wait == s_EndOfFrame) != endOfFrame) continue;
                    if (Ready(c)) Step(c);
                }
            }
            finally
            {
                InEndOfFrame = false;
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForSeconds _:
                    return Time.frameCount > c.m_WaitFrame && Time.time >= c.m_WaitUntil;
                default:
                    if (c.m_Wait == s_EndOfFrame) return !(c.m_WaitFrame == Time.frameCount && c.m_WaitSetAtEndOfFrame);
                    return Time.frameCount > c.m_WaitFrame;
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                var top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                c.m_WaitFrame = Time.frameCount;
                c.m_WaitSetAtEndOfFrame = InEndOfFrame;
                switch (y)
                {
                    case null:
                        c.m_Wait = s_NextFrame;
                        return;
                    case WaitForSeconds w:
                        c.m_Wait = w;
                        c.m_WaitUntil = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_Wait = s_EndOfFrame;
                        return;
                    case Coroutine other:
                        c.m_Wait = other;
                        return;
                    case AsyncOperation op:
                        c.m_Wait = op.isDone ? s_NextFrame : op;
                        return;
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    default:
                        c.m_Wait = s_NextFrame;
                        return;
                }
            }
        }

        internal static void Clear() => s_Running.Clear();
    }
}
