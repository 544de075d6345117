// Stand-in for the game engine (UnityEngine.EventSystems): the data of one pointer event, filled by the host.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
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

        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
    }
}
