/*
 * Draws the piano-roll background as one UI mesh and keeps pooled UI objects for bar numbers,
 * notes and preview notes in step with the scrolled viewport. OnPopulateMesh fills the mesh with a
 * white-key backdrop, black-key bands, key and octave lines, then vertical bar, beat and grid
 * lines found by walking the project's Beats list section by section. Draw is the entry point: it
 * forces the mesh to rebuild, places bar numbers and notes, then asks the cursor markers,
 * parameter lanes, anchor and recorded wave to redraw. Every pass works in content coordinates,
 * taking the visible range from Self's negated anchored position and View's size. It converts
 * between those coordinates and song positions through VSEditor.PianoX2Pos and Pos2PianoX.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia //名称空间：BrabeVia
{
    public class PianoWindowRender : MaskableGraphic// 钢琴猫轴的渲染器
    {
        public VSEditor VSEditor;
        public PianoWindow PianoWindow;
        public Color BlackKey;
        public Color WriteKey;
        public Color KeyLine;
        public Color GroupLine;
        public Color BarLine;
        public Color BeatLine;
        public Color QuantificationLine;
        /// <summary>
        /// Line widths in canvas units, before OnPopulateMesh rounds them to whole screen pixels;
        /// they are static, so every renderer shares them.
        /// </summary>
        public static float LineWidth = 1;
        public static float RoughLineWidth = 2;
        /// <summary>
        /// Self is the scrolled content: the visible left edge in content coordinates is
        /// -Self.anchoredPosition.x, and View supplies the visible width and height.
        /// </summary>
        public RectTransform Self;
        public RectTransform View;//视口
        public RectTransform NotesContent;
        /// <summary>
        /// Pool of bar-number markers and, at the same indices, their Text children; static, so
        /// every instance draws into the same pool.
        /// </summary>
        public static List<RectTransform> BarIndex = new List<RectTransform>();
        public static List<Text> BarText = new List<Text>();
        /// <summary>
        /// Pool of note objects with NoteLyrics holding each one's Text at the same index; objects
        /// are reused and hidden, not destroyed, when fewer notes are visible.
        /// </summary>
        public List<RectTransform> Notes = new List<RectTransform>();
        List<Text> NoteLyrics = new List<Text>();
        /// <summary>
        /// Separate pool for preview notes, so drawing previews never moves or hides the track's
        /// note objects.
        /// </summary>
        public List<RectTransform> PreviewNotes = new List<RectTransform>();
        List<Text> PreviewNoteLyrics = new List<Text>();

        /// <summary>
        /// Each Show method opens the colour picker on the current colour and passes the matching
        /// Set method as the callback, which stores the choice and redraws the whole window.
        /// </summary>
        public void ShowBlackKey()
        {
            VSEditor.ColorPicker.Show(BlackKey, SetBlackKey);
        }
        public void SetBlackKey(Color color)
        {
            BlackKey = color;
            Draw();
        }
        public void ShowWriteKey()
        {
            VSEditor.ColorPicker.Show(WriteKey, SetWriteKey);
        }
        public void SetWriteKey(Color color)
        {
            WriteKey = color;
            Draw();
        }
        public void ShowKeyLine()
        {
            VSEditor.ColorPicker.Show(KeyLine, SetKeyLine);
        }
        public void SetKeyLine(Color color)
        {
            KeyLine = color;
            Draw();
        }
        public void ShowGroupLine()
        {
            VSEditor.ColorPicker.Show(GroupLine, SetGroupLine);
        }
        public void SetGroupLine(Color color)
        {
            GroupLine = color;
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
        public void ShowImage()
        {
            VSEditor.ColorPicker.Show(VSEditor.Image.color, SetImage);
        }
        /// <summary>
        /// Unlike the other setters this skips Draw, since the colour belongs to VSEditor.Image and
        /// not to this mesh.
        /// </summary>
        public void SetImage(Color color)
        {
            VSEditor.Image.color = color;
        }
        /// <summary>
        /// Song positions at the left and right edges of the viewport, found by mapping the visible
        /// content x range back through PianoX2Pos.
        /// </summary>
        public float LeftPos => VSEditor.PianoX2Pos(-Self.anchoredPosition.x);
        public float RightPos => VSEditor.PianoX2Pos(View.rect.width - Self.anchoredPosition.x);
        protected override void Awake()
        {
            
        }

        void Update()
        {
            
        }

        /// <summary>
        /// Rebuilds the whole mesh for the visible area only; nothing outside the viewport gets
        /// vertices, so the mesh must be rebuilt after every scroll or zoom, which Draw arranges.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper v)//重绘
        {
            v.Clear();
            // Line widths are cut to whole screen pixels, then turned back into canvas units.
            // Example: scale factor 1.5 gives (int)1.5 = 1 pixel, a thin half-width of 1/1.5/2 ≈
            // 0.33, and a rough width of (int)3/1.5 = 2. Below scale 1, levelScale stays 1,
            // keeping at least one pixel.
            float levelScale = Math.Max(VSEditor.CanvasScaler.scaleFactor, 1);
            float lineOffset = (int)(levelScale * LineWidth) / VSEditor.CanvasScaler.scaleFactor / 2;
            float roughLineWidth = (int)(levelScale * RoughLineWidth) / VSEditor.CanvasScaler.scaleFactor;
            float roughLineOffset = roughLineWidth / 2;
            // Visible rectangle in content coordinates; every quad below is clipped to these
            // edges.
            float left = -Self.anchoredPosition.x;
            float right = left + View.rect.width;
            float bottom = -Self.anchoredPosition.y;
            float top = bottom + View.rect.height;
            // Key indices at the bottom and top of the view, as fractions of a key height.
            float lowNote = bottom / VSEditor.PianoKeyHeight;
            float highNote = top / VSEditor.PianoKeyHeight;

            // The first quad fills the whole view with the white-key colour; black keys and lines
            // are added afterwards so they draw over it.
            UIVertex[] quad = new UIVertex[4];
            quad[0].position = new Vector3(left, bottom);
            quad[1].position = new Vector3(right, bottom);
            quad[2].position = new Vector3(right, top);
            quad[3].position = new Vector3(left, top);
            for (int i = 0; i < 4; i++)
            {
                quad[i].color = WriteKey;
            }
            v.AddUIVertexQuad(quad);
            // Partly visible keys are included: with key height 20, bottom 50 and top 250, lowNote
            // 2.5 truncates to 2 and highNote 12.5 rounds up to 13, so keys 2 to 12 are drawn.
            int iLow = (int)lowNote;
            int iHigh = Mathf.CeilToInt(highNote);
            for (int a = iLow; a < iHigh; a++)
            {
                // Only key indices whose remainder mod 12 is 1, 3, 6, 8 or 10 get a black band;
                // every other remainder, including the negative ones C# gives for negative
                // indices, skips to the next key.
                switch (a % 12)
                {
                    case 1:
                        break;
                    case 3:
                        break;
                    case 6:
                        break;
                    case 8:
                        break;
                    case 10:
                        break;
                    default:
                        continue;
                }
                quad = new UIVertex[4];
                float keyBottom = a * VSEditor.PianoKeyHeight;
                float keyTop = keyBottom + VSEditor.PianoKeyHeight;
                quad[0].position = new Vector3(left, keyBottom);
                quad[1].position = new Vector3(right, keyBottom);
                quad[2].position = new Vector3(right, keyTop);
                quad[3].position = new Vector3(left, keyTop);
                for (int i = 0; i < 4; i++)
                {
                    quad[i].color = BlackKey;
                }
                v.AddUIVertexQuad(quad);
            }
            // The loop includes iHigh because key boundaries outnumber keys by one, so the top
            // edge of the highest visible key also gets a line.
            for (int a = iLow; a <= iHigh; a++)
            {
                int b = a % 12;
                quad = new UIVertex[4];
                // The line is centred on the boundary, extending half its rough width above and
                // below.
                float lineBottom = a * VSEditor.PianoKeyHeight-roughLineOffset;
                float lineTop = lineBottom+roughLineWidth;
                quad[0].position = new Vector3(left, lineBottom);
                quad[1].position = new Vector3(right, lineBottom);
                quad[2].position = new Vector3(right, lineTop);
                quad[3].position = new Vector3(left, lineTop);
                // Boundaries at multiples of 12 start a new octave and take the group colour; all
                // others take the key-line colour.
                if (b == 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        quad[i].color = GroupLine;
                    }
                    v.AddUIVertexQuad(quad);
                }
                else
                {
                    for (int i = 0; i < 4; i++)
                    {
                        quad[i].color = KeyLine;
                    }
                    v.AddUIVertexQuad(quad);
                }
            }
            // Beats holds the time-signature sections in position order. The two backward scans
            // below find the sections at the right and left edges; both stop at index 0, so the
            // first section is the fallback when no later one starts before an edge.
            double leftPos = VSEditor.PianoX2Pos(left);
            double rightPos = VSEditor.PianoX2Pos(right);
            int beatIndex = VSEditor.EditProject.Beats.Count - 1;
            while (beatIndex > 0)//获取最后一个小节
            {
                if (rightPos > VSEditor.EditProject.Beats[beatIndex].Pos)
                {
                    break;
                }
                beatIndex--;
            }
            // count marks the last section starting before the right edge; sections from the left
            // one up to count are drawn with a bounded step count, and the one at count runs until
            // the lines pass the right edge.
            int count = beatIndex;
            while (beatIndex > 0)//获取当前小节
            {
                if (leftPos > VSEditor.EditProject.Beats[beatIndex].Pos)
                {
                    break;
                }
                beatIndex--;
            }
            int quantLevel = VSEditor.PianoQuantificationLevel;
            // level is the number of grid steps per 1920 position units, at least the quantisation
            // level and never fewer than the section's barDivide, so beat lines still fall on
            // whole steps.
            int level = Math.Max(quantLevel, VSEditor.EditProject.Beats[beatIndex].barDivide);
            // Index of the first step at or after the left edge. Example: section at 0, leftPos
            // 1000, level 16: 1000 × 16 / 1920 ≈ 8.33, rounded up to step 9 at 1080.
            int z = (int)Math.Ceiling((leftPos - VSEditor.EditProject.Beats[beatIndex].Pos) * level / 1920D);
            for (; beatIndex < count; beatIndex++)
            {
                // Step count of this section, from its bar count. Example: 4/4 with level 16 over
                // 2 bars gives 16 × 4 × 2 / 4 = 32 steps.
                int end = level * VSEditor.EditProject.Beats[beatIndex].beatPerBar * (VSEditor.EditProject.Beats[beatIndex + 1].barIndex - VSEditor.EditProject.Beats[beatIndex].barIndex) / VSEditor.EditProject.Beats[beatIndex].barDivide;
                while (z < end)
                {
                    // beatSteps is the ticks per beat and barSteps is the ticks per bar. A tick that falls
                    // on a bar boundary takes the bar colour before the beat test, and a beat tick
                    // takes the beat colour before the grid test, so each position gets exactly
                    // one line.
                    int beatSteps = level / VSEditor.EditProject.Beats[beatIndex].barDivide; //音符
                    int barSteps = beatSteps * VSEditor.EditProject.Beats[beatIndex].beatPerBar; //拍
                    int quantSteps = level / quantLevel; //量化
                    if (z % barSteps == 0)
                    {
                        quad = new UIVertex[4];
                        // Step z sits z × 1920 / level units after the section start; with level
                        // 16 each step is 120 units, so step 9 lies at Pos + 1080.
                        float x = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                        quad[0].position = new Vector3(x - lineOffset, bottom);
                        quad[1].position = new Vector3(x + lineOffset, bottom);
                        quad[2].position = new Vector3(x + lineOffset, top);
                        quad[3].position = new Vector3(x - lineOffset, top);
                        for (int i = 0; i < 4; i++)
                        {
                            quad[i].color = BarLine;
                        }
                        v.AddUIVertexQuad(quad);
                    }
                    else if (z % beatSteps == 0)
                    {
                        quad = new UIVertex[4];
                        float x = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                        quad[0].position = new Vector3(x - lineOffset, bottom);
                        quad[1].position = new Vector3(x + lineOffset, bottom);
                        quad[2].position = new Vector3(x + lineOffset, top);
                        quad[3].position = new Vector3(x - lineOffset, top);
                        for (int i = 0; i < 4; i++)
                        {
                            quad[i].color = BeatLine;
                        }
                        v.AddUIVertexQuad(quad);
                    }
                    else if (z % quantSteps == 0)
                    {
                        quad = new UIVertex[4];
                        float x = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                        quad[0].position = new Vector3(x - lineOffset, bottom);
                        quad[1].position = new Vector3(x + lineOffset, bottom);
                        quad[2].position = new Vector3(x + lineOffset, top);
                        quad[3].position = new Vector3(x - lineOffset, top);
                        for (int i = 0; i < 4; i++)
                        {
                            quad[i].color = QuantificationLine;
                        }
                        v.AddUIVertexQuad(quad);
                    }
                    z++;
                }
                // The next section begins on its own Pos, so counting restarts at step 0 with that
                // section's level.
                level = Math.Max(quantLevel, VSEditor.EditProject.Beats[beatIndex + 1].barDivide);
                z = 0;
            }
            // The final section has no end, so stepping continues until a drawn line reaches the
            // right edge. PianoX changes only when a line is added, and every quantSteps-th step
            // adds one, so the loop ends. The line that stops it may lie just past the edge.
            float PianoX = 0;
            while (PianoX < right)
            {
                int beatSteps = level / VSEditor.EditProject.Beats[beatIndex].barDivide; //音符
                int barSteps = beatSteps * VSEditor.EditProject.Beats[beatIndex].beatPerBar; //拍
                int quantSteps = level / quantLevel; //量化
                if (z % barSteps == 0)
                {
                    quad = new UIVertex[4];
                    PianoX = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                    quad[0].position = new Vector3(PianoX - lineOffset, bottom);
                    quad[1].position = new Vector3(PianoX + lineOffset, bottom);
                    quad[2].position = new Vector3(PianoX + lineOffset, top);
                    quad[3].position = new Vector3(PianoX - lineOffset, top);
                    for (int i = 0; i < 4; i++)
                    {
                        quad[i].color = BarLine;
                    }
                    v.AddUIVertexQuad(quad);
                }
                else if (z % beatSteps == 0)
                {
                    quad = new UIVertex[4];
                    PianoX = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                    quad[0].position = new Vector3(PianoX - lineOffset, bottom);
                    quad[1].position = new Vector3(PianoX + lineOffset, bottom);
                    quad[2].position = new Vector3(PianoX + lineOffset, top);
                    quad[3].position = new Vector3(PianoX - lineOffset, top);
                    for (int i = 0; i < 4; i++)
                    {
                        quad[i].color = BeatLine;
                    }
                    v.AddUIVertexQuad(quad);
                }
                else if (z % quantSteps == 0)
                {
                    quad = new UIVertex[4];
                    PianoX = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[beatIndex].Pos + z * 1920 / level);
                    quad[0].position = new Vector3(PianoX - lineOffset, bottom);
                    quad[1].position = new Vector3(PianoX + lineOffset, bottom);
                    quad[2].position = new Vector3(PianoX + lineOffset, top);
                    quad[3].position = new Vector3(PianoX - lineOffset, top);
                    for (int i = 0; i < 4; i++)
                    {
                        quad[i].color = QuantificationLine;
                    }
                    v.AddUIVertexQuad(quad);
                }
                z++;
            }
        }

        /// <summary>
        /// Redraws everything tied to the piano view. Call it after any scroll, zoom, colour or
        /// note change, since OnPopulateMesh only covers the current viewport.
        /// </summary>
        public void Draw()
        {
            // Assigning a colour different from the current one marks the graphic's vertices
            // dirty, which makes Unity call OnPopulateMesh again. Alternating white and black
            // means each call changes it. The mesh sets its own vertex colours, so this colour
            // never shows.
            color = state ? Color.white : Color.black;
            state = !state;
            // Bar numbers and notes come first, then the cursor and range markers and the
            // parameter lanes, all read from the same scroll position.
            DrawBarIndex();
            DrawNotes();
            VSEditor.DrawPianoCursor();
            VSEditor.DrawPianoStart();
            VSEditor.DrawPianoEnd();
            PianoWindow.DYN.Draw();
            PianoWindow.STR.Draw();
            PianoWindow.BRI.Draw();
            PianoWindow.VOC.Draw();
            PianoWindow.BRE.Draw();
            PianoWindow.GEN.Draw();
            PianoWindow.GWL.Draw();
            PianoWindow.XSY.Draw();
            // The anchor is only adjusted while it is shown.
            if (PianoWindow.Anchor.gameObject.activeSelf)
            {
                PianoWindow.Anchor.CorrectUI();
            }
            VSEditor.RecordWaveRender.Draw();
        }

        /// <summary>
        /// Which colour the next Draw assigns; flipping it keeps each assignment a change.
        /// </summary>
        bool state = false;
        /// <summary>
        /// Places one pooled marker per bar start in view, labelled with its bar number, and hides
        /// the unused ones.
        /// </summary>
        public void DrawBarIndex()//绘制小节数字
        {
            List<float> positionX = new();
            List<int> numberIndex = new();
            // The left edge is moved 20 units further left, so the number of a bar whose start has
            // just scrolled off still shows.
            float left = -Self.anchoredPosition.x - 20;
            float right = left + View.rect.width + 20;
            double leftPos = VSEditor.PianoX2Pos(left);
            double rightPos = VSEditor.PianoX2Pos(right);
            int a = VSEditor.EditProject.Beats.Count - 1;
            while (a > 0)//获取最后一个小节
            {
                if (rightPos > VSEditor.EditProject.Beats[a].Pos)
                {
                    break;
                }
                a--;
            }
            int count = a;
            while (a > 0)//获取当前小节
            {
                if (leftPos > VSEditor.EditProject.Beats[a].Pos)
                {
                    break;
                }
                a--;
            }
            // levelRate is bars per 1920 units, barDivide over beatPerBar: 4/4 gives 1, a bar
            // every 1920; 3/4 gives 4/3, a bar every 1440.
            float levelRate = (float)VSEditor.EditProject.Beats[a].barDivide / VSEditor.EditProject.Beats[a].beatPerBar;
            // First bar of the section starting at or after the extended left edge, counted from
            // the section start.
            int z = (int)Math.Ceiling((leftPos - VSEditor.EditProject.Beats[a].Pos) * levelRate / 1920D);
            for (; a < count; a++)
            {
                // Number of bars in this section, from the difference of consecutive barIndex
                // values.
                int l = VSEditor.EditProject.Beats[a + 1].barIndex - VSEditor.EditProject.Beats[a].barIndex;
                for (; z < l; z++)
                {
                    // The bar number is the section's first barIndex plus how many bars into the
                    // section this one is.
                    positionX.Add(VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[a].Pos + z * 1920 / levelRate));
                    numberIndex.Add(VSEditor.EditProject.Beats[a].barIndex + z);
                }
                levelRate = (float)VSEditor.EditProject.Beats[a + 1].barDivide / VSEditor.EditProject.Beats[a + 1].beatPerBar;
                z = 0;
            }
            // Past the last section before the right edge, bars are added until one lands at or
            // beyond it, which also places one marker just past the edge.
            float markerX = 0;
            while (markerX < right)
            {
                markerX = VSEditor.Pos2PianoX(VSEditor.EditProject.Beats[a].Pos + z * 1920 / levelRate);
                positionX.Add(markerX);
                numberIndex.Add(VSEditor.EditProject.Beats[a].barIndex + z);
                z++;
            }
            // The pool grows to the needed size; new markers take the track axis's bar-line colour
            // and its first text's colour.
            while (PianoWindowRender.BarIndex.Count < positionX.Count)
            {
                RectTransform marker = UnityEngine.Object.Instantiate(VSEditor.P_BarIndex, VSEditor.PianoTimeAxisInterface).GetComponent<RectTransform>();
                marker.GetComponent<Image>().color = VSEditor.TrackAxisRender.BarLine;
                PianoWindowRender.BarIndex.Add(marker);
                Text text = marker.transform.Find("Text").GetComponent<Text>();
                text.color = VSEditor.TrackAxisRender.Text[0].color; 
                PianoWindowRender.BarText.Add(text);

            }
            // Markers are reused in order, so positions and numbers land at the same index in both
            // pooled lists.
            int i = 0;
            for (; i < positionX.Count; i++)
            {
                PianoWindowRender.BarIndex[i].anchoredPosition = new Vector2(positionX[i], 0);
                PianoWindowRender.BarText[i].text = numberIndex[i].ToString();
                if (!PianoWindowRender.BarIndex[i].gameObject.activeSelf)
                {
                    PianoWindowRender.BarIndex[i].gameObject.SetActive(true);
                }
            }
            // Active markers always form a prefix of the pool, so hiding can stop at the first
            // marker that is already inactive.
            for (; i < PianoWindowRender.BarIndex.Count; i++)
            {
                if (!PianoWindowRender.BarIndex[i].gameObject.activeSelf)
                {
                    break;
                }
                PianoWindowRender.BarIndex[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Positions pooled note objects over the track notes in view, fetching pitch data for them
        /// and their neighbours, then redraws the pitch and curve lanes.
        /// </summary>
        public void DrawNotes()
        {
            float left = -Self.anchoredPosition.x;
            float right = left + View.rect.width;
            double leftPos = VSEditor.PianoX2Pos(left);
            double rightPos = VSEditor.PianoX2Pos(right);
            // Scanning back from the end, count becomes one past the last note that starts before
            // the right edge.
            int a = VSEditor.EditTrack.Notes.Count;
            while (a > 0)
            {
                if (rightPos > VSEditor.EditTrack.Notes[a - 1].pos)
                {
                    break;
                }
                a--;
            }
            int count = a;

            // At this point a equals count, so this fetches the frequency of the first note after
            // the visible range, when there is one.
            if (a < VSEditor.EditTrack.Notes.Count)//获取音高
            {
                if (!VSEditor.EditTrack.Notes[a].getFrq)
                {
                    VSEditor.EditTrack.GetFrequency(a);
                }
            }
            // The scan continues back until the previous note ends at or before the left edge, so
            // a becomes the first note still overlapping the view.
            while (a > 0)
            {
                if (leftPos >= VSEditor.EditTrack.Notes[a - 1].pos + VSEditor.EditTrack.Notes[a - 1].duration)
                {
                    break;
                }
                a--;
            }
            // Example: if notes 3 to 7 reach into the view, a is 3, count is 8 and five objects
            // are drawn.
            int drawCount = count - a;//绘制数量
            // The note just before the visible range also has its frequency fetched, so both
            // neighbours of the range have it.
            if (a > 0 && !VSEditor.EditTrack.Notes[a - 1].getFrq)//获取音高
            {
                VSEditor.EditTrack.GetFrequency(a - 1);

            }
            // The pool only grows; NoteLyrics gains each new object's Text at the same index.
            while (Notes.Count < drawCount)
            {
                RectTransform noteRect = UnityEngine.Object.Instantiate(VSEditor.P_Note, NotesContent.transform).GetComponent<RectTransform>();
                Notes.Add(noteRect);
                NoteLyrics.Add(noteRect.transform.Find("Text").GetComponent<Text>());

            }
            int i = 0;
            for (; i < drawCount; i++)
            {
                // Pooled object i shows track note a + i.
                Note note = VSEditor.EditTrack.Notes[i + a];
                if (!note.getFrq)//获取Frq
                {
                    // The fetch goes through the note's own track and its index there, not through
                    // the a + i index used here.
                    note.track.GetFrequency(note.track.Notes.IndexOf(note));
                    
                }
                // The note object is given its Note, then coloured as selected or unselected with
                // the singer's colours.
                Notes[i].GetComponent<NoteSelf>().Note = note;
                if (note.isSelected)
                {
                    Notes[i].GetComponent<NoteSelf>().Back.color = VSEditor.EditTrack.Singer.SelectedColor;
                }
                else
                {
                    Notes[i].GetComponent<NoteSelf>().Back.color = VSEditor.EditTrack.Singer.Color;
                }
                // Width comes from mapping the duration, and height is one key. The object is
                // offset by Self's anchored position because it sits under NotesContent, which
                // keeps it aligned with the scrolled grid. Pitch is truncated to a whole key row.
                Notes[i].sizeDelta = new Vector2(VSEditor.Pos2PianoX(note.duration), VSEditor.PianoKeyHeight);
                Notes[i].anchoredPosition = new Vector2(VSEditor.Pos2PianoX(note.pos), VSEditor.PianoKeyHeight * (int)note.pitch) + Self.anchoredPosition;
                // Lyrics "+" and "-" show alone; any other lyric is followed by its symbols in
                // brackets.
                if (note.lyric == "+" || note.lyric == "-")
                {
                    NoteLyrics[i].text = note.lyric;
                }
                else NoteLyrics[i].text = note.lyric + " [ " + note.symbols + " ] ";
                if (!Notes[i].gameObject.activeSelf)
                {
                    Notes[i].gameObject.SetActive(true);
                }

            }
            // Active note objects form a prefix of the pool, so hiding stops at the first inactive
            // one.
            for (; i < Notes.Count; i++)
            {
                if (!Notes[i].gameObject.activeSelf)
                {
                    break;
                }
                Notes[i].gameObject.SetActive(false);
            }
            // While the lyric box is open, it is laid exactly over the note being edited, using
            // the same size and offset as the note objects.
            if (VSEditor.LyricInput.gameObject.activeSelf)
            {
                VSEditor.LyricInput.GetComponent<RectTransform>().anchoredPosition = new Vector2(VSEditor.Pos2PianoX(VSEditor.InputLyricNote.pos), VSEditor.PianoKeyHeight * (int)VSEditor.InputLyricNote.pitch) + Self.anchoredPosition;
                VSEditor.LyricInput.GetComponent<RectTransform>().sizeDelta = new Vector2(VSEditor.Pos2PianoX(VSEditor.InputLyricNote.duration), VSEditor.PianoKeyHeight);
            }
            PianoWindow.PIT.Draw();
            PianoWindow.CUR.Draw();
            PianoWindow.XSY.Draw();
        }

        /// <summary>
        /// Shows PianoWindow.PreviewNotes with the same visible-range search and prefix pooling as
        /// DrawNotes, but in its own pool and without fetching frequencies.
        /// </summary>
        public void DrawPreviewNotes()
        {
            float left = -Self.anchoredPosition.x;
            float right = left + View.rect.width;
            double leftPos = VSEditor.PianoX2Pos(left);
            double rightPos = VSEditor.PianoX2Pos(right);
            int a = PianoWindow.PreviewNotes.Count;
            while (a > 0)
            {
                if (rightPos > PianoWindow.PreviewNotes[a - 1].pos)
                {
                    break;
                }
                a--;
            }
            int count = a;
            while (a > 0)
            {
                if (leftPos >= PianoWindow.PreviewNotes[a - 1].pos + PianoWindow.PreviewNotes[a - 1].duration)
                {
                    break;
                }
                a--;
            }
            int drawCount = count - a;//绘制数量
            while (PreviewNotes.Count < drawCount)
            {
                RectTransform noteRect = UnityEngine.Object.Instantiate(VSEditor.P_Note, NotesContent.transform).GetComponent<RectTransform>();
                PreviewNotes.Add(noteRect);
                PreviewNoteLyrics.Add(noteRect.transform.Find("Text").GetComponent<Text>());
            }
            int i = 0;
            for (; i < drawCount; i++)
            {
                NoteView note = PianoWindow.PreviewNotes[i + a];
                // Previews use the singer's selected colour at half opacity, so they read as not
                // yet placed.
                PreviewNotes[i].GetComponent<NoteSelf>().Back.color = VSEditor.EditTrack.Singer.SelectedColor;
                PreviewNotes[i].GetComponent<NoteSelf>().Alpha = 0.5f;
                PreviewNotes[i].sizeDelta = new Vector2(VSEditor.Pos2PianoX(note.duration), VSEditor.PianoKeyHeight);
                PreviewNotes[i].anchoredPosition = new Vector2(VSEditor.Pos2PianoX(note.pos), VSEditor.PianoKeyHeight * (int)note.pitch) + Self.anchoredPosition;
                if (note.lyric == "+" || note.lyric == "-")
                {
                    PreviewNoteLyrics[i].text = note.lyric;
                }
                else PreviewNoteLyrics[i].text = note.lyric + " [ " + note.symbols + " ] ";
                if (!PreviewNotes[i].gameObject.activeSelf)
                {
                    PreviewNotes[i].gameObject.SetActive(true);
                }
            }
            // Spare preview objects are hidden up to the first inactive one, the same prefix rule
            // as the note pool.
            for (; i < PreviewNotes.Count; i++)
            {
                if (!PreviewNotes[i].gameObject.activeSelf)
                {
                    break;
                }
                PreviewNotes[i].gameObject.SetActive(false);
            }
        }
    }
}
