using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions.NodeSystem
{
    /// <summary>
    /// a node waits until all its readiness flags are true, then initializes once and runs the actions queued meanwhile
    /// </summary>
    public abstract class NodeBase : MonoBehaviour
    {
        private readonly List<Action> afterInitialization = new List<Action>();

        public bool IsInitialized { get; private set; }

        protected abstract bool[] EverythingIsReadyForInit();

        protected abstract void Initialize();

        protected virtual void Awake()
        {
            NodesController.Register(this);
            StartCoroutine(WaitUntilReadyAndInitialize());
        }

        protected virtual void OnDestroy()
        {
            NodesController.Unregister(this);
        }

        protected void ExecuteAfterInitialization(Action action)
        {
            if (IsInitialized)
                action();
            else
                afterInitialization.Add(action);
        }

        private IEnumerator WaitUntilReadyAndInitialize()
        {
            while (!IsReady())
                yield return null;

            Initialize();
            IsInitialized = true;

            var queued = afterInitialization.ToArray();
            afterInitialization.Clear();
            foreach (var action in queued)
                action();
        }

        private bool IsReady()
        {
            foreach (var flag in EverythingIsReadyForInit())
                if (!flag)
                    return false;
            return true;
        }
    }
}
