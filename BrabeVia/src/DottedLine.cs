/*
 * Draws a dashed line across its RectTransform from quads in the graphic's color: horizontally
 * from the left edge or vertically from the bottom edge. Length holds a repeating pattern in which
 * even indices are dashes and odd indices are gaps. LineWidth is the thickness, centered on the
 * local axis at zero rather than on the middle of the rect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class DottedLine : MaskableGraphic
    {
        public LineType LineType;
        public float LineWidth;
        public List<float> Length;

        private void Update()
        {

        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // A pattern summing to zero would never advance x or y, so the loop could not end; an
            // empty or all-zero pattern draws nothing instead.
            if (VSMath.Sum(Length) == 0)
            {
                return;
            }

            RectTransform rectTransform = GetComponent<RectTransform>();

            float x;
            float offsetX;
            float y;
            float offsetY;
            float endX;
            float endY;

            float halfWidth;

            // LineType values other than these two leave the mesh empty.
            switch (LineType)
            {
                case LineType.Horizontal:
                    x = rectTransform.rect.x;
                    offsetX = x + rectTransform.rect.width;
                    halfWidth = LineWidth / 2;
                    y = -halfWidth;
                    offsetY = halfWidth;

                    float maxX = offsetX;
                    // The whole pattern is laid down before the bound is checked again, so the
                    // last dash can run past the edge. For example, Length {4, 2} over x = -10 to
                    // 10 draws -10..-6, -4..0, 2..6 and 8..12.
                    while (x < maxX)
                    {
                        // Because i restarts at 0 on every pass, an odd-length pattern does not
                        // swap phase: {4, 2, 1} draws 4, skips 2, draws 1, then draws 4 directly
                        // after it.
                        for (int i = 0; i < Length.Count; i++)
                        {
                            endX = x + Length[i];
                            if (i % 2 == 0)
                            {
                                UIVertex[] verts = new UIVertex[4];
                                verts[0].position = new Vector3(x, y);
                                verts[1].position = new Vector3(endX, y);
                                verts[2].position = new Vector3(endX, offsetY);
                                verts[3].position = new Vector3(x, offsetY);
                                for (int j = 0; j < 4; j++)
                                {
                                    verts[j].color = color;
                                }
                                vh.AddUIVertexQuad(verts);
                            }
                            x = endX;
                        }
                    }
                    break;
                case LineType.Vertical:
                    // This is the same walk along y from the bottom edge, with each quad spanning
                    // -halfWidth to halfWidth in x.
                    y = rectTransform.rect.y;
                    offsetY = y + rectTransform.rect.height;
                    halfWidth = LineWidth / 2;
                    x = -halfWidth;
                    offsetX = halfWidth;

                    float maxY = offsetY;
                    while (y < maxY)
                    {
                        for (int i = 0; i < Length.Count; i++)
                        {
                            endY = y + Length[i];
                            if (i % 2 == 0)
                            {
                                UIVertex[] verts = new UIVertex[4];
                                verts[0].position = new Vector3(x, y);
                                verts[1].position = new Vector3(offsetX, y);
                                verts[2].position = new Vector3(offsetX, endY);
                                verts[3].position = new Vector3(x, endY);
                                for (int j = 0; j < 4; j++)
                                {
                                    verts[j].color = color;
                                }
                                vh.AddUIVertexQuad(verts);
                            }
                            y = endY;
                        }
                    }
                    break;
            }
        }
    }
}
