/*
 * Holds one sung track: notes ordered by pos, per-position parameter curves, and per-sample pitch
 * and frequency buffers derived from them. GetFrequency writes a note's pitch contour in cents
 * (note pitch times 100), with cosine glides into its neighbours and an optional trill, and
 * ReFrequency then adds the PIT and GWL curves and converts the result to frequency. A background
 * thread running Render asks each note to render whenever Runable is 0. The editing methods
 * bracket their work with Pause and a matching Runable decrement, so edits never overlap a render
 * pass. Notes whose lyric is "+" or "-" are skipped when mixing, and GetSyllables and
 * CorrectRender reach their syllables through the touching note found by GetLastSyllableNote or
 * GetParentNote. GetFloatData mixes stereo blocks for playback, while WriteWAV, WriteHarmonic and
 * WriteNoise mix the whole track into a mono file.
 */
using NAudio.Midi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class NoteTrack : Track
    {
        /// <summary>
        /// Shared with any other track that uses the same singer: Color and SelectedColor read and
        /// write it, so changing one track's colour changes all of those tracks.
        /// </summary>
        public Singer Singer;
        /// <summary>
        /// Name of the singer's pronunciation database
        /// </summary>
        public string lsd;
        /// <summary>
        /// DefaultGWL and DefaultXSY have no initializer, so a new track pads GWL and XSY with 0,
        /// unlike the other defaults set below.
        /// </summary>
        public byte DefaultGWL;
        public byte DefaultXSY;
        /// <summary>
        /// Kept ordered by pos with no two notes at the same pos; InsertNote trims neighbours so
        /// notes do not overlap, which Duration, GetLeftNote and the mixing loops rely on.
        /// </summary>
        public List<Note> Notes = new List<Note>();
        /// <summary>
        /// PIT and the curves below hold one value per whole pos step and must stay the same
        /// length, because PadCurves only checks PIT.Count. Readers interpolate between entries l
        /// and l + 1, so they need one entry past the last pos they read.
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

        //Predefined parameter values
        public byte DefaultDYN = 0x80;
        public byte DefaultSTR = 0x80;
        public byte DefaultBRI = 0x80;
        public byte DefaultVOC = 0xFF;
        public byte DefaultBRE = 0x80;             //气声
        public byte DefaultGEN = 0x80;
        /// <summary>
        /// 音高过渡时长
        /// </summary>
        public float por;
        /// <summary>
        /// One value per sample index, filled by ReFrequency from pitch plus the PIT and GWL
        /// curves.
        /// </summary>
        public List<float> frequency = new List<float>();
        /// <summary>
        /// Per-sample pitch in cents: a note's pitch value times 100, with glides and trill added
        /// by GetFrequency; Sharp shifts it in place.
        /// </summary>
        public List<short> pitch = new List<short>();
        public const float DefaultPor = 0.07f;
        /// <summary>
        /// Rising half-cosine of 2 × (int)(por × samplesPerSec) entries, from 0 at index 0 to just
        /// under 1; the middle entry is 0.5, which is where neighbouring notes' glides meet.
        /// </summary>
        public float[] porLerp;               //音高过渡的缓动参数（余弦曲线）
        public Thread RENDER;       //Dedicated to real-time rendering
        /// <summary>
        /// Loop condition of Render; End clears it and the thread exits after its current pass.
        /// </summary>
        bool IsStart;               //The Render thread starts when it is started
        /// <summary>
        /// Polled by Pause while it waits; Render raises it on each pass and clears it on a pass
        /// that does not render or when the thread exits.
        /// </summary>
        public bool IsRun;             //True: Render is running; False: Render is not running
        /// <summary>
        /// Share of the export progress bar given to the per-note mixing phase; the parameter phase
        /// adds progress2, so the bar reads 0.8 and then 0.9 before the file is written.
        /// </summary>
        float progress1 = 0.8f;
        float progress2 = 0.1f;
        float progress3 = 0.1f;
        /// <summary>
        /// Starts at 1, so nothing renders until Start lowers it; each Pause must be matched by
        /// exactly one Runable-- and nested pairs simply stack.
        /// </summary>
        public int Runable = 1;  //Cumulative pause count to avoid frequent starting and ending of Render thread. Rendering only runs while Runable is 0

        /// <summary>
        /// Creates an empty track for a singer: sizes the per-sample buffers and the curves to the
        /// editor's current length and builds porLerp from the transition length por.
        /// </summary>
        public NoteTrack(string name, Project project, Singer singer, float por) : base(name, project)
        {
            this.Singer = singer;
            // Singer.LSDs needs at least one entry here, since First throws on an empty sequence.
            lsd = Singer.LSDs.First().Key;  //默认使用可用的第一个读音库
            int total = project.Pos2Index(VSEditor.Duration);
            // Fills total + 1 entries, so that sample index Pos2Index(VSEditor.Duration) itself is
            // valid.
            while (pitch.Count <= total)
            {
                pitch.Add(0);
                frequency.Add(0);
            }
            // Duration + 1 entries leave room for the l + 1 lookup at the last pos.
            PadCurves(VSEditor.Duration + 1);
            //计算音高过渡参数
            this.por = por;
            // For example, with por 0.07 and 44100 samples per second, (int)3087.0 × 2 gives 6174
            // entries, so each side of a note boundary gets 3087 samples of glide.
            int length = (int)(por * project.samplesPerSec) * 2;
            porLerp = new float[length];
            for (int i = 0; i < length; i++)
            {
                // Entry i is (1 − cos(πi/length)) / 2: 0 at i = 0, 0.5 at i = length/2, and
                // approaching 1 as i nears length.
                porLerp[i] = (1f - Mathf.Cos(Mathf.PI * i / length)) / 2f;
            }
        }

        /// <summary>
        /// Rebuilds a saved track from NoteTrackInfo. It restores the defaults, curves and mix
        /// settings, registers the track with VSEditor, then recreates the notes, their syllable
        /// groups and finally each syllable's saved data.
        /// </summary>
        public NoteTrack(Project project, NoteTrackInfo info) : base(info.Name, project)
        {
            Singer = VSEditor.GetSinger(info.Singer);
            // An empty info.LSD falls back to the singer's first entry, as in the other
            // constructor.
            lsd = info.LSD == "" ? Singer.LSDs.First().Key : info.LSD;  //默认使用可用的第一个读音库
            int total = project.Pos2Index(VSEditor.Duration);
            while (pitch.Count <= total)
            {
                pitch.Add(0);
                frequency.Add(0);
            }
            DefaultDYN = info.DefaultDYN;
            DefaultSTR = info.DefaultSTR;
            DefaultBRI = info.DefaultBRI;
            DefaultVOC = info.DefaultVOC;
            DefaultBRE = info.DefaultBRE;
            DefaultGEN = info.DefaultGEN;
            DefaultGWL = info.DefaultGWL;
            DefaultXSY = info.DefaultXSY;

            // The info's lists are assigned, not copied, so the track and the info share them
            // afterwards; no PadCurves call follows, so the saved lists must already be long
            // enough for the readers' l + 1 lookups.
            PIT = info.PIT;
            DYN = info.DYN;
            STR = info.STR;
            BRI = info.BRI;
            VOC = info.VOC;
            BRE = info.BRE;
            GEN = info.GEN;
            GWL = info.GWL;
            XSY = info.XSY;
            //计算音高过渡参数
            this.por = info.por;
            int length = (int)(por * project.samplesPerSec) * 2;
            porLerp = new float[length];
            for (int i = 0; i < length; i++)
            {
                porLerp[i] = (1f - Mathf.Cos(Mathf.PI * i / length)) / 2f;
            }
            VSEditor.InstantiateTrack(this);
            this.Gain = info.Gain;
            this.Pan = info.Pan;
            this.IsMute = info.IsMute;
            this.IsSolo = info.IsSolo;
            // Three passes run in this order: create every note, flag every note's frequency as
            // not computed, then build syllable groups, so that when a note's GetSyllables runs,
            // every other note is already in Notes.
            for (int i = 0; i < info.NoteInfos.Count; i++)
            {
                Notes.Add(new Note(this, info.NoteInfos[i]));
            }
            for (int i = 0; i < Notes.Count; i++)
            {
                SetNotFrq(i);
            }
            for (int i = 0; i < Notes.Count; i++)
            {
                Notes[i].GetSyllables(i, info.NoteInfos[i].SyllableInfos);
            }
            for (int i = 0; i < Notes.Count; i++)
            {
                if (!(Notes[i].lyric == "+" || Notes[i].lyric == "-"))    //前后音符共享音节的情况先不复原参数，等待所有音节同步
                {
                    try
                    {
                        // SyllableInfos is one flat list; index walks it in group order and then
                        // syllable order, so the saved order must match the groups GetSyllables
                        // just built.
                        int index = 0;
                        for (int j = 0; j < Notes[i].Syllables.Count; j++)
                        {
                            for (int k = 0; k < Notes[i].Syllables[j].Count; k++)
                            {
                                Notes[i].Syllables[j][k].ReCUR(info.NoteInfos[i].SyllableInfos[index++]);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Pads the parameter curves with defaults (PIT 0) to count values
        /// </summary>
        public void PadCurves(int count)
        {
            // Appends one default per curve on each step until PIT reaches count; it never
            // shortens lists that are already longer than count.
            while (PIT.Count < count)
            {
                PIT.Add(0);
                DYN.Add(DefaultDYN);
                STR.Add(DefaultSTR);
                BRI.Add(DefaultBRI);
                VOC.Add(DefaultVOC);
                BRE.Add(DefaultBRE);
                GEN.Add(DefaultGEN);
                GWL.Add(DefaultGWL);
                XSY.Add(DefaultXSY);
            }
        }

        public override int Duration
        {
            get
            {
                // End pos of the last note, which is also the track end because notes are ordered
                // and trimmed not to overlap; 0 for an empty track.
                if (Notes.Count > 0)
                    return Notes[Notes.Count - 1].pos + Notes[Notes.Count - 1].duration;
                return 0;
            }
        }

        /// <summary>
        /// Sample index of the track end plus samplesPerSec samples, one second of tail; the
        /// exports use it as their buffer length.
        /// </summary>
        public override int EI => project.Pos2Index(Duration) + project.samplesPerSec;

        /// <summary>
        /// 音源头像
        /// </summary>
        public override Sprite Head => Singer.Head;

        /// <summary>
        /// 音轨颜色
        /// </summary>
        public override Color Color
        {
            get => Singer.Color;
            set => Singer.Color = value;
        }
        public override void OnColorChange(Color color)
        {
            // The setter writes to Singer, so every NoteTrack sharing this singer is repainted;
            // the piano roll and note preview are repainted only when that track is the one being
            // edited.
            Color = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is NoteTrack && ((NoteTrack)track).Singer == Singer)
                {
                    track.TrackPanel.Back.color = color;
                    track.TrackBox.Draw();
                    if (VSEditor.EditTrack == track)
                    {
                        VSEditor.NewNotePreview.transform.Find("Back").GetComponent<Image>().color = color;
                        VSEditor.PianoWindowRender.Draw();
                    }
                }
            }
        }
        public override Color SelectedColor { get => Singer.SelectedColor; set => Singer.SelectedColor = value; }
        /// <summary>
        /// Same pattern for the selected colour: the gain fills of all tracks with this singer
        /// change, but only the edited track's box and piano roll are redrawn.
        /// </summary>
        public override void OnSelectedColorChange(Color color)
        {
            SelectedColor = color;
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is NoteTrack && ((NoteTrack)track).Singer == Singer)
                {
                    track.TrackPanel.GainFill.color = color;
                    if (VSEditor.EditTrack == track)
                    {
                        track.TrackBox.Draw();
                        VSEditor.PianoWindowRender.Draw();
                    }
                }
            }
        }

        public override int Total => Notes.Count;
        /// <summary>
        /// 获取音轨中的第几个音符
        /// </summary>
        /// <param name="index">音符索引</param>
        /// <returns></returns>
        public Note this[int index] => Notes[index];
        /// <summary>
        /// 对音轨移调，会挨个增加音高和频率
        /// </summary>
        /// <param name="delta"></param>
        public void Sharp(int delta)
        {
            // Transposes every note by delta semitones, clamping to Pitch.C0 or Pitch.G10 when the
            // result leaves 0 to 127. It then shifts the cached pitch and frequency buffers
            // instead of recomputing them.
            List<int> clip = new List<int>();
            if (delta == 0)
                return;
            else if (delta > 0)
                for (int i = 0; i < Notes.Count; i++)
                {
                    var note = Notes[i];
                    // Pitch is compared as an int: a note at 120 raised by 10 gives 130 ≥ 128, so
                    // it is set to Pitch.G10 and its index goes to clip.
                    if ((int)note.pitch + delta >= 128)
                    {
                        clip.Add(i);
                        note.pitch = Pitch.G10;
                    }
                    else
                        note.pitch = (Pitch)((int)note.pitch + delta);
                }
            else
                for (int i = 0; i < Notes.Count; i++)
                {
                    var note = Notes[i];
                    if ((int)note.pitch + delta < 0)
                    {
                        clip.Add(i);
                        note.pitch = Pitch.C0;
                    }
                    else
                        note.pitch = (Pitch)((int)note.pitch + delta);
                }
            // Frequency ratio for delta semitones: delta 12 gives 2 and delta −12 gives 0.5, while
            // the pitch buffer moves by delta × 100 cents to match.
            float mul = Mathf.Pow(2, delta / 12f);
            for (int i = 0; i < pitch.Count; i++)
            {
                pitch[i] += (short)(delta * 100);
                frequency[i] *= mul;
            }
            // Clamped notes moved less than delta, so the uniform buffer shift does not fit them;
            // they are flagged as not computed.
            foreach (int index in clip)
            {
                SetNotFrq(index);
            }
            // Every syllable is marked for re-rendering before the views redraw.
            ReAllRender();
            TrackBox.Draw();
            VSEditor.PianoWindowRender.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public void ReNotes()
        {
            // Pause keeps the render thread off while every note rebuilds its syllables; the
            // decrement at the end releases it.
            Pause();
            //重新排列全部音符
            for (int i = 0; i < Notes.Count; i++)
            {
                Notes[i].ReSyllables();
            }
            Runable--;
        }
        public void ReNotesAndFrequency()
        {
            // Like ReNotes, but it also flags every note's frequency as not computed.
            Pause();
            //重新排列全部音符
            for (int i = 0; i < Notes.Count; i++)
            {
                Notes[i].ReSyllables();
                SetNotFrq(i);
            }
            Runable--;
        }

        public void InsertNote(Note note)
        {
            // An empty lyric inserts nothing: the note is only dropped from the selection.
            if (note.lyric == "")//如果传入一个空音符，则表示想要删除被选中的音符
            {
                if (VSEditor.SelectedNotes.Contains(note))
                {
                    VSEditor.SelectedNotes.Remove(note);
                }
                return;
            }
            Pause();
            // Scans back from the end for the insertion point; because Notes is ordered, i ends as
            // the number of notes whose pos is below note.pos.
            int i = Notes.Count;
            for (; i > 0; i--)
            {
                // A note already at the same pos wins: the new note is dropped, and the pause is
                // released before returning.
                if (note.pos == Notes[i - 1].pos)
                {
                    VSEditor.SelectedNotes.Remove(note);
                    Runable--;
                    return;
                }
                else if (note.pos > Notes[i - 1].pos)
                    break;
            }
            // Grows the editor length in steps of 30720 until the note ends at least 30720 before
            // it. Example: with Duration 61440 and a note ending at 40000, one step runs, giving
            // 92160.
            while (note.pos + note.duration > VSEditor.Duration - 30720)
            {
                VSEditor.AddDuration(30720);
            }

            if (i != 0)      //音符前面至少有一个音符
            {
                var prevNote = Notes[i - 1];
                // A previous note that runs past note.pos is removed, shortened to end exactly at
                // note.pos, and reinserted through this method so its own neighbours and syllables
                // are redone. It lands back at index i − 1, so i stays valid.
                if (prevNote.pos + prevNote.duration > note.pos)  //如果前一个音符越界，则先修剪
                {
                    RemoveNote(prevNote);
                    prevNote.duration = note.pos - prevNote.pos;
                    InsertNote(prevNote);
                }
                Notes.Insert(i, note);
                note.track = this;
                // The previous note's contour ends halfway across the gap to this note, so it must
                // be recomputed.
                SetNotFrq(i - 1);
            }
            else     //音符前面没有音符
            {
                Notes.Insert(i, note);
                note.track = this;
            }
            if (i != Notes.Count - 1)       //音符后面有音符
            {
                // If this note touches or overlaps the next one, it is trimmed to end at the next
                // note's pos. The next note's contour also depends on this note, so it is flagged
                // too.
                if (note.pos + note.duration >= Notes[i + 1].pos)  //如果该音符与下一个音符发生重叠，则修剪自身
                {
                    note.duration = Notes[i + 1].pos - note.pos;
                }
                SetNotFrq(i + 1);
            }
            // Flags the new note and rebuilds its syllables last, once its final duration is
            // known.
            SetNotFrq(i);
            note.ReSyllables();
            Runable--;
        }
        public void InsertNotes(List<Note> notes)
        {
            // The outer pause keeps Runable above 0 between the individual inserts, so the
            // renderer cannot run on a half-inserted batch.
            Pause();
            foreach (var note in notes)
            {
                InsertNote(note);
            }
            Runable--;
        }

        public void RemoveNote(Note note)
        {
            Pause();
            // note must be in Notes: otherwise IndexOf returns −1 and RemoveAt(−1) throws.
            int i = Notes.IndexOf(note);
            Notes.RemoveAt(i);
            // After RemoveAt, i points at the following note. Its contour depends on the removed
            // note, and if it touched the removed note, its parent's syllable groups are rebuilt
            // because the chain it belonged to has changed.
            if (i != Notes.Count)   //被删除的不是最后一个音符
            {
                SetNotFrq(i);
                int id = GetParentNote(i);
                if (id != -1 && Notes[id].pos == note.pos + note.duration)
                {
                    Notes[id].ReSyllables();
                }
            }
            // Likewise for the previous note: when it ended exactly where the removed note began,
            // the syllables of its parent are rebuilt because the chain they ran into has changed.
            if (i != 0)   //被删除的不是第一个音符
            {
                SetNotFrq(i - 1);
                int id = GetParentNote(i - 1);
                if (id != -1 && Notes[i - 1].pos + Notes[i - 1].duration == note.pos)
                {
                    Notes[id].ReSyllables();
                }
            }
            Runable--;
            VSEditor.NoteTrackWaveRender.Draw();
        }
        public void RemoveNotes(List<Note> notes)
        {
            Pause();
            // Collects each surviving neighbour once, with true when it touches a removed note;
            // neighbours that are themselves being removed are skipped. The first removed note to
            // reach a neighbour decides its flag.
            Dictionary<Note, bool> neighbors = new Dictionary<Note, bool>();  //值为true表示与被删除音符相连
            foreach (var note in notes)
            {
                int i = Notes.IndexOf(note);
                if (i != Notes.Count - 1 && !neighbors.ContainsKey(Notes[i + 1]) && !notes.Contains(Notes[i + 1]))
                {
                    neighbors.Add(Notes[i + 1], Notes[i + 1].pos == note.pos + note.duration);
                }
                if (i != 0 && !neighbors.ContainsKey(Notes[i - 1]) && !notes.Contains(Notes[i - 1]))
                {
                    neighbors.Add(Notes[i - 1], Notes[i - 1].pos + Notes[i - 1].duration == note.pos);
                }
            }
            // All removals happen before the neighbours are processed, so the indices below come
            // from the final list.
            foreach (var note in notes)
            {
                Notes.Remove(note);
            }
            foreach (var neighbor in neighbors)
            {
                // IndexOf is taken again because the removals shifted positions.
                int id = Notes.IndexOf(neighbor.Key);
                SetNotFrq(id);
                if (neighbor.Value)
                {
                    int index = GetParentNote(id);
                    if (index != -1)
                        Notes[index].ReSyllables();
                }
            }
            Runable--;
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public void GetFrequency(int noteIndex)
        {
            // Locks the note object while its stretch of pitch and frequency is written, so other
            // code locking the same note waits.
            lock (Notes[noteIndex])
            {
                // Pitches are in cents; for example, a pitch value of 60 gives 6000.
                int pitch0 = (int)Notes[noteIndex].pitch * 100;
                int start = 0;
                int prevPitch;
                if (noteIndex != 0)
                {
                    // The note's stretch starts at the midpoint of the gap after the previous
                    // note: a previous note ending at pos 1000 and this one starting at 1200 put
                    // start at Pos2Index(1100). Touching notes share the boundary exactly.
                    start = project.Pos2Index((Notes[noteIndex - 1].pos + Notes[noteIndex - 1].duration + Notes[noteIndex].pos) / 2d);
                    prevPitch = (int)Notes[noteIndex - 1].pitch * 100;
                }
                else
                {
                    // The first note has no glide in: prevPitch equals its own pitch and start
                    // stays 0, so every sample before the note gets its pitch.
                    prevPitch = pitch0;
                }

                int end;
                int nextPitch;
                //确定当前音符的范围
                if (noteIndex != Notes.Count - 1)
                {
                    end = project.Pos2Index((Notes[noteIndex].pos + Notes[noteIndex].duration + Notes[noteIndex + 1].pos) / 2d);
                    nextPitch = (int)Notes[noteIndex + 1].pitch * 100;
                }
                else
                {
                    // The last note runs 1024 samples past its end and glides to nothing, since
                    // nextPitch equals its own pitch.
                    end = project.Pos2Index(Notes[noteIndex].pos + Notes[noteIndex].duration) + 1024;
                    nextPitch = pitch0;
                }

                int halfLerp = porLerp.Length / 2;
                int index = start;
                float range = end - start;
                if (range < porLerp.Length)  //频率渐变的过渡区大小已超过了当前音符的长度，过渡区内会存在一个临界点
                {
                    // Short note: both glides are squeezed into range by scaling porLerp with inv,
                    // and criticalStart = start − range/2 makes the lookup begin at porLerp's
                    // middle, 0.5. Example: with length 6174 and range 3000, inv is 2.058; at
                    // start the lookup is 1500 × 2.058 = 3087, value 0.5, halfway between the two
                    // pitches.
                    float inv = porLerp.Length / range;
                    float critical = (end + start) / 2f;
                    float criticalStart = start - range / 2f;
                    for (; index < critical; index++)
                    {
                        pitch[index] = (short)(prevPitch + porLerp[Math.Min(porLerp.Length - 1, (int)((index - criticalStart) * inv))] * (pitch0 - prevPitch));
                    }
                    // Second half: from the middle of the region the curve leaves pitch0 toward
                    // nextPitch and reaches the 0.5 point at end, where the next note's stretch
                    // picks up.
                    for (; index < end; index++)
                    {
                        pitch[index] = (short)(pitch0 + porLerp[Math.Min(porLerp.Length - 1, (int)((index - critical) * inv))] * (nextPitch - pitch0));
                    }
                }
                else //频率渐变的过渡区可能会超过了前一个或后一个音符的范围
                {
                    // Long note: the glide from the previous note is centred on start, and only
                    // its right half, from porLerp's middle up, is written here; the left half
                    // belongs to the previous note's call.
                    int lerpLeft = start - halfLerp;   //前一个渐变的左边界（包含）
                    int lerpRight = lerpLeft + porLerp.Length;  //前一个渐变的右边界（不含）
                    for (; index < lerpRight; index++)
                    {
                        pitch[index] = (short)(prevPitch + porLerp[index - lerpLeft] * (pitch0 - prevPitch));
                    }
                    // The contour stays flat at pitch0 until half a glide before end, then follows
                    // the left half of the glide toward nextPitch, rising from 0 to just under 0.5
                    // at end − 1.
                    int lerpLeft2 = end - porLerp.Length / 2;  //当前渐变的左边界（包含）
                    for (; index < lerpLeft2; index++)
                    {
                        pitch[index] = (short)pitch0;
                    }
                    for (; index < end; index++)   //此时的index=lerpLeft2
                    {
                        pitch[index] = (short)(pitch0 + porLerp[index - lerpLeft2] * (nextPitch - pitch0));
                    }
                }


                //颤音音高
                if (Notes[noteIndex].trill.amplitude != 0)
                {
                    // The trill adds a sine to the contour from trill.pos seconds after the note
                    // start up to end. It writes with +=, so it relies on the base contour having
                    // just been rewritten above in this call.
                    int noteStart = project.Pos2Index(Notes[noteIndex].pos);
                    int trillOffset = (int)(Notes[noteIndex].trill.pos * project.samplesPerSec);
                    int trillStart = noteStart + trillOffset;  //颤音包括的范围
                    int trillLength = end - trillStart;
                    if (trillLength > 0)
                    {
                        // Short trill: the fade in covers the first half and the fade out the
                        // second, both scaled to fit trillLength, so the envelope peaks near 0.5
                        // at the middle.
                        if (trillLength < porLerp.Length * 2)  //颤音持续时间在外部过渡区范围内
                        {
                            float trillPos = trillStart + trillLength / 2f;  //余弦过渡区的分界点位置
                            index = trillStart;
                            // Angular step per sample is 2π × trill.frequency / samplesPerSec, so
                            // frequency is in cycles per second; phase is trill.phase × π, and
                            // amplitude is in semitones (×100 cents).
                            float w = Mathf.PI * 2 * Notes[noteIndex].trill.frequency / project.samplesPerSec;
                            float inv = (float)porLerp.Length / trillLength;
                            float phase = Notes[noteIndex].trill.phase * (float)Math.PI;
                            for (; index < trillPos; index++)
                            {
                                pitch[index] += (short)(porLerp[Math.Min(porLerp.Length - 1, (int)((index - trillStart) * inv))] * 100 * Notes[noteIndex].trill.amplitude * Mathf.Sin(w * (index - trillStart) + phase));
                            }
                            for (; index < end; index++)
                            {
                                pitch[index] += (short)(porLerp[Math.Min(porLerp.Length - 1, (int)((end - index) * inv))] * 100 * Notes[noteIndex].trill.amplitude * Mathf.Sin(w * (index - trillStart) + phase));
                            }
                        }
                        else
                        {
                            // Long trill: a full porLerp fade-in over its length, constant depth
                            // in between, and a mirrored fade-out that ends at porLerp[0] = 0 on
                            // the last sample.
                            int fadeInEnd = trillStart + porLerp.Length;  //颤音开始处余弦渐变过渡区的右边界（不含）
                            int fadeOutStart = end - porLerp.Length;   //当前音符范围内的余弦渐变过渡区的左边界（包含）
                            index = trillStart;
                            float w = Mathf.PI * 2 * Notes[noteIndex].trill.frequency / project.samplesPerSec;
                            float phase = Notes[noteIndex].trill.phase * (float)Math.PI;
                            for (; index < fadeInEnd; index++)
                            {
                                pitch[index] += (short)(porLerp[index - trillStart] * 100 * Notes[noteIndex].trill.amplitude * Mathf.Sin(w * (index - trillStart) + phase));
                            }
                            for (; index < fadeOutStart; index++)
                            {
                                pitch[index] += (short)(100 * Notes[noteIndex].trill.amplitude * Mathf.Sin(w * (index - trillStart) + phase));
                            }
                            for (; index < end; index++)  //此时的index=fadeOutStart
                            {
                                pitch[index] += (short)(porLerp[end - index - 1] * 100 * Notes[noteIndex].trill.amplitude * Mathf.Sin(w * (index - trillStart) + phase));
                            }
                        }
                    }
                }
                // Converts just this note's stretch to frequency, then marks the note as computed.
                ReFrequency(start, end);
                Notes[noteIndex].getFrq = true;
            }
        }

        /// <summary>
        /// Only flags every note as not computed, under a pause; it does not compute anything
        /// itself.
        /// </summary>
        public void GetFrequency()
        {
            Pause();
            for (int i = 0; i < Notes.Count; i++)
            {
                SetNotFrq(i);
            }
            Runable--;
        }

        /// <summary>
        /// 重新计算全部频率参数
        /// </summary>
        public void ReFrequency()
        {
            // Covers the whole track, from sample 0 to the sample of Duration.
            ReFrequency(0, project.Pos2Index(Duration));
        }
        /// <summary>
        /// Walks the range one whole pos step at a time. Within each step, PIT is interpolated
        /// linearly between PIT[pos1] and PIT[pos1 + 1] by the sample's fraction of the step, and
        /// VSMath.GWL of GWL[pos1] is added. Example: if a step spans 10 samples and startIndex is
        /// 25, pos1 is 2, the step runs from sample 20 to 29, and index 25 uses fraction 0.5.
        /// </summary>
        public void ReFrequency(int startIndex, int endIndex)
        {
            int pos1 = (int)project.Index2Pos(startIndex);
            int pos2 = (int)project.Index2Pos(endIndex);
            int end = project.Pos2Index(pos2);
            int start = project.Pos2Index(pos1);
            int index = startIndex;
            while (index < end)
            {
                int start1 = start;
                start = project.Pos2Index(pos1 + 1);
                for (; index < start; index++)
                {
                    frequency[index] = Theory.GetFrequency((short)(pitch[index] + VSMath.LineLerp(PIT[pos1], PIT[pos1 + 1], (float)(index - start1) / (start - start1)) + VSMath.GWL(GWL[pos1], index)));
                }
                pos1++;
            }
            // Samples from Pos2Index(pos2) up to endIndex fall past the last whole step and use
            // PIT[pos1] without interpolation.
            for (; index < endIndex; index++)
            {
                frequency[index] = Theory.GetFrequency((short)(pitch[index] + PIT[pos1] + VSMath.GWL(GWL[pos1], index)));
            }
        }

        /// <summary>
        /// 设置该音符的频率参数未计算（用于显示频率计算状态）
        /// </summary>
        public void SetNotFrq(int noteIndex)
        {
            Notes[noteIndex].getFrq = false;
        }
        public void SetAllNotesNotFrq()
        {
            foreach (var note in Notes)
            {
                note.getFrq = false;
            }
        }

        /// <summary>
        /// 将给定时间范围内所有音节设置为参数改变后未优化状态
        /// </summary>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        public void CorrectRender(int startPos, int endPos)
        {
            // Marks as stale every syllable from the note under startPos onward, stopping at the
            // first syllable whose first point lies past endPos. A "+" or "-" note marks its
            // parent's groups, so a parent can be visited more than once.
            if (Notes.Count > 0)
            {
                for (int i = GetLeftNote(startPos); i < Notes.Count; i++)
                {
                    Note note;
                    if (Notes[i].lyric != "+" && Notes[i].lyric != "-")
                    {
                        note = Notes[i];
                    }
                    else
                    {
                        // An unattached "+" or "-" (GetParentNote -1) has no syllables to mark.
                        int parent = GetParentNote(i);
                        if (parent == -1)
                        {
                            continue;
                        }
                        note = Notes[parent];   //获取父音符
                    }
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            var syllable = note.Syllables[j][k];
                            // Returns at the first syllable whose first point is past endPos,
                            // which ends the scan for all later notes too.
                            if (syllable.points[0].x > endPos)
                            {
                                return;
                            }
                            syllable.IsRendered = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将所有音节设置为参数改变后未优化状态
        /// </summary>
        public void ReAllRender()
        {
            // Writes isRendered directly for every syllable under a single pause.
            Pause();
            foreach (var note in Notes)
            {
                foreach (var group in note.Syllables)
                {
                    foreach (var syllable in group)
                    {
                        syllable.isRendered = false;
                    }
                }
            }
            Runable--;
        }

        /// <summary>
        /// 将该音节所在的连续音节组设置为参数改变后未优化状态
        /// </summary>
        public static void ReRender(Note note)
        {
            // Static, so a note can mark its own chain: it looks up the note's parent in its track
            // and marks that parent's groups as stale.
            var track = note.track;
            // note must be in note.track.Notes, because an index of −1 reaches Notes[−1] inside
            // GetParentNote.
            int index = track.GetParentNote(track.Notes.IndexOf(note));   //父音符体
            if (index != -1)
            {
                var parent = track.Notes[index];
                track.Pause();
                foreach (var syllables in parent.Syllables)
                {
                    foreach (var syllable in syllables)
                    {
                        syllable.isRendered = false;
                    }
                }
                // When the next note touches the parent, that note's group 0 is marked too. Pause
                // and the decrement both sit inside the if, so a detached note causes no pause.
                if (index != track.Notes.Count - 1 && parent.pos + parent.duration == track.Notes[index + 1].pos && track.Notes[index + 1].Syllables.Count > 0)
                {
                    foreach (var syllable in track.Notes[index + 1].Syllables[0])
                    {
                        syllable.isRendered = false;
                    }
                }
                track.Runable--;
            }
        }


        /// <summary>
        /// 获取和该音符相连接的前一个音符位置
        /// </summary>
        /// <param name="noteIndex"></param>
        /// <returns></returns>
        public int GetLastSyllableNote(int noteIndex)
        {
            // Returns the index of the touching note before noteIndex, stepping over touching "-"
            // notes; a "+" is returned as is. It returns −1 for the first note or when a gap lies
            // before it.
            if (noteIndex == 0)
            {
                return -1;
            }
            var last = noteIndex - 1;
            if (Notes[last].pos + Notes[last].duration == Notes[noteIndex].pos)
            {
                if (Notes[last].lyric == "-")     //是-音符
                {
                    return GetLastSyllableNote(last);
                }
                return last;
            }
            return -1;
        }

        /// <summary>
        /// 获取该音符的自己的音节（不包括+,-）
        /// </summary>
        /// <param name="noteIndex"></param>
        /// <returns></returns>
        public List<Syllable> GetSyllables(int noteIndex, out int syllableIndex)
        {
            // Finds the syllable group that sounds a "+" or plain note: it walks back over
            // touching "+" notes to the first other note and returns that note's group number
            // plus, where plus is 1 + the number of hops. Example: for touching notes a, +, +, the
            // third gives plus 3 and returns a.Syllables[3], while a itself gets a.Syllables[1]. A
            // "-" defers to the note before it, whether or not they touch.
            if (noteIndex != -1 && Notes[noteIndex].lyric == "-")
            {
                return GetSyllables(noteIndex - 1, out syllableIndex);
            }
            else
            {
                syllableIndex = -1;
                // A "-" at index 0 recurses with -1, which has no syllables.
                if (noteIndex == -1)
                {
                    return null;
                }
                int plus = 1;
                while (Notes[noteIndex].lyric == "+")
                {
                    plus++;
                    noteIndex = GetLastSyllableNote(noteIndex);   //向前方寻找连接的音符
                    if (noteIndex == -1)
                    {
                        return null;
                    }
                }
                // Returns null when the chain breaks or the parent has no group at that number;
                // syllableIndex then stays −1.
                if (Notes[noteIndex].Syllables.Count > plus)
                {
                    syllableIndex = plus;
                    return Notes[noteIndex].Syllables[plus];
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup, without reporting the group number.
        /// </summary>
        public List<Syllable> GetSyllables(int noteIndex)
        {
            if (noteIndex != -1 && Notes[noteIndex].lyric == "-")
            {
                return GetSyllables(noteIndex - 1);
            }
            else if (noteIndex == -1)
            {
                return null;
            }
            int plus = 1;
            while (Notes[noteIndex].lyric == "+")
            {
                plus++;
                noteIndex = GetLastSyllableNote(noteIndex);   //向前方寻找连接的音符
                if (noteIndex == -1)
                {
                    return null;
                }
            }
            if (Notes[noteIndex].Syllables.Count > plus)
            {
                return Notes[noteIndex].Syllables[plus];
            }
            return null;
        }

        /// <summary>
        /// 获取连续音节中的父音符
        /// </summary>
        /// <param name="noteIndex"></param>
        /// <returns></returns>
        public int GetParentNote(int noteIndex)
        {
            // A plain note is its own parent. For "+" and "-", it walks back while each note ends
            // exactly where the next begins and returns the first plain one; a gap, or running out
            // of notes first, gives −1, so a "+" at index 0 returns −1 at once.
            if (Notes[noteIndex].lyric == "+" || Notes[noteIndex].lyric == "-")
            {
                while (noteIndex > 0)
                {
                    noteIndex--;
                    if (Notes[noteIndex].pos + Notes[noteIndex].duration == Notes[noteIndex + 1].pos)
                    {
                        if (Notes[noteIndex].lyric != "-" && Notes[noteIndex].lyric != "+")
                        {
                            return noteIndex;
                        }
                    }
                    else
                    {
                        return -1;            //指定的 音符/(包括+,-) 不在连续音符内，为单独的音符
                    }
                }
                return -1;
            }
            return noteIndex;
        }

        public int GetLeftNote(float pos)
        {
            // Returns the index of the first note that ends after pos: 0 when pos is before the
            // first note, Notes.Count when pos is at or past the track end, and −1 for an empty
            // track.
            if (Notes.Count == 0)
                return -1;
            int start = Notes[0].pos;
            if (pos < start)
                return 0;
            int duration = Duration;
            if (pos >= duration)
                return Notes.Count;
            // Guesses the index by assuming notes are spread evenly, then walks from there.
            // Example: with the first note at 0, Duration 1000, 10 notes and pos 450, the guess is
            // index 4.
            int index = (int)((pos - start) / (duration - start) * Notes.Count);
            // If the guessed note ends after pos, it walks back to the last note ending at or
            // before pos and returns the one after it, or 0 if there is none; otherwise it walks
            // forward to the first note that ends after pos.
            if (Notes[index].pos + Notes[index].duration > pos)
            {
                while (index > 0)
                {
                    index--;
                    if (Notes[index].pos + Notes[index].duration <= pos)
                    {
                        return index + 1;
                    }
                }
                return index;
            }
            //下方循环次数大幅度减小
            while (index < Notes.Count - 1)
            {
                index++;
                if (Notes[index].pos + Notes[index].duration > pos)
                {
                    return index;
                }
            }
            return index + 1;
        }
        public override List<UIVertex[]> GetVertices(float left, float right)
        {
            List<UIVertex[]> vertices = new List<UIVertex[]>();
            // Builds one quad per note visible between the x coordinates left and right. Two
            // forward scans find the range: start is the first note ending after the left edge,
            // and end is the first note starting after the right edge.
            double startPos = VSEditor.TrackX2Pos(left);
            double endPos = VSEditor.TrackX2Pos(right);
            int i;
            for (i = 0; i < Notes.Count; i++)
            {
                if (Notes[i].pos + Notes[i].duration > startPos)
                {
                    break;
                }
            }
            int start = i;
            for (; i < Notes.Count; i++)
            {
                if (Notes[i].pos > endPos)
                {
                    break;
                }
            }
            int end = i;

            Color color;
            if (VSEditor.EditTrack == this)
            {
                color = Singer.SelectedColor;
            }
            else
            {
                color = Singer.Color;
            }
            for (i = start; i < end; i++)
            {
                int pitch = (int)Notes[i].pitch;
                int pitch1 = pitch - 36;
                // Only pitches 36 to 75 are drawn, each 2 units tall at y = (pitch − 36) × 2; for
                // example, pitch 60 spans y 48 to 50.
                if (pitch1 >= 0 && pitch < 76)
                {
                    UIVertex[] vertex = new UIVertex[4];
                    float x1 = VSEditor.Pos2TrackX(Notes[i].pos);
                    float x2 = VSEditor.Pos2TrackX(Notes[i].pos + Notes[i].duration);
                    float y1 = pitch1 * 2;
                    float y2 = y1 + 2;
                    vertex[0].position = new Vector3(x1, y1);
                    vertex[1].position = new Vector3(x2, y1);
                    vertex[2].position = new Vector3(x2, y2);
                    vertex[3].position = new Vector3(x1, y2);
                    for (int j = 0; j < 4; j++)
                    {
                        vertex[j].color = color;
                    }
                    vertices.Add(vertex);
                }
            }
            return vertices;
        }
        public override float[] GetFloatData(int index, int count)
        {
            // Mixes samples index to index + count − 1 into an interleaved stereo block of 2 ×
            // count floats, left at even positions and right at odd ones. It uses whatever Voiced
            // and Voiceless data the syllables hold now and does not wait on IsRendered.
            float[] data = new float[2 * count];
            float linearGain = Mathf.Pow(10, Gain / 20f);  //由分贝到线性倍率
            // Pan scales the two sides by 1 − Pan and 1 + Pan: Pan 0 keeps both at the gain, and
            // Pan 1 gives left 0 and right twice the gain. A Gain of −6 dB is a factor of about
            // 0.501.
            float L = (1 - Pan) * linearGain;
            float R = (1 + Pan) * linearGain;
            float[] voiceds = new float[2 * count];
            float[] voicelesses = new float[2 * count];
            for (int i = 0; i < Notes.Count; i++)
            {
                Note note = Notes[i];
                if (note.lyric != "+" && note.lyric != "-")     //如果不是+或-，说明是一个完整的音符
                {
                    // Notes are ordered, so notes ending before the block are skipped and the
                    // first note starting after it ends the loop.
                    if (note.EI < index)     //音符的结束位置比当前位置要小
                    {
                        continue;
                    }
                    if (note.Index > index + count)      //音符的开始位置比当前位置的结束位置要大（这样的音符后面就没有可渲染的部分）
                    {
                        break;
                    }
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            Syllable syllable = note.Syllables[j][k];
                            // Only syllables with both symbol indices set contribute; each sample
                            // range is clipped to the block and then added equally to both
                            // channels.
                            if (syllable.symbolIndex != null && syllable.nextSymbolIndex != null)
                            {
                                //以下计算普通发声
                                for (int l = Math.Max(index, syllable.Start); l < Math.Min(index + count, syllable.Start + syllable.Voiced.Count); l++)
                                {
                                    float d = syllable.Voiced[l - syllable.Start];
                                    voiceds[2 * (l - index)] += d;
                                    voiceds[2 * (l - index) + 1] += d;
                                }
                                //以下计算辅音
                                for (int l = Math.Max(index, syllable.VoicelessStart); l < Math.Min(index + count, syllable.VoicelessStart + syllable.Voiceless.Count); l++)
                                {
                                    float d = syllable.Voiceless[l - syllable.VoicelessStart];
                                    voicelesses[2 * (l - index)] += d;
                                    voicelesses[2 * (l - index) + 1] += d;
                                }
                            }
                        }
                    }
                }
            }
            float[] dynArray = new float[count];
            float[] vocArray = new float[count];
            float[] breArray = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Each sample's fractional pos picks curve entries l and l + 1 with weight r1; for
                // example, pos 12.25 blends 75% of entry 12 with 25% of entry 13. The voiced level
                // is the VOC blend times the AIR blend.
                float indexf = (float)VSEditor.EditProject.Index2Pos(index + i);
                int l = (int)indexf;
                float r1 = indexf - l;
                dynArray[i] = VSMath.LineLerp(VSMath.DYN(DYN[l]), VSMath.DYN(DYN[l + 1]), r1);
                breArray[i] = VSMath.LineLerp(VSMath.BRE(BRE[l]), VSMath.BRE(BRE[l + 1]), r1);
                vocArray[i] = VSMath.LineLerp(VSMath.VOC(VOC[l], BRE[l]), VSMath.VOC(VOC[l + 1], BRE[l + 1]), r1)
                    * VSMath.LineLerp(VSMath.AIR(GWL[l], index + i), VSMath.AIR(GWL[l + 1], index + i), r1);
            }

            for (int i = 0; i < count; i++)
            {
                voiceds[2 * i] *= vocArray[i];
                voiceds[2 * i + 1] *= vocArray[i];
                voicelesses[2 * i] *= breArray[i];
                voicelesses[2 * i + 1] *= breArray[i];
                // Voiced samples are scaled by the VOC term and voiceless ones by BRE, then their
                // sum by DYN and the channel's pan-gain.
                data[2 * i] = (voiceds[2 * i] + voicelesses[2 * i]) * dynArray[i] * L;
                data[2 * i + 1] = (voiceds[2 * i + 1] + voicelesses[2 * i + 1]) * dynArray[i] * R;
            }
            return data;
        }

        /// <summary>
        /// 导出渲染音源
        /// </summary>
        /// <param name="path"></param>
        public override void WriteWAV(string path, out string info, out int index, out int total, out float progress)
        {
            // Mixes the whole track into a mono WAV of EI samples. The out parameters alias the
            // caller's variables, so info, index, total and progress change as the export runs:
            // index counts notes in the first phase, then total becomes 100 and index shows a
            // percentage.
            info = "正在合成音符数据……";
            total = Notes.Count;
            index = 0;
            progress = 0f;
            int duration = EI;
            float[] data = new float[duration];
            float[] voiceds = new float[duration];
            float[] voicelesses = new float[duration];
            for (int i = 0; i < Notes.Count; i++)
            {
                // Progress is taken before index is updated, so it trails by one note and stays
                // just under progress1 in this phase.
                progress = index / (float)total * progress1;
                index = i;
                Note note = Notes[i];
                if (note.lyric != "+" && note.lyric != "-")     //如果不是+或-，说明是一个完整的音符
                {
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            Syllable syllable = note.Syllables[j][k];
                            // Polls every 10 ms until the render thread has set IsRendered for
                            // this syllable, so the export cannot finish until every syllable of a
                            // plain note has been rendered.
                            while (!syllable.IsRendered)    //考虑该音节尚未被渲染的情况
                            {
                                info = "正在渲染音符数据……";
                                Thread.Sleep(10);
                            }
                            info = "正在合成音符数据……";
                            if (syllable.symbolIndex != null && syllable.nextSymbolIndex != null)
                            {
                                //以下计算普通发声
                                for (int l = syllable.Start; l < syllable.Start + syllable.Voiced.Count; l++)
                                {
                                    voiceds[l] += syllable.Voiced[l - syllable.Start];
                                }
                                //以下计算辅音
                                for (int l = syllable.VoicelessStart; l < Math.Min(syllable.VoicelessStart + syllable.Voiceless.Count, duration); l++)
                                {
                                    // The loop bound is capped at duration, so voiceless samples
                                    // past EI are dropped.
                                    voicelesses[l] += syllable.Voiceless[l - syllable.VoicelessStart];
                                }
                            }
                        }
                    }
                }
            }
            info = "正在合成参数……";
            total = 100;
            progress = progress1;
            // From here, index is a percentage: 80 during the parameter phase and 90 while the
            // parameters are applied.
            index = (int)(total * progress);
            float[] dynArray = new float[duration];
            float[] vocArray = new float[duration];
            float[] breArray = new float[duration];
            for (int i = 0; i < duration; i++)
            {
                float indexf = (float)VSEditor.EditProject.Index2Pos(i);
                int l = (int)indexf;
                float r1 = indexf - l;
                dynArray[i] = VSMath.LineLerp(VSMath.DYN(DYN[l]), VSMath.DYN(DYN[l + 1]), r1);
                breArray[i] = VSMath.LineLerp(VSMath.BRE(BRE[l]), VSMath.BRE(BRE[l + 1]), r1);
                vocArray[i] = VSMath.LineLerp(VSMath.VOC(VOC[l], BRE[l]), VSMath.VOC(VOC[l + 1], BRE[l + 1]), r1)
                    * VSMath.LineLerp(VSMath.AIR(GWL[l], i), VSMath.AIR(GWL[l + 1], i), r1);
            }
            info = "正在应用参数……";
            total = 100;
            progress = progress1 + progress2;
            index = (int)(total * progress);
            float linearGain = Mathf.Pow(10, Gain / 20f);    //由分贝到线性倍率
            for (int i = 0; i < duration; i++)
            {
                voiceds[i] *= vocArray[i];
                voicelesses[i] *= breArray[i];
                // Mono output: the gain is applied but Pan is not.
                data[i] = (voiceds[i] + voicelesses[i]) * dynArray[i] * linearGain;
            }
            info = "正在写入文件……";
            MonoAudio audio = new MonoAudio(project.samplesPerSec, VSEditor.BitPerSample, data);
            audio.WriteWAV(path);
        }
        /// <summary>
        /// 写入浊音WAV文件
        /// </summary>
        public void WriteHarmonic(string path, out string info, out int index, out int total, out float progress)
        {
            // Same pipeline as WriteWAV, but it mixes only the voiced part, scaled by VOC and AIR
            // and then by DYN and the gain.
            info = "正在合成音符数据……";
            total = Notes.Count;
            index = 0;
            progress = 0f;
            int duration = EI;
            float[] data = new float[duration];
            float[] voiceds = new float[duration];
            Note note;
            Syllable syllable;
            for (int i = 0; i < Notes.Count; i++)
            {
                progress = index / (float)total * progress1;
                index = i;
                note = Notes[i];
                if (note.lyric != "+" && note.lyric != "-")     //如果不是+或-，说明是一个完整的音符
                {
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            syllable = note.Syllables[j][k];
                            while (!syllable.IsRendered)    //考虑该音节尚未被渲染的情况
                            {
                                info = "正在渲染音符数据……";
                                Thread.Sleep(10);
                            }
                            info = "正在合成音符数据……";
                            if (syllable.symbolIndex != null && syllable.nextSymbolIndex != null)
                            {
                                //以下计算普通发声
                                for (int l = syllable.Start; l < syllable.Start + syllable.Voiced.Count; l++)
                                {
                                    voiceds[l] += syllable.Voiced[l - syllable.Start];
                                }
                            }
                        }
                    }
                }
            }
            info = "正在合成参数……";
            total = 100;
            progress = progress1;
            index = (int)(total * progress);
            float[] dynArray = new float[duration];
            float[] vocArray = new float[duration];
            for (int i = 0; i < duration; i++)
            {
                float indexf = (float)VSEditor.EditProject.Index2Pos(i);
                int l = (int)indexf;
                float r1 = indexf - l;
                dynArray[i] = VSMath.LineLerp(VSMath.DYN(DYN[l]), VSMath.DYN(DYN[l + 1]), r1);
                vocArray[i] = VSMath.LineLerp(VSMath.VOC(VOC[l], BRE[l]), VSMath.VOC(VOC[l + 1], BRE[l + 1]), r1)
                    * VSMath.LineLerp(VSMath.AIR(GWL[l], i), VSMath.AIR(GWL[l + 1], i), r1);
            }
            info = "正在应用参数……";
            total = 100;
            progress = progress1 + progress2;
            index = (int)(total * progress);
            float linearGain = Mathf.Pow(10, Gain / 20f);    //由分贝到线性倍率
            for (int i = 0; i < duration; i++)
            {
                voiceds[i] *= vocArray[i];
                data[i] = voiceds[i] * dynArray[i] * linearGain;
            }
            info = "正在写入文件……";
            MonoAudio audio = new MonoAudio(project.samplesPerSec, VSEditor.BitPerSample, data);
            audio.WriteWAV(path);
        }
        /// <summary>
        /// 写入呼吸音WAV文件
        /// </summary>
        public void WriteNoise(string path, out string info, out int index, out int total, out float progress)
        {
            // Same pipeline as WriteWAV, but it mixes only the voiceless part, scaled by BRE and
            // then by DYN and the gain.
            info = "正在合成音符数据……";
            total = Notes.Count;
            index = 0;
            progress = 0f;
            int duration = EI;
            float[] data = new float[duration];
            float[] voicelesses = new float[duration];
            Note note;
            Syllable syllable;
            for (int i = 0; i < Notes.Count; i++)
            {
                progress = index / (float)total * progress1;
                index = i;
                note = Notes[i];
                if (note.lyric != "+" && note.lyric != "-")     //如果不是+或-，说明是一个完整的音符
                {
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            syllable = note.Syllables[j][k];
                            while (!syllable.IsRendered)    //考虑该音节尚未被渲染的情况
                            {
                                info = "正在渲染音符数据……";
                                Thread.Sleep(10);
                            }
                            info = "正在合成音符数据……";
                            if (syllable.symbolIndex != null && syllable.nextSymbolIndex != null)
                            {
                                //以下计算辅音
                                for (int l = syllable.VoicelessStart; l < Math.Min(syllable.VoicelessStart + syllable.Voiceless.Count, duration); l++)
                                {
                                    voicelesses[l] += syllable.Voiceless[l - syllable.VoicelessStart];
                                }
                            }
                        }
                    }
                }
            }
            info = "正在合成参数……";
            total = 100;
            progress = progress1;
            index = (int)(total * progress);
            float[] dynArray = new float[duration];
            float[] breArray = new float[duration];
            for (int i = 0; i < duration; i++)
            {
                float indexf = (float)VSEditor.EditProject.Index2Pos(i);
                int l = (int)indexf;
                float r1 = indexf - l;
                dynArray[i] = VSMath.LineLerp(VSMath.DYN(DYN[l]), VSMath.DYN(DYN[l + 1]), r1);
                breArray[i] = VSMath.LineLerp(VSMath.BRE(BRE[l]), VSMath.BRE(BRE[l + 1]), r1);
            }
            info = "正在应用参数……";
            total = 100;
            progress = progress1 + progress2;
            index = (int)(total * progress);
            float linearGain = Mathf.Pow(10, Gain / 20f);    //由分贝到线性倍率
            for (int i = 0; i < duration; i++)
            {
                voicelesses[i] *= breArray[i];
                data[i] = voicelesses[i] * dynArray[i] * linearGain;
            }
            info = "正在写入文件……";
            MonoAudio audio = new MonoAudio(project.samplesPerSec, VSEditor.BitPerSample, data);
            audio.WriteWAV(path);
        }

        /// <summary>
        /// 获取句子的结束位置
        /// </summary>
        /// <param name="sentence"></param>
        /// <returns></returns>
        private int GetEndPos(List<Note> sentence)
        {
            // Throws on an empty list, since index Count − 1 is then −1.
            return sentence[sentence.Count - 1].pos + sentence[sentence.Count - 1].duration;
        }

        /// <summary>
        /// 暂停渲染
        /// </summary>
        public void Pause()
        {
            // Interlocked keeps concurrent pauses from losing a count; nested pauses, such as
            // InsertNotes calling InsertNote, which may call RemoveNote, each add one.
            Interlocked.Increment(ref Runable);
            // Waits until the render thread reports it is idle. Render raises IsRun before it
            // reads Runable and clears it on a pass where Runable is nonzero, or when the thread
            // ends, so this can return only after the thread has seen the incremented count or
            // stopped, which keeps edits from racing a syllable render in progress.
            while (IsRun)
            {
                Thread.Yield();
            }
        }

        /// <summary>
        /// 启动渲染线程
        /// </summary>
        public void Start()
        {
            // Lowers Runable from its initial 1 and starts the render loop on a new thread; any
            // pause still pending keeps the count above 0.
            IsStart = true;
            Runable--;
            RENDER = new Thread(Render);
            RENDER.Start();
        }

        /// <summary>
        /// 终止渲染线程
        /// </summary>
        public void End()
        {
            // Only asks the loop to stop; it does not wait for the thread, which ends after its
            // current sleep and pass.
            IsStart = false;
        }

        /// <summary>
        /// Every 10 ms, if nothing holds a pause and the track is audible (solo, or not muted), the
        /// loop renders notes starting at the editor cursor, and then from the first note.
        /// </summary>
        public void Render()
        {
            while (IsStart)
            {
                Thread.Sleep(10);
                // IsRun is raised before Runable is read, each behind a full fence as in Pause,
                // so either this pass sees Pause's count or Pause sees IsRun and waits.
                IsRun = true;
                Thread.MemoryBarrier();
                // IsRun stays raised between rendering passes, so a Pause that arrives while the
                // loop is sleeping still waits for the next pass to see its count.
                if (Runable==0 && (IsSolo || !IsMute))
                {
                    if (Notes.Count == 0)
                    {
                        continue;
                    }
                    // Notes from the one under the cursor onward are rendered first, and a note
                    // whose Render returns false stops the pass.
                    int i = GetLeftNote(VSEditor.CursorPos);
                    while (i < Notes.Count)
                    {
                        if (!Notes[i].Render())
                        {
                            break;
                        }
                        i++;
                    }
                    // Until every note from the cursor to the end has rendered, each pass restarts
                    // at the cursor, so the region around the cursor keeps priority.
                    if (i != Notes.Count)
                    {
                        continue;
                    }
                    // Only then are notes from the start of the track rendered, again stopping at
                    // the first one that returns false.
                    for (i = 0; i < Notes.Count; i++)
                    {
                        if (!Notes[i].Render())
                        {
                            break;
                        }
                    }
                }
                else
                    IsRun = false;
            }
            // An ended thread renders nothing, so a later Pause must not wait for it.
            IsRun = false;
        }
    }
}
