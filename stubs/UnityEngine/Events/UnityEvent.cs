// Stand-in for the game engine (UnityEngine.Events): events with listeners, as the inspector and scripts wire them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Two kinds of listeners, as in the engine: persistent ones (what the inspector wires in a
    /// scene; the host's scene builders add them with AddPersistentListener) and runtime ones
    /// (AddListener). Invoke calls the persistent ones first, then the runtime ones, in order
    /// of adding, on a snapshot of the lists.
    /// Instantiate copies the persistent ones, retargeted to the copy; runtime ones are not copied.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        internal List<Delegate> m_Persistent = new List<Delegate>();
        [NonSerialized]
        internal List<Delegate> m_Runtime = new List<Delegate>();

        protected void AddDelegate(Delegate d, bool persistent)
        {
            if (d != null)
            {
                (persistent ? m_Persistent : m_Runtime).Add(d);
            }
        }

        protected Delegate[] Snapshot()
        {
            Delegate[] all = new Delegate[m_Persistent.Count + m_Runtime.Count];
            m_Persistent.CopyTo(all, 0);
            m_Runtime.CopyTo(all, m_Persistent.Count);
            return all;
        }

        /// <summary>A new event of the same type holding the persistent listeners passed through remap.</summary>
        internal UnityEventBase CopyFor(Func<Delegate, Delegate> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in m_Persistent)
            {
                copy.m_Persistent.Add(remap(d));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call, false);

        /// <summary>Host: a listener as wired in the inspector (copied by Instantiate).</summary>
        public void AddPersistentListener(UnityAction call) => AddDelegate(call, true);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call, false);

        /// <summary>Host: a listener as wired in the inspector (copied by Instantiate).</summary>
        public void AddPersistentListener(UnityAction<T0> call) => AddDelegate(call, true);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
