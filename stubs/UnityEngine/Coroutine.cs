// Stand-in for the game engine (UnityEngine): coroutine handles and the things a coroutine can yield.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>A running coroutine.</summary>
    public sealed class Coroutine
    {
        internal readonly IEnumerator m_Routine;
        internal MonoBehaviour m_Owner;
        internal bool m_Done;
        internal Func<bool> m_WaitUntil;
        internal int m_LastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    /// <summary>An operation that finishes later; a coroutine yielding it resumes on the first frame it is done.</summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
