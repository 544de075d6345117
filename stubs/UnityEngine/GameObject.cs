// Stand-in for the game engine (UnityEngine): an object of the scene, holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized]
        internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized]
        internal Transform m_Transform;
        [NonSerialized]
        internal bool m_ActiveSelf = true;

        /// <summary>A new active root object with a Transform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.AddRoot(this);
        }

        /// <summary>A new root object with these components added in order (typeof(RectTransform) replaces the Transform).</summary>
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>Used by Instantiate: no Transform, not a root, no messages.</summary>
        internal GameObject(string name, bool bare)
        {
            this.name = name;
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return parent == null || parent.m_GameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Changes activeSelf; when that changes activeInHierarchy, the behaviours below get Awake
        /// (first time), or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                // Only Awake (on first activation) or OnDisable follow from here. Unity also sends
                // OnEnable when an object becomes active in the hierarchy, but this stub never
                // does.
                Engine.HierarchyActiveChanged(this, now);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds a component (first the ones its RequireComponent attributes name). On an active
        /// object a MonoBehaviour gets Awake at once. Adding a RectTransform
        /// replaces the Transform.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            if (componentType == typeof(RectTransform) && m_Transform is RectTransform)
            {
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // This stub reads only the first type that a RequireComponent attribute names.
                // Unity also adds the second and third types the attribute can list.
                Type required = require.m_Type0;
                if (required != componentType && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            Engine.Deserialized(component);
            if (component is RectTransform rect)
            {
                m_Transform.ReplaceBy(rect);
                return rect;
            }
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                // A behaviour added to an active object gets Awake here but no OnEnable, unlike
                // Unity, which calls both at once.
                Engine.Activate(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        /// <summary>This object first, then its children depth-first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Collect(child.m_GameObject, includeInactive, list);
            }
        }
    }
}
