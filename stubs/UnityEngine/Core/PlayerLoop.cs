// Stand-in for the Unity engine's player loop: one call runs one frame (Start, Update, coroutines, LateUpdate, end-of-frame coroutines, pending Destroys).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static bool IsQuitting { get; private set; }

        // Set by Application.Quit; the host stops its loop when it is true.
        public static bool QuitRequested { get; internal set; }

        // Engine parts that are not scripts (video players) tick here after Update.
        internal static event System.Action EngineUpdate;

        public static void RunFrame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            MainThread.RunPending();

            RunStarts();
            foreach (var mb in Lifecycle.Behaviours())
                if (Runs(mb) && mb.m_Started) Lifecycle.Call(mb, "Update");
            EngineUpdate?.Invoke();
            Coroutines.Resume(false);

            RunStarts();
            foreach (var mb in Lifecycle.Behaviours())
                if (Runs(mb) && mb.m_Started) Lifecycle.Call(mb, "LateUpdate");

            Coroutines.Resume(true);
            Lifecycle.ProcessPendingDestroys();
            Input.EndFrame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        // Runs frames until the condition holds or maxFrames have run; returns whether it holds.
        public static bool RunUntil(System.Func<bool> condition, int maxFrames = 1000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        // Sends OnApplicationQuit, then destroys every object (OnDisable, OnDestroy), as Unity does when the player exits.
        public static void Shutdown()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var mb in Lifecycle.Behaviours()) Lifecycle.Call(mb, "OnApplicationQuit");
            foreach (var go in Lifecycle.RootGameObjects()) Lifecycle.DestroyNow(go);
        }

        // Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active script.
        public static void SendPause(bool paused)
        {
            foreach (var mb in Lifecycle.Behaviours())
            {
                Lifecycle.Call(mb, "OnApplicationPause", paused, true);
                Lifecycle.Call(mb, "OnApplicationFocus", !paused, true);
            }
        }

        private static bool Runs(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.gameObject.activeInHierarchy;

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = new List<MonoBehaviour>();
                foreach (var mb in Lifecycle.Behaviours())
                    if (Runs(mb) && !mb.m_Started) pending.Add(mb);
                if (pending.Count == 0) return;
                foreach (var mb in pending)
                    if (Runs(mb) && !mb.m_Started) Lifecycle.CallStart(mb);
            }
        }
    }
}
