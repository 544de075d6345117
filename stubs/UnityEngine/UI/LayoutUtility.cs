// Stand-in for the game engine (UnityEngine.UI): preferred sizes, taken from a Text on the object or below it.
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            Text text = FindText(rect);
            return text != null ? text.preferredWidth : 0;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            Text text = FindText(rect);
            return text != null ? text.preferredHeight : 0;
        }

        private static Text FindText(RectTransform rect)
        {
            return rect == null ? null : rect.gameObject.GetComponentInChildren<Text>(true);
        }
    }
}
