// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): Unity's null rule, components, activation and the messages the frame loop sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if ((object)obj != null) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object here marks the root of its hierarchy; Unity instead logs a warning
            // for an object that is not a root and does not keep it.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored here: the copy always keeps its local values under the new
        /// parent. Unity keeps the world position when the argument is true.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)Cloner.Clone(original, null);
            Cloner.TransformOf(c).position = position; Cloner.TransformOf(c).rotation = rotation;
            return c;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = (T)Cloner.Clone(original, parent);
            Cloner.TransformOf(c).position = position; Cloner.TransformOf(c).rotation = rotation;
            return c;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        bool _activeSelf = true;
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every GameObject here gets a RectTransform. Unity gives a plain Transform unless a
            // RectTransform is asked for.
            transform = new RectTransform();
            transform.gameObject = this;
            this.components.Add(transform);
            all.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) EngineLoop.HierarchyActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.DestroyNow();
            transform.SetParent(null);
            destroyed = true;
            all.Remove(this);
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public virtual Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) EngineLoop.Unregister(mb);
            destroyed = true;
            gameObject?.components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy && mb.awoken)
                    EngineLoop.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) StopCoroutine(c); }

        public static void print(object message) => Debug.Log(message);
    }

    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public override Transform transform => this;
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 position
        {
            // Parent rotation is left out, unlike Unity: world position here is the parent's
            // position plus the parent's lossy scale times the local position. For example, a
            // parent at (1,0,0) rotated 90° about z with a child at local (1,0,0) gives (2,0,0)
            // here, but (1,1,0) in Unity. The setter inverts the same formula.
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value : Vector3.Scale(Inverse(_parent.lossyScale), value - _parent.position);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (_parent == p) return;
            var world = position;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            bool isActive = gameObject != null && gameObject.activeInHierarchy;
            if (wasActive != isActive) EngineLoop.HierarchyActiveChanged(gameObject, isActive);
        }
        /// <summary>
        /// A root transform has no sibling order here, so these calls do nothing on it and
        /// GetSiblingIndex gives 0. In Unity, roots keep their order in the scene.
        /// </summary>
        public void SetAsLastSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Add(this); } }
        public void SetAsFirstSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Insert(0, this); } }
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (var c in children.ToArray())
                foreach (var d in c.SelfAndDescendants(includeInactive)) yield return d;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The rect is built only from sizeDelta and pivot. Anchors and the parent's size, which
        /// Unity's RectTransform uses, play no part.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    // Copies a GameObject with its components and children, as Object.Instantiate does: fields are copied (a
    // UnityEvent as a new one, without the listeners code added; a [Serializable] plain object member-wise), and
    // references into the copied hierarchy point at the copies.
    static class Cloner
    {
        internal static Transform TransformOf(Object o) => (o as GameObject)?.transform ?? (o as Component)?.transform;

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return (Object)MemberwiseCopy(original);
            var map = new Dictionary<Object, Object>();
            EngineLoop.wakingTree = true;
            GameObject copy;
            try { copy = CopyTree(go, parent, map); }
            finally { EngineLoop.wakingTree = false; }
            foreach (var pair in map.ToList())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map, typeof(Component));
            EngineLoop.WakeTree(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // "(Clone)" is added here only to the top copy, and only when no parent is given.
            // Unity adds it to the instantiated root whether or not a parent is passed.
            var dst = new GameObject(src.name + (parent == null && map.Count == 0 ? "(Clone)" : "")) { layer = src.layer };
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst; map[src.transform] = dst.transform;
            CopyFields(src.transform, dst.transform, typeof(Component));
            dst.transform.SetParent(parent, false);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                CopyFields(c, n, typeof(Component));
                n.gameObject = dst;
                dst.components.Add(n);
                if (n is MonoBehaviour mb) EngineLoop.Register(mb);
                map[c] = n;
            }
            foreach (var child in src.transform.children.ToArray()) CopyTree(child.gameObject, dst.transform, map);
            return dst;
        }

        /// <summary>
        /// Every instance field that is not readonly is copied, private ones included. Unity copies
        /// only serialized fields, public or marked [SerializeField], so other private fields in a
        /// Unity clone start from their initializers.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type t, Type stop)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && f.DeclaringType != typeof(MonoBehaviour) && f.Name != "_parent") yield return f;
        }
        static object CopyFields(object src, object dst, Type stop)
        {
            // A dictionary is not serialized: the copy keeps the one its own initializer made.
            foreach (var f in Fields(src.GetType(), stop)) if (!(f.GetValue(src) is IDictionary)) f.SetValue(dst, CopyValue(f.GetValue(src)));
            return dst;
        }
        static object CopyValue(object v) =>
            v is Events.UnityEventBase ? Activator.CreateInstance(v.GetType(), true)
            : v is Array a && !(v is Object) ? a.Clone()
            : v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(v.GetType(), v)
            : Serialized(v) ? CopyFields(v, Activator.CreateInstance(v.GetType(), true), null)
            : v;
        // A [Serializable] class of the game's or the engine's (not .NET's, as string), which Unity serializes in place.
        static bool Serialized(object v) => v != null && !(v is Object) && v.GetType().IsClass
            && v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v.GetType().Namespace ?? "").StartsWith("System");
        static void Remap(object c, Dictionary<Object, Object> map, Type stop)
        {
            foreach (var f in Fields(c.GetType(), stop))
            {
                var v = f.GetValue(c);
                if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
                else if (Serialized(v)) Remap(v, map, null);
                else if (v is IList list && !(v is Array arr && arr.IsReadOnly))
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] is Object lo && map.TryGetValue(lo, out var ln)) list[i] = ln;
            }
        }
        static object MemberwiseCopy(object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
    }

    public partial class GameObject
    {
        internal void SetActiveSilently(bool value) => _activeSelf = value;
    }
}
