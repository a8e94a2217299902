// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// Objects, game objects, components and the transform hierarchy, called the way Unity calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static readonly Dictionary<int, Object> Live = new Dictionary<int, Object>();
        readonly int id;
        internal bool destroyed;
        internal bool dying;
        [SerializeField] string m_Name = string.Empty;

        public Object()
        {
            id = ++nextId;
            Live[id] = this;
        }

        public virtual string name { get => m_Name; set => m_Name = value; }

        public int GetInstanceID() => id;

        /// <summary>
        /// The live object with that instance id, or null.
        /// </summary>
        internal static Object FindById(int instanceId) => Live.TryGetValue(instanceId, out var o) && !o.destroyed ? o : null;

        static bool IsNull(Object o) => o is null || o.destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its root here, while Unity keeps only root objects, or
            // components on them, across loads and warns for any other.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Engine.Clone(go, parent);
            if (original is Component c)
            {
                GameObject copy = Engine.Clone(c.gameObject, parent);
                return (T)(Object)copy.GetComponents<Component>()[Array.IndexOf(c.gameObject.GetComponents<Component>(), c)];
            }
            // Other objects, such as materials or scriptable objects, are rejected here, while
            // Unity's Instantiate copies any Object.
            throw new ArgumentException("Only game objects and components can be instantiated here.");
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool active = true;

        /// <summary>
        /// typeof(RectTransform) among the components gives the object a RectTransform, as in Unity.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.roots.Add(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !dying && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.FillSerialized(c, 0);
            Engine.Added(c);
            return c;
        }

        public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => GetComponent(typeof(T)) is T t ? t : default;
        public T[] GetComponents<T>() => components.FindAll(c => c is T && !c.destroyed).ConvertAll(c => (T)(object)c).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// This object's components first, then its children's, depth first in sibling order.
        /// </summary>
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Engine.Walk(this, go => includeInactive || go.activeInHierarchy,
                go => found.AddRange(go.components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed)));
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken;
        internal bool running;
        internal bool started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !dying && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine at once up to its first yield; the frame loop resumes it.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Makes the asset as loading does: serialized fields filled, then Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // The instance is named after its type in this stub, while Unity gives a newly created
            // instance an empty name.
            so.name = typeof(T).Name;
            Engine.FillSerialized(so, 0);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        /// <summary>
        /// The world position follows the parents' positions (their rotation and scale are left out).
        /// </summary>
        public Vector3 position
        {
            get => parentTransform is null ? m_LocalPosition : parentTransform.position + m_LocalPosition;
            set => m_LocalPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform parent) => this == parent || (parentTransform is not null && parentTransform.IsChildOf(parent));

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent is not null && newParent.destroyed) newParent = null;
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (parentTransform is null) Engine.roots.Remove(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent is null) Engine.roots.Add(gameObject);
            else newParent.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.ActiveChanged(gameObject, was);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = parentTransform?.children;
            // A root object keeps its place here, while Unity also reorders root objects among the
            // scene's roots.
            if (siblings == null) return;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }
}
