// Stand-in for Unity (not Unity): what Unity's serializer does for the scripts -- serialized fields
// are never null, and Instantiate copies them into a clone with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StandIn = typeof(Object).Assembly;

        /// <summary>Stand-in types keep all their state but what is [NonSerialized]; scripts keep
        /// public or [SerializeField] fields of a type that Unity serializes.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (t.Assembly == StandIn || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        yield return f;
                }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == StandIn && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericTypeDefinition
                   && !(t.Namespace ?? "").StartsWith("System");
        }

        static object NewInstance(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        internal static void FillNulls(object target, int depth = 0)
        {
            if (depth > 7 || target.GetType().Assembly == StandIn) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                object value = f.FieldType == typeof(string) ? ""
                    : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0)
                    : NewInstance(f.FieldType);
                if (!(value is string) && !(value is Array) && !(value is IList)) FillNulls(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        /// <summary>Copies a serialized value; references into the cloned hierarchy point at their counterparts.</summary>
        internal static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object counterpart) ? counterpart : o;
                case string _: return value;
                case Delegate _: return null;
                // Delegates come out null and UnityEvents as new empty ones, so a clone loses the
                // persistent listeners Unity's Instantiate keeps.
                case UnityEventBase e: return NewInstance(e.GetType());
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(Copy(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t.Assembly == StandIn && t.IsValueType) return value;
            object result = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : NewInstance(t);
            CopyFields(value, result, map);
            return result;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }
    }

    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) Serializer.CopyFields(c, pair.Value, map);
            clone.name = source.name + "(Clone)";

            // With a parent, the position and rotation arguments are ignored. Unity's Instantiate
            // with a parent still places the clone at them in world space.
            if (parent != null) clone.transform.SetParent(parent, false);
            else
            {
                World.Current.AddRoot(clone);
                clone.transform.SetPositionAndRotation(position ?? source.transform.position, rotation ?? source.transform.rotation);
            }
            if (clone.IsLive && clone.activeInHierarchy && parent == null) World.Current.Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            if (source.transform is RectTransform) go.AttachTransform(new RectTransform());
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
    }
}
