// Stand-in for the game engine (UnityEngine): position and place in the object tree (parent, ordered children).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World position is the sum of the local positions up the parents (no rotation or scale
    /// applied). Enumerating a Transform gives its children in order.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal Transform m_Parent;
        [NonSerialized]
        internal List<Transform> m_Children = new List<Transform>();
        [SerializeField]
        internal Vector3 m_LocalPosition;
        [SerializeField]
        internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField]
        internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent => m_Parent;
        public int childCount => m_Children.Count;

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves this object under parent (null: a root), last among its children. With
        /// worldPositionStays the world position is kept. Activation messages follow any change
        /// of activeInHierarchy.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this || (parent != null && parent.IsChildOf(this)))
            {
                Debug.LogError("SetParent: a Transform cannot be its own ancestor.");
                return;
            }
            bool wasActive = m_GameObject.activeInHierarchy;
            Vector3 world = position;
            Attach(parent);
            if (worldPositionStays)
            {
                position = world;
            }
            bool nowActive = m_GameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                Engine.HierarchyActiveChanged(m_GameObject, nowActive);
            }
        }

        /// <summary>Links this last under parent (or as the last root), with no messages.</summary>
        internal void Attach(Transform parent)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else
            {
                Engine.RemoveRoot(m_GameObject);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
            else
            {
                Engine.AddRoot(m_GameObject);
            }
        }

        public void SetAsLastSibling()
        {
            Attach(m_Parent);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A descendant by '/'-separated names of children (inactive ones included), or null.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }

        /// <summary>Puts rect in this Transform's place (same parent, children and local values).</summary>
        internal void ReplaceBy(Transform rect)
        {
            GameObject go = m_GameObject;
            rect.m_LocalPosition = m_LocalPosition;
            rect.m_LocalRotation = m_LocalRotation;
            rect.m_LocalScale = m_LocalScale;
            rect.m_Parent = m_Parent;
            if (m_Parent != null)
            {
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rect;
            }
            rect.m_Children = m_Children;
            foreach (Transform child in rect.m_Children)
            {
                child.m_Parent = rect;
            }
            m_Children = new List<Transform>();
            m_Parent = null;
            go.m_Components[go.m_Components.IndexOf(this)] = rect;
            go.m_Transform = rect;
            m_Destroyed = true;
        }
    }
}
