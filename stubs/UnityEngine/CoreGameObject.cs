// Stand-in for the Unity engine (UnityEngine): game objects and their components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool dontDestroyOnLoad;
        /// <summary>Not the engine's: set by whoever builds content known to hold all its children (a test's package
        /// content, the start), so that Transform.Find answers null for a name it lacks, as the engine does.</summary>
        public bool holdsAllChildren;
        readonly Transform transformComponent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool activate)
        {
            this.name = name;
            // Every transform can serve as a UI one: the engine's UI objects carry a RectTransform in its place.
            transformComponent = new RectTransform();
            Attach(transformComponent, false);
            EngineLoop.Register(this);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy);
        /// <summary>The engine's old form of activeSelf / SetActive.</summary>
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        /// <summary>The engine's old form of GetComponent&lt;ParticleSystem&gt;().</summary>
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            if (!was && activeInHierarchy) Activated();
            else if (was && !activeInHierarchy) Deactivated();
        }

        // Awake and OnEnable for every component that has become active in the hierarchy.
        internal void Activated()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray()) c.BecameActive();
            foreach (Transform child in transformComponent.children.ToArray())
                if (child.gameObject.selfActive) child.gameObject.Activated();
        }

        internal void Deactivated()
        {
            foreach (Component c in components.ToArray()) c.BecameInactive();
            foreach (Transform child in transformComponent.children.ToArray())
                if (child.gameObject.selfActive) child.gameObject.Deactivated();
        }

        internal void Attach(Component c, bool activate)
        {
            c.owner = this;
            components.Add(c);
            if (activate && activeInHierarchy) c.BecameActive();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transformComponent;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c, true);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && c) return c;
            if (type.IsDefined(typeof(BlankPlaceholderAttribute), true) && !type.IsAbstract)
            {
                EngineLoop.LogPlaceholder("component " + type.Name + " on " + Path());
                return AddComponent(type);
            }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component found = FindInChildren(type, includeInactive);
            // An absent placeholder type is added to this object itself, not to a child, where
            // Unity would return null.
            if (found == null && type.IsDefined(typeof(BlankPlaceholderAttribute), true) && !type.IsAbstract)
            {
                EngineLoop.LogPlaceholder("component " + type.Name + " under " + Path());
                return AddComponent(type);
            }
            return found;
        }

        Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && c) return c;
            foreach (Transform child in transformComponent.children)
            {
                Component f = child.gameObject.FindInChildren(type, includeInactive);
                if (f != null) return f;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(components.Where(c => type.IsInstanceOfType(c) && c));
            foreach (Transform child in transformComponent.children) child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && mb) received |= mb.CallByName(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            for (Transform t = transformComponent; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb && mb) received |= mb.CallByName(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal string Path() => transformComponent.parent == null ? name : transformComponent.parent.gameObject.Path() + "/" + name;

        /// <summary>Finds an active object by name or a/b/c path; a missing one is a blank placeholder at that path.</summary>
        public static GameObject Find(string name)
        {
            GameObject found = FindExisting(name);
            if (found != null) return found;
            string[] parts = name.TrimStart('/').Split('/');
            GameObject root = EngineLoop.AllGameObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
            if (root == null)
            {
                root = new GameObject(parts[0]);
                EngineLoop.LogPlaceholder("scene object " + parts[0]);
            }
            return parts.Length == 1 ? root : root.transform.Find(string.Join("/", parts.Skip(1)))?.gameObject;
        }

        internal static GameObject FindExisting(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null here, and an empty array in FindGameObjectsWithTag,
        /// unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

    }


    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }

        /// <summary>The engine's old forms of the component shortcuts.</summary>
        public Renderer renderer => GetComponent<Renderer>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
        public Camera camera => GetComponent<Camera>();
        public bool active { get => owner.active; set => owner.SetActive(value); }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessageUpwards(methodName, value, options);

        internal virtual void BecameActive() { }
        internal virtual void BecameInactive() { }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner == null || !owner.activeInHierarchy || !awoken) return;
                if (value) OnEnabledChanged(true); else OnEnabledChanged(false);
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;

        internal virtual void OnEnabledChanged(bool enabledNow) { }
    }
}
