// Stand-in for the Unity engine's Instantiate: deep copy of a GameObject hierarchy and its components' serialized fields, with references into the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        internal static Object Clone(Object original, Transform parent, Vector3 position, Quaternion rotation)
        {
            return Clone(original, parent, true, position, rotation);
        }

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, worldStays, position, rotation, out _);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldStays, position, rotation, out var map);
                    return map[c];
                case ScriptableObject so:
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    copy.name = so.name + "(Clone)";
                    CopyFields(so, copy, new Dictionary<Object, Object> { { so, copy } });
                    Lifecycle.Call(copy, "Awake");
                    Lifecycle.Call(copy, "OnEnable");
                    return copy;
                }
                default:
                {
                    var copy = original.CloneAsset();
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var root = CreateObjects(source, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            root.name = source.name + "(Clone)";

            var t = root.transform;
            if (position.HasValue)
            {
                if (!(parent is null)) t.AttachRaw(parent);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (!(parent is null))
            {
                if (worldStays)
                {
                    var srcT = source.transform;
                    Vector3 pos = srcT.position;
                    Quaternion rot = srcT.rotation;
                    t.AttachRaw(parent);
                    t.position = pos;
                    t.rotation = rot;
                }
                else t.AttachRaw(parent);
            }
            t.OnParentChanged(worldStays);
            Lifecycle.ActivateNew(root);
            return root;
        }

        private static GameObject CreateObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType(), source.activeSelf)
            {
                layer = source.layer,
                tag = source.tag,
                hideFlags = source.hideFlags
            };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.m_Children)
            {
                var childCopy = CreateObjects(child.gameObject, map);
                childCopy.transform.AttachRaw(go.transform);
            }
            return go;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializationRules.Fields(source.GetType()))
            {
                if (source is Transform && (f.Name == "m_Parent" || f.Name == "m_Children")) continue;
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                var elementType = type.GetElementType();
                var copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), elementType, map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(CopyValue(item, elementType, map, depth + 1));
                return copy;
            }
            if (type.IsValueType && (type.Assembly == typeof(Object).Assembly || !SerializationRules.IsSerializableClass(type))) return value;
            object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, result, map, depth + 1);
            return result;
        }
    }
}
