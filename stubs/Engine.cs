// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// The host's side of it: building a scene, the frame loop, script calls, coroutines, destroys and copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        enum Phase { Idle, Start, Fixed, Update, EndOfFrame, Destroy }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static bool building;
        static Phase phase;
        static double fixedTime;
        static int pendingScene = -1;

        /// <summary>
        /// The host's scenes by build index: each builds its objects in code.
        /// </summary>
        public static readonly List<Action> Scenes = new List<Action>();

        /// <summary>
        /// Destroys every object, scene and pending call without calling scripts, and restarts time.
        /// </summary>
        public static void Reset()
        {
            foreach (Object o in Object.Live.Values.ToList()) o.destroyed = true;
            Object.Live.Clear();
            roots.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            destroys.Clear();
            Scenes.Clear();
            pendingScene = -1;
            phase = Phase.Idle;
            fixedTime = 0;
            Time.Reset();
            Input.Reset();
        }

        /// <summary>
        /// Builds objects as a scene load does: scripts wake only after the whole build, Awake then
        /// OnEnable for each, ordered by DefaultExecutionOrder; Start comes before the next Update.
        /// </summary>
        public static void Build(Action build)
        {
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (Behaviour b in Scripts().Where(b => !b.awoken)) Awaken(b);
        }

        /// <summary>
        /// Loads the scene of that build index at the start of the next frame, as in Unity: objects
        /// not kept by DontDestroyOnLoad are destroyed, then the scene is built.
        /// </summary>
        public static void LoadScene(int index) => pendingScene = index;

        /// <summary>
        /// Sets a serialized field as a scene file would, whatever its access.
        /// </summary>
        public static void SetField(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void PressKey(KeyCode key) => Input.Press(key, true);
        public static void HoldKey(KeyCode key) => Input.Press(key, false);
        public static void ReleaseKey(KeyCode key) => Input.Release(key);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        /// <summary>
        /// Runs frames of dt seconds (unscaled) until the time has passed.
        /// </summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / dt)); i < n; i++) Frame(dt);
        }

        /// <summary>
        /// One frame: a pending scene load, Start, FixedUpdate steps, Update, resumed coroutines,
        /// LateUpdate, end-of-frame coroutines, then the destroys that are due.
        /// </summary>
        public static void Frame(float dt)
        {
            if (pendingScene >= 0)
            {
                foreach (GameObject root in roots.ToList())
                {
                    if (!root.keptOnLoad) DestroyNow(root);
                }
                // A build index with no scene in Scenes throws ArgumentOutOfRangeException here, a
                // frame after the LoadScene call, while Unity logs an error at the LoadScene call
                // and loads nothing.
                Build(Scenes[pendingScene]);
                pendingScene = -1;
            }
            Time.Advance(dt);
            phase = Phase.Start;
            RunStarts();

            phase = Phase.Fixed;
            fixedTime += Time.deltaTime;
            while (fixedTime + 1e-6 >= Time.fixedDeltaTime && Time.timeScale > 0)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                CallAll("FixedUpdate");
                Physics.Step();
                Time.inFixedStep = false;
            }

            phase = Phase.Update;
            RunStarts();
            AudioSource.Tick(Time.deltaTime);
            AI.NavMeshAgent.Tick(Time.deltaTime);
            CallAll("Update");
            Resume(false);
            CallAll("LateUpdate");

            phase = Phase.EndOfFrame;
            Resume(true);
            Animator.EndFrame();

            phase = Phase.Destroy;
            foreach (var d in destroys.ToList())
            {
                if (Time.timeD + 1e-6 < d.due) continue;
                destroys.Remove(d);
                DestroyNow(d.target);
            }
            Input.EndFrame();
            phase = Phase.Idle;
        }

        /// <summary>
        /// The scene's root objects in hierarchy order.
        /// </summary>
        public static GameObject[] Roots() => roots.ToArray();

        /// <summary>
        /// Visits an object and, where enter allows, its children, depth first in sibling order.
        /// </summary>
        public static void Walk(GameObject go, Func<GameObject, bool> enter, Action<GameObject> visit)
        {
            if (!enter(go)) return;
            visit(go);
            foreach (Transform child in go.transform.children.ToList()) Walk(child.gameObject, enter, visit);
        }

        static int ExecutionOrder(Type t)
        {
            if (!orders.TryGetValue(t, out int order)) orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        static List<Behaviour> Scripts()
        {
            var scripts = new List<Behaviour>();
            foreach (GameObject root in roots.ToList())
            {
                Walk(root, go => go.activeInHierarchy, go => scripts.AddRange(go.components.OfType<Behaviour>()));
            }
            return scripts.OrderBy(b => ExecutionOrder(b.GetType())).ToList();
        }

        static void CallAll(string method)
        {
            foreach (Behaviour b in Scripts())
            {
                if (b.started && b.isActiveAndEnabled) Call(b, method);
            }
        }

        static void RunStarts()
        {
            var waiting = new List<Behaviour>();
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.OrderBy(b => ExecutionOrder(b.GetType())).ToList();
                pendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.destroyed || b.started) continue;
                    if (!b.isActiveAndEnabled)
                    {
                        waiting.Add(b);
                        continue;
                    }
                    b.started = true;
                    Call(b, "Start");
                }
            }
            pendingStart.AddRange(waiting);
        }

        #region Script calls
        /// <summary>
        /// Calls a script method by name whatever its access, the most derived declaration only;
        /// an exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static void Call(object target, string name, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                }
                methods[(type, name)] = m;
            }
            if (m == null) return;
            try
            {
                // A Start declared to return IEnumerator only builds its enumerator here, which is
                // then dropped, so none of its body runs; Unity runs such a Start as a coroutine.
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void Awaken(Behaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, "Awake");
            if (!b.running && b.isActiveAndEnabled)
            {
                b.running = true;
                Call(b, "OnEnable");
            }
            pendingStart.Add(b);
        }

        internal static void Added(Component c)
        {
            if (!building && c is Behaviour b && c.gameObject.activeInHierarchy) Awaken(b);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (building || was == now) return;
            var scripts = new List<Behaviour>();
            Walk(go, g => g == go || g.activeSelf, g => scripts.AddRange(g.components.OfType<Behaviour>()));
            foreach (Behaviour b in scripts)
            {
                if (now)
                {
                    if (!b.awoken) Awaken(b);
                    else EnabledChanged(b);
                }
                else
                {
                    EnabledChanged(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (building || !b.awoken) return;
            if (b.running && !b.isActiveAndEnabled)
            {
                b.running = false;
                Call(b, "OnDisable");
            }
            else if (!b.running && b.isActiveAndEnabled)
            {
                b.running = true;
                Call(b, "OnEnable");
                if (!b.started) pendingStart.Add(b);
            }
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner) co.done = true;
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    break;
                }
                if (co.done) break;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.frame = Time.frameCount;
                co.endFrame = phase != Phase.Idle && phase < Phase.EndOfFrame ? Time.frameCount : Time.frameCount + 1;
                co.until = y is WaitForSeconds w ? Time.timeD + w.seconds : 0;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= co.endFrame;
            if (endOfFrame || Time.frameCount <= co.frame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.timeD + 1e-6 >= co.until;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!co.done && co.owner.destroyed) co.done = true;
                if (!co.done && Ready(co, endOfFrame)) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
        #endregion

        #region Destroy
        internal static void Destroy(Object obj, float t)
        {
            if (obj) destroys.Add((obj, Time.timeD + t));
        }

        /// <summary>
        /// OnDisable, then OnDestroy, then the object reads as null.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            var gameObjects = new List<GameObject>();
            var parts = new List<Object>();
            if (obj is GameObject go)
            {
                Walk(go, g => true, gameObjects.Add);
                foreach (GameObject g in gameObjects)
                {
                    g.dying = true;
                    parts.AddRange(g.components);
                }
            }
            else
            {
                // Destroying a Transform is accepted here and removes it from its GameObject,
                // while Unity refuses with an error and leaves the Transform in place.
                parts.Add(obj);
                obj.dying = true;
            }
            foreach (Object part in parts)
            {
                if (part is Behaviour b && b.running)
                {
                    b.running = false;
                    Call(b, "OnDisable");
                }
                else if (part is ScriptableObject) Call(part, "OnDisable");
            }
            foreach (Object part in parts)
            {
                if ((part as Behaviour)?.awoken ?? part is ScriptableObject) Call(part, "OnDestroy");
            }
            foreach (Object part in parts.Concat(gameObjects))
            {
                part.destroyed = true;
                Object.Live.Remove(part.GetInstanceID());
            }
            if (obj is GameObject root)
            {
                if (root.transform.parent is null) roots.Remove(root);
                else root.transform.parent.children.Remove(root.transform);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }
        #endregion

        #region Serialized fields
        /// <summary>
        /// The fields Unity's serializer keeps: public or [SerializeField], not static, readonly or
        /// [NonSerialized], of a type it can hold.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fields[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            // An array of arrays passes here whenever its innermost element type would, and the
            // List check below lets a List of Lists through the same way; Unity's serializer keeps
            // neither kind of nested collection.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return SerializableClass(t) || (t.IsValueType && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false));
        }

        static bool SerializableClass(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);

        internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true)
            : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>
        /// Gives each serialized string, array, List, UnityEvent or [Serializable] class field that is
        /// still null an empty value, as Unity's serializer does; object references stay null.
        /// </summary>
        internal static void FillSerialized(object obj, int depth)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, string.Empty);
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType || typeof(Events.UnityEventBase).IsAssignableFrom(t)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (SerializableClass(t) && depth < 7)
                {
                    object value = New(t);
                    FillSerialized(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }

        /// <summary>
        /// Copies a hierarchy as Instantiate does: serialized values copied, references to objects
        /// inside the copy pointing at the copies; the copy wakes only if it is active.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            if (parent is not null) copy.transform.SetParent(parent, false);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            }
            building = wasBuilding;
            if (!building && copy.activeInHierarchy)
            {
                Walk(copy, g => g.activeInHierarchy, g => g.components.OfType<Behaviour>().ToList().ForEach(Awaken));
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase e: return e.Copy();
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || !(t.IsValueType || SerializableClass(t))) return value;
            object result = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : New(t);
            CopyFields(value, result, map);
            return result;
        }
        #endregion
    }
}
