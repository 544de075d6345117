using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Draws recorded audio over the piano roll, one min-max bar per pixel column, in the same
    /// viewport space as NoteTrackWaveRender (x from 0 at the view's left edge, pivot at mid height).
    /// </summary>
    public class RecordWaveRender : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Color Color;
        /// <summary>
        /// Recorded samples at the project rate, 16-bit scale (±32768 fills the height).
        /// </summary>
        public List<float> Samples = new List<float>();
        /// <summary>
        /// Project sample index of Samples[0].
        /// </summary>
        public int StartIndex;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (Samples.Count == 0)
            {
                return;
            }

            float Left = -VSEditor.PianoInterface.anchoredPosition.x;
            float Width = GetComponent<RectTransform>().rect.width;
            float scale = GetComponent<RectTransform>().rect.height / 65536f;
            int end = StartIndex + Samples.Count;
            int index0 = VSEditor.EditProject.Pos2Index(VSEditor.PianoX2Pos(Left));
            for (int i = 0; i < Width; i++)
            {
                // Sample range of this column, clipped to the recording.
                int index1 = VSEditor.EditProject.Pos2Index(VSEditor.PianoX2Pos(Left + i + 1));
                int a = Math.Max(index0, StartIndex);
                int b = Math.Min(Math.Max(index1, index0 + 1), end);
                index0 = index1;
                if (a >= b)
                {
                    continue;
                }
                float max = Samples[a - StartIndex];
                float min = max;
                for (int j = a + 1; j < b; j++)
                {
                    float p = Samples[j - StartIndex];
                    if (p > max)
                    {
                        max = p;
                    }
                    if (p < min)
                    {
                        min = p;
                    }
                }
                vh.AddUIVertexQuad(VSMath.GetQuad(i, i + 1, min * scale, max * scale, Color));
            }
        }

        private bool state;
        /// <summary>
        /// Flips the colour so the graphic is marked dirty and the mesh is rebuilt.
        /// </summary>
        public void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
