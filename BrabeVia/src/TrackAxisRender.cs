/*
 * Draws the track-area time ruler as a UI mesh and lets the user recolor it and related editor
 * elements. Each Show method opens the shared color picker with the current color and passes the
 * matching Set method as the callback. Setters recolor Image or Text components directly. Only the
 * setters whose colors are baked into this mesh (background, bar, beat and quantization lines)
 * call Draw to force a rebuild. OnPopulateMesh reads the scroll offset, the viewport size and the
 * project's meter markers, then emits a background quad plus one or more quads per grid line in
 * the visible range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class TrackAxisRender : MaskableGraphic
    {
        public VSEditor VSEditor;
        public List<Image> AxisBack;
        public Color Back;
        public Color BarLine;
        public Color BeatLine;
        public Color QuantificationLine;
        public List<Image> HLine;
        public List<Image> SideHLine;
        public List<Image> SideVLine;
        public List<Text> Text;
        public Color TBBack;
        public Color TBText;
        public List<Image> Cursor;
        public List<Image> CursorHead;
        public List<Image> StartAndEnd;
        /// <summary>
        /// Static, so every instance shares it; the value is in screen pixels and is converted to
        /// canvas units in OnPopulateMesh.
        /// </summary>
        public static float LineWidth = 1;
        /// <summary>
        /// Heights in canvas units of the short beat and quantization ticks; bar lines span the
        /// full height instead.
        /// </summary>
        public float BeatLineHeight = 10;
        public float QuantificationLineHeight = 5;
        /// <summary>
        /// Self is the scrolled content rect and View the visible viewport; the negated anchored x
        /// and the viewport size together set the drawn range.
        /// </summary>
        public RectTransform Self;
        public RectTransform View;
        /// <summary>
        /// Flipped on every Draw so the color assigned there always differs from the previous one.
        /// </summary>
        private bool state;
        /// <summary>
        /// Viewport height captured at the start of each mesh rebuild, used as the top of the
        /// background and of bar lines.
        /// </summary>
        private float up;

        public void ShowBack()
        {
            // The picker calls SetBack with the chosen color.
            VSEditor.ColorPicker.Show(Back, SetBack);
        }

        /// <summary>
        /// Back is both applied to the AxisBack Images and baked into the background quad, so the
        /// mesh is rebuilt too.
        /// </summary>
        public void SetBack(Color color)
        {
            foreach (Image item in AxisBack)
            {
                item.color = color;
            }
            Back = color;
            Draw();
        }

        public void ShowBarLine()
        {
            VSEditor.ColorPicker.Show(BarLine, SetBarLine);
        }

        public void SetBarLine(Color color)
        {
            BarLine = color;
            Draw();
            // Also recolors the bar-index markers of the piano window, so both views share one
            // bar-line color.
            foreach (RectTransform rectTransform in PianoWindowRender.BarIndex)
            {
                rectTransform.GetComponent<Image>().color = color;
            }
        }

        public void ShowBeatLine()
        {
            VSEditor.ColorPicker.Show(BeatLine, SetBeatLine);
        }

        public void SetBeatLine(Color color)
        {
            BeatLine = color;
            Draw();
        }

        public void ShowQuantificationLine()
        {
            VSEditor.ColorPicker.Show(QuantificationLine, SetQuantificationLine);
        }

        public void SetQuantificationLine(Color color)
        {
            QuantificationLine = color;
            Draw();
        }

        public void ShowHLine()
        {
            // Seeds the picker from the first Image, so HLine must be non-empty; the other
            // list-based Show methods have the same requirement.
            VSEditor.ColorPicker.Show(HLine[0].color, SetHLine);
        }

        /// <summary>
        /// These lines are separate Image components, so no mesh rebuild is needed, unlike the
        /// ruler colors.
        /// </summary>
        public void SetHLine(Color color)
        {
            foreach (Image item in HLine)
            {
                item.color = color;
            }
        }

        public void ShowSideHLine()
        {
            VSEditor.ColorPicker.Show(SideHLine[0].color, SetSideHLine);
        }

        public void SetSideHLine(Color color)
        {
            foreach (Image item in SideHLine)
            {
                item.color = color;
            }
        }

        public void ShowSideVLine()
        {
            VSEditor.ColorPicker.Show(SideVLine[0].color, SetSideVLine);
        }

        public void SetSideVLine(Color color)
        {
            foreach (Image item in SideVLine)
            {
                item.color = color;
            }
        }

        public void ShowText()
        {
            VSEditor.ColorPicker.Show(Text[0].color, SetText);
        }

        /// <summary>
        /// One text color is applied to this ruler's labels and to the bar-number labels of both
        /// the track and piano windows.
        /// </summary>
        public void SetText(Color color)
        {
            foreach (Text item in Text)
            {
                item.color = color;
            }
            foreach (Text item in TrackWindowRender.BarText)
            {
                item.color = color;
            }
            foreach (Text item in PianoWindowRender.BarText)
            {
                item.color = color;
            }
        }

        public void ShowTBBack()
        {
            VSEditor.ColorPicker.Show(TBBack, SetTBBack);
        }

        public void SetTBBack(Color color)
        {
            TBBack = color;
            // Iterating a Transform enumerates its direct children; each child of the tempo and
            // beat containers is expected to carry an Image.
            foreach (Transform transform in VSEditor.Tempo)
            {
                transform.GetComponent<Image>().color = color;
            }
            foreach (Transform transform in VSEditor.Beat)
            {
                transform.GetComponent<Image>().color = color;
            }
        }

        public void ShowTBText()
        {
            VSEditor.ColorPicker.Show(TBText, SetTBText);
        }

        public void SetTBText(Color color)
        {
            TBText = color;
            // Each tempo and beat child is expected to have its own child named "Text" holding a
            // Text component.
            foreach (Transform transform in VSEditor.Tempo)
            {
                transform.Find("Text").GetComponent<Text>().color = color;
            }
            foreach (Transform transform in VSEditor.Beat)
            {
                transform.Find("Text").GetComponent<Text>().color = color;
            }
        }

        public void ShowCursor()
        {
            VSEditor.ColorPicker.Show(Cursor[0].color, SetCursor);
        }

        public void SetCursor(Color color)
        {
            foreach (Image item in Cursor)
            {
                item.color = color;
            }
        }

        public void ShowCursorHead()
        {
            VSEditor.ColorPicker.Show(CursorHead[0].color, SetCursorHead);
        }

        public void SetCursorHead(Color color)
        {
            foreach (Image item in CursorHead)
            {
                item.color = color;
            }
        }

        public void ShowStartAndEnd()
        {
            VSEditor.ColorPicker.Show(StartAndEnd[0].color, SetStartAndEnd);
        }

        public void SetStartAndEnd(Color color)
        {
            foreach (Image item in StartAndEnd)
            {
                item.color = color;
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        protected override void OnPopulateMesh(VertexHelper v)
        {
            v.Clear();
            // Rounds the line width down to whole device pixels, then converts back to canvas
            // units and halves it; with scaleFactor 1.5 and LineWidth 1, (int)1.5 = 1 gives 1 /
            // 1.5 / 2 ≈ 0.33, and scaleFactor below 1 is clamped so at least one pixel is kept.
            float halfWidth = (int)(Math.Max(VSEditor.CanvasScaler.scaleFactor, 1) * LineWidth) / VSEditor.CanvasScaler.scaleFactor / 2;
            // The content is shifted left by scrolling, so the visible left edge in local
            // coordinates is the negated anchored x.
            float left = -Self.anchoredPosition.x;
            float right = left + View.rect.width;
            up = View.rect.height;
            UIVertex[] verts = new UIVertex[4];
            verts[0].position = new Vector3(left, 0);
            verts[1].position = new Vector3(right, 0);
            verts[2].position = new Vector3(right, up);
            verts[3].position = new Vector3(left, up);
            for (int i = 0; i < 4; i++)
            {
                verts[i].color = Back;
            }
            v.AddUIVertexQuad(verts);
            // Visible edges are converted to timeline positions so they can be compared with the
            // meter markers' Pos values.
            double leftPos = VSEditor.TrackX2Pos(left);
            double rightPos = VSEditor.TrackX2Pos(right);
            // Walks down from the last marker to the last one that starts before the right edge,
            // stopping at index 0 if none do.
            int j = VSEditor.EditProject.Beats.Count - 1;
            while (j > 0)
            {
                if (rightPos > VSEditor.EditProject.Beats[j].Pos)
                {
                    break;
                }
                j--;
            }
            // Markers from j up to lastBeat cover the visible range; lastBeat's region is drawn by
            // the open-ended loop below.
            int lastBeat = j;
            // Continues down from lastBeat to the marker in effect at the left edge.
            while (j > 0)
            {
                if (leftPos > VSEditor.EditProject.Beats[j].Pos)
                {
                    break;
                }
                j--;
            }
            // The grid step is the finer of the quantization level and the marker's beat unit, so
            // every beat and quantization point lands on a whole step.
            int divide = Math.Max(VSEditor.TrackQuantificationLevel, VSEditor.EditProject.Beats[j].barDivide);
            // Index of the first grid step at or after the left edge; with 1920 position units per
            // whole note and divide 8, a gap of 500 gives ceil(500 / 1920 * 8) = 3.
            int step = (int)Math.Ceiling((leftPos - VSEditor.EditProject.Beats[j].Pos) / 1920 * divide);
            while (j < lastBeat)
            {
                // Number of steps until the next marker; in 4/4 with divide 8 and markers two bars
                // apart, 8 * 4 * 2 / 4 = 16.
                int stepCount = divide * VSEditor.EditProject.Beats[j].beatPerBar * (VSEditor.EditProject.Beats[j + 1].barIndex - VSEditor.EditProject.Beats[j].barIndex) / VSEditor.EditProject.Beats[j].barDivide;
                while (step < stepCount)
                {
                    int beatSteps = divide / VSEditor.EditProject.Beats[j].barDivide;
                    int barSteps = beatSteps * VSEditor.EditProject.Beats[j].beatPerBar;
                    // Continuing the 4/4 example with divide 8: beatSteps 2, barSteps 8,
                    // quantSteps 1 when the quantization level is 8.
                    int quantSteps = divide / VSEditor.TrackQuantificationLevel;
                    // Checks run from coarsest to finest, so a step that is a bar start draws only
                    // a bar line and a beat only a beat tick.
                    if (step % barSteps == 0)
                    {
                        UIVertex[] barQuad = new UIVertex[4];
                        // step * 1920 / divide is evaluated in int arithmetic before being added
                        // to the marker's position.
                        float x = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                        barQuad[0].position = new Vector3(x - halfWidth, 0);
                        barQuad[1].position = new Vector3(x + halfWidth, 0);
                        barQuad[2].position = new Vector3(x + halfWidth, up);
                        barQuad[3].position = new Vector3(x - halfWidth, up);
                        for (int k = 0; k < 4; k++)
                        {
                            barQuad[k].color = BarLine;
                        }
                        v.AddUIVertexQuad(barQuad);
                    }
                    else if (step % beatSteps == 0)
                    {
                        // Beat ticks are drawn three times, stacked at y = 0, 20 and 40.
                        for (int k = 0; k < 3; k++)
                        {
                            float bottom = k * 20;
                            float top = bottom + BeatLineHeight;
                            UIVertex[] beatQuad = new UIVertex[4];
                            float x = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                            beatQuad[0].position = new Vector3(x - halfWidth, bottom);
                            beatQuad[1].position = new Vector3(x + halfWidth, bottom);
                            beatQuad[2].position = new Vector3(x + halfWidth, top);
                            beatQuad[3].position = new Vector3(x - halfWidth, top);
                            for (int i = 0; i < 4; i++)
                            {
                                beatQuad[i].color = BeatLine;
                            }
                            v.AddUIVertexQuad(beatQuad);
                        }
                    }
                    else if (step % quantSteps == 0)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            float bottom = k * 20;
                            float top = bottom + QuantificationLineHeight;
                            UIVertex[] quantQuad = new UIVertex[4];
                            float x = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                            quantQuad[0].position = new Vector3(x - halfWidth, bottom);
                            quantQuad[1].position = new Vector3(x + halfWidth, bottom);
                            quantQuad[2].position = new Vector3(x + halfWidth, top);
                            quantQuad[3].position = new Vector3(x - halfWidth, top);
                            for (int i = 0; i < 4; i++)
                            {
                                quantQuad[i].color = QuantificationLine;
                            }
                            v.AddUIVertexQuad(quantQuad);
                        }
                    }
                    step++;
                }
                // The next marker's grid restarts at step 0 because each marker's Pos is where its
                // own bars begin.
                divide = Math.Max(VSEditor.TrackQuantificationLevel, VSEditor.EditProject.Beats[j + 1].barDivide);
                step = 0;
                j++;
            }
            // The last marker has no successor, so steps continue until a drawn line reaches the
            // right edge.
            float lineX = 0;
            while (lineX < right)
            {
                int beatSteps = divide / VSEditor.EditProject.Beats[j].barDivide;
                int barSteps = beatSteps * VSEditor.EditProject.Beats[j].beatPerBar;
                int quantSteps = divide / VSEditor.TrackQuantificationLevel;
                if (step % barSteps == 0)
                {
                    UIVertex[] barQuad = new UIVertex[4];
                    // lineX changes only when a line is drawn, and it is the only value the loop's
                    // exit test reads.
                    lineX = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                    barQuad[0].position = new Vector3(lineX - halfWidth, 0);
                    barQuad[1].position = new Vector3(lineX + halfWidth, 0);
                    barQuad[2].position = new Vector3(lineX + halfWidth, up);
                    barQuad[3].position = new Vector3(lineX - halfWidth, up);
                    for (int i = 0; i < 4; i++)
                    {
                        barQuad[i].color = BarLine;
                    }
                    v.AddUIVertexQuad(barQuad);
                }
                else if (step % beatSteps == 0)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        float bottom = k * 20;
                        float top = bottom + BeatLineHeight;
                        UIVertex[] beatQuad = new UIVertex[4];
                        lineX = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                        beatQuad[0].position = new Vector3(lineX - halfWidth, bottom);
                        beatQuad[1].position = new Vector3(lineX + halfWidth, bottom);
                        beatQuad[2].position = new Vector3(lineX + halfWidth, top);
                        beatQuad[3].position = new Vector3(lineX - halfWidth, top);
                        for (int i = 0; i < 4; i++)
                        {
                            beatQuad[i].color = BeatLine;
                        }
                        v.AddUIVertexQuad(beatQuad);
                    }
                }
                else if (step % quantSteps == 0)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        float bottom = k * 20;
                        float top = bottom + QuantificationLineHeight;
                        UIVertex[] quantQuad = new UIVertex[4];
                        lineX = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[j].Pos + step * 1920 / divide);
                        quantQuad[0].position = new Vector3(lineX - halfWidth, bottom);
                        quantQuad[1].position = new Vector3(lineX + halfWidth, bottom);
                        quantQuad[2].position = new Vector3(lineX + halfWidth, top);
                        quantQuad[3].position = new Vector3(lineX - halfWidth, top);
                        for (int i = 0; i < 4; i++)
                        {
                            quantQuad[i].color = QuantificationLine;
                        }
                        v.AddUIVertexQuad(quantQuad);
                    }
                }
                step++;
            }
        }

        public void Draw()
        {
            // Assigning a different color marks the graphic's vertices dirty, so Unity calls
            // OnPopulateMesh again; toggling between white and black guarantees the value changes.
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
