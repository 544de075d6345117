/*
 * Holds audio tracks, the saved-track data they are rebuilt from, and converters that turn
 * imported pitch and dynamics points into per-step curves. MonoTrack and StereoTrack each keep a
 * list of clips ordered by end sample index. AddAudio loads a file into a clip, and InsertSequence
 * places it and grows the editor duration. GetVertices turns the visible clips into waveform
 * quads, one per pixel column; GetFloatData mixes a window of samples into an interleaved stereo
 * buffer; and WriteWAV sums every clip into one file. The *TrackInfo classes hold the fields the
 * info constructors copy back into a track, while VSQXParameter and SVPParameter expand sparse
 * (position, value) points into one value per step for PIT, DYN and the other note-track curves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SynthesizerV;

namespace BrabeVia
{
    /// <summary>
    /// 单音轨
    /// </summary>
    public class MonoTrack : AudioTrack
    {
        /// <summary>
        /// InsertSequence keeps this list in ascending order of each clip's end sample index (EI).
        /// Duration and EI read the last entry as the furthest clip, and the mixing and drawing
        /// loops scan the whole list.
        /// </summary>
        public List<MonoSequence> Sequences = new List<MonoSequence>();
        /// <summary>
        /// Rounds the last clip's end position up to a whole unit, so an EndPos of 1000.2 gives
        /// 1001. An empty track gives 0.
        /// </summary>
        public override int Duration
        {
            get
            {
                if (Sequences.Count != 0)
                    return Mathf.CeilToInt(Sequences[Sequences.Count - 1].EndPos);
                else
                    return 0;
            }
        }
        /// <summary>
        /// End sample index of the furthest clip, which sizes the WriteWAV mix buffer. It is 0 when
        /// there are no clips.
        /// </summary>
        public override int EI
        {
            get
            {
                if (Sequences.Count != 0)
                    return Sequences[Sequences.Count - 1].EI;
                else
                    return 0;
            }
        }
        public override Sprite Head
        {
            get
            {
                return VSEditor.MonoTrackHead;
            }
        }
        /// <summary>
        /// The field is static, so one waveform colour is shared by every MonoTrack, and setting
        /// Color on any of them changes it for all.
        /// </summary>
        static Color color = new Color32(0, 191, 64, 255);
        public override Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        /// <summary>
        /// Stores the new shared colour, then repaints the panel background and redraws the
        /// waveform of every MonoTrack in the edited project, since they all read the same static
        /// field.
        /// </summary>
        public override void OnColorChange(Color color)
        {
            Color = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is MonoTrack)
                {
                    track.TrackPanel.Back.color = color;
                    track.TrackBox.Draw();
                }
            }
        }
        /// <summary>
        /// Shared selection colour, used for the waveforms of selected clips and for the gain fill
        /// of every MonoTrack panel.
        /// </summary>
        static Color selectedColor = new Color32(0, 255, 128, 255);
        public override Color SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                selectedColor = value;
            }
        }
        /// <summary>
        /// Only the gain fill of each MonoTrack panel is recoloured here. The waveform picks up the
        /// new colour the next time GetVertices runs.
        /// </summary>
        public override void OnSelectedColorChange(Color color)
        {
            SelectedColor = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is MonoTrack)
                {
                    track.TrackPanel.GainFill.color = color;
                }
            }
        }
        public override int Total
        {
            get
            {
                return Sequences.Count;
            }
        }
        public MonoTrack(string name, Project project) : base(name, project) { }
        /// <summary>
        /// Rebuilds a track from saved info. The track is instantiated in the editor first, then
        /// gain, pan, mute and solo are copied, and each saved clip is recreated in stored order.
        /// </summary>
        public MonoTrack(Project project, MonoTrackInfo info) : base(info.Name, project)
        {
            VSEditor.InstantiateTrack(this);
            Gain = info.Gain;
            Pan = info.Pan;
            IsMute = info.IsMute;
            IsSolo = info.IsSolo;
            // A clip whose Create returns null is dropped and the rest still load. Clips are
            // appended rather than passed through InsertSequence, so the stored order is what
            // Duration and EI later read.
            for (int i = 0; i < info.SequenceInfos.Count; i++)
            {
                MonoSequence sequence = MonoSequence.Create(this, info.SequenceInfos[i]);
                if (sequence != null)
                {
                    Sequences.Add(sequence);
                }
            }
        }
        /// <summary>
        /// Asks for a file and forwards the chosen path. A null result reaches the overload below,
        /// which then does nothing.
        /// </summary>
        public override void AddAudio(float pos)
        {
            string path = FileHandle.OpenFile("请选择单声道音频", Filter.MUSICFILTER);
            AddAudio(path, pos);
        }
        public void AddAudio(string path, float pos)
        {
            // A null path is ignored silently. A path that Create rejects with null shows an error
            // message and leaves the track unchanged.
            if (path != null)
            {
                MonoSequence sequence = MonoSequence.Create(this, pos, path);
                if (sequence != null)
                {
                    InsertSequence(sequence);
                    TrackBox.Draw();
                }
                else
                {
                    VSEditor.ShowMessage("非法的单声道音频！");
                }
            }
        }
        /// <summary>
        /// Keeps Sequences ordered by EI by inserting the new clip before the first clip whose EI
        /// is equal or greater, so ties put the newest clip first. With EIs 100, 300 and 500, a
        /// clip with EI 300 is inserted at position 1.
        /// </summary>
        public void InsertSequence(MonoSequence sequence)
        {
            int i;
            for (i = 0; i < Sequences.Count; i++)
            {
                if (sequence.EI <= Sequences[i].EI)
                {
                    break;
                }
            }
            Sequences.Insert(i, sequence);
            // Grows the editor duration in steps of 30720 until at least 30720 remains after the
            // clip's end. With Duration 61440 and EndPos 40000, one step gives 92160, and 40000 is
            // no longer above 61440.
            while (sequence.EndPos > VSEditor.Duration - 30720)
                VSEditor.AddDuration(30720);
        }
        /// <summary>
        /// Builds the waveform as quads, one per pixel column from left to right for every clip in
        /// view, plus a translucent box behind each selected clip. left and right must span at
        /// least one column, because rightIndex reads the last entry of indexes.
        /// </summary>
        public override List<UIVertex[]> GetVertices(float left, float right)
        {
            List<UIVertex[]> vertices = new List<UIVertex[]>();
            // Scale from sample value to pixel height, raised by the track gain in decibels. At
            // Gain 0 a sample of 16384 lies about 20 units from bottom, and at Gain 6 about twice
            // that.
            float vol = 0.00122070312f * Mathf.Pow(10, Gain / 20);
            const float bottom = 40;
            int leftIndex = project.Pos2Index(VSEditor.TrackX2Pos(left));
            List<int> indexes = new List<int>();
            // indexes[j] is the sample index at the right edge of column j, at track x left + j +
            // 1. Column j therefore covers samples from indexes[j - 1], or from leftIndex for the
            // first column, up to indexes[j].
            for (float pos = left; pos < right; pos++)
            {
                indexes.Add(project.Pos2Index(VSEditor.TrackX2Pos(pos + 1)));
            }
            int rightIndex = indexes[indexes.Count - 1];
            for (int i = 0; i < Sequences.Count; i++)
            {
                // Skips clips that end at or before the left edge or that start at or after the
                // last column's end.
                if (Sequences[i].EI > leftIndex && Sequences[i].Index < rightIndex)
                {
                    // j becomes the first column whose end lies past the clip's start, which is
                    // the column the clip starts in. It is 0 for any clip starting before the end
                    // of the first column.
                    int j = 0;
                    for (; j < indexes.Count; j++)
                    {
                        if (Sequences[i].Index < indexes[j])
                            break;
                    }
                    Color color;
                    // A selected clip gets a box from its start to its end and from y 0 to 80, in
                    // the track colour at alpha 0.2. The box is added before the clip's waveform
                    // quads, which are drawn in selectedColor.
                    if (Sequences[i].isSelected)
                    {
                        color = selectedColor;
                        Color c = MonoTrack.color;
                        c.a = 0.2f;
                        float s = VSEditor.Pos2TrackX(Sequences[i].StartPos);
                        float e = VSEditor.Pos2TrackX(Sequences[i].EndPos);
                        UIVertex[] vertex = new UIVertex[4];
                        vertex[0].position = new Vector3(s, 0);
                        vertex[1].position = new Vector3(e, 0);
                        vertex[2].position = new Vector3(e, 80);
                        vertex[3].position = new Vector3(s, 80);
                        for (int k = 0; k < 4; k++)
                        {
                            vertex[k].color = c;
                        }
                        vertices.Add(vertex);
                    }
                    else
                    {
                        color = MonoTrack.color;
                    }
                    float[] data = Sequences[i].pcm.data;
                    // Sample offset into the clip for the first drawn column. When the clip starts
                    // inside the visible area this is the clip's first sample; when it starts
                    // before the left edge (j is 0), it is the sample at the left edge.
                    int m = j == 0 ? System.Math.Max(0, leftIndex - Sequences[i].Index) : 0;
                    for (; j < indexes.Count; j++)
                    {
                        // Stop once a column's end index passes the clip's end index, so e never
                        // passes the clip's data. The step can carry m past its last sample when a
                        // column holds fewer than AudioViewStep samples; the last one is read then.
                        if (Sequences[i].EI < indexes[j])
                            break;
                        // The bar is seeded from the current sample, clamped to the last one, so a
                        // column in which the stride loop below takes no step still gets a
                        // one-sample bar.
                        float max = data[System.Math.Min(m, data.Length - 1)];
                        float min = max;
                        // Column end as an offset into the clip's data. m keeps its value from the
                        // previous column, so the AudioViewStep stride runs on across columns
                        // instead of restarting at each column edge.
                        int e = indexes[j] - Sequences[i].Index;
                        // Only every AudioViewStep-th sample is read, so the bar spans the minimum
                        // and maximum of those samples alone.
                        for (; m < e; m += VSEditor.AudioViewStep)
                        {
                            if (data[m] > max)
                            {
                                max = data[m];
                            }
                            if (data[m] < min)
                            {
                                min = data[m];
                            }
                        }
                        // Column j spans track x from left + j to left + j + 1, and the bar runs
                        // vertically from min to max, scaled by vol and raised by bottom.
                        float trackStartPos = j + left;
                        float trackEndPos = trackStartPos + 1;
                        // At Gain 0, a min of -8192 and a max of 8192 give y values of about 30
                        // and 50 around bottom 40.
                        float minY = min * vol + bottom;
                        float maxY = max * vol + bottom;
                        UIVertex[] vertex = new UIVertex[4];
                        vertex[0].position = new Vector3(trackStartPos, minY);
                        vertex[1].position = new Vector3(trackEndPos, minY);
                        vertex[2].position = new Vector3(trackEndPos, maxY);
                        vertex[3].position = new Vector3(trackStartPos, maxY);
                        for (int k = 0; k < 4; k++)
                        {
                            vertex[k].color = color;
                        }
                        vertices.Add(vertex);
                    }
                }
            }
            return vertices;
        }
        /// <summary>
        /// Mixes every clip overlapping samples [index, index + count) into an interleaved stereo
        /// buffer (left, right, left, …) of 2 * count floats. Pan runs from -1 to 1: at 0 both sides
        /// get the full gain, and at 1 the left side is silent while the right is doubled.
        /// </summary>
        public override float[] GetFloatData(int index, int count)
        {
            float[] result = new float[2 * count];
            // Gain is in decibels, so Gain -6 gives a factor of about 0.5 and Gain 0 gives 1.
            float vol = Mathf.Pow(10, Gain / 20);
            // At Gain 0, Pan 0.5 gives leftVol 0.5 and rightVol 1.5.
            float leftVol = (1f - Pan) * vol;
            float rightVol = (1f + Pan) * vol;
            int endIndex = index + count;
            for (int i = 0; i < Sequences.Count; i++)
            {
                if (Sequences[i].EI > index && Sequences[i].Index < endIndex)
                {
                    // j runs over the absolute sample positions shared by the window and the clip.
                    // Clip data is read at j - Index and written at 2 * (j - index). With index
                    // 1000, count 500 and a clip covering 1200 to 1300, j goes from 1200 to 1299
                    // and fills pairs 200 to 299.
                    for (int j = System.Math.Max(index, Sequences[i].Index); j < System.Math.Min(endIndex, Sequences[i].EI); j++)
                    {
                        float data = Sequences[i].pcm.data[j - Sequences[i].Index];
                        // Clips that overlap add into the same slots, and the sum is not limited.
                        result[2 * (j - index)] += data * leftVol;
                        result[2 * (j - index) + 1] += data * rightVol;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Sums all clips into one mono buffer at their absolute sample positions and writes it as
        /// a WAV at the project's sample rate and the editor's bit depth. Track gain and pan are
        /// not applied here. The out parameters refer to the caller's own variables, so info, i and
        /// progress change as the work proceeds.
        /// </summary>
        public override void WriteWAV(string path, out string info, out int i, out int total, out float progress)
        {
            info = "正在合成音频序列……";
            total = Sequences.Count;
            progress = 0;
            // The buffer is sized by EI, the end of the last clip in the list, which the EI
            // ordering makes the furthest end.
            float[] data = new float[EI];
            for (i = 0; i < Sequences.Count; i++)
            {
                for (int j = Sequences[i].Index; j < Sequences[i].EI; j++)
                {
                    data[j] += Sequences[i].pcm.data[j - Sequences[i].Index];
                }
                // Progress after clip i is i / (total + 1), so with 3 clips it goes 0, 0.25 and
                // 0.5.
                progress = i / (float)(total + 1);
            }
            info = "正在写入文件……";
            MonoAudio audio = new MonoAudio(project.samplesPerSec, VSEditor.BitPerSample, data);
            audio.WriteWAV(path);
        }
    }
    /// <summary>
    /// 双音轨
    /// </summary>
    public class StereoTrack : AudioTrack
    {
        /// <summary>
        /// InsertSequence keeps this list in ascending EI order, as in MonoTrack. Duration, EI and
        /// the WriteWAV buffer size depend on the last entry.
        /// </summary>
        public List<StereoSequence> Sequences = new List<StereoSequence>();
        public override int Duration
        {
            get
            {
                if (Sequences.Count != 0)
                    return Mathf.CeilToInt(Sequences[Sequences.Count - 1].EndPos);
                else
                    return 0;
            }
        }
        public override int EI
        {
            get
            {
                if (Sequences.Count != 0)
                    return Sequences[Sequences.Count - 1].EI;
                else
                    return 0;
            }
        }
        public override int Total
        {
            get
            {
                return Sequences.Count;
            }
        }
        public override Sprite Head
        {
            get
            {
                return VSEditor.StereoTrackHead;
            }
        }
        /// <summary>
        /// Static like MonoTrack's colour, so every StereoTrack shares this waveform colour, and
        /// likewise the selected colour below.
        /// </summary>
        static Color color = new Color32(96, 0, 191, 255);
        public override Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        /// <summary>
        /// Works like MonoTrack.OnColorChange, but only StereoTrack panels are repainted and
        /// redrawn.
        /// </summary>
        public override void OnColorChange(Color color)
        {
            Color = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is StereoTrack)
                {
                    track.TrackPanel.Back.color = color;
                    track.TrackBox.Draw();
                }
            }
        }
        static Color selectedColor = new Color32(128, 64, 255, 255);
        public override Color SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                selectedColor = value;
            }
        }
        public override void OnSelectedColorChange(Color color)
        {
            SelectedColor = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is StereoTrack)
                {
                    track.TrackPanel.GainFill.color = color;
                }
            }
        }
        public StereoTrack(string name, Project project) : base(name, project) { }
        /// <summary>
        /// Uses the same rebuild order as the MonoTrack info constructor, and clips whose Create
        /// returns null are skipped.
        /// </summary>
        public StereoTrack(Project project, StereoTrackInfo info) : base(info.Name, project)
        {
            VSEditor.InstantiateTrack(this);
            Gain = info.Gain;
            Pan = info.Pan;
            IsMute = info.IsMute;
            IsSolo = info.IsSolo;
            for (int i = 0; i < info.SequenceInfos.Count; i++)
            {
                StereoSequence sequence = StereoSequence.Create(this, info.SequenceInfos[i]);
                if (sequence != null)
                {
                    Sequences.Add(sequence);
                }
            }
        }
        /// <summary>
        /// Uses the WAVE filter for the file dialog, while the mono track uses the music filter.
        /// </summary>
        public override void AddAudio(float pos)
        {
            string path = FileHandle.OpenFile("请选择立体声音频", Filter.WAVEFILTER);
            AddAudio(path, pos);
        }
        public void AddAudio(string path, float pos)
        {
            if (path != null)
            {
                StereoSequence sequence = StereoSequence.Create(this, pos, path);
                if (sequence != null)
                {
                    InsertSequence(sequence);
                    TrackBox.Draw();
                }
                else
                {
                    VSEditor.ShowMessage("非法的立体声音频！");
                }
            }
        }
        /// <summary>
        /// Uses the same ordering rule as MonoTrack.InsertSequence, placing the clip before the
        /// first clip with an equal or greater EI. The editor duration then grows by 30720 until
        /// that much remains after the clip.
        /// </summary>
        public void InsertSequence(StereoSequence sequence)
        {
            int i;
            for (i = 0; i < Sequences.Count; i++)
            {
                if (sequence.EI <= Sequences[i].EI)
                {
                    break;
                }
            }
            Sequences.Insert(i, sequence);
            while (sequence.EndPos > VSEditor.Duration - 30720)
                VSEditor.AddDuration(30720);
        }
        /// <summary>
        /// Draws two bars per column for each clip in view, the left channel around y 60 and the
        /// right channel around y 20, plus the same selection box as the mono track. Track gain
        /// does not change these heights.
        /// </summary>
        public override List<UIVertex[]> GetVertices(float left, float right)
        {
            List<UIVertex[]> vertices = new List<UIVertex[]>();
            // A fixed scale, half the mono base factor and with no gain term. A sample of 16384
            // rises about 10 units, to 70 on the left channel or 30 on the right.
            float vol = 0.000610351562f;
            // center is 60. Left-channel bars are centred there, and right-channel bars are
            // centred on bottom, which is 20.
            float bottom = 20, center = 3 * bottom;
            int leftIndex = project.Pos2Index(VSEditor.TrackX2Pos(left));
            List<int> indexes = new List<int>();
            for (float pos = left; pos < right; pos++)
            {
                indexes.Add(project.Pos2Index(VSEditor.TrackX2Pos(pos + 1)));
            }
            int rightIndex = indexes[indexes.Count - 1];
            for (int i = 0; i < Sequences.Count; i++)
            {
                if (Sequences[i].EI > leftIndex && Sequences[i].Index < rightIndex)
                {
                    int j = 0;
                    for (; j < indexes.Count; j++)
                    {
                        if (Sequences[i].Index < indexes[j])
                            break;
                    }
                    Color color;
                    if (Sequences[i].isSelected)
                    {
                        color = selectedColor;
                        Color c = StereoTrack.color;
                        c.a = 0.2f;
                        float s = VSEditor.Pos2TrackX(Sequences[i].StartPos);
                        float e = VSEditor.Pos2TrackX(Sequences[i].EndPos);
                        UIVertex[] vertex = new UIVertex[4];
                        vertex[0].position = new Vector3(s, 0);
                        vertex[1].position = new Vector3(e, 0);
                        vertex[2].position = new Vector3(e, 80);
                        vertex[3].position = new Vector3(s, 80);
                        for (int k = 0; k < 4; k++)
                        {
                            vertex[k].color = c;
                        }
                        vertices.Add(vertex);
                    }
                    else
                    {
                        color = StereoTrack.color;
                    }
                    float[] leftData = Sequences[i].pcm.leftData;
                    float[] rightData = Sequences[i].pcm.rightData;
                    // Same start-offset rule as in the mono waveform: the clip's first sample, or the
                    // sample at the left edge when the clip starts before it.
                    int m = j == 0 ? System.Math.Max(0, leftIndex - Sequences[i].Index) : 0;
                    for (; j < indexes.Count; j++)
                    {
                        if (Sequences[i].EI < indexes[j])
                            break;
                        // Both channels are seeded and strided at the same offset m, so their bars
                        // cover the same samples in each column.
                        float leftMax = leftData[System.Math.Min(m, leftData.Length - 1)];
                        float rightMax = rightData[System.Math.Min(m, rightData.Length - 1)];
                        float leftMin = leftMax;
                        float rightMin = rightMax;
                        // Uses the same column end and carried-over stride as the mono waveform.
                        int e = indexes[j] - Sequences[i].Index;
                        for (; m < e; m += VSEditor.AudioViewStep)
                        {
                            if (leftData[m] > leftMax)
                            {
                                leftMax = leftData[m];
                            }
                            if (rightData[m] > rightMax)
                            {
                                rightMax = rightData[m];
                            }
                            if (leftData[m] < leftMin)
                            {
                                leftMin = leftData[m];
                            }
                            if (rightData[m] < rightMin)
                            {
                                rightMin = rightData[m];
                            }
                        }
                        float trackStartPos = j + left;
                        float trackEndPos = trackStartPos + 1;
                        // A leftMin of -4096 and a leftMax of 4096 give a left bar from about 57.5
                        // to 62.5.
                        float leftMinY = leftMin * vol + center;
                        float rightMinY = rightMin * vol + bottom;
                        float leftMaxY = leftMax * vol + center;
                        float rightMaxY = rightMax * vol + bottom;
                        UIVertex[] vertex = new UIVertex[4];
                        vertex[0].position = new Vector3(trackStartPos, leftMinY);
                        vertex[1].position = new Vector3(trackEndPos, leftMinY);
                        vertex[2].position = new Vector3(trackEndPos, leftMaxY);
                        vertex[3].position = new Vector3(trackStartPos, leftMaxY);
                        for (int k = 0; k < 4; k++)
                        {
                            vertex[k].color = color;
                        }
                        vertices.Add(vertex);
                        // A fresh array is needed for the right-channel bar, since the left one is
                        // already in the list.
                        vertex = new UIVertex[4];
                        vertex[0].position = new Vector3(trackStartPos, rightMinY);
                        vertex[1].position = new Vector3(trackEndPos, rightMinY);
                        vertex[2].position = new Vector3(trackEndPos, rightMaxY);
                        vertex[3].position = new Vector3(trackStartPos, rightMaxY);
                        for (int k = 0; k < 4; k++)
                        {
                            vertex[k].color = color;
                        }
                        vertices.Add(vertex);
                    }
                }
            }
            return vertices;
        }
        /// <summary>
        /// Mixes clips overlapping [index, index + count) into interleaved left and right floats.
        /// Each side comes from the clip's own channel and is scaled by gain in decibels and by
        /// pan, as in MonoTrack.GetFloatData.
        /// </summary>
        public override float[] GetFloatData(int index, int count)
        {
            float[] result = new float[2 * count];
            float vol = Mathf.Pow(10, Gain / 20);
            float leftVol = (1f - Pan) * vol;
            float rightVol = (1f + Pan) * vol;
            int endIndex = index + count;
            for (int i = 0; i < Sequences.Count; i++)
            {
                if (Sequences[i].EI > index && Sequences[i].Index < endIndex)
                {
                    for (int j = System.Math.Max(index, Sequences[i].Index); j < System.Math.Min(endIndex, Sequences[i].EI); j++)
                    {
                        result[2 * (j - index)] += Sequences[i].pcm.leftData[j - Sequences[i].Index] * leftVol;
                        result[2 * (j - index) + 1] += Sequences[i].pcm.rightData[j - Sequences[i].Index] * rightVol;
                    }
                }
            }
            return result;
        }
        public override void WriteWAV(string path, out string info, out int i, out int total, out float progress)
        {
            info = "正在合成音频序列……";
            total = Sequences.Count;
            progress = 0;
            int ei = EI;
            float[] left = new float[ei];
            float[] right = new float[ei];
            // Pan is applied per side, but gain is not. At Pan -1 the left side is doubled and the
            // right is silenced.
            float leftVol = 1f - Pan, rightVol = 1f + Pan;
            for (i = 0; i < Sequences.Count; i++)
            {
                for (int j = Sequences[i].Index; j < Sequences[i].EI; j++)
                {
                    left[j] += Sequences[i].pcm.leftData[j - Sequences[i].Index] * leftVol;
                    right[j] += Sequences[i].pcm.rightData[j - Sequences[i].Index] * rightVol;
                }
                // Uses the same progress rule as the mono export, i / (total + 1).
                progress = i / (float)(total + 1);
            }
            info = "正在写入文件……";
            StereoAudio audio = new StereoAudio(project.samplesPerSec, VSEditor.BitPerSample, left, right);
            audio.WriteWAV(path);
        }
    }
    /// <summary>
    /// Settings shared by saved tracks. The MonoTrack and StereoTrack info constructors copy Name,
    /// Gain, Pan, IsMute and IsSolo from here.
    /// </summary>
    public abstract class TrackInfo
    {
        public string Name;
        public float Gain;
        public float Pan;
        public bool IsMute;
        public bool IsSolo;
    }
    /// <summary>
    /// 音符轨信息
    /// </summary>
    public class NoteTrackInfo : TrackInfo
    {
        public string Singer = "";
        public string LSD = "";
        public List<NoteInfo> NoteInfos = new List<NoteInfo>();
        /// <summary>
        /// Fallback values, one per curve. DefaultVOC starts at 255, DefaultGWL and DefaultXSY at
        /// 0, and the rest at 128.
        /// </summary>
        public byte DefaultDYN = 128, DefaultSTR = 128, DefaultBRI = 128, DefaultVOC = 255, DefaultBRE = 128, DefaultGEN = 128, DefaultGWL = 0, DefaultXSY = 0;
        public float por = 0.07f;
        /// <summary>
        /// PIT holds shorts and the other curves hold bytes, matching the element types returned by
        /// the GetPIT, GetDYN and other getters of the parameter classes below.
        /// </summary>
        public List<short> PIT = new List<short>();
        public List<byte> DYN = new List<byte>();
        public List<byte> STR = new List<byte>();
        public List<byte> BRI = new List<byte>();
        public List<byte> VOC = new List<byte>();
        public List<byte> BRE = new List<byte>();
        public List<byte> GEN = new List<byte>();
        public List<byte> GWL = new List<byte>();
        public List<byte> XSY = new List<byte>();
    }
    /// <summary>
    /// 单音轨信息
    /// </summary>
    public class MonoTrackInfo : TrackInfo
    {
        /// <summary>
        /// Saved clips, which the MonoTrack info constructor recreates in this order.
        /// </summary>
        public List<MonoSequenceInfo> SequenceInfos = new List<MonoSequenceInfo>();
    }
    /// <summary>
    /// 双音轨音频信息
    /// </summary>
    public class StereoTrackInfo : TrackInfo
    {
        public List<StereoSequenceInfo> SequenceInfos = new List<StereoSequenceInfo>();
    }
    public struct Parameter
    {
        public NoteTrack track;
        public int pos;
        public int end;
        public Parameter(NoteTrack track, int pos, int end)
        {
            this.track = track;
            this.pos = pos;
            this.end = end;
        }
    }
    public class VSQXParameter
    {
        public class Parameter
        {
            // 音高调节，cent，80点/秒
            public List<Vector2Int> PIT = new List<Vector2Int>();
            /// <summary>
            /// Holds (position, value) points like PIT. When any are present, GetPIT multiplies
            /// each pitch value by the PBS value at the same position, and the PBS value is 2
            /// before the first PBS point.
            /// </summary>
            public List<Vector2Int> PBS = new List<Vector2Int>();
            // 音量，音符*2，80点/秒
            public List<Vector2Int> DYN = new List<Vector2Int>();
            /// <summary>
            /// GetPitWithCount
            /// </summary>
            public List<short> GetPIT(int count)
            {
                // With no pitch points the result is null, not a list of zeros.
                if (PIT.Count == 0)
                    return null;
                List<short> result = new List<short>();
                // Without PBS, each point's value is divided by 40.96 and held as a step until the
                // next point's position. Positions before the first point get 0.
                if (PBS.Count == 0)
                {
                    int i = 0; short val = 0;
                    for (int j = 0; j < PIT.Count; j++)
                    {
                        int n = PIT[j].x;
                        // Points are taken in list order, so a point whose position is not beyond
                        // the previous one adds no entries but still sets the held value.
                        for (; i < n; i++)
                        {
                            result.Add(val);
                        }
                        // Points (0, 4096) and (3, 8192) with count 5 give 100, 100, 100, 200,
                        // 200. The first point adds nothing because its position is 0.
                        val = (short)(PIT[j].y / 40.96f);
                    }
                    while (result.Count < count)
                    {
                        result.Add(val);
                    }
                }
                else
                {
                    List<int> PBSwithCount = new List<int>();
                    // PBS is expanded the same way into one value per position, starting from 2
                    // before the first PBS point.
                    int i = 0; int val = 2;
                    for (int j = 0; j < PBS.Count; j++)
                    {
                        int n = PBS[j].x;
                        for (; i < n; i++)
                        {
                            PBSwithCount.Add(val);
                        }
                        val = PBS[j].y;
                    }
                    // Padded to at least count, and up to the furthest pitch point, so that
                    // PBSwithCount[i] below stays in range for every i the pitch points reach.
                    int end = System.Math.Max(count, System.Linq.Enumerable.Max(PIT, p => p.x));
                    while (PBSwithCount.Count < end)
                    {
                        PBSwithCount.Add(val);
                    }
                    // Each pitch value is divided by 81.92 and multiplied by the PBS value at its
                    // own position. With the starting PBS of 2, a value of 4096 gives 100,
                    // matching the path without PBS, and PBS 4 gives 200.
                    i = 0; float valf = 0;
                    for (int j = 0; j < PIT.Count; j++)
                    {
                        int n = PIT[j].x;
                        for (; i < n; i++)
                        {
                            result.Add((short)(valf * PBSwithCount[i]));
                        }
                        val = PIT[j].y;
                        valf = val / 81.92f;
                    }
                    // Padding reuses PBSwithCount[i], with i left at the last pitch point's
                    // position, so the tail holds the last pitch value scaled by the PBS value at
                    // that position.
                    while (result.Count < count)
                    {
                        result.Add((short)(valf * PBSwithCount[i]));
                    }
                }
                // Points placed past count make the list longer than count, so the extra tail is
                // cut off and exactly count values are returned.
                int excess = result.Count - count;
                if (excess > 0)
                {
                    result.RemoveRange(count, excess);
                }
                return result;
            }
            /// <summary>
            /// GetDynWithCount
            /// </summary>
            public List<byte> GetDYN(int count)
            {
                // Uses the same step expansion as GetPIT without PBS, starting from 128 before the
                // first point.
                if (DYN.Count == 0)
                    return null;
                List<byte> result = new List<byte>();
                int i = 0; byte val = 128;
                for (int j = 0; j < DYN.Count; j++)
                {
                    int n = DYN[j].x;
                    for (; i < n; i++)
                    {
                        result.Add(val);
                    }
                    // Each value is doubled and clamped, so y 64 gives 128 and y 200 gives 255.
                    val = (byte)VSMath.LimitRange(DYN[j].y * 2, 0, 255);
                }
                // Padded up to count. No trimming follows, so a point past count leaves the result
                // longer than count.
                while (result.Count < count)
                {
                    result.Add(val);
                }
                return result;
            }
        }
        public List<Parameter> Parameters = new List<Parameter>();
    }
    public class SVPParameter
    {
        public class Parameter
        {
            /// <summary>
            /// Curve references copied from the library by the constructor. The getters below read
            /// PitchDelta, Loudness, Tension, Breathiness, Voicing and Gender.
            /// </summary>
            public SynthesizerV.SVParameter PitchDelta;
            public SynthesizerV.SVParameter VibratoEnv;
            public SynthesizerV.SVParameter Loudness;
            public SynthesizerV.SVParameter Tension;
            public SynthesizerV.SVParameter Breathiness;
            public SynthesizerV.SVParameter Voicing;
            public SynthesizerV.SVParameter Gender;

            /// <summary>
            /// Time offset of the group, added to the point times when they are read; the
            /// library's curves are shared by every group that places it, so they stay unshifted.
            /// </summary>
            long blickOffset;

            /// <summary>
            /// Copies the library's curve references.
            /// </summary>
            public Parameter(long blickOffset, SynthesizerV.Library library)
            {
                PitchDelta = library.PitchDelta;
                VibratoEnv = library.VibratoEnv;
                Loudness = library.Loudness;
                Tension = library.Tension;
                Breathiness = library.Breathiness;
                Voicing = library.Voicing;
                Gender = library.Gender;
                this.blickOffset = blickOffset;
            }
            /// <summary>
            /// Turns a curve into count evenly spaced samples, one per 1470000 units of x (shifted
            /// by blickOffset). Each span is filled by linear interpolation between neighbouring
            /// points, whatever the mode, and positions not covered keep def.
            /// </summary>
            public List<double> ToContinue(SynthesizerV.SVParameter parameter, int count, double def = 0)
            {
                List<double> result = new List<double>();
                // Only the step, linear and hermite modes produce values. Any other mode leaves
                // the list empty, with zero entries rather than count.
                switch (parameter.mode)
                {
                    case SynthesizerV.SVParameterMode.step:
                    case SynthesizerV.SVParameterMode.linear:
                    case SynthesizerV.SVParameterMode.hermite:
                        for (int i = 0; i < count; i++)
                        {
                            result.Add(def);
                        }
                        // points[0] is read with no check, so at least one point is required, and
                        // every getter below returns null first when the curve has none. x plus
                        // blickOffset is divided by 1470000 with integer truncation to get a
                        // position.
                        int sTime = (int)((parameter.points[0].x + blickOffset) / 1470000);
                        // Positions before the first point keep def. A first point at a negative
                        // position starts filling at 0, while the fraction below is still measured
                        // from sTime.
                        int k2 = System.Math.Max(0, sTime);
                        for (int k1 = 1; k1 < parameter.points.Count; k1++)
                        {
                            int nTime = (int)((parameter.points[k1].x + blickOffset) / 1470000);
                            int eTime = System.Math.Min(count, nTime);
                            double distance = nTime - sTime;
                            // Take points (0, 0) and (2940000, 1) with offset 0 and count 4. sTime
                            // is 0 and nTime is 2, so position 0 gets fraction 0 and position 1
                            // gets fraction 0.5, while positions 2 and 3 keep def.
                            for (; k2 < eTime; k2++)
                            {
                                result[k2] = VSMath.LineLerp(parameter.points[k1 - 1].y, parameter.points[k1].y, (k2 - sTime) / distance);
                            }
                            // Returns as soon as the last position is filled, so points beyond
                            // count are never read.
                            if (k2 == count)
                            {
                                return result;
                            }
                            // The next segment measures its fraction from this point's position.
                            sTime = eTime;
                        }
                        break;
                }
                // Positions after the last point keep def.
                return result;
            }
            public List<short> GetPIT(int count)
            {
                if (this.PitchDelta.points.Count == 0)
                    return null;
                List<double> PitchDelta = ToContinue(this.PitchDelta, count);
                List<short> result = new List<short>();
                for (int i = 0; i < PitchDelta.Count; i++)
                {
                    // The cast to short truncates toward zero, so 12.9 becomes 12.
                    result.Add((short)PitchDelta[i]);
                }
                return result;
            }
            public List<byte> GetDYN(int count)
            {
                if (this.Loudness.points.Count == 0)
                    return null;
                List<double> Loudness = ToContinue(this.Loudness, count);
                List<byte> result = new List<byte>();
                for (int i = 0; i < Loudness.Count; i++)
                {
                    result.Add(VSMath.SVLoudness2DYN(Loudness[i]));
                }
                return result;
            }
            public List<byte> GetSTR(int count)
            {
                if (this.Tension.points.Count == 0)
                    return null;
                List<double> Tension = ToContinue(this.Tension, count);
                List<byte> result = new List<byte>();
                for (int i = 0; i < Tension.Count; i++)
                {
                    // Tension is mapped by x * 128 + 128 and clamped, so -1 gives 0, 0 gives 128
                    // and 1 gives 255.
                    result.Add((byte)VSMath.LimitRange(Tension[i] * 128 + 128, 0, 255));
                }
                return result;
            }
            public List<byte> GetVOC(int count)
            {
                if (this.Voicing.points.Count == 0)
                    return null;
                // Uncovered positions default to 1 here, so they come out as 255 rather than 0.
                List<double> Voicing = ToContinue(this.Voicing, count, 1);
                List<byte> result = new List<byte>();
                for (int i = 0; i < Voicing.Count; i++)
                {
                    // Scaled by 255 without clamping, and truncated, so 0.5 gives 127.
                    result.Add((byte)(Voicing[i] * 255));
                }
                return result;
            }
            public List<byte> GetBRE(int count)
            {
                if (this.Breathiness.points.Count == 0)
                    return null;
                List<double> Breathiness = ToContinue(this.Breathiness, count);
                List<byte> result = new List<byte>();
                for (int i = 0; i < Breathiness.Count; i++)
                {
                    // Breathiness uses a gentler slope, x * 64 + 128, so 1 gives 192 and -1 gives
                    // 64.
                    result.Add((byte)VSMath.LimitRange(Breathiness[i] * 64 + 128, 0, 255));
                }
                return result;
            }
            public List<byte> GetGEN(int count)
            {
                if (this.Gender.points.Count == 0)
                    return null;
                List<double> Gender = ToContinue(this.Gender, count);
                List<byte> result = new List<byte>();
                for (int i = 0; i < Gender.Count; i++)
                {
                    // Uses the same mapping as tension, so 0.5 gives 192.
                    result.Add((byte)VSMath.LimitRange(Gender[i] * 128 + 128, 0, 255));
                }
                return result;
            }
        }
        public List<Parameter> Parameters = new List<Parameter>();
    }
}
