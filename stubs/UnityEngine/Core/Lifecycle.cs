// Stand-in for the Unity engine's native object lifecycle: registry of live objects, Awake/OnEnable/OnDisable/OnDestroy dispatch, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly HashSet<GameObject> s_DontDestroy = new HashSet<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        #region Registry

        internal static void Register(GameObject go) => s_GameObjects.Add(go);
        internal static void Register(ScriptableObject so) => s_ScriptableObjects.Add(so);

        internal static GameObject[] AllGameObjects() => s_GameObjects.ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in s_ScriptableObjects.ToArray())
                    if (type.IsInstanceOfType(so) && so.IsAlive) yield return so;
                yield break;
            }
            foreach (var go in s_GameObjects.ToArray())
            {
                if (!go.IsAlive || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                }
            }
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in s_GameObjects.ToArray())
            {
                if (!go.IsAlive || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                    if (c is MonoBehaviour mb && !c.m_Destroyed) list.Add(mb);
            }
            return list;
        }

        internal static GameObject[] RootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in s_GameObjects)
                if (go.IsAlive && go.m_Transform.m_Parent is null) list.Add(go);
            return list.ToArray();
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            go.transform.SetParent(null, true);
            s_DontDestroy.Add(go);
        }

        internal static bool IsDontDestroyOnLoad(GameObject go) => s_DontDestroy.Contains(go);

        #endregion

        #region Messages

        // The message method: parameterless, or with one parameter for the messages that take one (OnApplicationPause(bool), SendMessage with a value).
        internal static MethodInfo FindMethod(Type type, string name, bool oneParameter = false)
        {
            var key = (type, oneParameter ? name + "/1" : name);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name != name || candidate.IsGenericMethodDefinition || candidate.IsAbstract) continue;
                    int count = candidate.GetParameters().Length;
                    if (count == 0 || (oneParameter && count == 1 && m == null)) m = candidate;
                    if (count == 0 && !oneParameter) break;
                }
                if (m != null) break;
            }
            s_Methods[key] = m;
            return m;
        }

        // Calls a lifecycle message; an exception is logged and the frame goes on, as in Unity.
        internal static object Call(Object target, string name, object arg = null, bool oneParameter = false)
        {
            var m = FindMethod(target.GetType(), name, oneParameter);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        internal static bool CallMessage(MonoBehaviour target, string name, object arg)
        {
            if (FindMethod(target.GetType(), name, true) == null) return false;
            Call(target, name, arg, true);
            return true;
        }

        internal static void CallStart(MonoBehaviour mb)
        {
            mb.m_Started = true;
            if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
        }

        #endregion

        #region Activation

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Destroyed || !mb.enabled || mb.m_OnEnableCalled || !mb.gameObject.activeInHierarchy) return;
            mb.m_OnEnableCalled = true;
            Call(mb, "OnEnable");
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        // Runs a change to activeSelf or the parent, then sends Awake/OnEnable or OnDisable where activeInHierarchy changed.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var subtree = new List<GameObject>();
            Collect(root, subtree);
            var before = new bool[subtree.Count];
            for (int i = 0; i < subtree.Count; i++) before[i] = subtree[i].activeInHierarchy;
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                var go = subtree[i];
                if (go.m_Destroyed) continue;
                bool after = go.activeInHierarchy;
                if (after == before[i]) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || c.m_Destroyed) continue;
                    if (after) AwakeAndEnable(mb);
                    else
                    {
                        Disable(mb);
                        Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.m_Transform.m_Children.ToArray()) Collect(child.m_GameObject, list);
        }

        // Awake/OnEnable for a freshly cloned hierarchy.
        internal static void ActivateNew(GameObject root)
        {
            var subtree = new List<GameObject>();
            Collect(root, subtree);
            foreach (var go in subtree)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !c.m_Destroyed) AwakeAndEnable(mb);
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj.m_Destroyed) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, delay <= 0f ? float.NegativeInfinity : Time.time + delay));
        }

        internal static void ProcessPendingDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                if (s_PendingDestroy[i].Value > Time.time) continue;
                due.Add(s_PendingDestroy[i].Key);
                s_PendingDestroy.RemoveAt(i--);
            }
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        Coroutines.StopAll(mb);
                        if (mb.m_Awoken) Call(mb, "OnDestroy");
                    }
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnDestroyedAsset();
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            var subtree = new List<GameObject>();
            Collect(root, subtree);
            foreach (var go in subtree)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !c.m_Destroyed)
                    {
                        Disable(mb);
                        Coroutines.StopAll(mb);
                    }
            foreach (var go in subtree)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !c.m_Destroyed && mb.m_Awoken)
                        Call(mb, "OnDestroy");
            root.m_Transform.DetachRaw();
            foreach (var go in subtree)
            {
                foreach (var c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                s_GameObjects.Remove(go);
                s_DontDestroy.Remove(go);
            }
        }

        #endregion
    }
}
