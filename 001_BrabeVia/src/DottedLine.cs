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

            // A pattern that sums to zero would never move x or y forward, and the loop would
            // never end.
            if (VSMath.Sum(Length) == 0)
            {
                return;
            }

            RectTransform rectTransform = GetComponent<RectTransform>();

            float x;
            float offsetX;
            float y;
            float offsetY;
            float width;
            float height;

            float ofsetWidth;

            switch (LineType)
            {
                case LineType.Horizontal:
                    x = rectTransform.rect.x;
                    offsetX = x + rectTransform.rect.width;
                    ofsetWidth = LineWidth / 2;
                    y = -ofsetWidth;
                    offsetY = ofsetWidth;

                    float maxX = offsetX;
                    // Length entries alternate drawn and blank: even ones are dashes, odd ones are
                    // gaps. The pattern repeats until the edge is passed, so the last dash can run
                    // past the rect. With Length 4,2 dashes start every 6 units.
                    while (x < maxX)
                    {
                        for (int i = 0; i < Length.Count; i++)
                        {
                            width = x + Length[i];
                            if (i % 2 == 0)
                            {
                                UIVertex[] verts = new UIVertex[4];
                                verts[0].position = new Vector3(x, y);
                                verts[1].position = new Vector3(width, y);
                                verts[2].position = new Vector3(width, offsetY);
                                verts[3].position = new Vector3(x, offsetY);
                                for (int j = 0; j < 4; j++)
                                {
                                    verts[j].color = color;
                                }
                                vh.AddUIVertexQuad(verts);
                            }
                            x = width;
                        }
                    }
                    break;
                case LineType.Vertical:
                    y = rectTransform.rect.y;
                    offsetY = y + rectTransform.rect.height;
                    ofsetWidth = LineWidth / 2;
                    // The line is centred on the x axis and spans LineWidth in total.
                    x = -ofsetWidth;
                    offsetX = ofsetWidth;

                    float maxY = offsetY;
                    // The same alternating pattern runs bottom to top; the last dash may run past
                    // the top.
                    while (y < maxY)
                    {
                        for (int i = 0; i < Length.Count; i++)
                        {
                            height = y + Length[i];
                            if (i % 2 == 0)
                            {
                                UIVertex[] verts = new UIVertex[4];
                                verts[0].position = new Vector3(x, y);
                                verts[1].position = new Vector3(offsetX, y);
                                verts[2].position = new Vector3(offsetX, height);
                                verts[3].position = new Vector3(x, height);
                                for (int j = 0; j < 4; j++)
                                {
                                    verts[j].color = color;
                                }
                                vh.AddUIVertexQuad(verts);
                            }
                            y = height;
                        }
                    }
                    break;
            }
        }
    }
}
