using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions.NodeSystem
{
    /// <summary>
    /// registry of the scene's nodes, one per type
    /// </summary>
    public static class NodesController
    {
        private static readonly List<NodeBase> nodes = new List<NodeBase>();

        public static NodesControllerStates State { get; private set; }

        internal static void Register(NodeBase node)
        {
            if (!nodes.Contains(node))
                nodes.Add(node);
        }

        internal static void Unregister(NodeBase node)
        {
            nodes.Remove(node);
        }

        public static T GetExistingNode<T>() where T : NodeBase
        {
            nodes.RemoveAll(n => !n);
            foreach (var node in nodes)
                if (node is T found)
                    return found;
            return null;
        }

        public static T GetExistingNodeOrCreateNew<T>() where T : NodeBase
        {
            var node = GetExistingNode<T>();
            if (node)
                return node;

            var nodeObject = new GameObject(typeof(T).Name);
            Object.DontDestroyOnLoad(nodeObject);
            return nodeObject.AddComponent<T>();
        }

        public static void SetStateAndCloseAllOptionalNodes(NodesControllerStates state)
        {
            State = state;
        }
    }
}
