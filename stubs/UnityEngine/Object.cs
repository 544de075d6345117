// Stand-in for the game engine (UnityEngine): the base of every engine object (name, destroy, copy).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [SerializeField]
        private string m_Name = "";
        [NonSerialized]
        internal bool m_Destroyed;
        [NonSerialized]
        internal bool m_DestroyPending;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        /// <summary>
        /// A copy of original (a GameObject or a Component): the whole GameObject with its
        /// children and components and their field values; references to objects inside the copied
        /// hierarchy point to the copies. The copy is named "name(Clone)"; Awake runs on it
        /// when it is active.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone.Instantiate(original, parent);
        }

        /// <summary>Destroyed after the current phase of the frame (or the current host event).</summary>
        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>False for null and for a destroyed object.</summary>
        public static implicit operator bool(Object exists)
        {
            return (object)exists != null && !exists.m_Destroyed;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }
    }
}
