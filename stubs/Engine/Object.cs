// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform (with the engine's anchor/offset/pivot arithmetic),
// Instantiate, Destroy, DontDestroyOnLoad and SendMessage. The frame loop that drives the
// behaviours is EngineStandIn.Runtime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EngineStandIn;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : ReferenceEquals(o, null) && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// Destruction takes effect at once here, whereas Unity delays it until after the current
        /// Update loop, so the object already compares equal to null on the next line.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go) go.DestroyHierarchy();
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c) c.gameObject.RemoveComponent(c);
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Cloner.Clone(go);
            if (original is Component c)
            {
                GameObject copy = Cloner.Clone(c.gameObject);
                return (T)(Object)copy.GetComponent(c.GetType());
            }
            // Anything other than a GameObject or a Component throws here, whereas Unity can also
            // instantiate other objects, such as a ScriptableObject.
            throw new ArgumentException("Instantiate takes a GameObject or a Component");
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Runtime.Register(this);
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive instead.")]
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Runtime.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.BecomeRect();
                return transform;
            }
            if (RequiresRect(type) && !(transform is RectTransform)) transform.BecomeRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            FillSerializedLists(c);
            if (c is MonoBehaviour mb) Runtime.AddBehaviour(mb);
            return c;
        }

        // As the engine's serializer does for a script that a scene or prefab holds: its public and
        // [SerializeField] list and array fields are never null, but empty.
        static void FillSerializedLists(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Cloner.Serialized(f, false) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        static bool RequiresRect(Type t) => t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro" || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        // Searches this object and its children depth first, inactive ones included.
        public T GetComponentInChildren<T>() => (T)(object)transform.FindInChildren(typeof(T));

        public void SendMessage(string methodName) => SendMessage(methodName, null, true);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, false);
        void SendMessage(string methodName, object value, bool noArg)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = Runtime.FindMessageMethod(c.GetType(), methodName, noArg ? null : value);
                if (m == null) continue;
                received = true;
                Runtime.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Runtime.AllObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// No OnDisable or OnDestroy is sent to the removed behaviour, although Unity calls both
        /// before a destroyed behaviour goes.
        /// </summary>
        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            c.destroyed = true;
            components.Remove(c);
            if (c is MonoBehaviour mb) Runtime.RemoveBehaviour(mb);
        }

        /// <summary>
        /// Unlike Unity, no behaviour in the hierarchy gets OnDisable or OnDestroy, whether the
        /// hierarchy is destroyed by Destroy or by a scene load.
        /// </summary>
        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            transform.SetParentRaw(null);
            foreach (var c in components.ToArray())
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) Runtime.RemoveBehaviour(mb);
            }
            destroyed = true;
            Runtime.Unregister(this);
        }
    }

    public class Component : Object
    {
        GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb) Runtime.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => enabledValue && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Runtime.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines() => Runtime.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        Vector3 localScaleValue = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Quaternion rotation
        {
            get => parentValue == null ? localRot : parentValue.rotation * localRot;
            set => localRot = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localRot * Vector3.Scale(localScaleValue, p) + localPosition;
            return parentValue == null ? inParent : parentValue.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPos = position, worldScale = lossyScale;
            Quaternion worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(newParent);
            if (worldPositionStays)
            {
                rotation = worldRot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                position = worldPos;
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Runtime.ActiveChanged(gameObject, nowActive);
        }

        internal void SetParentRaw(Transform newParent)
        {
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Add(this);
        }

        /// <summary>
        /// Inactive objects are searched too, whereas Unity's GetComponentInChildren without
        /// includeInactive returns only components on active objects.
        /// </summary>
        internal Component FindInChildren(Type type)
        {
            var c = gameObject.GetComponent(type);
            if (c != null) return c;
            foreach (var child in children)
            {
                c = child.FindInChildren(type);
                if (c != null) return c;
            }
            return null;
        }

        // Turns this plain transform into a RectTransform in place, as AddComponent<RectTransform> does.
        internal void BecomeRect()
        {
            var go = gameObject;
            var rt = new RectTransform { gameObject = go, localScale = localScale, localRotation = localRotation };
            rt.parentValue = parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = rt;
            foreach (var child in children) { child.parentValue = rt; rt.children.Add(child); }
            children.Clear();
            parentValue = null;
            go.components[go.components.IndexOf(this)] = rt;
            go.transform = rt;
            rt.localPosition = localPos;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        RectTransform ParentRect => parentValue as RectTransform;

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                var p = ParentRect;
                if (p != null)
                {
                    Rect pr = p.rect;
                    size = new Vector2((anchorMax.x - anchorMin.x) * pr.width + sizeDelta.x, (anchorMax.y - anchorMin.y) * pr.height + sizeDelta.y);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference()
        {
            var p = ParentRect;
            if (p == null) return Vector2.zero;
            Rect pr = p.rect;
            return new Vector2(
                pr.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * pr.width,
                pr.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * pr.height);
        }

        public override Vector3 localPosition
        {
            get { Vector2 a = AnchorReference() + anchoredPosition; return new Vector3(a.x, a.y, localPos.z); }
            set { anchoredPosition = new Vector2(value.x, value.y) - AnchorReference(); localPos = new Vector3(0, 0, value.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition - Vector2.Scale(sizeDelta, pivot));
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot));
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt = -1;
        internal bool endOfFrame;
        internal Coroutine waitingFor;
        internal int lastStepFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
