// Stand-in for the game engine (UnityEngine.UI): a text label (no font: a fixed advance per character).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Layout of this stand-in: every character advances fontSize / 2, lines are fontSize * 1.2
    /// apart; the mesh has one quad per non-blank character.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                SetVerticesDirty();
            }
        }

        private string[] Lines => m_Text.Replace("\r\n", "\n").Split('\n');

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines)
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_FontSize * 0.5f;
            }
        }

        public float preferredHeight => m_Text.Length == 0 ? 0 : Lines.Length * m_FontSize * 1.2f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            string[] lines = Lines;
            float advance = m_FontSize * 0.5f;
            float lineHeight = m_FontSize * 1.2f;
            for (int l = 0; l < lines.Length; l++)
            {
                float top = r.yMax - l * lineHeight;
                for (int i = 0; i < lines[l].Length; i++)
                {
                    if (!char.IsWhiteSpace(lines[l][i]))
                    {
                        float x = r.xMin + i * advance;
                        AddQuad(vh, x, top - m_FontSize, x + advance, top, color);
                    }
                }
            }
        }
    }
}
