// Stand-in for the game engine (UnityEngine): the mouse cursor image (never drawn).
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
