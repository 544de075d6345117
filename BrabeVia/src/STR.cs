/*
 * Draws the edit track's STR curve, one byte per position in VSEditor.EditTrack.STR, as a UI mesh
 * across the visible width of the piano roll. Nothing is drawn unless the Show toggle is on, and
 * the Edit toggle adds a translucent backdrop and doubles the line width. When
 * VSEditor.PianoScaleX is at least 1, each position becomes a point of a polyline. Below that,
 * positions are grouped into columns one line-width wide, and each column is drawn as a bar from
 * its lowest to its highest value. Draw changes the graphic's color, which makes Unity rebuild the
 * mesh through OnPopulateMesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class STR : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;
        public Color Color;
        bool isShow { get { return Show.isOn; } }
        public bool isEdit { get { return Edit.isOn; } }
        bool state = false;

        private void Update()
        {
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (isShow)
            {
                float width = GetComponent<RectTransform>().rect.width;
                float height = GetComponent<RectTransform>().rect.height;
                // X1 and X2 are the left and right edges of the visible strip in piano
                // coordinates, and each quad subtracts X1 so it lands in this graphic's local
                // space.
                float X1 = -VSEditor.PianoInterface.anchoredPosition.x;
                float X2 = X1 + width;
                // Each byte step is height/255, so a value of 255 reaches the top; with a height
                // of 510, a value of 100 sits at y 200.
                float unit = height / 255;//单个方向
                float size;//用来显示STR的线宽
                if (isEdit)
                {
                    size = 2;//编辑状态
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }
                int i;
                if (VSEditor.PianoScaleX >= 1)
                {
                    int startX = (int)VSEditor.PianoX2Pos(X1);
                    int endX = (int)VSEditor.PianoX2Pos(X2);
                    List<Vector2> points = new List<Vector2>();
                    // Positions run from startX up to but not including endX, and with fewer than
                    // two points no segment is drawn.
                    for (i = startX; i < endX; i++)
                    {
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - X1, VSEditor.EditTrack.STR[i] * unit));
                    }
                    for (i = 0; i < points.Count - 1; i++)
                    {
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, size));
                    }
                }
                else
                {
                    float half = size / 2;
                    int columnEnd = (int)VSEditor.PianoX2Pos(X1);
                    // pos starts one past columnEnd so the loop below can step back one and seed the
                    // extremes from it.
                    int pos = columnEnd + 1;//下一像素
                    float point = X1;
                    byte min = VSEditor.EditTrack.STR[pos];
                    byte max = min;
                    while (point < X2 - size)
                    {
                        pos = pos - 1;
                        columnEnd = (int)VSEditor.PianoX2Pos(point + size);
                        // Each column reuses the last position of the previous column as its first
                        // sample, so adjacent bars overlap by one value and meet.
                        min = VSEditor.EditTrack.STR[pos];//第一个像素单独拿出来
                        max = min;
                        pos = pos + 1;
                        // The quad below runs between the smallest and largest value, inset by half
                        // the line width.
                        for (; pos <= columnEnd; pos++)
                        {
                            if (VSEditor.EditTrack.STR[pos] < min)
                                min = VSEditor.EditTrack.STR[pos];
                            if (VSEditor.EditTrack.STR[pos] > max)
                                max = VSEditor.EditTrack.STR[pos];
                        }//求区间最值
                        vh.AddUIVertexQuad(VSMath.GetQuad(point - X1, point + size - X1, max * unit + half, min * unit - half, Color));
                        point += size;
                    }
                    // The loop stops a full column short of X2, so the positions left up to X2 are
                    // folded into the running extremes and drawn as one narrower final bar.
                    int end = (int)VSEditor.PianoX2Pos((int)X2);
                    for (; pos <= end; pos++)
                    {
                        if (VSEditor.EditTrack.STR[pos] < min)
                            min = VSEditor.EditTrack.STR[pos];
                        if (VSEditor.EditTrack.STR[pos] > max)
                            max = VSEditor.EditTrack.STR[pos];
                    }//求区间最值
                    vh.AddUIVertexQuad(VSMath.GetQuad(point - X1, X2 - X1, max * unit + half, min * unit - half, Color));
                }
            }
        }
        public void Draw()
        {
            // This sets the inherited color property, not the Color field used for the curve, and
            // alternates it between white and black on each call.
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
