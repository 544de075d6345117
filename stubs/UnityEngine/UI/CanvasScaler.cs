// Stand-in for the game engine (UnityEngine.UI): the UI scale of a canvas (only the factor is kept).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        private float m_ScaleFactor = 1;

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = Mathf.Max(0.01f, value);
        }
    }
}
