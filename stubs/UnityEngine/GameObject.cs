// Stand-in for Unity's GameObject: components, activation, hierarchy queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene: a Transform (or RectTransform) and components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool ActiveSelfField = true;

        public GameObject(string name) : this(name, false, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), true)
        {
            foreach (var type in components)
            {
                if (type != typeof(Transform) && type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rect, bool root)
        {
            this.name = name;
            AttachComponent(rect ? new RectTransform() : new Transform());

            if (root)
            {
                Engine.AddRoot(this);
            }
        }

        public Transform transform => (Transform)ComponentList[0];

        public bool activeSelf => ActiveSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t is not null; t = t.ParentField)
                {
                    if (!t.gameObject.ActiveSelfField)
                    {
                        return false;
                    }
                }

                return !IsDestroyed;
            }
        }

        /// <summary>Activates or deactivates the object; OnEnable/OnDisable and Awake follow the change.</summary>
        public void SetActive(bool value)
        {
            // A destroyed object returns here without effect, where Unity throws a
            // MissingReferenceException when SetActive is called on it.
            if (ActiveSelfField == value || IsDestroyed)
            {
                return;
            }

            ActiveSelfField = value;
            Engine.Sync(this);
        }

        /// <summary>Adds a component (required components first) and wakes it if the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            // Only the first type of each RequireComponent is honoured here; Unity's attribute can
            // name up to three types, and Unity adds them all.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var required = require.m_Type0;

                if (GetComponent(required) is not null)
                {
                    continue;
                }

                if (required == typeof(RectTransform))
                {
                    transform.BecomeRect();
                }
                else
                {
                    AddComponent(required);
                }
            }

            if (componentType == typeof(RectTransform))
            {
                return transform.BecomeRect();
            }

            // No DisallowMultipleComponent check is made, so a second copy of such a component is
            // added here; Unity refuses the addition and logs an error.
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);

            if (component is Behaviour behaviour)
            {
                Engine.Wake(behaviour);
            }

            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void AttachComponent(Component component)
        {
            component.GameObjectField = this;
            ComponentList.Add(component);
        }

        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => ComponentList.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>Components of the type on this object and its children, depth-first, self first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();

            foreach (var go in Walk())
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    found.AddRange(go.ComponentList.OfType<T>());
                }
            }

            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is not null; t = t.ParentField)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var component = t.gameObject.GetComponent(typeof(T));

                    if (component is not null)
                    {
                        return (T)(object)component;
                    }
                }
            }

            return default;
        }

        /// <summary>This object and all its descendants, depth-first, self first.</summary>
        internal List<GameObject> Walk()
        {
            var list = new List<GameObject>();
            Collect(list);
            return list;
        }

        private void Collect(List<GameObject> list)
        {
            list.Add(this);

            foreach (var child in transform.Children)
            {
                child.gameObject.Collect(list);
            }
        }
    }
}
