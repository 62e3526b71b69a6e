// Stand-in for the Unity engine's serialization rules: which fields Unity saves (public or [SerializeField], of a serializable type), used by Instantiate and JsonUtility.
#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity reads
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields of a type, base classes first, down to (not including) UnityEngine.Object.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                var names = new HashSet<string>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(f) && names.Add(f.Name)) list.Add(f);
                var result = list.ToArray();
                s_Fields[type] = result;
                return result;
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            if (f.Name.Contains("k__BackingField") && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        private static bool IsElementType(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
            return IsSerializableType(t);
        }

        // As Unity's serializer does for a new component: a serialized field of a [Serializable] class is never null.
        internal static void FillNullSerializableClassFields(object target, int depth = 0)
        {
            // Recursion stops once depth passes 7: the target's own fields are filled at depth 0,
            // and a class created at depth 8 keeps its null fields. That is a shallower cut-off
            // than Unity's serialization depth limit of 10.
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                if (t.IsValueType || t.IsArray || t.IsGenericType || typeof(Object).IsAssignableFrom(t) || !IsSerializableClass(t) || f.GetValue(target) != null) continue;
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                var value = Activator.CreateInstance(t, true);
                FillNullSerializableClassFields(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        // A [Serializable] class or struct of the program (or a Unity struct), not a framework collection or a delegate.
        internal static bool IsSerializableClass(Type t)
        {
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || t.IsPointer) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }
    }
}
