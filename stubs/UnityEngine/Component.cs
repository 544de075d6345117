// Stand-in for the game engine (UnityEngine): the base of everything attached to a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized]
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        /// <summary>The GameObject's name.</summary>
        public override string name => m_GameObject != null ? m_GameObject.name : base.name;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    }
}
