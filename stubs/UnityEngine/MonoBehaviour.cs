// Stand-in for the game engine (UnityEngine): a scripted component; the frame loop (Engine) sends its messages.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Messages found by reflection, private or public, the most-derived declaration called once:
    /// Awake, Start, Update, LateUpdate, OnDisable, OnApplicationQuit,
    /// OnAudioFilterRead(float[] data, int channels). See Engine for when each runs.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool m_Awoken;
        [NonSerialized]
        internal bool m_Started;
        [NonSerialized]
        internal bool m_EnableSent;

        /// <summary>Runs the routine at once up to its first yield, then one step per frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            return Engine.StartCoroutine(this, routine);
        }
    }
}
