// Stand-in for the game engine (UnityEngine): the mouse cursor image (kept, never drawn).
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public static class Cursor
    {
        /// <summary>The texture last given to SetCursor (null: the default arrow).</summary>
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
        }
    }
}
