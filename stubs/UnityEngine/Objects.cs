/*
 * Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Behaviour,
 * MonoBehaviour and Transform, with Instantiate, Destroy, the component lookups and the messages
 * (OnEnable, OnDisable, Update, LateUpdate) the engine sends to behaviours, sent by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        static bool IsNull(Object o) => o is null || o.destroyed;
        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => IsNull(a) && IsNull(b) || ReferenceEquals(a, b) && !IsNull(a);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.active).SelectMany(g => g.comps).OfType<T>().ToArray();

        /// <summary>
        /// Destruction is immediate here, so the object compares equal to null at once. Unity
        /// defers it to the end of the frame and also sends OnDestroy, which this stub does not
        /// send.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (IsNull(o))
                return;
            if (o is GameObject g)
            {
                foreach (var b in g.GetComponentsInChildren<Behaviour>())
                    if (b.enabled) Send(b, "OnDisable");
                foreach (var t in g.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.destroyed = true;
                    GameObject.All.Remove(t.gameObject);
                    t.gameObject.comps.ForEach(c => c.destroyed = true);
                }
                g.transform.parent = null;
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.enabled && c.gameObject.active) Send(b, "OnDisable");
                c.gameObject.comps.Remove(c);
                c.destroyed = true;
            }
        }

        /// <summary>
        /// A deep copy of the hierarchy: every reference to an object inside it points to the copy,
        /// plain class fields, lists and arrays are copied; the copy has no parent and keeps the
        /// source's world pose.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var t in original.GetComponentsInChildren<Transform>(true))
            {
                map[t.gameObject] = RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
                foreach (var c in t.gameObject.comps)
                    map[c] = RuntimeHelpers.GetUninitializedObject(c.GetType());
            }
            foreach (var pair in map.ToArray())
                CopyFields(pair.Key, pair.Value, map);
            var copy = (GameObject)map[original];
            copy.transform.parentField = null;
            copy.transform.localPosition = original.transform.position;
            copy.transform.localRotation = original.transform.rotation;
            copy.transform.localScale = original.transform.lossyScale;
            // Unlike Unity's Instantiate, the copies get no Awake or OnEnable. They also keep the
            // source's names, whereas Unity adds (Clone) to the root's name.
            GameObject.All.AddRange(map.Values.OfType<GameObject>());
            return copy;
        }

        /// <summary>
        /// This copies every instance field, private and non-serialized ones included, whereas
        /// Unity's Instantiate copies only serialized data.
        /// </summary>
        static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var t = source.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(target, Copy(f.GetValue(source), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null)
                return null;
            if (map.TryGetValue(v, out var mapped))
                return mapped;
            var type = v.GetType();
            // Objects outside the hierarchy (meshes, materials, other scene objects) are shared.
            if (v is Object || type.IsPrimitive || type.IsEnum || v is string || v is Delegate || v is Type)
                return v;
            if (v is Array a)
            {
                var ac = (Array)a.Clone();
                map[v] = ac;
                for (int i = 0; i < a.Length; i++)
                    ac.SetValue(Copy(a.GetValue(i), map), i);
                return ac;
            }
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
                map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        internal static void Send(Behaviour b, string message)
        {
            for (var t = b.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal List<Component> comps = new();
        bool activeSelf = true;

        public Transform transform { get; private set; }
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            comps.Add(transform);
            All.Add(this);
        }

        public bool active => activeSelf && (transform.parent is null || transform.parent.gameObject.active);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            if (!value) Broadcast("OnDisable");
            activeSelf = value;
            if (value) Broadcast("OnEnable");
        }

        void Broadcast(string message)
        {
            foreach (var b in GetComponentsInChildren<Behaviour>())
                if (b.enabled) Send(b, message);
        }

        public T AddComponent<T>() where T : Component
        {
            var ctor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            var c = (T)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(typeof(T)));
            c.gameObject = this;
            comps.Add(c);
            // Only OnEnable is sent; on an active object, Unity's AddComponent calls Awake first.
            if (active && c is Behaviour b && b.enabled) Send(b, "OnEnable");
            return c;
        }

        IEnumerable<Component> InChildren(bool includeInactive)
        {
            if (!includeInactive && !active)
                return Enumerable.Empty<Component>();
            return comps.Concat(transform.children.ToArray().SelectMany(t => t.gameObject.InChildren(includeInactive)));
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => InChildren(false).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(includeInactive).OfType<T>().ToArray();
        public Component[] GetComponentsInChildren(Il2CppSystem.Type type) => InChildren(false).Where(type.SystemType.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (gameObject.active) Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) { }
    }

    public enum Space { Self }

    public class Transform : Component
    {
        internal Transform parentField;
        internal List<Transform> children = new();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting the parent keeps the world position and rotation, as the engine does.
        /// </summary>
        public Transform parent
        {
            get => parentField;
            set
            {
                // Only position and rotation are kept. When setting the parent, Unity also adjusts
                // the local scale so that the world scale stays the same.
                var (p, r) = (position, rotation);
                parentField?.children.Remove(this);
                parentField = value;
                value?.children.Add(this);
                (position, rotation) = (p, r);
            }
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent is null) { localPosition = value; return; }
                var s = parent.lossyScale;
                var l = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
            }
        }

        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public void Rotate(Vector3 axis, float angle, Space relativeTo) => rotation = rotation * Quaternion.AngleAxis(angle, axis);
    }

    /// <summary>
    /// The engine's player loop for one frame: Update, then LateUpdate, on every enabled behaviour
    /// of every active object.
    /// </summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// No Start is sent before a behaviour's first Update, unlike Unity.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var b in GameObject.All.ToArray().SelectMany(g => g.comps.OfType<Behaviour>()).ToArray())
                    if (b.enabled && !b.destroyed && b.gameObject.active)
                        Object.Send(b, message);
        }
    }
}
