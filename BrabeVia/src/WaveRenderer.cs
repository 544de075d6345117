using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Draws a list of values as a line in the graphic's colour. Value i sits at
    /// x = (i - offset.x) * scale.x from the left edge (offset.x is the first visible index) and at
    /// y = value * scale.y + offset.y from the pivot (offset.y is in pixels).
    /// </summary>
    public class WaveRenderer : MaskableGraphic
    {
        const float LineWidth = 1f;
        List<float> values = new List<float>();
        Vector2 scale = new Vector2(1, 1);
        Vector2 offset = Vector2.zero;

        public void SetValue(List<float> values)
        {
            this.values = values;
            SetVerticesDirty();
        }

        public void SetScaleAndOffset(Vector2 scale, Vector2 offset)
        {
            this.scale = scale;
            this.offset = offset;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (values.Count == 0 || scale.x <= 0)
                return;
            Rect rect = GetComponent<RectTransform>().rect;
            float left = rect.xMin;
            float width = rect.width;
            if (scale.x >= 1)
            {
                // One value per pixel or less: a line through the visible points and one point
                // past each edge.
                int i0 = Math.Max(0, (int)Math.Floor(offset.x));
                int i1 = Math.Min(values.Count - 1, (int)Math.Ceiling(offset.x + width / scale.x));
                for (int i = i0; i < i1; i++)
                {
                    Vector2 from = new Vector2(left + (i - offset.x) * scale.x, values[i] * scale.y + offset.y);
                    Vector2 to = new Vector2(left + (i + 1 - offset.x) * scale.x, values[i + 1] * scale.y + offset.y);
                    vh.AddUIVertexQuad(VSMath.GetQuad(from, to, color, LineWidth));
                }
            }
            else
            {
                // Several values per pixel: each pixel column is a bar from the lowest to the
                // highest of its values. Each column also takes the first value of the next one,
                // so neighbouring bars meet.
                float half = LineWidth / 2;
                for (int x = 0; x < width; x++)
                {
                    int a = (int)Math.Floor(offset.x + x / scale.x);
                    int b = (int)Math.Floor(offset.x + (x + 1) / scale.x);
                    if (b < 0)
                        continue;
                    if (a >= values.Count)
                        break;
                    a = Math.Max(a, 0);
                    b = Math.Min(b, values.Count - 1);
                    float min = values[a];
                    float max = min;
                    for (int i = a + 1; i <= b; i++)
                    {
                        if (values[i] < min)
                            min = values[i];
                        if (values[i] > max)
                            max = values[i];
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(left + x, left + x + 1, max * scale.y + offset.y + half, min * scale.y + offset.y - half, color));
                }
            }
        }
    }
}
