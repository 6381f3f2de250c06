// Stand-in for UnityEngine's Object, Component, Behaviour, GameObject and the scripting attributes
// (plain: written from the game's callers, no engine behind it but the frame loop in CoreLoop.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName ?? ""; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        /// <summary>Called once when the object is destroyed; stand-ins override it to stop their work.</summary>
        protected internal virtual void OnStandInDestroy() { }

        public static void Destroy(Object obj, float t = 0f) => StandIn.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => StandIn.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object in a hierarchy moves its whole root hierarchy out of the loaded scene
            // here, while Unity applies DontDestroyOnLoad only to root GameObjects and logs a
            // warning for others.
            if (go != null) go.transform.root.gameObject.MoveToScene(StandIn.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Cloner.Clone(original, null, false, (position, rotation));

        /// <summary>
        /// Only the components of live, active GameObjects are searched, so asking for GameObject
        /// itself gives an empty array here, whereas Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => StandIn.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name ?? base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal void SetEnabledRaw(bool value) => enabledValue = value;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                (this as MonoBehaviour)?.EnabledChanged();
            }
        }
        public bool isActiveAndEnabled => enabledValue && owner != null && owner.activeInHierarchy;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool activeSelfValue = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Attach(rect ? new RectTransform() : new Transform());
            sceneHandle = StandIn.ActiveSceneHandle;
            StandIn.Register(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            var before = StandIn.Hierarchy(this).Where(g => g.activeInHierarchy).ToList();
            activeSelfValue = value;
            if (value) StandIn.WakeAll(StandIn.Hierarchy(this).Where(g => g.activeInHierarchy));
            else foreach (GameObject g in before) StandIn.Deactivated(g);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            if (c is Transform t) { transform = t; components.Insert(0, c); }
            else components.Add(c);
        }

        internal void SetActiveRaw(bool value) => activeSelfValue = value;
        internal void MoveToScene(int handle) { foreach (GameObject g in StandIn.Hierarchy(this)) g.sceneHandle = handle; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (transform is RectTransform existing) return existing;
                var rect = new RectTransform();
                rect.TakeOver(transform);
                components.Remove(transform);
                transform.owner = null;
                Attach(rect);
                return rect;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(c);
            Attach(c);
            if (activeInHierarchy) StandIn.Wake(c);
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => StandIn.Hierarchy(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components) if (c is T found) return found;
            return default;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => StandIn.CreateAsset<T>(null);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Header, Tooltip, Min, Range and ContextMenu drop their constructor arguments here, as
    /// FormerlySerializedAs does below, whereas Unity's versions keep them in public fields or
    /// properties for the editor and serializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { this.order = order; } public int order { get; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// Holds runtime listeners only and has no RemoveListener or RemoveAllListeners, unlike Unity's
    /// UnityEvent.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1>
    {
        readonly List<Action<T0, T1>> listeners = new List<Action<T0, T1>>();
        public void AddListener(Action<T0, T1> call) => listeners.Add(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in listeners.ToArray()) l(arg0, arg1); }
    }
}
