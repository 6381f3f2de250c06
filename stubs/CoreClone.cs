// Stand-in for Unity's serializer as the game meets it: default values for serialized fields, and
// Instantiate's deep copy of a hierarchy with references into it pointed at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Serializer
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Serializer).Assembly;

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        /// <summary>The fields Unity would serialize (all fields for the engine's own components).</summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (t.Assembly == engine || IsSerialized(f)) yield return f;
        }

        static bool IsSerialized(FieldInfo f)
            => !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
               && CanSerialize(f.FieldType);

        static bool CanSerialize(Type t)
        {
            // Unity skips jagged and multidimensional arrays and lists nested in lists or arrays,
            // but this check accepts any array or list whose element type passes, so such fields
            // count as serialized here.
            if (t.IsArray) return CanSerialize(t.GetElementType());
            if (IsList(t)) return CanSerialize(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType) return t.Assembly == engine || t.IsSerializable;
            return IsSerializableClass(t);
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
               && !typeof(Delegate).IsAssignableFrom(t) && (!t.IsGenericType || t.Assembly == engine);

        /// <summary>Leaves no serialized string, array, list or serializable-class field null.</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == engine || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsSerializableClass(t))
                {
                    object value = New(t);
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        internal static object Copy(object value, Dictionary<Object, Object> map, int depth = 0)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out Object clone) ? clone : o;
                case string _: return value;
                case Delegate _: return value;
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return copy;
            }
            Type t = value.GetType();
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Copy(item, map, depth));
                return list;
            }
            // A struct is returned as it is, so in this stub a reference inside a serializable
            // struct to an object of the cloned hierarchy keeps pointing at the original, whereas
            // Unity's Instantiate points such references at the clones as it does for other
            // serialized fields.
            if (t.IsValueType || depth > 10 || !IsSerializableClass(t)) return value;
            object result = New(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }
    }

    static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject)
            {
                var asset = (T)Activator.CreateInstance(original.GetType(), true);
                Serializer.CopyFields(original, asset, null);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root;
            StandIn.suspendWake++;
            try
            {
                root = CloneObject(source, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    Serializer.CopyFields(from, to, map);
                    if (from is Behaviour b) ((Behaviour)to).SetEnabledRaw(b.enabled);
                }
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (pose.HasValue) { root.transform.position = pose.Value.position; root.transform.rotation = pose.Value.rotation; }
            }
            finally { StandIn.suspendWake--; }
            if (root.activeInHierarchy) StandIn.WakeAll(StandIn.Hierarchy(root).Where(g => g.activeInHierarchy).ToList());
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.SetActiveRaw(source.activeSelf);
            go.tag = source.tag;
            go.layer = source.layer;
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map, pairs);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
