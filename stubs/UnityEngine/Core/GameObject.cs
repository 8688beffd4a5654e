// Stand-in for Unity's UnityEngine.GameObject (the engine can't be had here): a named list of components whose first
// is its Transform. AddComponent wakes the component at once when the object is active (Awake, OnEnable) and adds
// what [RequireComponent] asks for; SetActive sends OnEnable/OnDisable down the tree. A prefab/asset object
// (Engine.Prefab, asset bundles) is outside the scene: its components get no messages until it is instantiated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true;
        internal bool keep;
        internal bool asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Engine.objects.Add(this);
            comps.Add(Create(rect ? typeof(RectTransform) : typeof(Transform)));
        }

        /// <summary>
        /// On a destroyed GameObject, transform, GetComponent and AddComponent keep working in this
        /// stub and SetActive just returns, while Unity throws MissingReferenceException for each
        /// of these.
        /// </summary>
        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        internal bool Live => activeInHierarchy && !transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (self == value || destroyed) return;
            bool was = Live;
            self = value;
            if (Live != was) Engine.Propagate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var rt = (RectTransform)Create(type);
                    rt.TakeOver(transform);
                    comps[0] = rt;
                }
                return type.IsInstanceOfType(transform) ? transform : null;
            }
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { need.m_Type0, need.m_Type1, need.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = AddRaw(type);
            Engine.Activate(c);
            return c;
        }

        internal Component AddRaw(Type type)
        {
            var c = Create(type);
            comps.Add(c);
            Engine.comps.Add(c);
            return c;
        }

        private Component Create(Type type)
        {
            Component.building = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.go = this;
                return c;
            }
            finally
            {
                Component.building = null;
            }
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in comps)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children)
            {
                Collect(child.gameObject, list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }
}
