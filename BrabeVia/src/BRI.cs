/*
 * Draws the edited track's BRI curve, a list of byte samples, as quads in a Unity UI mesh over the
 * visible stretch of the piano roll. Draw flips the graphic colour, which marks it dirty, and
 * Unity then calls OnPopulateMesh to rebuild the mesh. OnPopulateMesh reads the scroll offset from
 * VSEditor.PianoInterface, turns the visible x range into sample indices with PianoX2Pos and back
 * with Pos2PianoX, and builds each quad with VSMath.GetQuad. The Show toggle gates all drawing and
 * the Edit toggle sets line width and the backdrop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class BRI : MaskableGraphic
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
                // Negating the content's anchored x gives the content-space x at the left edge, so
                // an anchored x of -300 gives 300; every vertex subtracts pianoX again to land in
                // local coordinates.
                float pianoX = - VSEditor.PianoInterface.anchoredPosition.x;
                float pianoMaxX = pianoX + width;
                // Curve values are bytes, so 255 maps to the full height.
                float r = height / 255;

                float size;
                // Edit mode doubles the width of segments and bars and lays a translucent dark
                // backdrop under them.
                if (isEdit)
                {
                    size = 2;
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }

                // At a scale of 1 or more each sample becomes a point joined by segments; when
                // zoomed out, columns are drawn as min-max bars.
                if (VSEditor.PianoScaleX >= 1)
                {
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = (int)VSEditor.PianoX2Pos(pianoMaxX);
                    List<Vector2> points = new List<Vector2>();
                    // Samples run from the one at the left edge up to, but not including, the one
                    // at the right edge.
                    for (int i = i0; i < i1; i++)
                    {
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - pianoX, VSEditor.EditTrack.BRI[i] * r));
                    }
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, size));
                    }
                }
                else
                {
                    float halfSize = size / 2;
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = i0 + 1;
                    float x0 = pianoX;
                    // Seeds min and max; the first pass of the loop below reloads them, and if the
                    // loop never runs they carry straight into the final column.
                    byte min = VSEditor.EditTrack.BRI[i1];
                    byte max = min;
                    // Full columns are size units wide: with size 2 and width 100, columns start
                    // at offsets 0 to 96, 49 in all, and the last 2 units go to the final column.
                    while (x0 < pianoMaxX - size)
                    {
                        // Steps back one sample so each column overlaps the one before and the
                        // bars stay joined.
                        i1--;
                        // i0 becomes the last sample under the column's right edge, and i1 then
                        // scans from one before the column's first new sample up to it.
                        i0 = (int)VSEditor.PianoX2Pos(x0 + size);
                        min = VSEditor.EditTrack.BRI[i1];
                        max = min;
                        i1++;
                        while (i1 <= i0)
                        {
                            if (VSEditor.EditTrack.BRI[i1] < min)
                            {
                                min = VSEditor.EditTrack.BRI[i1];
                            }
                            if (VSEditor.EditTrack.BRI[i1] > max)
                            {
                                max = VSEditor.EditTrack.BRI[i1];
                            }
                            i1++;
                        }
                        // Top and bottom are pushed out by halfSize so a flat stretch still shows
                        // as a bar size units thick.
                        vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, x0 + size - pianoX, max * r + halfSize, min * r - halfSize, Color));
                        x0 += size;
                    }
                    // The last narrower column takes the samples that remain up to the right edge.
                    int i2 = (int)VSEditor.PianoX2Pos((int)pianoMaxX);
                    // min and max still hold the last full column's range here, so this column
                    // extends that range rather than starting over.
                    while (i1 <= i2)
                    {
                        if (VSEditor.EditTrack.BRI[i1] < min)
                        {
                            min = VSEditor.EditTrack.BRI[i1];
                        }
                        if (VSEditor.EditTrack.BRI[i1] > max)
                        {
                            max = VSEditor.EditTrack.BRI[i1];
                        }
                        i1++;
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, pianoMaxX - pianoX, max * r + halfSize, min * r - halfSize, Color));
                }
            }
        }
        private bool state;
        /// <summary>
        /// Switching the colour each call forces the mesh to be rebuilt.
        /// </summary>
        public void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
