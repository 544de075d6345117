/*
 * Draws the edited track's BRE byte curve across the visible part of the piano roll when the Show
 * toggle is on, and rebuilds its mesh in OnPopulateMesh. The scroll offset comes from
 * PianoInterface, and VSEditor's PianoX2Pos and Pos2PianoX convert between piano x and sample
 * positions. Draw only flips the graphic color, which makes Unity rebuild the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class BRE : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;
        public Color Color;

        private bool isShow
        {
            get
            {
                return Show.isOn;
            }
        }
        public bool isEdit
        {
            get
            {
                return Edit.isOn;
            }
        }

        private void Update()
        {

        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            if (isShow)
            {
                Rect rect = GetComponent<RectTransform>().rect;
                float width = rect.width;
                float height = rect.height;
                float pianoX = - VSEditor.PianoInterface.anchoredPosition.x;
                float pianoMaxX = pianoX + width;
                // Byte values map linearly onto the lane height, with 0 on the bottom edge and 255
                // on the top.
                float r = height / 255;

                float size;
                // Edit mode doubles the stroke width and dims the whole lane with a translucent
                // black backdrop.
                if (isEdit)
                {
                    size = 2;
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }

                // At scale 1 or more, positions i0 up to i1 - 1 become points joined by segments,
                // so i0 = 10 and i1 = 14 give 4 points and 3 segments.
                if (VSEditor.PianoScaleX >= 1)
                {
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = (int)VSEditor.PianoX2Pos(pianoMaxX);
                    List<Vector2> points = new List<Vector2>();
                    for (int i = i0; i < i1; i++)
                    {
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - pianoX, VSEditor.EditTrack.BRE[i] * r));
                    }
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, size));
                    }
                }
                else
                {
                    // Below scale 1, each size-wide column draws one bar spanning the min and max
                    // of the samples under it.
                    float halfSize = size / 2;
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = i0 + 1;
                    float x0 = pianoX;
                    byte min = VSEditor.EditTrack.BRE[i1];
                    byte max = min;
                    while (x0 < pianoMaxX - size)
                    {
                        // Stepping back one position seeds min and max with the previous column's
                        // last sample, so neighbouring bars share a value and the trace stays
                        // joined.
                        i1--;
                        i0 = (int)VSEditor.PianoX2Pos(x0 + size);
                        min = VSEditor.EditTrack.BRE[i1];
                        max = min;
                        i1++;
                        while (i1 <= i0)
                        {
                            if (VSEditor.EditTrack.BRE[i1] < min)
                            {
                                min = VSEditor.EditTrack.BRE[i1];
                            }
                            if (VSEditor.EditTrack.BRE[i1] > max)
                            {
                                max = VSEditor.EditTrack.BRE[i1];
                            }
                            i1++;
                        }
                        // Bars are padded by half the stroke at both ends, so a flat run of 100
                        // with r = 1 and size 1 still draws from 99.5 to 100.5.
                        vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, x0 + size - pianoX, max * r + halfSize, min * r - halfSize, Color));
                        x0 += size;
                    }
                    // The final, narrower column runs to the right edge and extends the last full
                    // column's min and max with the remaining samples.
                    int i2 = (int)VSEditor.PianoX2Pos((int)pianoMaxX);
                    while (i1 <= i2)
                    {
                        if (VSEditor.EditTrack.BRE[i1] < min)
                        {
                            min = VSEditor.EditTrack.BRE[i1];
                        }
                        if (VSEditor.EditTrack.BRE[i1] > max)
                        {
                            max = VSEditor.EditTrack.BRE[i1];
                        }
                        i1++;
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, pianoMaxX - pianoX, max * r + halfSize, min * r - halfSize, Color));
                }
            }
        }
        private bool state;
        /// <summary>
        /// Each call sets a color different from the last one, which marks the graphic dirty so
        /// that OnPopulateMesh runs again; the quads themselves take the Color field.
        /// </summary>
        public void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
