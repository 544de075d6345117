// Stand-in for the game engine (UnityEngine.EventSystems): the data of one pointer event, filled by the host.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public InputButton button { get; set; }

        /// <summary>Screen position of the pointer (pixels, bottom-left origin).</summary>
        public Vector2 position { get; set; }

        /// <summary>Movement since the last event of this press.</summary>
        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
    }
}
