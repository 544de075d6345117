/*
 * Draws one of the edited track's byte curves over the visible stretch of the piano roll when Show
 * is on. Values and Draw are virtual, so derived lanes reuse this mesh code with their own curve.
 * OnPopulateMesh reads the scroll offset from PianoInterface and converts between piano x and
 * sample positions through VSEditor. Draw flips the graphic color on each call, which makes Unity
 * rebuild the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class DYN : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;
        public Color Color;

        /// <summary>
        /// The edited track's curve this lane draws; GEN, GWL and XSY draw theirs the same way.
        /// </summary>
        protected virtual List<byte> Values => VSEditor.EditTrack.DYN;

        /// <summary>
        /// Public because CUR also rebuilds the cut markers while XSY is shown.
        /// </summary>
        public bool isShow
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
                // Negating the anchored x gives the piano x at the lane's left edge, and adding
                // the lane width gives the right edge.
                float pianoX = - VSEditor.PianoInterface.anchoredPosition.x;
                float pianoMaxX = pianoX + width;
                // r maps bytes onto the height: with a height of 127.5, a value of 200 sits at
                // 100.
                float r = height / 255;

                float size;
                // Edit mode uses a stroke of 2 instead of 1 and lays a translucent black backdrop
                // over the whole lane.
                if (isEdit)
                {
                    size = 2;
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }

                // At PianoScaleX 1 or more, positions i0 up to i1 - 1 become points joined by
                // segments of width size. For example, i0 = 10 and i1 = 14 give 4 points and 3
                // segments, and fewer than two points draw nothing.
                if (VSEditor.PianoScaleX >= 1)
                {
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = (int)VSEditor.PianoX2Pos(pianoMaxX);
                    List<Vector2> points = new List<Vector2>();
                    for (int i = i0; i < i1; i++)
                    {
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - pianoX, Values[i] * r));
                    }
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, size));
                    }
                }
                else
                {
                    // Below scale 1, the lane is cut into size-wide columns, and each column draws
                    // one bar from the min to the max sample under it.
                    float halfSize = size / 2;
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    // i1 starts one past i0, so after the loop steps back, the first column is
                    // seeded with sample i0.
                    int i1 = i0 + 1;
                    float x0 = pianoX;
                    byte min = Values[i1];
                    byte max = min;
                    while (x0 < pianoMaxX - size)
                    {
                        // Stepping back seeds min and max with the previous column's last sample,
                        // so neighbouring bars share a value and the trace stays continuous.
                        i1--;
                        i0 = (int)VSEditor.PianoX2Pos(x0 + size);
                        min = Values[i1];
                        max = min;
                        i1++;
                        while (i1 <= i0)
                        {
                            if (Values[i1] < min)
                            {
                                min = Values[i1];
                            }
                            if (Values[i1] > max)
                            {
                                max = Values[i1];
                            }
                            i1++;
                        }
                        // Padding by halfSize keeps flat runs visible: a constant 100 with r = 1
                        // and size 1 draws from 99.5 to 100.5.
                        vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, x0 + size - pianoX, max * r + halfSize, min * r - halfSize, Color));
                        x0 += size;
                    }
                    // The last partial column takes the rest of the samples up to the right edge,
                    // starting again from the last sample of the previous column.
                    min = Values[i1 - 1];
                    max = min;
                    int i2 = (int)VSEditor.PianoX2Pos((int)pianoMaxX);
                    while (i1 <= i2)
                    {
                        if (Values[i1] < min)
                        {
                            min = Values[i1];
                        }
                        if (Values[i1] > max)
                        {
                            max = Values[i1];
                        }
                        i1++;
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, pianoMaxX - pianoX, max * r + halfSize, min * r - halfSize, Color));
                }
            }
        }
        private bool state;
        /// <summary>
        /// The quads take the Color field, so this white and black flip only serves to make color
        /// differ on each call and mark the mesh dirty.
        /// </summary>
        public virtual void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
