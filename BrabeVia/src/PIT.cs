/*
 * Draws the edit track's pitch curve over the piano-roll view as UI mesh quads, with VSEditor
 * turning positions and pitches into screen coordinates. Nothing is drawn unless the Show toggle
 * is on, and the Edit toggle adds a translucent dark backdrop and doubles the stroke width. When
 * PianoScaleX is at least 1, the curve is a line through each visible position. Otherwise each
 * stroke-wide column becomes one bar spanning the lowest to highest value inside it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class PIT : MaskableGraphic
    {
        private bool isShow => Show.isOn;
        public bool isEdit => Edit.isOn;

        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;
        /// <summary>
        /// Colour of the curve quads, separate from the Graphic colour that Draw switches.
        /// </summary>
        public Color Color;

        bool state;

        void Update()
        {

        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (isShow)
            {
                float Left, Right, Width, Height, PIT_width;
                Width = GetComponent<RectTransform>().rect.width;
                Height = GetComponent<RectTransform>().rect.height;
                // Left comes from the piano view's scroll offset, and Right is capped at the track
                // end; e.g. Left 0, a width of 800 and a track end at 500 give Right 500.
                Left = -VSEditor.PianoInterface.anchoredPosition.x;
                Right = Mathf.Min(Left + Width, VSEditor.Pos2PianoX(VSEditor.EditTrack.Duration));
                if (isEdit)
                {
                    PIT_width = 2;
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, Width, 0, Height, new Color(0, 0, 0, 0.2f)));
                }
                else PIT_width = 1;
                float pianoY = VSEditor.PianoInterface.anchoredPosition.y;
                if (VSEditor.PianoScaleX >= 1)
                {
                    int StartPos = (int)VSEditor.PianoX2Pos(Left);
                    int EndPos = (int)VSEditor.PianoX2Pos(Right);
                    var points = new System.Collections.Generic.List<Vector2>();
                    for (int i = StartPos; i < EndPos; i++)
                    {
                        // Each value is the note pitch at the position's index plus its PIT
                        // offset, times 0.01, then shifted by the vertical scroll.
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - Left, VSEditor.Pitch2PianoY(0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(i)] + VSEditor.EditTrack.PIT[i])) + pianoY));
                    }
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        // Consecutive points are joined by stroke-wide quads, so n points give n -
                        // 1 segments.
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, PIT_width));
                    }
                }
                else
                {
                    float halfWidth = PIT_width / 2;
                    // Padding max and min by half the stroke keeps a flat column, where min equals
                    // max, PIT_width tall.
                    float bottomOffset = pianoY - halfWidth;
                    float topOffset = pianoY + halfWidth;
                    int i = (int)VSEditor.PianoX2Pos(Left);
                    int j = i + 1;
                    float x = Left;
                    float min = 0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(j)] + VSEditor.EditTrack.PIT[j]);
                    float max = min;
                    while (x < Right - PIT_width)
                    {
                        // Stepping j back seeds min and max with the previous column's last
                        // position, so neighbouring bars overlap and the curve stays joined. j is
                        // then restored before the scan up to i.
                        --j;
                        i = (int)VSEditor.PianoX2Pos(x + PIT_width);
                        min = 0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(j)] + VSEditor.EditTrack.PIT[j]);
                        max = min;
                        ++j;
                        for (; j <= i; ++j)
                        {
                            float y = 0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(j)] + VSEditor.EditTrack.PIT[j]);
                            if (y < min) { min = y; }
                            if (y > max) { max = y; }
                        }
                        vh.AddUIVertexQuad(VSMath.GetQuad(x - Left, x + PIT_width - Left, VSEditor.Pitch2PianoY(max) + topOffset, VSEditor.Pitch2PianoY(min) + bottomOffset, Color));
                        x += PIT_width;
                    }
                    // Adds the positions before Right that the loop did not reach into the last,
                    // narrower bar, which starts again from the last value of the previous one.
                    min = 0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(j - 1)] + VSEditor.EditTrack.PIT[j - 1]);
                    max = min;
                    for (i = (int)VSEditor.PianoX2Pos((int)Right); j < i; ++j)
                    {
                        float y = 0.01f * (VSEditor.EditTrack.pitch[VSEditor.EditProject.Pos2Index(j)] + VSEditor.EditTrack.PIT[j]);
                        if (y < min) { min = y; }
                        if (y > max) { max = y; }
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(x - Left, Right - Left, VSEditor.Pitch2PianoY(max) + topOffset, VSEditor.Pitch2PianoY(min) + bottomOffset, Color));
                }
            }
        }
        public void Draw()
        {
            // Switches the Graphic colour on each call: black first, then white, and so on.
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
