// Stand-in for the engine player's frame loop: Awake on creation (deferred while a scene is being
// built), Start once before the first Update, Update, coroutines, LateUpdate, OnGUI, end-of-frame
// coroutines, OnApplicationFocus, scene loading and object cloning. One thread; other threads
// hand work to it with Post.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EngineStandIn
{
    public static class Runtime
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int buildDepth;
        static string pendingScene;

        /// <summary>Builds the objects of the named scene; set by the host.</summary>
        public static Action<string> SceneBuilder;
        public static string ActiveScene = "";
        /// <summary>Every exception a script threw into the loop, in order.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>Printed as they happen when set (the host sets it).</summary>
        public static bool PrintErrors;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Unregister(GameObject go) => objects.Remove(go);
        public static GameObject[] AllObjects() => objects.ToArray();

        /// <summary>Runs an action on the loop's thread at the start of the next frame.</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        internal static void AddBehaviour(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (buildDepth > 0) pendingAwake.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void RemoveBehaviour(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
            StopCoroutines(mb);
        }

        /// <summary>Objects created between BeginBuild and EndBuild get Awake only at EndBuild, after
        /// their fields are set, as when the engine loads a scene or clones a prefab.</summary>
        public static void BeginBuild() => buildDepth++;
        public static void EndBuild()
        {
            if (--buildDepth > 0) return;
            var list = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (var mb in list)
                if (!mb.destroyed && !mb.awoken && mb.gameObject.activeInHierarchy) Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var c in HierarchyBehaviours(go))
            {
                if (c.destroyed || c.gameObject.activeInHierarchy != nowActive) continue;
                if (nowActive)
                {
                    if (!c.awoken) { if (buildDepth == 0) Awake(c); }
                    else if (c.enabled) Call(c, "OnEnable");
                }
                else
                {
                    StopCoroutines(c);
                    if (c.awoken && c.enabled) Call(c, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            Call(mb, enabled ? "OnEnable" : "OnDisable");
        }

        static List<MonoBehaviour> HierarchyBehaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                foreach (var c in t.gameObject.components.ToArray()) if (c is MonoBehaviour mb) list.Add(mb);
                foreach (var child in t.children.ToArray()) Walk(child);
            }
            Walk(go.transform);
            return list;
        }

        // ---------------------------------------------------------------- frame loop

        /// <summary>Runs one frame of deltaTime seconds (above 0).</summary>
        public static void Step(float deltaTime)
        {
            if (pendingScene != null) LoadPendingScene();
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // What was posted before this frame; what those post in turn waits for the next one.
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var action); n--) Safe(action);

            // This loop never calls FixedUpdate, which Unity runs on its fixed timestep.
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.awoken || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && !co.endOfFrame && co.lastStepFrame < Time.frameCount && Ready(co)) Advance(co);
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            // OnGUI is called once per frame here, while Unity may call it several times a frame,
            // once for each GUI event such as layout and repaint.
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "OnGUI");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.endOfFrame) { co.endOfFrame = false; Advance(co); }
            coroutines.RemoveAll(c => c.done);
            if (pendingScene != null) LoadPendingScene();
        }

        /// <summary>Steps frames of deltaTime until the given seconds of game time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1 / 30f)
        {
            for (float t = 0; t < seconds; t += deltaTime) Step(deltaTime);
        }

        /// <summary>Tells every behaviour that the application gained or lost focus.</summary>
        public static void SetFocus(bool inFocus)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.isActiveAndEnabled) Call(mb, "OnApplicationFocus", inFocus);
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == (object)mb) co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitingFor != null) return co.waitingFor.done;
            return co.resumeAt < 0 || Time.time >= co.resumeAt - 1e-5f;
        }

        static void Advance(Coroutine co)
        {
            co.lastStepFrame = Time.frameCount;
            while (true)
            {
                if (co.owner.destroyed) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                object current = top.Current;
                co.resumeAt = -1; co.endOfFrame = false; co.waitingFor = null;
                switch (current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other: co.waitingFor = other; return;
                    case WaitForSeconds wait: co.resumeAt = Time.time + wait.seconds; return;
                    case WaitForEndOfFrame _: co.endOfFrame = true; return;
                    default: return;
                }
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestScene(string name) => pendingScene = name;

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) go.DestroyHierarchy();
            ActiveScene = name;
            BeginBuild();
            try { SceneBuilder?.Invoke(name); }
            catch (Exception e) { Report(e); }
            finally { EndBuild(); }
        }

        /// <summary>Destroys every object and clears the loop, time and errors (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) go.DestroyHierarchy();
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingAwake.Clear();
            while (posted.TryDequeue(out _)) { }
            buildDepth = 0; pendingScene = null; ActiveScene = "";
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            Errors.Clear();
        }

        // ---------------------------------------------------------------- calls

        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            // Any message whose method returns an IEnumerator is started as a coroutine here,
            // whereas Unity does this for Start but rejects Awake or Update written as coroutines.
            object result = Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                    if (m != null) break;
                }
                methods[(type, name)] = m;
                return m;
            }
        }

        internal static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) return m;
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return null;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }

        /// <summary>
        /// Unity logs an uncaught script exception to its console and goes on, while this stub
        /// appends it to Errors and prints it only when PrintErrors is set.
        /// </summary>
        public static void Report(Exception e)
        {
            Errors.Add(e);
            if (PrintErrors) Console.Error.WriteLine("EXCEPTION: " + e);
        }
    }

    /// <summary>Instantiate: copies a hierarchy with its components and serialized field values;
    /// references into the copied hierarchy point at the copies.</summary>
    static class Cloner
    {
        public static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>();
            Runtime.BeginBuild();
            try
            {
                var copy = CopyObjects(original, null, map);
                copy.name = original.name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
                return copy;
            }
            finally { Runtime.EndBuild(); }
        }

        static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.activeSelfValue = src.activeSelfValue;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.SetParentRaw(parent);
            go.transform.localScale = src.transform.localScale;
            go.transform.localRotation = src.transform.localRotation;
            if (src.transform is RectTransform s && go.transform is RectTransform d)
            {
                d.anchorMin = s.anchorMin; d.anchorMax = s.anchorMax; d.pivot = s.pivot;
                d.sizeDelta = s.sizeDelta; d.anchoredPosition = s.anchoredPosition; d.localPos = s.localPos;
            }
            else go.transform.localPosition = src.transform.localPosition;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
                if (nc is MonoBehaviour mb) Runtime.AddBehaviour(mb);
            }
            foreach (var child in src.transform.children) CopyObjects(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Runtime).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f, engineType)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        /// <summary>Whether the engine keeps the field with its object: a script's public and
        /// [SerializeField] fields, and every field of the engine's own components.</summary>
        internal static bool Serialized(FieldInfo f, bool engineType) =>
            !f.IsNotSerialized && !f.IsInitOnly && (engineType || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is UnityEngine.Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (v is UnityEngine.Events.UnityEventBase e) return e.Copy();
            // Other reference values, such as instances of a [Serializable] class, are shared with
            // the original here, whereas Unity's serializer gives the copy its own instance.
            return v;
        }
    }
}
