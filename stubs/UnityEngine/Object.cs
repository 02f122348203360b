// Stand-in for the Unity engine: objects, the component hierarchy and the life cycle messages
// (Awake, OnEnable, Start, Update, OnDisable), written from the callers in src/ and player/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        internal virtual bool Alive { get { return !destroyed; } }

        /// <summary>
        /// A destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.Alive;
            bool bNull = (object)b == null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object o) { return base.Equals(o); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// The copy keeps the original's local position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Instantiating a component instead of a game object fails here, because the cast
            // gives null and Copy does not check for it; Unity copies the component's game object
            // and returns the copied component.
            GameObject copy = GameObject.Copy(original as GameObject, parent);
            copy.Refresh();
            return copy as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject copy = GameObject.Copy(original as GameObject, parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Refresh();
            return copy as T;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A component passed in is ignored in this stub, while Unity removes just that
            // component from its game object.
            if (obj is GameObject g) {
                Engine.doomed.Add(g);
            }
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();

        internal List<Component> components = new List<Component>();
        // Whether the components last saw this object active in the hierarchy.
        internal bool live = true;
        bool active = true;

        public string tag = "Untagged";
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (live) {
                c.Wake();
            }
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) {
                if (c is T found) {
                    return found;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray()) {
                // A null value throws here at GetType, and when no component has the method
                // nothing happens; Unity accepts a null value and, by default, logs an error when
                // no receiver is found.
                MethodInfo m = c.GetType().GetMethod(methodName, Component.Flags, null, new Type[] { value.GetType() }, null);
                m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, new object[] { value }, null);
            }
        }

        /// <summary>
        /// Brings the components of this object and its children in line with whether they are
        /// active in the hierarchy: Awake and OnEnable, or OnDisable.
        /// </summary>
        internal void Refresh()
        {
            bool now = activeInHierarchy;
            if (now == live) {
                return;
            }
            live = now;
            foreach (Component c in components.ToArray()) {
                if (now) {
                    c.Wake();
                } else {
                    c.Sleep();
                }
            }
            foreach (Transform child in transform.children.ToArray()) {
                child.gameObject.Refresh();
            }
        }

        /// <summary>
        /// Copies the hierarchy with every component's fields, not yet woken; fields that point
        /// into the copied hierarchy point at the copies.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(original, parent, map);
            foreach (Object o in map.Values) {
                if (o is Component c) {
                    c.Relink(map);
                }
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(original.name);
            g.tag = original.tag;
            g.active = original.active;
            g.live = false;
            g.transform.SetParent(parent);
            g.transform.localPosition = original.transform.localPosition;
            g.transform.localScale = original.transform.localScale;
            g.transform.rotation = original.transform.rotation;
            map[original] = g;
            map[original.transform] = g.transform;
            foreach (Component c in original.components) {
                if (!(c is Transform)) {
                    map[c] = c.CopyTo(g);
                }
            }
            foreach (Transform child in original.transform.children) {
                CopyTree(child.gameObject, g.transform, map);
            }
            return g;
        }
    }

    public class Component : Object
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public GameObject gameObject;
        internal bool awoken, started;

        internal override bool Alive { get { return (object)gameObject != null && !gameObject.destroyed; } }

        internal virtual bool On { get { return true; } }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal void Wake()
        {
            if (!awoken) {
                awoken = true;
                Send("Awake");
            }
            if (On) {
                Send("OnEnable");
            }
        }

        internal void Sleep()
        {
            if (awoken && On) {
                Send("OnDisable");
            }
            (this as MonoBehaviour)?.StopAllCoroutines();
        }

        /// <summary>
        /// Calls this component's method of that name that takes no arguments, if it has one.
        /// </summary>
        internal void Send(string methodName)
        {
            var key = (GetType(), methodName);
            if (!messages.TryGetValue(key, out MethodInfo m)) {
                m = messages[key] = GetType().GetMethod(methodName, Flags, null, Type.EmptyTypes, null);
            }
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal virtual Component CopyTo(GameObject g)
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // shares lists and arrays with the original; Unity's Instantiate copies only
            // serialized fields and remaps references inside copied lists too.
            Component c = (Component)MemberwiseClone();
            c.gameObject = g;
            c.awoken = c.started = false;
            g.components.Add(c);
            return c;
        }

        internal void Relink(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly)) {
                    if (f.GetValue(this) is Object o && map.TryGetValue(o, out Object copy)) {
                        f.SetValue(this, copy);
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool isOn = true;

        internal override bool On { get { return isOn; } }

        public bool enabled
        {
            get { return isOn; }
            set {
                if (isOn == value) {
                    return;
                }
                isOn = value;
                if (gameObject.live) {
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled { get { return isOn && gameObject.live; } }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Calls the method after that many seconds of game time, also while inactive.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Call { owner = this, method = methodName, time = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Engine.Call c in Engine.invokes) {
                c.cancelled |= ReferenceEquals(c.owner, this) && c.method == methodName;
            }
            Engine.invokes.RemoveAll(c => c.cancelled);
        }

        /// <summary>
        /// Runs to the first yield now, then one step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, body = routine, frame = Engine.frame };
            // There is no check that the object is active; Unity refuses to start a coroutine on
            // an inactive game object and logs an error, but here the routine runs to its first
            // yield.
            if (routine.MoveNext()) {
                Engine.routines.Add(c);
            }
            return c;
        }

        public void StopAllCoroutines()
        {
            Engine.routines.RemoveAll(r => ReferenceEquals(r.owner, this));
        }
    }

    /// <summary>
    /// Position follows the parent's position and scale; rotation is kept per transform.
    /// </summary>
    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;

        public Vector3 eulerAngles
        {
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set {
                if (parent == null) {
                    localPosition = value;
                } else {
                    Vector3 s = parent.lossyScale, d = value - parent.position;
                    localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
                }
            }
        }

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                SetParent(value);
                position = p;
                gameObject.Refresh();
            }
        }

        internal void SetParent(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + Vector3.Scale(lossyScale, p);
        }
    }
}
