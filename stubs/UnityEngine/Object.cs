// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject): names, hide flags, Unity's null rules, Instantiate with a copy like
// Unity's serialization, Destroy, DontDestroyOnLoad, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        private string m_name = "";
        internal bool destroyed;

        public Object() { live.Add(this); }

        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object exists) => !(exists is null) && !exists.destroyed;
        public static bool operator ==(Object x, Object y) => (bool)x == (bool)y && (!x || ReferenceEquals(x, y));
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Destroys at once here, whereas Unity's Destroy waits until the end of the current frame,
        /// so the object is still usable until then.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj) { if (obj) obj.Dispose(); }
        /// <summary>
        /// OnDestroy is never sent here, whereas Unity sends it to the destroyed object's
        /// MonoBehaviours that had been awoken.
        /// </summary>
        internal virtual void Dispose() { destroyed = true; live.Remove(this); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            live.OfType<T>().FirstOrDefault(o => !(o is Component c) || (c.gameObject.inScene && c.gameObject.activeInHierarchy));

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored here and the local values are kept; in Unity, true keeps
        /// the clone's world position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = (T)Clone(original, parent, false);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component).transform;
            t.position = position;
            t.rotation = rotation;
            t.gameObject.AwakeAll();
            return clone;
        }

        private static Object Clone(Object original, Transform parent, bool awake = true)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                Serializer.CopyFields(asset, copy, null, 0);
                copy.name = asset.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneHierarchy(map);
            foreach (var pair in map) Serializer.CopyFields(pair.Key, pair.Value, map, 0);
            clone.name = source.name + "(Clone)";
            clone.SetInScene(parent ? parent.gameObject.inScene : true);
            if (parent) clone.transform.SetParent(parent);
            if (awake) clone.AwakeAll();
            return original is GameObject ? clone : map[original];
        }
    }

    // Copies fields the way Unity serializes them: public or [SerializeField] fields; [Serializable] classes,
    // lists and arrays deep; references to UnityEngine.Object kept, or pointed at the clone inside a copied hierarchy.
    internal static class Serializer
    {
        private static readonly object Skip = new object();

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        private static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
            {
                object value = Copy(f.GetValue(from), map, depth);
                if (value != Skip) f.SetValue(to, value);
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out var clone) ? clone : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (depth > 10) return Skip;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { var v = Copy(array.GetValue(i), map, depth + 1); copy.SetValue(v == Skip ? null : v, i); }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) { var v = Copy(item, map, depth + 1); copy.Add(v == Skip ? null : v); }
                return copy;
            }
            if (!IsSerializableClass(t)) return Skip;
            object instance = New(t);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        private static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        // Unity never leaves a serialized list, array or [Serializable] class field null.
        public static void InitFields(object target)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.FieldType.IsAbstract && !f.FieldType.IsArray) continue;
                Type t = f.FieldType;
                if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (IsSerializableClass(t)) f.SetValue(target, New(t));
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_active = true;
        internal bool inScene = true;
        internal bool kept;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_active = value;
            if (value) AwakeAll();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Serializer.InitFields(c);
            Attach(c);
            (c as MonoBehaviour)?.TryAwake();
            return c;
        }

        private void Attach(Component c) { c.owner = this; components.Add(c); }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Includes components on inactive children here, whereas Unity's GetComponentInChildren
        /// and GetComponentsInChildren skip inactive objects unless includeInactive is passed.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Hierarchy().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Hierarchy()) yield return g;
        }

        public static GameObject Find(string name) =>
            live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.inScene && g.activeInHierarchy);

        // Calls the named method (private ones too) on every MonoBehaviour of this object and its ancestors.
        public void SendMessageUpwards(string methodName, object value)
        {
            // Does nothing when no component has the method, whereas Unity's default
            // SendMessageOptions.RequireReceiver logs an error in that case.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var mb in t.gameObject.GetComponents<MonoBehaviour>())
                    PlayerLoop.Call(mb, methodName, value);
        }

        internal void SetInScene(bool value) { foreach (var g in Hierarchy()) g.inScene = value; }

        internal void AwakeAll() { foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) mb.TryAwake(); }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { m_active = m_active };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (var c in components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in transform.children) child.gameObject.CloneHierarchy(map).transform.SetParent(copy.transform);
            return copy;
        }

        // Stand-in only: marks a hierarchy as an asset (a prefab), in no scene.
        public GameObject MarkAsset() { SetInScene(false); return this; }

        internal override void Dispose()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.Dispose();
            transform.SetParent(null);
            foreach (var c in components.ToList()) c.Dispose();
            base.Dispose();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner ? owner.name : base.name; set { if (owner) owner.name = value; else base.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public void SendMessageUpwards(string methodName, object value) => owner.SendMessageUpwards(methodName, value);

        internal override void Dispose()
        {
            owner?.components.Remove(this);
            base.Dispose();
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] private Vector3 m_localPosition;
        [SerializeField] private Quaternion m_localRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_localScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        /// <summary>
        /// Only adds the positions and ignores the parent's rotation and scale, which Unity's
        /// Transform.position applies.
        /// </summary>
        public Vector3 position { get => m_parent ? m_parent.position + m_localPosition : m_localPosition; set => m_localPosition = m_parent ? value - m_parent.position : value; }
        public Quaternion rotation { get => m_parent ? m_parent.rotation * m_localRotation : m_localRotation; set => m_localRotation = m_parent ? Quaternion.Inverse(m_parent.rotation) * value : value; }

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent ? m_parent.root : this;
        public int childCount => children.Count;
        public int GetChildCount() => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only direct children by name, whereas Unity's Transform.Find also takes a path
        /// such as a/b down through descendants.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public int GetSiblingIndex() => m_parent ? m_parent.children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            if (!m_parent) return;
            m_parent.children.Remove(this);
            m_parent.children.Insert(Math.Min(Math.Max(index, 0), m_parent.children.Count), this);
        }

        /// <summary>
        /// Keeps the child's local position, rotation and scale, whereas Unity's one-argument
        /// SetParent keeps the world ones because worldPositionStays defaults to true.
        /// </summary>
        public void SetParent(Transform p)
        {
            m_parent?.children.Remove(this);
            m_parent = p;
            if (p is null) return;
            p.children.Add(this);
            gameObject.SetInScene(p.gameObject.inScene);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_anchoredPosition;
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        internal void TryAwake()
        {
            if (awoken || !this || !gameObject.inScene || !gameObject.activeInHierarchy) return;
            awoken = true;
            PlayerLoop.Call(this, "Awake", null);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.InitFields(asset);
            return asset;
        }
    }
}
