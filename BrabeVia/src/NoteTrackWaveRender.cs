/*
 * Draws the edit track's mixed waveform for the visible stretch of the piano roll and, while wave
 * editing is on, marks the syllables' cut points. OnPopulateMesh sums each syllable's voiced and
 * voiceless samples into one buffer starting at the sample under the left edge. It weights them by
 * the track's dynamics, breath, voice and gain curves, then draws one min-max bar per pixel
 * column. InitCUR fills the static CURLongs and CURShorts lists that the mesh pass draws as cut
 * lines. Redraws go through Draw, called directly, via NeedDraw, or each frame while
 * RenderingSyllable is in view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class NoteTrackWaveRender : MaskableGraphic
    {
        /// <summary>
        /// Set from elsewhere to ask for a redraw; Update calls Draw once and clears it, so setting
        /// it several times in one frame still gives a single redraw.
        /// </summary>
        public static bool NeedDraw = false;

        public VSEditor VSEditor;
        public Toggle Compress;

        bool CompView => Compress.isOn;

        /// <summary>
        /// The backing value changes only in OnThresholdEndDrag, which reads it back from the
        /// label; the setters below only update the label and redraw.
        /// </summary>
        private float threshold;
        public Text Threshold;
        /// <summary>
        /// Drag-style input: the getter always reports 0, so a caller passes the drag distance, and
        /// the setter shows threshold plus that distance, capped at 0, without storing it. Example:
        /// threshold -10 with offset -5 shows -15; offset +20 shows 0.
        /// </summary>
        public float ThresholdOffset {
            get => 0f;
            set {
                float t = Mathf.Min(0f, threshold + value);
                Threshold.text = t.ToString();
                Draw();
            }
        }
        /// <summary>
        /// Shows the value capped at 0 and redraws; like the offset setter, it leaves the threshold
        /// field itself to OnThresholdEndDrag.
        /// </summary>
        public float ThresholdValue {
            get => threshold;
            set {
                float t = Mathf.Min(0f, value);
                Threshold.text = t.ToString();
                Draw();
            }
        }
        /// <summary>
        /// Commits the drag by parsing the label text, so until then the label is the only place
        /// the pending value lives.
        /// </summary>
        public void OnThresholdEndDrag() {
            threshold = Convert.ToSingle(Threshold.text);
        }
        /// <summary>
        /// Same scheme as threshold, with a floor of 1 instead of a ceiling: ratio 2 with offset -3
        /// shows 1.
        /// </summary>
        private float ratio;
        public Text Ratio;
        public float RatioOffset {
            get => 0f;
            set {
                float t = Mathf.Max(1f, ratio + value);
                Ratio.text = t.ToString();
                Draw();
            }
        }
        public float RatioValue {
            get => ratio;
            set {
                float t = Mathf.Max(1f, value);
                Ratio.text = t.ToString();
                Draw();
            }
        }
        /// <summary>
        /// Commits whatever the ratio label currently shows.
        /// </summary>
        public void OnRatioEndDrag() {
            ratio = Convert.ToSingle(Ratio.text);
        }

        /// <summary>
        /// Same scheme again, with a floor of 0; the label holds the pending gain until
        /// OnGainEndDrag parses it.
        /// </summary>
        private float gain = 0;
        public Text Gain;        
        public float GainOffset {
            get => 0f;
            set {
                float t = Mathf.Max(0f, gain + value);
                Gain.text = t.ToString();
                Draw();
            }
        }
        public float GainValue {
            get => gain;
            set {
                float t = Mathf.Max(0f, value);
                Gain.text = t.ToString();
                Draw();
            }
        }
        public void OnGainEndDrag() {
            gain = Convert.ToSingle(Gain.text);
        }

        /// <summary>
        /// Full heights of the long and short cut lines; each is drawn centred on the zero line, so
        /// a long line spans -30 to 30.
        /// </summary>
        private static float cutLong = 60f;
        private static float cutShort = 30f;

        /// <summary>
        /// Rebuilt by InitCUR and only read by OnPopulateMesh, so they reflect the view as it was
        /// when InitCUR last ran; positions are absolute piano X.
        /// </summary>
        public static List<CURMove> CURLongs = new List<CURMove>();
        public static List<CURPointMove> CURShorts = new List<CURPointMove>();

        /// <summary>
        /// A long cut line at a syllable boundary. Either side may be null, and InitCUR always sets
        /// at least one. Sample and symbol come from the right syllable when there is one,
        /// otherwise from what the left syllable records as coming next.
        /// </summary>
        public class CURMove {
            public float pos;
            public Syllable LeftSyllable;
            public Syllable RightSyllable;
            public CURType CURType;

            public string sample {
                get {
                    if (RightSyllable != null) {
                        return RightSyllable.symbolIndex.sample;
                    } else {
                        return LeftSyllable.nextSymbolIndex.sample;
                    }
                }
            }

            public string symbol {
                get {
                    if (RightSyllable != null) {
                        return RightSyllable.symbol;
                    } else {
                        return LeftSyllable.nextSymbol;
                    }
                }
            }

            public CURMove(float pos, Syllable leftSyllable, Syllable rightSyllable, CURType type) {
                this.pos = pos;
                LeftSyllable = leftSyllable;
                RightSyllable = rightSyllable;
                CURType = type;
            }
        }

        /// <summary>
        /// A short cut line at an inner point of a syllable's curve; index is the point's place in
        /// the head, main or tail list that CURType names in InitCUR.
        /// </summary>
        public class CURPointMove {
            public float pos;
            public Syllable Syllable;
            public int index;
            public CURType CURType;

            public CURPointMove(float pos, Syllable syllable, int index, CURType type) {
                this.pos = pos;
                Syllable = syllable;
                this.index = index;
                CURType = type;
            }
        }

        public Toggle WaveEdit;
        /// <summary>
        /// The setter ignores its value and only redraws; the edit state itself lives in the
        /// WaveEdit toggle.
        /// </summary>
        public bool isEdit {
            get => WaveEdit.isOn;
            set => Draw();
        }

        public static Syllable RenderingSyllable;
        
        /// <summary>
        /// A pending redraw takes priority. Otherwise a syllable being rendered is redrawn every
        /// frame while any part of its voiceless span, converted to piano X, overlaps the visible
        /// range.
        /// </summary>
        private void Update() {
            if (NeedDraw) {
                Draw();
                NeedDraw = false;
            } else if (RenderingSyllable != null) {
                float Left = -VSEditor.PianoWindowRender.Self.anchoredPosition.x;
                float Right = Left + VSEditor.PianoWindowRender.View.rect.width;
                if (VSEditor.Pos2PianoX((float)VSEditor.EditProject.Index2Pos(RenderingSyllable.VoicelessStart)) < Right && VSEditor.Pos2PianoX((float)VSEditor.EditProject.Index2Pos(RenderingSyllable.VoicelessEnd)) > Left) {
                    Draw();
                }
            }
        }

        /// <summary>
        /// Collects cut points from the note at the view's left edge onward. Only point lists with
        /// at least two entries count. Each list's first point becomes a long line, and points
        /// strictly between first and last become short lines; the tail's last point is also a long
        /// Tail line. Points left of the view are dropped, and XSY.needSampleCount counts the Self
        /// long lines kept.
        /// </summary>
        public void InitCUR() {
            CURLongs.Clear();
            CURShorts.Clear();

            float Left = -VSEditor.PianoWindowRender.Self.anchoredPosition.x;
            float Width = GetComponent<RectTransform>().rect.width;
            // Returns after the lists are cleared, so an empty track leaves no cut lines to draw.
            if (VSEditor.EditTrack.Notes.Count == 0) {
                return;
            }
            float RightPos = VSEditor.PianoX2Pos(Left + Width);

            int i = VSEditor.EditTrack.GetLeftNote(VSEditor.PianoX2Pos(Left));

            XSY.needSampleCount = 0;
            for (; i < VSEditor.EditTrack.Notes.Count; i++) {
                Note note = VSEditor.EditTrack.Notes[i];

                for (int j = 0; j < note.Syllables.Count; j++) {
                    for (int k = 0; k < note.Syllables[j].Count; k++) {
                        Syllable syllable = note.Syllables[j][k];

                        if (syllable.headPoints.Count > 1) {
                            //判断第一个点
                            float pos0 = VSEditor.Pos2PianoX(syllable.headPoints[0].x);
                            if (pos0 >= Left) {
                                // A head line has no left syllable, so its sample and symbol come
                                // from this syllable.
                                CURLongs.Add(new CURMove(pos0, null, syllable, CURType.Head));
                            }

                            //判断之后的点
                            for (int l = 1; l < syllable.headPoints.Count - 1; l++) {
                                float pos = VSEditor.Pos2PianoX(syllable.headPoints[l].x);
                                if (pos >= Left) {
                                    CURShorts.Add(new CURPointMove(pos, syllable, l, CURType.Head));
                                }
                            }
                        }

                        if (syllable.points.Count > 1) {
                            //判断第一个点
                            if (syllable.points[0].x > RightPos) {
                                return;
                            }
                            float pos0 = VSEditor.Pos2PianoX(syllable.points[0].x);
                            if (pos0 >= Left) {
                                // Boundary between the previous syllable and this one.
                                CURLongs.Add(new CURMove(pos0, syllable.lastSyllable, syllable, CURType.Self));
                                XSY.needSampleCount++;
                            }

                            //判断之后的点
                            for (int l = 1; l < syllable.points.Count - 1; l++) {
                                float pos = VSEditor.Pos2PianoX(syllable.points[l].x);
                                if (pos >= Left) {
                                    CURShorts.Add(new CURPointMove(pos, syllable, l, CURType.Self));
                                }
                            }
                        }

                        if (syllable.tailPoints.Count > 1) {
                            //判断第一个和最后一个点
                            float pos0 = VSEditor.Pos2PianoX(syllable.tailPoints[0].x);
                            if (pos0 >= Left) {
                                // A tail start has no right syllable, so its sample and symbol
                                // come from this syllable's next ones.
                                CURLongs.Add(new CURMove(pos0, syllable, null, CURType.Self));
                                XSY.needSampleCount++;
                            }
                            pos0 = VSEditor.Pos2PianoX(syllable.tailPoints[syllable.tailPoints.Count - 1].x);
                            if (pos0 >= Left) {
                                CURLongs.Add(new CURMove(pos0, syllable, null, CURType.Tail));
                            }

                            //判断之后的点
                            for (int l = 1; l < syllable.tailPoints.Count - 1; l++) {
                                float pos = VSEditor.Pos2PianoX(syllable.tailPoints[l].x);
                                if (pos >= Left) {
                                    CURShorts.Add(new CURPointMove(pos, syllable, l, CURType.Tail));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// point[i] is the number of samples, counted from start, up to the right edge of pixel
        /// column i, so column i owns samples point[i-1] to point[i]-1. Example: 100 samples per
        /// pixel over a 3-pixel view gives point = [100, 200, 300] and count = 300.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();

            float Left = -VSEditor.PianoWindowRender.Self.anchoredPosition.x;
            float Right = Left + VSEditor.PianoWindowRender.View.rect.width;
            int start = VSEditor.EditProject.Pos2Index(VSEditor.PianoX2Pos(Left));
            List<int> point = new List<int>();

            for (float i = Left; i < Right; i++) {
                point.Add(VSEditor.EditProject.Pos2Index(VSEditor.PianoX2Pos(i + 1)) - start);
            }

            int count = point[point.Count - 1];

            float[] data = new float[count];

            float[] sampleVoiced = new float[count];
            float[] sampleVoiceless = new float[count];
            for (int i = 0; i < VSEditor.EditTrack.Notes.Count; i++) {
                Note note = VSEditor.EditTrack.Notes[i];

                // Notes with lyric + or - add no samples of their own.
                if (note.lyric == "+" || note.lyric == "-") {
                    continue;
                }

                if (note.EI < start) {
                    continue;
                }
                // Stops at the first note starting past the buffer, which relies on notes being
                // ordered by start index.
                if (note.Index > start + count) {
                    break;
                }
                for (int i0 = 0; i0 < note.Syllables.Count; i0++) {
                    for (int i1 = 0; i1 < note.Syllables[i0].Count; i1++) {
                        Syllable syllable = note.Syllables[i0][i1];

                        if (syllable.symbolIndex == null || syllable.nextSymbolIndex == null) {
                            continue;
                        }

                        // Copies only the overlap of syllable and buffer. Example: start 1000,
                        // count 500, Start 900 with 300 voiced samples gives j from 1000 to 1199,
                        // reading Voiced[100..299] into buffer slots 0..199.
                        for (int j = Math.Max(start, syllable.Start); j < Math.Min(start + count, syllable.Start + syllable.Voiced.Count); j++) {
                            sampleVoiced[j - start] += syllable.Voiced[j - syllable.Start];
                        }

                        // Voiceless samples have their own start index and stay in a separate
                        // buffer so breath can weight them apart from the voiced part.
                        for (int k = Math.Max(start, syllable.VoicelessStart); k < Math.Min(start + count, syllable.VoicelessStart + syllable.Voiceless.Count); k++) {
                            sampleVoiceless[k - start] += syllable.Voiceless[k - syllable.VoicelessStart];
                        }
                    }
                }
            }

            float[] dyn = new float[count];
            float[] vol = new float[count];
            float[] bre = new float[count];
            // Curves hold one entry per position unit. Each sample's project position is split
            // into an integer entry and a fraction, and the value is interpolated between that
            // entry and the next, so every curve needs an entry past the last visible position.
            // Example: position 12.25 mixes entries 12 and 13 at 0.25.
            for (int i = 0; i < count; i++) {
                float pos = (float)VSEditor.EditProject.Index2Pos(start + i);
                int i0 = (int)pos;
                float offset = pos - i0;
                dyn[i] = VSMath.LineLerp(VSMath.DYN(VSEditor.EditTrack.DYN[i0]), VSMath.DYN(VSEditor.EditTrack.DYN[i0 + 1]), offset);
                bre[i] = VSMath.LineLerp(VSMath.BRE(VSEditor.EditTrack.BRE[i0]), VSMath.BRE(VSEditor.EditTrack.BRE[i0 + 1]), offset);
                // Voiced loudness is the VOC curve, shaped by BRE, times the AIR value taken from
                // GWL at this sample index.
                vol[i] = VSMath.LineLerp(VSMath.VOC(VSEditor.EditTrack.VOC[i0], VSEditor.EditTrack.BRE[i0]), VSMath.VOC(VSEditor.EditTrack.VOC[i0 + 1], VSEditor.EditTrack.BRE[i0 + 1]), offset) * VSMath.LineLerp(VSMath.AIR(VSEditor.EditTrack.GWL[i0], start + i), VSMath.AIR(VSEditor.EditTrack.GWL[i0 + 1], start + i), offset);
            }

            // Track gain is in decibels: 10^(Gain/20) turns 6 dB into about 2.0 and -6 dB into
            // about 0.5.
            float gainScale = Mathf.Pow(10, VSEditor.EditTrack.Gain / 20f);
            for (int i = 0; i < count; i++) {
                sampleVoiced[i] *= vol[i];
                sampleVoiceless[i] *= bre[i];
                data[i] = (sampleVoiced[i] + sampleVoiceless[i]) * dyn[i] * gainScale;
            }

            int index = 0;
            // 65536 spans the full 16-bit range, so a sample of 32768 reaches half the rect's
            // height away from zero.
            float scale = GetComponent<RectTransform>().rect.height / 65536f;

            for (int i = 0; count > 0 && i < point.Count; i++) {
                // A column holding no samples of its own shows the sample it lies in (the last
                // one past the end of the buffer).
                float max = data[Math.Min(index, count - 1)];
                float min = max;
                // index carries over between columns, so each sample is read once across the whole
                // pass.
                for (; index < point[i]; index++) {
                    float p = data[index];
                    if (p > max) {
                        max = p;
                    }
                    if (p < min) {
                        min = p;
                    }
                }

                //绘制
                float PointMin = min * scale;
                float PointMax = max * scale;
                UIVertex[] quadLeft = new UIVertex[4];
                // x is the column number from the graphic's own left edge; the scroll is already
                // accounted for in start.
                quadLeft[0].position = new Vector3(i, PointMin);
                quadLeft[1].position = new Vector3(i + 1, PointMin);
                quadLeft[2].position = new Vector3(i + 1, PointMax);
                quadLeft[3].position = new Vector3(i, PointMax);

                for (int j = 0; j < 4; j++) {
                    quadLeft[j].color = VSEditor.EditTrack.Color;
                }
                vh.AddUIVertexQuad(quadLeft);
            }

            // Translucent black cover over the whole rect, half its height above and below zero,
            // added before the cut lines so they lie on top.
            if (isEdit) {
                float Width = GetComponent<RectTransform>().rect.width;
                float Height = GetComponent<RectTransform>().rect.height / 2;
                vh.AddUIVertexQuad(VSMath.GetQuad(0f, Width, -Height, Height, new Color(0, 0, 0, 0.25f)));
            }

            //绘制切割线
            if (isEdit) {
                float Height = cutLong / 2;
                float DHeight = -Height;
                for (int i = 0; i < CURLongs.Count; i++) {
                    // Stored positions are absolute, so the scroll offset is subtracted to place
                    // the 1-pixel line in local X.
                    float PointLeft = CURLongs[i].pos - Left;
                    float PointRight = PointLeft + 1;
                    UIVertex[] quad = new UIVertex[4];
                    quad[0].position = new Vector3(PointLeft, DHeight);
                    quad[1].position = new Vector3(PointRight, DHeight);
                    quad[2].position = new Vector3(PointRight, Height);
                    quad[3].position = new Vector3(PointLeft, Height);

                    for (int j = 0; j < 4; j++) {
                        quad[j].color = VSEditor.EditTrack.SelectedColor;
                    }
                    vh.AddUIVertexQuad(quad);
                }

                Height = cutShort / 2;
                DHeight = -Height;
                for (int i = 0; i < CURShorts.Count; i++) {
                    float PointLeft = CURShorts[i].pos - Left;
                    float PointRight = PointLeft + 1;
                    UIVertex[] quad = new UIVertex[4];
                    quad[0].position = new Vector3(PointLeft, DHeight);
                    quad[1].position = new Vector3(PointRight, DHeight);
                    quad[2].position = new Vector3(PointRight, Height);
                    quad[3].position = new Vector3(PointLeft, Height);

                    for (int j = 0; j < 4; j++) {
                        quad[j].color = VSEditor.EditTrack.SelectedColor;
                    }
                    vh.AddUIVertexQuad(quad);
                }
            }
        }

        bool state;
        /// <summary>
        /// Flipping the graphic's colour makes Unity UI mark its vertices dirty and call
        /// OnPopulateMesh again; the quads carry their own colours, and state only alternates the
        /// flip.
        /// </summary>
        public void Draw() {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
