// Stand-in for Unity's engine (not Unity's code): objects, GameObjects and components, with a lifecycle driven by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int nextId;
        private readonly int instanceId = ++nextId;
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        /// <summary>
        /// Uses the short type name, whereas Unity prints the full one, such as "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            // Outside play this destroys at once, while Unity's Destroy in edit mode logs an error
            // and leaves the object.
            if (!PlayerLoop.IsPlaying) DestroyImmediate(obj);
            else PlayerLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyGameObject();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        /// <summary>
        /// The same search as FindAnyObjectByType, without the ordering by instance ID that Unity
        /// uses to pick the first object.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>();

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object =>
            FindAll<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();

        /// <summary>
        /// sortMode is ignored, so the results keep the order of the search even when InstanceID is
        /// asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindAll<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindAll<T>(includeInactive).ToArray();

        private static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (var go in PlayerLoop.AllGameObjects(includeInactive))
            {
                if (go is T self) yield return self;
                foreach (var c in go.components.ToArray())
                {
                    if (c is T t && !c.destroyed) yield return t;
                }
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => instanceId;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneRecord sceneRecord;
        private bool active = true;
        private int objectLayer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            AttachComponent((Component)Activator.CreateInstance(transformType));
            sceneRecord = SceneManager.SceneForNewObjects();
            PlayerLoop.Register(this);
            foreach (var type in components.Where(x => x != transformType)) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public Scene scene => new Scene(transform.root.gameObject.sceneRecord);
        /// <summary>
        /// Any string is taken as a tag here, and CompareTag just compares strings, whereas Unity
        /// rejects tags that are not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer
        {
            get => objectLayer;
            // Any int is stored, whereas Unity accepts only layers 0 to 31.
            set => objectLayer = value;
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = PlayerLoop.ActiveBehaviours(this);
            active = value;
            PlayerLoop.OnActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return transform;
                var rect = new RectTransform();
                transform.MoveTo(rect);
                components[0] = rect;
                rect.Attach(this);
                return rect;
            }

            var component = (Component)Activator.CreateInstance(type);
            SerializedDefaults.Fill(component);
            AttachComponent(component);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            PlayerLoop.OnComponentAdded(component);
            return component;
        }

        private void AttachComponent(Component component)
        {
            components.Add(component);
            component.Attach(this);
        }

        internal void RemoveComponent(Component component)
        {
            if (component.destroyed) return;
            PlayerLoop.OnComponentDestroyed(component);
            components.Remove(component);
            component.destroyed = true;
        }

        internal void DestroyGameObject()
        {
            if (destroyed) return;
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyGameObject();
            foreach (var c in components.ToArray()) PlayerLoop.OnComponentDestroyed(c);
            foreach (var c in components) c.destroyed = true;
            transform.DetachFromParent();
            destroyed = true;
            PlayerLoop.Unregister(this);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(x => !x.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children) CollectInChildren(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        internal virtual void Attach(GameObject gameObject) => owner = gameObject;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                PlayerLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    /// <summary>
    /// Instances come from plain construction, since there is no CreateInstance here, and Unity
    /// warns against constructing a ScriptableObject with new.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    /// <summary>
    /// Unity's loader leaves unset serialized lists, arrays and [Serializable] class fields as empty instances.
    /// </summary>
    internal static class SerializedDefaults
    {
        public static void Fill(object target, int depth = 0)
        {
            // Stops below nesting depth 5, which is shallower than the ten levels Unity's
            // serializer follows.
            if (depth > 5) return;
            for (var type = target.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly public fields count as serialized here and get filled, whereas
                    // Unity's serializer skips readonly fields.
                    bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute), false) : field.IsDefined(typeof(SerializeField), true);
                    if (!serialized || field.GetValue(target) != null) continue;
                    var ft = field.FieldType;
                    object value = null;
                    if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string) && ft.IsDefined(typeof(SerializableAttribute), false)
                             && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(ft);
                        Fill(value, depth + 1);
                    }
                    else if (ft == typeof(string)) value = "";
                    if (value != null) field.SetValue(target, value);
                }
            }
        }
    }
}
