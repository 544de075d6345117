/*
 * A syllable lays out three curves that map project positions to frame indices in two voice-bank
 * symbols: its own and the one it hands over to. From these curves it produces sample buffers for
 * a NoteTrack. The ReCUR methods and ReIndex build the curves from note positions and derive the
 * sample bounds Start and End, plus bounds widened to the 512-sample noise grid; nextSymbolIndex
 * must be set first, and the single-ended edits also need points to be filled. Render reads those
 * bounds, the track's per-sample frequency and control curves, and both symbols' voice data. It
 * builds Voiced as a per-sample harmonic sum and Voiceless as overlap-added filtered noise, and
 * keeps harmonic phase continuous along the chain through GetPhase. Shake adds the same regions'
 * recorded pitch deviation into track.PIT and rebuilds the frequency, and most edits clear
 * IsRendered so that later syllables are rendered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrabeVia { 
    /// <summary>
    /// Each instance links to its neighbours through lastSyllable and nextSyllable. Only the chain
    /// head owns a lead-in curve and only the last syllable owns a tail curve, and both are decided
    /// solely by whether those links are null. The curves store frame positions in the voice data,
    /// not audio. Any edit to them must go through a ReCUR method or ReIndex, so that Start, End
    /// and the voiceless bounds stay in step before Render reads them.
    /// </summary>
    public class Syllable
    {
        /// <summary>
        /// The owning track supplies everything outside the voice data: position and sample
        /// conversion through track.project, per-sample frequency, the GEN, GWL, STR, BRI and PIT
        /// curves, the Singer that loads voice data, and the Runable value that Render polls to
        /// stop early.
        /// </summary>
        NoteTrack track;

        /// <summary>
        /// Fade-in length of the sine fallback, as a fraction of one second of samples.
        /// </summary>
        private const float headLerp = 0.01f;
        /// <summary>
        /// Fade-out length of the sine fallback, as a fraction of one second.
        /// </summary>
        private const float tailLerp = 0.01f;
        /// <summary>
        /// Length of the decaying onset boost of the sine fallback, as a fraction of one second.
        /// </summary>
        private const float dropLerp = 0.5f;
        /// <summary>
        /// Boost factor at the first sample of the sine fallback; it decays to 1 over dropLerp.
        /// </summary>
        private const float max = 8f;
        /// <summary>
        /// Amplitude of the sine fallback.
        /// </summary>
        private const float gain = 131072f;

        /// <summary>
        /// Only Render writes the backing field directly. The ReCUR methods, ReIndex and Shake go
        /// through this setter, so their invalidation reaches the later syllables whose phase
        /// depends on this one.
        /// </summary>
        public bool IsRendered
        {
            get { return isRendered; }
            set
            {
                isRendered = value;
                // Clearing the flag also clears it down the chain. GetPhase sums frequency from
                // the chain head, so any change upstream shifts the phase of every later syllable.
                // Setting true does not cascade, and the recursion is as deep as the rest of the
                // chain.
                if (!value && nextSyllable != null)
                    nextSyllable.IsRendered = false;
            }
        }

        /// <summary>
        /// Writing this field directly, as Render does, bypasses the cascade in IsRendered.
        /// </summary>
        public bool isRendered = false;

        /// <summary>
        /// Body curve: x is a project position and y is a frame index into the voice data, 512
        /// samples per frame. It is read by VSMath.GetValue.
        /// </summary>
        public List<Vector2> points = new List<Vector2>();
        /// <summary>
        /// Lead-in curve before the note; it is filled only for the chain head.
        /// </summary>
        public List<Vector2> headPoints = new List<Vector2>();
        /// <summary>
        /// Tail curve after the note, over the next symbol; it is filled only for the chain's last
        /// syllable.
        /// </summary>
        public List<Vector2> tailPoints = new List<Vector2>();

        /// <summary>
        /// Holds the lyric text passed to the constructor; nothing in this class reads it back.
        /// </summary>
        public string syllable;

        /// <summary>
        /// Neighbours in the chain. A null lastSyllable marks the head, whose Start and phase
        /// anchor the rest.
        /// </summary>
        public Syllable lastSyllable, nextSyllable;

        /// <summary>
        /// The syllable's own voice-bank entry. Its frame markers CP, PP, SP, EP and Overlap place
        /// every curve point. Its VSDX is loaded on first use by Render, Shake or GetPhase and then
        /// kept on the index, so later calls reuse it.
        /// </summary>
        public SymbolIndex symbolIndex;
        /// <summary>
        /// Symbol text kept alongside symbolIndex; the layout, render and shake code here work only
        /// from the index.
        /// </summary>
        public string symbol;
        /// <summary>
        /// The symbol this syllable hands over to. It is not set by the constructor, so it must be
        /// assigned before any ReCUR or Render.
        /// </summary>
        public SymbolIndex nextSymbolIndex;
        /// <summary>
        /// Text of the symbol this syllable hands over to; like symbol, it is not read by the
        /// layout or render code.
        /// </summary>
        public string nextSymbol;

        /// <summary>
        /// Start and End are sample indices. The Voiceless pair are the same bounds widened outward
        /// to multiples of 512.
        /// </summary>
        public int Start, End, VoicelessStart, VoicelessEnd;

        /// <summary>
        /// Returns the harmonic phase at Start by accumulating track.frequency sample by sample
        /// from the chain head's Start. Adjacent syllables then continue one waveform without a
        /// phase jump. The cost grows with the distance from the chain head.
        /// </summary>
        private float GetPhase()
        {
            Syllable head;
            // i begins at the head's Start. For a head laid out by ReCUR this is the lead-in
            // start, which is also where Render begins the head's Voiced buffer, so the phase sum
            // and the rendered samples count from the same origin.
            int i = GetZeroPhaseIndex(out head);
            float phase = 0;
            // The wrap below uses the same track.project rate that Render uses when it keeps
            // accumulating from the returned value.
            int pps = track.project.samplesPerSec;
            // This loads the head syllable's voice data when it is missing; the phase itself is
            // taken only from track.frequency.
            if (head.symbolIndex != SymbolIndex.DefaultSymbolIndex && head.symbolIndex.VSDX == null)
                head.symbolIndex.VSDX = track.Singer.GetVSDX(head.symbolIndex);
            // Each sample's frequency is added once, up to but not including Start.
            while (i < Start)
            {
                // track.frequency is indexed by absolute sample, so every index from the head's
                // Start up to this Start must exist in it.
                phase += track.frequency[i++];
                // Phase is kept in [0, samplesPerSec): one full cycle is samplesPerSec worth of
                // accumulated frequency. Example: at 44100 samples per second, 441 per sample
                // wraps every 100 samples.
                if (phase >= pps) phase -= pps;
            }
            // Render seeds its harmonic phase with this value and keeps adding averageF per
            // sample. For the head itself the loop never runs and the phase starts at zero.
            return phase;
        }

        /// <summary>
        /// Walks lastSyllable to the chain head and returns its Start, with the head as the out
        /// value. The recursion depth equals the syllable's position in the chain.
        /// </summary>
        int GetZeroPhaseIndex(out Syllable zeroPhaseSyllable)
        {
            if (lastSyllable == null)
            {
                zeroPhaseSyllable = this;
                return Start;
            }
            // Only the head assigns the out parameter; each intermediate call passes it through
            // unchanged. Example: in a chain A, B, C, a call on C recurses to B and then to A,
            // which returns A.Start together with A itself.
            return lastSyllable.GetZeroPhaseIndex(out zeroPhaseSyllable);
        }

        /// <summary>
        /// One value per sample from Start. For a head this includes the lead-in; for the last
        /// syllable it runs on past End to the tail end. The buffer is cleared at the start of each
        /// render, and an interrupted render leaves it partly filled.
        /// </summary>
        public List<float> Voiced = new List<float>();
        /// <summary>
        /// Noise aligned to VoicelessStart. In the harmonic paths it starts as 512 zeros and grows
        /// by 512 per frame, so after the last frame it reaches 512 samples past that frame's
        /// centre. The sine fallback leaves it empty.
        /// </summary>
        public List<float> Voiceless = new List<float>();

        /// <summary>
        /// Stores the lyric text as syllable.
        /// </summary>
        public Syllable(NoteTrack track, string syllable, SymbolIndex symbolIndex, Syllable lastSyllable)
        {
            this.track = track;
            this.syllable = syllable;
            this.symbolIndex = symbolIndex;
            // The forward link, nextSymbolIndex and the curves are left unset, so a ReCUR overload
            // must run before Render has any layout to read. The lastSyllable given here decides
            // whether this syllable is treated as a chain head.
            this.lastSyllable = lastSyllable;
        }

        /// <summary>
        /// Moves the start of a chain head's lead-in to pos and redraws headPoints from CP at pos
        /// to PP at the note start. For a syllable with a predecessor, headPoints ends up empty but
        /// Start still moves. points must not be empty.
        /// </summary>
        public void ReCURHead(float pos)
        {
            // The old lead-in is removed before the symbol check. For a default pair the head
            // therefore ends with no lead-in at all, and Start keeps its previous value.
            headPoints.Clear();
            // Only non-default symbol pairs get a lead-in or indices.
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // Note start; the lead-in ends here at PP.
                float posZero = points[0].x;
                if (lastSyllable == null)
                {
                    // With CP at pos and PP at the note start, GetValue over headPoints climbs
                    // from CP to PP across the lead-in whatever its length; a longer lead-in only
                    // plays those frames more slowly.
                    headPoints.Add(new Vector2(pos, symbolIndex.CP));
                    headPoints.Add(new Vector2(posZero, symbolIndex.PP));
                }
                // Start moves for a non-head as well, whose ReIndex would instead take Start from
                // points[0]. End and VoicelessEnd are not touched here.
                Start = track.project.Pos2Index(pos);
                // Floors Start to a multiple of 512 so voiceless frames line up with the shared
                // noise grid. Example: 1300 becomes 1024.
                VoicelessStart = (Start / 512) * 512;
                // The cascade also invalidates every later syllable, because moving the head's
                // Start moves the phase origin they all read through GetPhase.
                IsRendered = false;
            }
        }

        /// <summary>
        /// Moves the end of the tail to pos. Only the last syllable in the chain gets tailPoints,
        /// starting at the next PP at the note end.
        /// </summary>
        public void ReCURTail(float pos)
        {
            // The body's last point fixes the note end, so End does not depend on pos; only the
            // tail stretches out to pos.
            float posZero = points[points.Count - 1].x;
            End = track.project.Pos2Index(posZero);
            // Rounds End up to a multiple of 512. Example: 1300 becomes 1536.
            VoicelessEnd = (int)Mathf.Ceil(End / 512f) * 512;
            // The previous tail is discarded before the symbol check, so a default pair, or any
            // syllable with a successor, ends with an empty tail.
            tailPoints.Clear();
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // A syllable with a successor keeps an empty tail, but the invalidation below
                // still runs for it.
                if (nextSyllable == null)
                {
                    // The tail starts where the body ends, at the next symbol's PP.
                    tailPoints.Add(new Vector2(posZero, nextSymbolIndex.PP));
                    // posHalf is where the tail would reach the next EP at natural speed. Example:
                    // next PP 3 and EP 8 put it 2560 samples after End.
                    float posHalf = (float)track.project.Index2Pos(End + (int)((nextSymbolIndex.EP - nextSymbolIndex.PP) * 512));
                    // When pos is beyond posHalf, SP keeps its natural offset and the stretch
                    // falls between SP and EP. Otherwise the SP offset shrinks in proportion to
                    // the room available: half the room puts next SP at half its natural distance.
                    if (posHalf < pos)
                    {
                        // VoicelessEnd is used as scratch for the SP sample index here. Its final
                        // value, set two lines down, is pos rounded up to a multiple of 512.
                        VoicelessEnd = End + (int)((nextSymbolIndex.SP - nextSymbolIndex.PP) * 512);
                        tailPoints.Add(new Vector2((float)track.project.Index2Pos(VoicelessEnd), nextSymbolIndex.SP));
                        // The final voiceless bound covers the whole tail.
                        VoicelessEnd = (int)Mathf.Ceil(track.project.Pos2Index(pos) / 512f) * 512;
                        // EP is placed at pos, so everything from the SP point onward is stretched
                        // to fill the room up to pos.
                        tailPoints.Add(new Vector2(pos, nextSymbolIndex.EP));
                    }
                    else
                    {
                        // Example: a natural SP offset of 3 frames (1536 samples), with pos
                        // halfway from posZero to posHalf, places SP 768 samples after End. As in
                        // the branch above, VoicelessEnd holds this SP index only until it is
                        // overwritten two lines down.
                        VoicelessEnd = End + (int)((nextSymbolIndex.SP - nextSymbolIndex.PP) * 512 * (pos - posZero) / (posHalf - posZero));
                        tailPoints.Add(new Vector2((float)track.project.Index2Pos(VoicelessEnd), nextSymbolIndex.SP));
                        VoicelessEnd = (int)Mathf.Ceil(track.project.Pos2Index(pos) / 512f) * 512;
                        tailPoints.Add(new Vector2(pos, nextSymbolIndex.EP));
                    }
                }
                // Tail changes touch only this syllable's curves, but the cascade still clears
                // every later syllable in the chain.
                IsRendered = false;
            }
        }

        /// <summary>
        /// Moves the note end and rebuilds points from the unchanged start. A body at or below the
        /// natural length gets two points advancing one frame per 512 samples and cut at the end. A
        /// longer body gets four points so that only the SP..EP middle stretches.
        /// </summary>
        public void ReCUREnd(float end)
        {
            // The note start is kept while points is rebuilt.
            float posZero = points[0].x;
            // The new end is converted once; End then feeds both the voiceless bound and the
            // length check below.
            End = track.project.Pos2Index(end);
            VoicelessEnd = (int)Mathf.Ceil(End / 512f) * 512;
            // points is rebuilt from scratch, so any custom shape between the two ends is replaced
            // by one of the two standard layouts.
            points.Clear();
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // time is this syllable's natural length in samples. Comparing it with the actual
                // body length picks the two-point or the four-point layout.
                float time = GetTimeCount(this);
                // The note start as a sample index, used for the length check.
                int startIndex = track.project.Pos2Index(posZero);
                // Example: a natural length of 5120 and a body of 4096 samples give -1024, so the
                // two-point layout is used. A body of 6000 samples gives 880 and the four-point
                // layout.
                if (End - startIndex - time <= 0)
                {
                    // The curve starts at PP, the first frame played inside the note; a head's
                    // lead-in before it covers CP up to PP.
                    points.Add(new Vector2(posZero, symbolIndex.PP));
                    // The curve stops at PP plus the actual length in frames. Example: PP 2 and
                    // 3000 samples end near frame 7.86.
                    points.Add(new Vector2(end, symbolIndex.PP + Mathf.Min(time, End - startIndex) / 512f));
                }
                else
                {
                    points.Add(new Vector2(posZero, symbolIndex.PP));
                    // Example: PP 2, SP 6, EP 10, next PP 3, next Overlap 1 over 8000 samples
                    // gives points (start, 2), (start + 2048, 6), (end - 1024, 10), (end, 12). The
                    // middle four frames span the remaining 4928 samples.
                    points.Add(new Vector2((float)track.project.Index2Pos(startIndex + (int)((symbolIndex.SP - symbolIndex.PP) * 512)), symbolIndex.SP));
                    points.Add(new Vector2((float)track.project.Index2Pos(End - (int)((nextSymbolIndex.PP - nextSymbolIndex.Overlap) * 512)), symbolIndex.EP));
                    // The end value is EP plus the next symbol's PP - Overlap, which equals PP +
                    // GetTimeCount/512; Render maps this last stretch onto the next symbol.
                    points.Add(new Vector2(end, symbolIndex.EP + nextSymbolIndex.PP - nextSymbolIndex.Overlap));
                }
                // Only the non-default branch invalidates. The default branch below leaves
                // IsRendered as it was, though End and VoicelessEnd have already changed.
                IsRendered = false;
            }
            else
            {
                // With either index default, the curve is a 0 to 1 ramp over the note.
                points.Clear();
                points.Add(new Vector2(posZero, 0));
                points.Add(new Vector2(end, 1));
            }
        }

        /// <summary>
        /// Moves the note start and rebuilds points up to the unchanged end. End must already be
        /// current, since the length check uses it.
        /// </summary>
        public void ReCURStart(float start)
        {
            // The note end is kept while points is rebuilt.
            float posZero = points[points.Count - 1].x;
            // Start becomes the new note start even for a chain head. This method does not rebuild
            // headPoints, so a head's Start no longer covers a lead-in after this call.
            Start = track.project.Pos2Index(start);
            // Example: Start 2100 floors to 2048.
            VoicelessStart = (Start / 512) * 512;
            // The rebuild keeps the stored End, which must match the last point; ReCUREnd or ReCUR
            // keep the two in step.
            points.Clear();
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                float time = GetTimeCount(this);
                // End - Start here is the note body only, because Start was just set to the note
                // start rather than a lead-in start.
                if (End - Start - time <= 0)
                {
                    points.Add(new Vector2(start, symbolIndex.PP));
                    // Example: PP 2 and a body of 2560 samples, shorter than the natural length,
                    // end the curve at frame 7.
                    points.Add(new Vector2(posZero, symbolIndex.PP + Mathf.Min(time, End - Start) / 512f));
                }
                else
                {
                    points.Add(new Vector2(start, symbolIndex.PP));
                    // SP is placed at its natural distance from the new start, so moving the start
                    // shifts the whole attack with it.
                    points.Add(new Vector2((float)track.project.Index2Pos(Start + (int)((symbolIndex.SP - symbolIndex.PP) * 512)), symbolIndex.SP));
                    // EP is placed (next PP - next Overlap) frames before End, so the handover
                    // into the next symbol keeps its natural duration whatever the body length.
                    points.Add(new Vector2((float)track.project.Index2Pos(End - (int)((nextSymbolIndex.PP - nextSymbolIndex.Overlap) * 512)), symbolIndex.EP));
                    points.Add(new Vector2(posZero, symbolIndex.EP + nextSymbolIndex.PP - nextSymbolIndex.Overlap));
                }
            }
            else
            {
                points.Clear();
                points.Add(new Vector2(start, 0));
                points.Add(new Vector2(posZero, 1));
            }
            // This runs in both branches, unlike in ReCUREnd.
            IsRendered = false;
        }

        /// <summary>
        /// Full rebuild of all three curves from note start and end positions, using the same two-
        /// or four-point body layout as ReCUREnd.
        /// </summary>
        public void ReCUR(float start, float end)
        {
            // Both ends are converted first. For a head, Start is moved back again below once the
            // lead-in length is known.
            Start = track.project.Pos2Index(start);
            End = track.project.Pos2Index(end);
            points.Clear();
            headPoints.Clear();
            // All three curves are rebuilt, so this overload discards any custom shapes, unlike
            // ReCUR(info), which rescales stored ones.
            tailPoints.Clear();
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // Natural length in samples; it decides between the two layouts.
                float time = GetTimeCount(this);
                // Example: a natural length of 5120 with start and end exactly 5120 samples apart
                // gives 0, which still takes the two-point layout. Both layouts end at the same
                // value in that case, PP + 10.
                if (End - Start - time <= 0)
                {
                    points.Add(new Vector2(start, symbolIndex.PP));
                    points.Add(new Vector2(end, symbolIndex.PP + Mathf.Min(time, End - Start) / 512f));
                }
                else
                {
                    // Four points: PP at the start, SP after the natural attack, EP before the
                    // natural handover, and the handover end at the note end. Only the segment
                    // from SP to EP is stretched.
                    points.Add(new Vector2(start, symbolIndex.PP));
                    points.Add(new Vector2((float)track.project.Index2Pos(Start + (int)((symbolIndex.SP - symbolIndex.PP) * 512)), symbolIndex.SP));
                    points.Add(new Vector2((float)track.project.Index2Pos(End - (int)((nextSymbolIndex.PP - nextSymbolIndex.Overlap) * 512)), symbolIndex.EP));
                    points.Add(new Vector2(end, symbolIndex.EP + nextSymbolIndex.PP - nextSymbolIndex.Overlap));
                }
                // A chain head gets a lead-in before the note, from CP to PP at natural speed.
                // Start is then moved back to its beginning, so for a head Start precedes the note
                // start.
                if (lastSyllable == null)
                {
                    // The lead-in ends at the note start with PP, exactly where points begins, so
                    // the two curves meet without a jump.
                    headPoints.Add(new Vector2(start, symbolIndex.PP));
                    // The lead-in is (PP - CP) frames long, ending at the note start.
                    float heads = (float)track.project.Index2Pos(Start - (int)((symbolIndex.PP - symbolIndex.CP) * 512));
                    // This is inserted before the start point so headPoints stays ordered by
                    // position.
                    headPoints.Insert(0, new Vector2(heads, symbolIndex.CP));
                    // Example: PP 2 and CP 0 give a 1024-sample lead-in, so Start moves 1024
                    // samples before the note start, up to rounding in the position conversions.
                    Start = track.project.Pos2Index(heads);
                }
                // Only the chain's last syllable gets a tail, running the next symbol from PP
                // through SP to EP at natural speed after the note end.
                if (nextSyllable == null)
                {
                    // The tail begins at the note end with the next symbol's PP, the frame that
                    // Render reaches at the body's last point.
                    tailPoints.Add(new Vector2(end, nextSymbolIndex.PP));
                    // The next symbol's SP and EP at their natural distances after End.
                    tailPoints.Add(new Vector2((float)track.project.Index2Pos(End + (int)((nextSymbolIndex.SP - nextSymbolIndex.PP) * 512)), nextSymbolIndex.SP));
                    // The next EP lies (EP - PP) frames after End, so the tail length is fixed by
                    // the voice data and not by the note.
                    tailPoints.Add(new Vector2((float)track.project.Index2Pos(End + (int)((nextSymbolIndex.EP - nextSymbolIndex.PP) * 512)), nextSymbolIndex.EP));
                }
            }
            else
            {
                points.Clear();
                points.Add(new Vector2(start, 0));
                // A default pair gets neither a lead-in nor a tail, whatever its position in the
                // chain.
                points.Add(new Vector2(end, 1));
            }
            // This is computed after Start may have moved back over the lead-in, so the voiceless
            // grid covers the lead-in too.
            VoicelessStart = (Start / 512) * 512;
            // Example: End 5000 rounds up to 5120.
            VoicelessEnd = (int)Mathf.Ceil(End / 512f) * 512;
            // Invalidation cascades down the chain, because a head's new Start moves the phase
            // origin of every later syllable.
            IsRendered = false;
        }

        /// <summary>
        /// Rebuilds the curves from stored shapes rescaled to the current symbols. The points range
        /// tops out at PP + min(natural, actual)/512, the same end value ReCUR would give. This
        /// overload does not clear IsRendered.
        /// </summary>
        public void ReCUR(SyllableInfo info)
        {
            // The rescaling needs both indices to be non-default, since the target ranges come
            // from their frame markers.
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // The upper end is PP plus the shorter of the natural and actual lengths, in
                // frames.
                points = VSMath.ToScaled(info.points, symbolIndex.PP, symbolIndex.PP + Mathf.Min(
                    GetTimeCount(this), track.project.Pos2Index(info.points[info.points.Count - 1].x)
                    - track.project.Pos2Index(info.points[0].x)) / 512f);
                // The head curve is rescaled into CP..PP.
                headPoints = VSMath.ToScaled(info.headPoints, symbolIndex.CP, symbolIndex.PP);
                // The tail curve is rescaled into the next symbol's PP..EP.
                tailPoints = VSMath.ToScaled(info.tailPoints, nextSymbolIndex.PP, nextSymbolIndex.EP);
            }
            else
            {
                // points then shares the list held by info, so in-place edits to either show in
                // both.
                points = info.points;
                // A default pair keeps no lead-in and no tail, as in the ReCUR layouts.
                headPoints.Clear();
                tailPoints.Clear();
            }
            // A head's Start covers its lead-in, so the first headPoints position is used, as in
            // ReCUR.
            float start = lastSyllable == null && headPoints.Count != 0 ? headPoints[0].x : points[0].x;
            // End is the body's last x. A last syllable's tail extends beyond it and is not
            // counted in End.
            float end = points[points.Count - 1].x;
            Start = track.project.Pos2Index(start);
            End = track.project.Pos2Index(end);
            VoicelessStart = (Start / 512) * 512;
            // Mathf.CeilToInt gives the same rounding as the (int)Mathf.Ceil form used in the
            // other methods.
            VoicelessEnd = Mathf.CeilToInt(End / 512f) * 512;
        }

        /// <summary>
        /// Needs at least two points; with fewer it does nothing.
        /// </summary>
        public void ReCUR()
        {
            // The current first and last x become the note start and end. A head's lead-in and a
            // last syllable's tail are then rebuilt at natural speed, and any custom shape is
            // lost.
            if (points.Count > 1)
                ReCUR(points[0].x, points[points.Count - 1].x);
        }

        /// <summary>
        /// Recomputes sample indices and voiceless bounds from the current curves without reshaping
        /// them. Only the non-default branch invalidates the render.
        /// </summary>
        public void ReIndex()
        {
            float start, end;
            if (symbolIndex != SymbolIndex.DefaultSymbolIndex && nextSymbolIndex != SymbolIndex.DefaultSymbolIndex)
            {
                // A head must have a non-empty headPoints here; unlike ReCUR(info), this method
                // has no fallback to points[0].
                start = lastSyllable == null ? headPoints[0].x : points[0].x;
                end = points[points.Count - 1].x;
                Start = track.project.Pos2Index(start);
                End = track.project.Pos2Index(end);
                VoicelessStart = (Start / 512) * 512;
                // Example: End 5121 rounds up to 5632.
                VoicelessEnd = Mathf.CeilToInt(End / 512f) * 512;
                // Only this branch clears the flag; the default branch below updates the indices
                // without invalidating.
                IsRendered = false;
            }
            else
            {
                // The default branch ignores headPoints, which the default layouts leave empty.
                start = points[0].x;
                end = points[points.Count - 1].x;
                Start = track.project.Pos2Index(start);
                End = track.project.Pos2Index(end);
                VoicelessStart = (Start / 512) * 512;
                VoicelessEnd = (int)Mathf.Ceil(End / 512f) * 512;
            }
        }

        /// <summary>
        /// Renders Voiced, one sample per index from Start, and Voiceless, 512-aligned from
        /// VoicelessStart. It returns true when nothing was done (already rendered) or when an
        /// exception was caught; in the exception case isRendered is set so it is not retried until
        /// invalidated. It returns false both on completion and when track.Runable turns nonzero.
        /// After an interrupt, isRendered stays false and the buffers hold partial data.
        /// </summary>
        public bool Render()
        {
            // All the work happens only while the backing field is false. Otherwise the method
            // falls through to the final return true and leaves both buffers untouched.
            if (!isRendered)
            {
                // The try covers voice-data loading and every index into the voice data and the
                // track curves, so an out-of-range frame anywhere ends the render in the catch.
                try
                {
                    // Both indices must be present; otherwise the buffers are cleared.
                    if (symbolIndex != null && nextSymbolIndex != null)
                    {
                        // Voice data is loaded on first use and kept on the index.
                        if (symbolIndex.VSDX == null)
                            symbolIndex.VSDX = track.Singer.GetVSDX(symbolIndex);
                        // The next symbol's data is loaded as well, because the regions after posz
                        // or st2, and the tail, read it.
                        if (nextSymbolIndex.VSDX == null)
                            nextSymbolIndex.VSDX = track.Singer.GetVSDX(nextSymbolIndex);
                        // Lets the waveform view show which syllable is being rendered.
                        if (VSEditor.EditTrack == track)
                            NoteTrackWaveRender.RenderingSyllable = this;
                        // BlankVSDX is one shared instance. Its pf, pfpc and first two Frequency
                        // entries are overwritten here from the neighbour: from the next symbol's
                        // first two entries when the blank comes first, or from this symbol's last
                        // two when it comes second. Whatever rendered or shook last sets its
                        // values. If both symbols are blank, nothing is copied.
                        if (symbolIndex.VSDX == VSDX.BlankVSDX)
                        {
                            if (nextSymbolIndex.VSDX != VSDX.BlankVSDX)
                            {
                                // These copies give the blank its neighbour's reference pitch, so
                                // the pf and pfpc reads in the voiced loops find usable values for
                                // a blank symbol.
                                VSDX.BlankVSDX.pf = nextSymbolIndex.VSDX.pf;
                                VSDX.BlankVSDX.pfpc = nextSymbolIndex.VSDX.pfpc;
                                // Only entries 0 and 1 are written, so the blank's Frequency list
                                // must already hold at least two entries.
                                VSDX.BlankVSDX.Frequency[0] = nextSymbolIndex.VSDX.Frequency[0];
                                VSDX.BlankVSDX.Frequency[1] = nextSymbolIndex.VSDX.Frequency[1];
                            }
                        }
                        else
                        {
                            if (nextSymbolIndex.VSDX == VSDX.BlankVSDX)
                            {
                                // Here the current symbol lends its values, including its final
                                // two frequencies, so the blank continues from where this symbol
                                // ends.
                                VSDX.BlankVSDX.pf = symbolIndex.VSDX.pf;
                                VSDX.BlankVSDX.pfpc = symbolIndex.VSDX.pfpc;
                                // The neighbour needs at least two Frequency entries, since the
                                // last two are read.
                                VSDX.BlankVSDX.Frequency[0] = symbolIndex.VSDX.Frequency[symbolIndex.VSDX.Frequency.Count - 2];
                                VSDX.BlankVSDX.Frequency[1] = symbolIndex.VSDX.Frequency[symbolIndex.VSDX.Frequency.Count - 1];
                            }
                        }
                        // Default voice data gets a plain sine at the track frequency instead of
                        // spectral synthesis. Voiceless stays empty and Voiced holds End - Start
                        // samples. The phase starts at zero here rather than at GetPhase.
                        if (symbolIndex.VSDX == VSDX.DefaultVSDX || nextSymbolIndex.VSDX == VSDX.DefaultVSDX)
                        {
                            // p is the fallback's own phase accumulator, in the same units as the
                            // phase GetPhase returns.
                            float p = 0;
                            float h;
                            Voiceless.Clear();
                            Voiced.Clear();
                            // Samples are produced from Start up to, but not including, End.
                            for (int i = Start; i < End; i++)
                            {
                                // Sample first, then advance; the first sample is sin of zero.
                                Voiced.Add(gain * VSMath.Sin(p));
                                // The advance uses the track's per-sample frequency, so the
                                // fallback tone follows pitch edits just as the harmonic paths do.
                                p += track.frequency[i];
                                if (p >= VSEditor.EditProject.samplesPerSec)
                                    p -= VSEditor.EditProject.samplesPerSec;
                            }
                            // h is half a second of samples. The opening is scaled by max^((h - i)
                            // / h): 8 at the first sample, 1 at h. Example: at 44100 samples per
                            // second, sample 11025 gets 8^0.5, about 2.83. A shorter buffer gets
                            // only the part of the curve that fits.
                            h = VSEditor.EditProject.samplesPerSec * dropLerp;
                            // count is compared as a float with the int i, so the curve covers
                            // exactly min(Count, h) samples when h is whole. Example: a buffer of
                            // 1000 samples with h 22050 gets only the first 1000 steps, the
                            // strongest part of the boost.
                            float count = Math.Min(Voiced.Count, h);
                            for (int i = 0; i < count; i++)
                                Voiced[i] *= Mathf.Pow(max, (h - i) / h);
                            // A linear fade-in over one hundredth of a second (441 samples at
                            // 44100), applied after the drop curve, so the first sample is always
                            // zero.
                            h = VSEditor.EditProject.samplesPerSec * headLerp;
                            count = Math.Min(Voiced.Count, h);
                            for (int i = 0; i < count; i++)
                                Voiced[i] *= i / h;
                            // A linear fade-out over the same length. Index Count-1-i gets i/h, so
                            // the final sample is zero. A buffer shorter than h is faded from both
                            // ends and the two ramps overlap.
                            h = VSEditor.EditProject.samplesPerSec * tailLerp;
                            count = Math.Min(Voiced.Count, h);
                            for (int i = 0; i < count; i++)
                                Voiced[Voiced.Count - 1 - i] *= i / h;
                        }
                        else
                        {
                            // Phase at Start, continuing the waveform of the previous syllables.
                            float phase = GetPhase();
                            // Minimum body length, in samples, that keeps st at 1.
                            float ssc = GetShortCount(this);
                            // totalFrame is the body length in samples. For a chain head it is
                            // measured from the note start, not from Start, which was moved back
                            // over the lead-in.
                            float totalFrame = End - (lastSyllable == null ? track.project.Pos2Index(points[0].x) : Start);
                            // st scales the attack and the handover when the body is very short.
                            // It stays 1 unless the scaled branch below runs.
                            float st;
                            // len is the next symbol's CP minus its Overlap, in frames. ll is the
                            // lesser of -len and this symbol's EP minus SP. When len >= 0, ll is
                            // at most -len, which is zero or below, so st2 >= posz and the frames
                            // between them are silent. When len < 0, ll can be positive, so st2 <
                            // posz and [st2, posz) becomes a crossfade. Example: next CP 1,
                            // Overlap 3 and EP-SP 5 give len -2 and ll 2; with posz 10 the
                            // crossfade spans frames 8 to 10.
                            float len = nextSymbolIndex.CP - nextSymbolIndex.Overlap;
                            float ll = Mathf.Min(-len, symbolIndex.EP - symbolIndex.SP);
                            float st2;
                            // Natural length in samples, compared against totalFrame below.
                            float syllableTimeCount = GetTimeCount(this);
                            float posz;
                            // This picks where the current symbol stops (posz) and where the next
                            // one starts sounding (st2), from the body length totalFrame. If the
                            // body is at least the natural length, both symbols play in full. If
                            // it is shorter but still above ssc, the handover moves earlier by the
                            // deficit. If it is at or below ssc, the whole layout is scaled by st.
                            if (syllableTimeCount > totalFrame)
                            {

                                // When GetShortCount uses its first formula, both branches give
                                // st2 = SP and posz = SP + ll at totalFrame equal to ssc, so the
                                // layout changes continuously. Otherwise ssc equals the natural
                                // length and this branch cannot be reached.
                                if (totalFrame > ssc)
                                {
                                    st = 1;
                                    // Example with PP 2, SP 6, EP 10, next PP 3, next CP 2, next
                                    // Overlap 1. The natural length is 5120 samples and ssc is
                                    // 2560. A body of 4096 samples is 1024 short, so posz = 10 - 2
                                    // = 8 and st2 = 8 - (-1) = 9. The curve laid out by ReCUR runs
                                    // from 2 to 2 + 4096/512 = 10. Frame 10 maps to next frame 10
                                    // - 8 + 1 = 3, which is the next PP, where the next syllable's
                                    // curve starts.
                                    posz = symbolIndex.EP - (syllableTimeCount - totalFrame) / 512;
                                    st2 = posz - ll;
                                }
                                else
                                {
                                    // st is below 1 only here. The attack PP..SP and the span ll
                                    // are both shrunk by st. Example with the values above and a
                                    // body of 2048 samples: st = 0.8, st2 = 2 + 0.8 * 4 = 5.2,
                                    // posz = 5.2 - 0.8 = 4.4. The curve ends at 2 + 2048/512 = 6,
                                    // which maps to 6 - 4.4 + 3 - 2 * 0.8 = 3, again the next PP.
                                    st = totalFrame / ssc;
                                    st2 = symbolIndex.PP + st * (symbolIndex.SP - symbolIndex.PP);
                                    posz = st2 + st * ll;
                                }
                            }
                            else
                            {
                                // The body is long enough, so the current symbol plays to its EP
                                // and the handover keeps its natural width of ll frames.
                                st = 1;
                                posz = symbolIndex.EP;
                                // Example: next CP 3 and Overlap 1 give len 2 and ll -2, so st2 =
                                // EP + 2 and frames EP to EP + 2 are silent. With next CP 1 and
                                // Overlap 3, ll is at most 2 and the crossfade covers up to two
                                // frames before EP.
                                st2 = symbolIndex.EP - ll;
                            }
                            // The buffers are cleared only after the layout values are computed,
                            // so an exception before this point leaves the previous buffers
                            // intact.
                            Voiceless.Clear();
                            Voiced.Clear();
                            // Four near-identical families follow. When either symbol has no
                            // Valleys, noise is shaped by Peaks plus the Q table. Otherwise it is
                            // shaped by Valleys. Each family splits on len: a silent gap (len >=
                            // 0) or a crossfade (len < 0).
                            if (symbolIndex.VSDX.Valleys == null || nextSymbolIndex.VSDX.Valleys == null)
                            {
                                // With len 0 and EP at or above SP, ll is 0 and st2 equals posz.
                                // There is then no gap at all, and the layout passes straight from
                                // this symbol to the next.
                                if (len >= 0)
                                {
                                    // Noise tables are keyed to the absolute 512-sample frame
                                    // index. The frame centred at sample p uses Noises[(p / 512) %
                                    // NoiseCount], because the index is advanced before first use.
                                    // A re-render, or a neighbouring syllable covering the same
                                    // frame position, picks the same table.
                                    int noiseP = (VoicelessStart / 512) % VSMath.NoiseCount;
                                    // These 512 zeros seed the overlap-add buffer. Each frame adds
                                    // its first half onto the last 512 samples already in the
                                    // buffer and appends its second half. After a frame centred at
                                    // p, countVoiceless == p - VoicelessStart and Voiceless.Count
                                    // == countVoiceless + 512, so Voiceless[k] belongs to sample
                                    // VoicelessStart + k. Example: VoicelessStart 1024; the first
                                    // frame at p 1536 fills Voiceless[0..1024).
                                    for (int i = 0; i < 512; i++)
                                        Voiceless.Add(0);
                                    // posVoiceless sits one hop before the first frame centre,
                                    // because each loop adds 512 before using it. countVoiceless
                                    // is the overlap-add write cursor into Voiceless.
                                    int countVoiceless = 0, posVoiceless = VoicelessStart;
                                    // countsp is the first sample of the note body. For a chain
                                    // head it is the note start, because Start was moved earlier
                                    // over the lead-in drawn from headPoints.
                                    int countsp = Start;
                                    if (lastSyllable == null)
                                    {
                                        // For a head, the lead-in frames use headPoints, which run
                                        // from CP to PP of the current symbol.
                                        countsp = track.project.Pos2Index(points[0].x);
                                        // Lead-in frames are centred at VoicelessStart + 512k for
                                        // k from 1. They stop before the first centre at or past
                                        // the note start.
                                        do
                                        {
                                            posVoiceless += 512;
                                            // A lead-in that ends within one hop of VoicelessStart
                                            // renders no noise frames at all.
                                            if (posVoiceless >= countsp)
                                                break;
                                            // posX is a fractional project position; every curve
                                            // indexed by it is read at its truncated value.
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            // Control curves GEN, GWL, STR and BRI are indexed by
                                            // integer project position, not by sample.
                                            byte gen = track.GEN[(int)posX];
                                            // time is a fractional frame of this symbol, rising
                                            // from CP toward PP over the lead-in.
                                            float time = VSMath.GetValue(headPoints, posX);
                                            if (++noiseP == VSMath.NoiseCount) noiseP = 0;
                                            // A fresh 1024-bin spectrum is built for each frame.
                                            // Bins 1 to 511 and their mirrors are set in the loops
                                            // below, and bins 0 and 512 on their own.
                                            Complex[] spectrum = new Complex[1024];
                                            int tm = (int)time;
                                            // tm and ti split the fractional frame. tm + 1 is read
                                            // as well, so time must stay at least one frame below
                                            // the last entry of ZEnd and Peaks.
                                            float ti = time - tm;
                                            float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[tm], symbolIndex.VSDX.ZEnd[tm + 1], ti);
                                            // q blends toward GWL as ZE rises. ZE 0 gives 255, and
                                            // ZE at or above 16000 gives exactly GWL. Example: ZE
                                            // 8000 with GWL 55 gives 255 - 0.5 * 200 = 155.
                                            byte q = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            // Bin 0 takes the raw noise value with no envelope.
                                            // Bins below Q[q].Length are also weighted by
                                            // Q[q][i-1].
                                            spectrum[0] = VSMath.Noises[noiseP][0];
                                            for (int i = 1; i < VSMath.Q[q].Length; i++)
                                            {
                                                // GEN turns output bin i into a fractional source
                                                // bin under the track's gen value, so the envelope
                                                // is read at a shifted position rather than at bin i
                                                // itself.
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                // The envelope is read bilinearly: first across
                                                // source bins h and h + 1 by d, then across frames
                                                // tm and tm + 1 by ti.
                                                float v = VSMath.Q[q][i - 1] * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[tm][h], symbolIndex.VSDX.Peaks[tm][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[tm + 1][h], symbolIndex.VSDX.Peaks[tm + 1][h + 1], d), ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                // Bin i and its mirror 1024-i get the same gain, so
                                                // both halves of the spectrum carry the same
                                                // envelope.
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            // The remaining bins up to 511 get the same envelope
                                            // without the Q weight. A Q[q] of length 1 makes this
                                            // loop cover every bin from 1.
                                            for (int i = VSMath.Q[q].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[tm][h], symbolIndex.VSDX.Peaks[tm][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[tm + 1][h], symbolIndex.VSDX.Peaks[tm + 1][h + 1], d), ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            // Bin 512 has no mirror and is filled once from the
                                            // last Peaks column, so each Peaks row needs at least
                                            // 513 entries.
                                            spectrum[512] = VSMath.Noises[noiseP][512] * VSMath.LineLerp(symbolIndex.VSDX.Peaks[tm][512], symbolIndex.VSDX.Peaks[tm + 1][512], ti);
                                            // IFFT returns the 1024 time samples of this frame,
                                            // and the overlap-add below uses all of them.
                                            List<float> voiceless = VSMath.IFFT(spectrum);
                                            // Overlap-add with a 1024-sample window and a
                                            // 512-sample hop. Only the first half is summed into
                                            // existing data; the second half is appended for the
                                            // next frame to add onto. Changing the hop or window
                                            // length breaks the Count/countVoiceless invariant
                                            // that the tail loop relies on.
                                            for (int i = 0; i < 512; i++)
                                                Voiceless[countVoiceless++] += voiceless[i] * VSMath.Blackman2CosWin[i];
                                            for (int i = 512; i < 1024; i++)
                                                Voiceless.Add(voiceless[i] * VSMath.Blackman2CosWin[i]);
                                            // Polled once per frame and once per sample. Returning
                                            // here leaves isRendered false, so the next call
                                            // starts again from cleared buffers.
                                            if (track.Runable != 0) return false;
                                        }
                                        while (true);
                                        // The head loop breaks only after stepping to a position
                                        // it did not render. savedPos is the last rendered frame,
                                        // so the body loop's own += 512 resumes at that unrendered
                                        // position with no frame skipped or repeated. posVoiceless
                                        // is reused as a per-sample cursor just below, which is
                                        // why it must be saved.
                                        int savedPos = posVoiceless - 512;
                                        // posVoiceless now walks single samples, not frames.
                                        // Voiced was emptied above, so its first entry belongs to
                                        // sample Start.
                                        posVoiceless = Start;
                                        // The voiced head runs per sample from Start, the lead-in
                                        // start set by ReCUR, to countsp, the note start.
                                        // Voiced[k] therefore belongs to sample Start + k, and the
                                        // body loop continues appending from countsp.
                                        for (; posVoiceless < countsp; posVoiceless++)
                                        {
                                            // averageF is the target frequency at this sample; it
                                            // sets both the harmonic cutoff and the phase advance.
                                            float averageF = track.frequency[posVoiceless];
                                            // pfpc is the pitch-percent difference between this
                                            // sample and the recorded pitch; it feeds Balance for
                                            // every harmonic.
                                            int pitch = Theory.GetPitchPercent(averageF);
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            // STR, BRI and GEN are read at the truncated project
                                            // position, so every sample inside one position shares
                                            // the same three values.
                                            byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                            // The lead-in's voiced part reads the same headPoints
                                            // curve as its noise, but once per sample rather than
                                            // once per frame.
                                            float time = VSMath.GetValue(headPoints, posX);
                                            int index = (int)time;
                                            float portion = time - index;
                                            // pf is this symbol's recorded reference frequency,
                                            // compared with averageF through CR below.
                                            float pf = symbolIndex.VSDX.pf;
                                            int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                            // zEnd is this symbol's cutoff value at the current
                                            // fractional frame.
                                            float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                            // start is 0 on every pass; it fills slot 0 and is the
                                            // value that a silent sample adds.
                                            float start = 0;
                                            // cutTail is a harmonic count, because it divides a
                                            // value derived from the voice-bank ZEnd by the
                                            // sample's frequency. Example: cutTail 10.3 gives
                                            // harmonics 1 to 9 at full weight and harmonic 10
                                            // weighted by 0.3. The count is capped at 128.
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            // Pitches whose CR ratio to the recorded pitch pf is
                                            // at least 1 keep the full count. Below 1, the count
                                            // is scaled by CR and every harmonic also gets Drop.
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                // Example: cutTail 200.5 truncates to 200 and is
                                                // then capped at 128.
                                                count = Math.Min((int)cutTail, 128);
                                                // This silent sample uses continue, which skips the
                                                // phase advance at the bottom of the loop, so the
                                                // phase is advanced here first. Without it, every
                                                // later harmonic would shift in phase relative to
                                                // the neighbouring syllables.
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                // height[k] is the fractional source bin for
                                                // harmonic k, computed from gen and averageF; slots
                                                // 1 to count are read below.
                                                height = VSMath.GEN(gen, averageF, count);
                                                // One slot per harmonic plus slot 0, which holds
                                                // start (0) as a zero constant term. The loop below
                                                // fills 1..count-1 and the statement after it fills
                                                // slot count, so height must have at least count + 1
                                                // entries.
                                                result = new float[count + 1];
                                                result[0] = start;
                                                // i is declared outside the loop so that the
                                                // statement after it can use its final value, which
                                                // is count.
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    // bin and fraction split harmonic i's source bin;
                                                    // bin + 1 must exist in each Peaks row.
                                                    float fraction = dt - bin;
                                                    // Bilinear read of the recorded spectrum. It
                                                    // interpolates between bins bin and bin+1 by fraction,
                                                    // and between frames index and index+1 by portion.
                                                    // index + 1 must stay inside Peaks and bin + 1
                                                    // inside a row.
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin],
                                                        symbolIndex.VSDX.Peaks[index][bin + 1], fraction),
                                                        VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin],
                                                        symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                // After the loop i equals count, so this reads
                                                // height[count], the source bin of the last, partial
                                                // harmonic.
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                // The last harmonic gets only the fractional part of
                                                // cutTail, so the harmonic count fades in smoothly
                                                // as pitch or cutoff changes instead of jumping by
                                                // one harmonic.
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t),
                                                    VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion)
                                                    * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            else
                                            {
                                                // Example: cutTail 40 with CR 0.5 keeps 20
                                                // harmonics.
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    // The only difference from the branch above is the
                                                    // Drop(i, CR) factor applied to each harmonic.
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin],
                                                            symbolIndex.VSDX.Peaks[index][bin + 1], fraction),
                                                        VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin],
                                                            symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion)
                                                        * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                // The partial last harmonic gets Drop as well, so it
                                                // is weighted the same way as the full ones.
                                                result[i] = (cutTail - (int)cutTail)
                                                    * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos],
                                                            symbolIndex.VSDX.Peaks[index][pos + 1], t),
                                                        VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos],
                                                            symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion)
                                                    * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            // 128 is the neutral value for BRI and STR, so the
                                            // call is skipped there.
                                            if (bri != 128)
                                            {
                                                // BRI is called for its effect on result in place,
                                                // before the harmonics are summed.
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                // The loop stops below count, so the partial
                                                // harmonic in slot count is left without the STR
                                                // factor.
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }

                                            // All harmonics are summed into one output sample.
                                            Voiced.Add(VSMath.Sum(result));
                                            // The phase advances by one sample's frequency after
                                            // the sample is produced, matching GetPhase.
                                            phase += averageF;
                                            if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                            if (track.Runable != 0) return false;
                                        }
                                        posVoiceless = savedPos;
                                    }

                                    // For a head this continues from savedPos; otherwise from
                                    // VoicelessStart. It stops before any frame centred at or
                                    // after End, and the buffer still extends 512 samples past the
                                    // last frame.
                                    do
                                    {
                                        posVoiceless += 512;
                                        // A body that ends within one hop of the first body frame
                                        // position renders no body frames; the buffer then holds
                                        // only the lead-in frames or the 512 seed zeros.
                                        if (posVoiceless >= End)
                                            break;
                                        // As in the lead-in loop, posX is fractional and the
                                        // curves are read at its truncated value.
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        // Body frames read points, whose values run from PP
                                        // through the handover, so time decides below whether the
                                        // frame belongs to this symbol, the gap or the next
                                        // symbol.
                                        float time = VSMath.GetValue(points, posX);
                                        if (++noiseP == VSMath.NoiseCount) noiseP = 0;
                                        List<float> voiceless;
                                        int j;
                                        // Three regions along the curve: the current symbol before
                                        // posz, silence up to st2, and the next symbol from st2,
                                        // mapped by the offset below.
                                        if (time < posz)
                                        {
                                            Complex[] spectrum = new Complex[1024];
                                            int Tm = (int)time;
                                            float Ti = time - Tm;
                                            float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[Tm], symbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                            // q2 blends toward GWL by this symbol's cutoff,
                                            // exactly as q does in the lead-in loop.
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[noiseP][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[Tm][h], symbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[Tm + 1][h], symbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[Tm][h], symbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[Tm + 1][h], symbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            // Bin 512 takes the last Peaks column without any Q
                                            // weight, as in the lead-in loop.
                                            spectrum[512] = VSMath.Noises[noiseP][512] * VSMath.LineLerp(symbolIndex.VSDX.Peaks[Tm][512], symbolIndex.VSDX.Peaks[Tm + 1][512], Ti);
                                            voiceless = VSMath.IFFT(spectrum);
                                        }
                                        else if (time < st2)
                                        {
                                            // The silent frame is still windowed into the buffer
                                            // so Count and countVoiceless keep their alignment.
                                            voiceless = new List<float>();
                                            // Example: a gap frame adds 512 zeros onto existing
                                            // samples and appends 512 zeros, so Count grows by
                                            // 512, just as it does for a sounding frame.
                                            for (int i = 0; i < 1024; i++)
                                                voiceless.Add(0);
                                        }
                                        else
                                        {
                                            Complex[] spectrum = new Complex[1024];
                                            // This maps curve time past posz into the next
                                            // symbol's frames. With st 1 it reduces to time - posz
                                            // + next Overlap, so at posz the next symbol reads its
                                            // Overlap frame and at the curve end, EP + nextPP -
                                            // nextOverlap, it reads its PP. When ll equals Overlap
                                            // - CP, time st2 maps to the next CP. Example: Overlap
                                            // 1, CP 2, posz 8, st2 9 maps to frame 2.
                                            float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            int Tm = (int)_time;
                                            float Ti = _time - Tm;
                                            // Tm + 1 must stay inside the next symbol's ZEnd and
                                            // Peaks.
                                            float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[noiseP][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(
                                                    VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[noiseP][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][512], nextSymbolIndex.VSDX.Peaks[Tm + 1][512], Ti);
                                            voiceless = VSMath.IFFT(spectrum);
                                        }
                                        // The same overlap-add as in the head loop.
                                        for (j = 0; j < 512; j++)
                                            Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                        // j carries on from 512 here, so one counter spans both
                                        // halves of the window.
                                        for (; j < 1024; j++)
                                            Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while(true);
                                    // The body continues at the sample after the head, or at Start
                                    // when there is no head, so Voiced stays one contiguous run.
                                    posVoiceless = countsp;
                                    // For a non-head, countsp equals Start, so this loop adds End
                                    // - Start samples and Voiced[k] is sample Start + k.
                                    for (; posVoiceless < End; posVoiceless++)
                                    {
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        // time is evaluated per sample here, whereas the noise
                                        // loop used one value per 512-sample frame.
                                        float time = VSMath.GetValue(points, posX);
                                        if (time < posz)
                                        {
                                            int index = (int)time;
                                            float portion = time - index;
                                            float pf = symbolIndex.VSDX.pf;
                                            int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                            float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            // The cutoff comes from this symbol's ZEnd, passed
                                            // through GEN as in the lead-in loop.
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }

                                            // Every path through this loop adds exactly one
                                            // sample, including the count < 1 paths, so Voiced
                                            // stays aligned with the sample index.
                                            Voiced.Add(VSMath.Sum(result));
                                        }
                                        else if (time < st2)
                                        {
                                            // Silence in the gap. The phase still advances at the
                                            // bottom of the loop, so harmonics resume in phase
                                            // after the gap.
                                            Voiced.Add(0);
                                        }
                                        else
                                        {
                                            // This mapping matches the noise loop's, evaluated per
                                            // sample, so the voiced and noise parts move on to the
                                            // same next-symbol frames.
                                            float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            int index = (int)_time;
                                            float portion = _time - index;
                                            // After posz the reference pitch and its percent come
                                            // from the next symbol.
                                            float pf = nextSymbolIndex.VSDX.pf;
                                            int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                            float zEnd = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            // The harmonic cutoff also follows the next symbol's
                                            // ZEnd in this region.
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }
                                            Voiced.Add(VSMath.Sum(result));
                                        }
                                        // This shared advance covers the current, gap and next
                                        // branches; count < 1 paths advance separately before
                                        // their continue.
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                    // The tail past End is rendered only by the last syllable in
                                    // the chain, from the next symbol and tailPoints.
                                    if (nextSyllable == null)
                                    {

                                        // The position of the last frame is recovered from the
                                        // buffer length, using Count == posVoiceless -
                                        // VoicelessStart + 512.
                                        posVoiceless = VoicelessStart + Voiceless.Count - 512;
                                        // tst is the tail end in samples, taken from the last
                                        // tailPoints x.
                                        int tst = track.project.Pos2Index(tailPoints[tailPoints.Count - 1].x);
                                        // Frame positions step by 512 from a 512-aligned start,
                                        // and the loop below stops on exact equality, so the tail
                                        // end is rounded up to a multiple of 512.
                                        int tst2 = Mathf.CeilToInt(tst / 512f) * 512;
                                        // The first tail frame is the next 512-sample step after
                                        // the last body frame, so the noise continues across End
                                        // without a gap.
                                        do
                                        {
                                            posVoiceless += 512;
                                            // This stops once the frame grid reaches the rounded
                                            // tail end.
                                            if (posVoiceless == tst2)
                                                break;
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte gen = track.GEN[(int)posX];
                                            // The tail curve runs through the next symbol's PP, SP
                                            // and EP, so every tail frame reads the next symbol
                                            // only.
                                            float time = VSMath.GetValue(tailPoints, posX);
                                            if (++noiseP == VSMath.NoiseCount) noiseP = 0;
                                            List<float> voiceless;
                                            Complex[] spectrum = new Complex[1024];
                                            int Tm = (int)time;
                                            float Ti = time - Tm;
                                            // ZE and the envelope come from the next symbol; the
                                            // current symbol's data is not used past End.
                                            float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[noiseP][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[noiseP][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[noiseP][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[noiseP][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][512], nextSymbolIndex.VSDX.Peaks[Tm + 1][512], Ti);
                                            voiceless = VSMath.IFFT(spectrum);
                                            int j = 0;
                                            for (; j < 512; j++)
                                                Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                            for (; j < 1024; j++)
                                                Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                            if (track.Runable != 0) return false;
                                        }
                                        while (true);
                                        // Voiced continues from End to the tail end, so Voiced
                                        // stays contiguous from Start.
                                        posVoiceless = End;
                                        // The tail's voiced samples run from End up to tst, so the
                                        // last syllable's Voiced ends at tst rather than at End.
                                        for (; posVoiceless < tst; posVoiceless++)
                                        {
                                            float averageF = track.frequency[posVoiceless];
                                            int pitch = Theory.GetPitchPercent(averageF);
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                            float time = VSMath.GetValue(tailPoints, posX);
                                            int index = (int)time;
                                            float portion = time - index;
                                            // pf and pfpc come from the next symbol throughout the
                                            // tail.
                                            float pf = nextSymbolIndex.VSDX.pf;
                                            int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                            float zEnd = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            // As in the body, cutTail is the harmonic count
                                            // implied by the cutoff at this sample's frequency.
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }
                                            Voiced.Add(VSMath.Sum(result));
                                            // The phase keeps advancing through the tail, one step
                                            // per sample, like the body.
                                            phase += averageF;
                                            if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                            if (track.Runable != 0) return false;
                                        }
                                    }
                                }
                                else
                                {
                                    // noiseP * 512 equals VoicelessStart, because VoicelessStart
                                    // is always Start floored to a multiple of 512. vrsp is the
                                    // same wrapped table index as in the first family.
                                    int noiseP = (VoicelessStart / 512);
                                    // Unlike the first family, noiseP keeps the unwrapped frame
                                    // number and vrsp carries the wrapped table index, so each
                                    // frame still picks the same table.
                                    int vrsp = noiseP % VSMath.NoiseCount;
                                    for (int i = 0; i < 512; i++)
                                        Voiceless.Add(0);
                                    // Example: VoicelessStart 1024 gives noiseP 2 and a cursor at
                                    // 1024, one hop before the first frame at 1536.
                                    int countVoiceless = 0, posVoiceless = noiseP * 512;
                                    // countsp is the note start for a head and Start otherwise, as
                                    // in the first family.
                                    int countsp = Start;
                                    if (lastSyllable == null)
                                    {
                                        countsp = track.project.Pos2Index(points[0].x);
                                        // The crossfade family's lead-in frames match the first
                                        // family's; the crossfade affects only the body.
                                        do
                                        {
                                            posVoiceless += 512;
                                            if (posVoiceless >= countsp)
                                                break;
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte gen = track.GEN[(int)posX];
                                            float time = VSMath.GetValue(headPoints, posX);
                                            // vrsp advances before use, so in the example above
                                            // the first frame at 1536 uses table (2 + 1) %
                                            // NoiseCount.
                                            if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                            Complex[] spectrum = new Complex[1024];
                                            // _time and _portion play the roles of tm and ti in
                                            // the first family.
                                            int _time = (int)time;
                                            float _portion = time - _time;
                                            float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                            byte q = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[vrsp][0];
                                            for (int i = 1; i < VSMath.Q[q].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q][i - 1] * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h], symbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h], symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h], symbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h], symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][512], symbolIndex.VSDX.Peaks[_time + 1][512], _portion);
                                            List<float> voiceless = VSMath.IFFT(spectrum);
                                            for (int i = 0; i < 512; i++)
                                                Voiceless[countVoiceless++] += voiceless[i] * VSMath.Blackman2CosWin[i];
                                            for (int i = 512; i < 1024; i++)
                                                Voiceless.Add(voiceless[i] * VSMath.Blackman2CosWin[i]);
                                            if (track.Runable != 0) return false;
                                        }
                                        while (true);
                                        // Same restore of the last rendered frame as in the first
                                        // family.
                                        int savedPos = posVoiceless - 512;
                                        // The head's Voiced again starts at the lead-in start, so
                                        // the phase from GetPhase lines up with its first sample.
                                        posVoiceless = Start;
                                        for (; posVoiceless < countsp; posVoiceless++)
                                        {
                                            float averageF = track.frequency[posVoiceless];
                                            int pitch = Theory.GetPitchPercent(averageF);
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                            float time = VSMath.GetValue(headPoints, posX);
                                            int index = (int)time;
                                            float portion = time - index;
                                            float pf = symbolIndex.VSDX.pf;
                                            int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                            // The interpolated cutoff is named ZE here instead of
                                            // zEnd; the computation is the same as in the first
                                            // family.
                                            float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            float cutTail = VSMath.GEN(gen, ZE * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {

                                                // Example: cutTail 0.7 truncates to 0 and takes the
                                                // silent path below.
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }
                                            Voiced.Add(VSMath.Sum(result));
                                            phase += averageF;
                                            if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                            if (track.Runable != 0) return false;
                                        }
                                        // Restoring the frame cursor lets the body frames carry on
                                        // right after the last lead-in frame.
                                        posVoiceless = savedPos;
                                    }

                                    // The body frames continue from the head or from
                                    // VoicelessStart.
                                    do
                                    {
                                        posVoiceless += 512;
                                        if (posVoiceless >= End)
                                            break;
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        // The body curve decides per frame between this symbol,
                                        // the blend and the next symbol.
                                        float time = VSMath.GetValue(points, posX);
                                        if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                        List<float> voiceless;
                                        int j;
                                        // In the crossfade families the order changes: the current
                                        // symbol runs up to st2, both are blended up to posz, and
                                        // the next runs after that.
                                        if (time < st2)
                                        {
                                            // Frames before st2 read only this symbol, with the
                                            // Q-weighted Peaks envelope.
                                            Complex[] spectrum = new Complex[1024];
                                            int _time = (int)time;
                                            float _portion = time - _time;
                                            float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                            // q2 depends only on this symbol's cutoff in this
                                            // region.
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[vrsp][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h], symbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h], symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h], symbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h], symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][512], symbolIndex.VSDX.Peaks[_time + 1][512], _portion);
                                            voiceless = VSMath.IFFT(spectrum);
                                        }
                                        else if (time < posz)
                                        {
                                            // portion runs from 0 at st2 to 1 at posz and weights
                                            // the next symbol. Example: st2 8, posz 10, time 9
                                            // gives 0.5. With st 1, next CP 1 and Overlap 3, the
                                            // next symbol starts this blend at frame 3 - 2 = 1,
                                            // its CP.
                                            float portion = (time - st2) / (posz - st2);
                                            // The blended spectrum reads each symbol at its own
                                            // fractional frame and mixes the two results by
                                            // portion.
                                            Complex[] spectrum = new Complex[1024];
                                            int _time = (int)time;
                                            // _time reads this symbol at the raw curve value,
                                            // while nextTime reads the next symbol at the mapped
                                            // value; both advance together as time rises.
                                            float _portion = time - _time;
                                            // This is the same mapping as the region after posz,
                                            // evaluated before posz. It can be below the next
                                            // Overlap, down to the next CP, so the next symbol's
                                            // frames before its Overlap are used only inside the
                                            // crossfade.
                                            float nextTime = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            int nextindex = (int)nextTime;
                                            // nextindex + 1 must exist in the next symbol's ZEnd
                                            // and Peaks.
                                            float nextPortion = nextTime - nextindex;
                                            // The ZEnd value is blended by the same portion as the
                                            // spectra, so q and the harmonic count move smoothly
                                            // through the crossfade.
                                            float ZE = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion),
                                                VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[nextindex], nextSymbolIndex.VSDX.ZEnd[nextindex + 1], nextPortion), portion);
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            // Bin 0 is unblended noise, as in every other frame.
                                            spectrum[0] = VSMath.Noises[vrsp][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                // Two bilinear reads, one per symbol, blended by
                                                // portion.
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(
                                                    VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h],
                                                        symbolIndex.VSDX.Peaks[_time][h + 1], d),
                                                        VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h],
                                                        symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion),
                                                    VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][h],
                                                        nextSymbolIndex.VSDX.Peaks[nextindex][h + 1], d),
                                                        VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][h],
                                                        nextSymbolIndex.VSDX.Peaks[nextindex + 1][h + 1], d), nextPortion), portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            // The upper bins mix the two envelopes in the same
                                            // way, without the Q weight.
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][h],
                                                    symbolIndex.VSDX.Peaks[_time][h + 1], d),
                                                    VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time + 1][h],
                                                        symbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion),
                                                    VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][h],
                                                        nextSymbolIndex.VSDX.Peaks[nextindex][h + 1], d),
                                                        VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][h],
                                                            nextSymbolIndex.VSDX.Peaks[nextindex + 1][h + 1], d), nextPortion), portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            // The Nyquist bin is blended the same way.
                                            spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(
                                                VSMath.LineLerp(symbolIndex.VSDX.Peaks[_time][512], symbolIndex.VSDX.Peaks[_time + 1][512], _portion),
                                                VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][512], nextSymbolIndex.VSDX.Peaks[nextindex + 1][512], nextPortion), portion
                                                );
                                            voiceless = VSMath.IFFT(spectrum);
                                        }
                                        else
                                        {
                                            // From posz on, only the next symbol shapes the noise.
                                            Complex[] spectrum = new Complex[1024];
                                            float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            int Tm = (int)_time;
                                            float Ti = _time - Tm;
                                            float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[vrsp][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][h], nextSymbolIndex.VSDX.Peaks[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm + 1][h], nextSymbolIndex.VSDX.Peaks[Tm + 1][h + 1], d), Ti);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[Tm][512], nextSymbolIndex.VSDX.Peaks[Tm + 1][512], Ti);
                                            voiceless = VSMath.IFFT(spectrum);
                                        }
                                        // The same overlap-add as the other families.
                                        for (j = 0; j < 512; j++)
                                            Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                        for (; j < 1024; j++)
                                            Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while(true);
                                    // Voiced resumes at countsp, right after the lead-in samples.
                                    posVoiceless = countsp;
                                    for (; posVoiceless < End; posVoiceless++)
                                    {
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        // The voiced body uses the same three regions as the noise
                                        // frames, but tests them once per sample.
                                        float time = VSMath.GetValue(points, posX);
                                        // The current symbol is read alone up to st2, where the
                                        // crossfade starts.
                                        if (time < st2)
                                        {
                                            int index = (int)time;
                                            float portion = time - index;
                                            float pf = symbolIndex.VSDX.pf;
                                            int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                            float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            // This region reads this symbol alone, exactly as the
                                            // gap family does before posz.
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                    
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }

                                            Voiced.Add(VSMath.Sum(result));
                                        }
                                        else if (time < posz)
                                        {
                                            // This is the same portion as in the noise crossfade,
                                            // so voiced and voiceless parts change over in step.
                                            float portion = (time - st2) / (posz - st2);
                                            // During the blend this symbol is read at the raw
                                            // curve value, split into index and rt.
                                            int index = (int)time;
                                            float rt = time - index;
                                            // The next symbol's frame is mapped exactly as it is
                                            // after posz, so the blend ends on the same frame that
                                            // the next region starts from.
                                            float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            int nextindex = (int)_time;
                                            float nextPortion = _time - nextindex;
                                            // The reference pitch and its percent are blended
                                            // between the symbols; pfpc is truncated to int after
                                            // blending.
                                            float pf = VSMath.LineLerp(symbolIndex.VSDX.pf, nextSymbolIndex.VSDX.pf, portion);
                                            int pfpc = pitch - (int)VSMath.LineLerp(symbolIndex.VSDX.pfpc, nextSymbolIndex.VSDX.pfpc, portion);
                                            // The cutoff blends both symbols' ZEnd values by
                                            // portion.
                                            float ZE = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index],
                                                symbolIndex.VSDX.ZEnd[index + 1], rt), VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[nextindex],
                                                    nextSymbolIndex.VSDX.ZEnd[nextindex + 1], nextPortion), portion);

                                            float start = 0;
                                            // cutTail follows the blended cutoff, so the harmonic
                                            // count moves gradually from one symbol's count to the
                                            // other's.
                                            float cutTail = VSMath.GEN(gen, ZE * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            // CR compares the sample frequency with the blended
                                            // pf, so which branch applies can change partway
                                            // through the crossfade.
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    // Each harmonic's amplitude is two bilinear Peaks
                                                    // reads, one per symbol, mixed by portion. Only the
                                                    // amplitude is blended; the phase is shared.
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][bin], nextSymbolIndex.VSDX.Peaks[nextindex][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin], nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin + 1], fraction), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][pos], nextSymbolIndex.VSDX.Peaks[nextindex][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos], nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos + 1], t), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    // The Drop factor uses the blended pf too, through
                                                    // CR.
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][bin], nextSymbolIndex.VSDX.Peaks[nextindex][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin], nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin + 1], fraction), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][pos], nextSymbolIndex.VSDX.Peaks[nextindex][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos], nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos + 1], t), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }

                                            // The blended sample is a single harmonic sum, not the
                                            // sum of two separately rendered voices.
                                            Voiced.Add(VSMath.Sum(result));

                                        }
                                        else
                                        {
                                            // After posz only the next symbol sounds.
                                            float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                            // index and portion here refer to the next symbol's
                                            // frame, not to the crossfade portion.
                                            int index = (int)_time;
                                            float portion = _time - index;
                                            float pf = nextSymbolIndex.VSDX.pf;
                                            int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                            // zEnd2 is the next symbol's cutoff at the mapped
                                            // frame.
                                            float zEnd2 = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            float cutTail = VSMath.GEN(gen, zEnd2 * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }
                                            Voiced.Add(VSMath.Sum(result));
                                        }
                                        // The phase advances once per sample for all three
                                        // regions.
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                    // Tail for the chain's last syllable, as in the first family.
                                    if (nextSyllable == null)
                                    {

                                        // Last frame position recovered from the buffer length.
                                        posVoiceless = VoicelessStart + Voiceless.Count - 512;
                                        // As in the first family, the tail end comes from the last
                                        // tailPoints x and is rounded up for the frame grid.
                                        int tst = track.project.Pos2Index(tailPoints[tailPoints.Count - 1].x);
                                        int tst2 = Mathf.CeilToInt(tst / 512f) * 512;
                                        do
                                        {
                                            posVoiceless += 512;
                                            if (posVoiceless == tst2)
                                                break;
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte gen = track.GEN[(int)posX];
                                            float time = VSMath.GetValue(tailPoints, posX);
                                            // vrsp carries on from the last body frame, so the
                                            // noise tables continue in sequence into the tail.
                                            if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                            List<float> voiceless;
                                            Complex[] spectrum = new Complex[1024];
                                            int _time = (int)time;
                                            float _portion = time - _time;
                                            float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[_time], nextSymbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                            byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                            spectrum[0] = VSMath.Noises[vrsp][0];
                                            for (int i = 1; i < VSMath.Q[q2].Length; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.Q[q2][i - 1] * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[_time][h], nextSymbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[_time + 1][h], nextSymbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            for (int i = VSMath.Q[q2].Length; i < 512; i++)
                                            {
                                                float height = VSMath.GEN(gen, i);
                                                int h = (int)height;
                                                float d = height - h;
                                                float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[_time][h], nextSymbolIndex.VSDX.Peaks[_time][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[_time + 1][h], nextSymbolIndex.VSDX.Peaks[_time + 1][h + 1], d), _portion);
                                                spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                                spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                            }
                                            spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[_time][512], nextSymbolIndex.VSDX.Peaks[_time + 1][512], _portion);
                                            voiceless = VSMath.IFFT(spectrum);
                                            int j = 0;
                                            for (; j < 512; j++)
                                                Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                            for (; j < 1024; j++)
                                                Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                            if (track.Runable != 0) return false;
                                        }
                                        while (true);
                                        // The tail's voiced samples follow End directly.
                                        posVoiceless = End;
                                        for (; posVoiceless < tst; posVoiceless++)
                                        {
                                            float averageF = track.frequency[posVoiceless];
                                            int pitch = Theory.GetPitchPercent(averageF);
                                            float posX = (float)track.project.Index2Pos(posVoiceless);
                                            byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                            float time = VSMath.GetValue(tailPoints, posX);
                                            int index = (int)time;
                                            float portion = time - index;
                                            // Only the next symbol's reference pitch is used in
                                            // the tail.
                                            float pf = nextSymbolIndex.VSDX.pf;
                                            int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                            float zEnd = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                            float start = 0;
                                            float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                            float[] result, height;
                                            int count;
                                            if (VSMath.CR(averageF / pf) >= 1)
                                            {
                                                count = Math.Min((int)cutTail, 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            else
                                            {
                                                count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                                if (count < 1)
                                                {
                                                    Voiced.Add(start);
                                                    phase += averageF;
                                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                    if (track.Runable != 0) return false;
                                                    continue;
                                                }
                                                height = VSMath.GEN(gen, averageF, count);
                                                result = new float[count + 1];
                                                result[0] = start;
                                                int i = 1;
                                                for (; i < count; i++)
                                                {
                                                    float dt = height[i];
                                                    int bin = (int)dt;
                                                    float fraction = dt - bin;
                                                    result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                                }
                                                float rs = height[i];
                                                int pos = (int)rs;
                                                float t = rs - pos;
                                                result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }

                                            if (bri != 128)
                                            {
                                                VSMath.BRI(bri, averageF, result);
                                            }
                                            if (str != 128)
                                            {
                                                for (int i = 1; i < count; i++)
                                                    result[i] *= VSMath.STR(str, i);
                                            }
                                            Voiced.Add(VSMath.Sum(result));
                                            phase += averageF;
                                            if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                            if (track.Runable != 0) return false;
                                        }
                                    }
                                }
                            }
                            else if (len >= 0)
                            {
                                // Valleys gap family: the same layout as the first family, with
                                // Valleys shaping the noise.
                                int noiseP = (VoicelessStart / 512);
                                // The Valleys families use the same pair of unwrapped noiseP and
                                // wrapped vrsp as the Peaks crossfade family.
                                int vrsp = noiseP % VSMath.NoiseCount;
                                for (int i = 0; i < 512; i++)
                                    Voiceless.Add(0);
                                // The cursor starts at VoicelessStart, the same value as noiseP *
                                // 512.
                                int countVoiceless = 0, posVoiceless = VoicelessStart;
                                int countsp = Start;
                                if (lastSyllable == null)
                                {
                                    // A head's body starts at the note start; its lead-in runs
                                    // from Start up to there.
                                    countsp = track.project.Pos2Index(points[0].x);
                                    do
                                    {
                                        posVoiceless += 512;
                                        if (posVoiceless >= countsp)
                                            break;
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(headPoints, posX);
                                        if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                        Complex[] spectrum = new Complex[1024];
                                        int index = (int)time;
                                        float portion = time - index;
                                        float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        byte q = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        // Bin 0 stays raw noise in the Valleys families too.
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        // All bins 1 to 511 use Valleys with no Q weighting.
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // Bilinear read of Valleys by bin height and frame,
                                            // like the Peaks reads.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Valleys[index][h], symbolIndex.VSDX.Valleys[index][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Valleys[index + 1][h], symbolIndex.VSDX.Valleys[index + 1][h + 1], d), portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        // Bin 512 comes from the last Valleys column.
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Valleys[index][512], symbolIndex.VSDX.Valleys[index + 1][512], portion);
                                        // The frame's noise is windowed and overlap-added exactly
                                        // as in the Peaks families.
                                        List<float> voiceless = VSMath.IFFT(spectrum);
                                        for (int i = 0; i < 512; i++)
                                            Voiceless[countVoiceless++] += voiceless[i] * VSMath.Blackman2CosWin[i];
                                        for (int i = 512; i < 1024; i++)
                                            Voiceless.Add(voiceless[i] * VSMath.Blackman2CosWin[i]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while (true);
                                    // The same restore as in the Peaks families, so the body
                                    // frames carry on after the last lead-in frame.
                                    int savedPos = posVoiceless - 512;
                                    posVoiceless = Start;
                                    for (; posVoiceless < countsp; posVoiceless++)
                                    {
                                        // The voiced lead-in uses Peaks here as well; Valleys only
                                        // shape the noise.
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(headPoints, posX);
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = symbolIndex.VSDX.pf;
                                        int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;

                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                    posVoiceless = savedPos;
                                }

                                do
                                {
                                    posVoiceless += 512;
                                    if (posVoiceless >= End)
                                        break;
                                    float posX = (float)track.project.Index2Pos(posVoiceless);
                                    byte gen = track.GEN[(int)posX];
                                    // Body frames test the same posz and st2 bounds as the Peaks
                                    // gap family.
                                    float time = VSMath.GetValue(points, posX);
                                    if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                    List<float> voiceless;
                                    int j;
                                    // Current symbol's Valleys before posz, silence in the gap,
                                    // then the next symbol.
                                    if (time < posz)
                                    {
                                        Complex[] spectrum = new Complex[1024];
                                        int _time = (int)time;
                                        float _portion = time - _time;
                                        float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        // Every bin from 1 to 511 takes the Valleys envelope, with
                                        // no Q weight.
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][h], symbolIndex.VSDX.Valleys[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time + 1][h], symbolIndex.VSDX.Valleys[_time + 1][h + 1], d), _portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        // Bin 512 comes from the last Valleys column, so each
                                        // Valleys row needs at least 513 entries.
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][512], symbolIndex.VSDX.Valleys[_time + 1][512], _portion);
                                        voiceless = VSMath.IFFT(spectrum);
                                    }
                                    else if (time < st2)
                                    {
                                        // Zeros keep the buffer aligned through the gap.
                                        voiceless = new List<float>();
                                        // 1024 zeros keep the frame count and the buffer growth
                                        // identical to those of a sounding frame.
                                        for (int i = 0; i < 1024; i++)
                                            voiceless.Add(0);
                                    }
                                    else
                                    {
                                        Complex[] spectrum = new Complex[1024];
                                        // The next symbol's frame is mapped as in the Peaks gap
                                        // family.
                                        float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int Tm = (int)_time;
                                        float Ti = _time - Tm;
                                        float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // The next symbol's Valleys shape the noise from st2
                                            // on.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm][h], nextSymbolIndex.VSDX.Valleys[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm + 1][h], nextSymbolIndex.VSDX.Valleys[Tm + 1][h + 1], d), Ti);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm][512], nextSymbolIndex.VSDX.Valleys[Tm + 1][512], Ti);
                                        voiceless = VSMath.IFFT(spectrum);
                                    }
                                    for (j = 0; j < 512; j++)
                                        Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                    for (; j < 1024; j++)
                                        Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                    if (track.Runable!=0) return false;
                                }
                                while(true);
                                // Voiced carries on from countsp, as in every family.
                                posVoiceless = countsp;
                                for (; posVoiceless < End; posVoiceless++)
                                {
                                    float averageF = track.frequency[posVoiceless];
                                    int pitch = Theory.GetPitchPercent(averageF);
                                    float posX = (float)track.project.Index2Pos(posVoiceless);
                                    byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                    float time = VSMath.GetValue(points, posX);
                                    // The voiced regions match the Peaks gap family: this symbol
                                    // before posz, silence until st2, then the next symbol.
                                    if (time < posz)
                                    {
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = symbolIndex.VSDX.pf;
                                        int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }

                                        Voiced.Add(VSMath.Sum(result));
                                    }
                                    else if (time < st2)
                                    {
                                        // Gap samples add zero; the shared phase advance below
                                        // still runs for them.
                                        Voiced.Add(0);
                                    }
                                    else
                                    {
                                        // The next symbol's mapped frame, computed once per
                                        // sample.
                                        float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int index = (int)_time;
                                        float portion = _time - index;
                                        float pf = nextSymbolIndex.VSDX.pf;
                                        int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                        float zEnd2 = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd2 * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);

                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                    }
                                    // This advance sits after all three regions, so gap samples
                                    // advance the phase as well.
                                    phase += averageF;
                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                    if (track.Runable != 0) return false;
                                }
                                // Tail rendered from the next symbol's Valleys and Peaks.
                                if (nextSyllable == null)
                                {

                                    // The last frame position is recovered from the buffer length,
                                    // as in the Peaks families.
                                    posVoiceless = VoicelessStart + Voiceless.Count - 512;
                                    int tst = track.project.Pos2Index(tailPoints[tailPoints.Count - 1].x);
                                    int tst2 = Mathf.CeilToInt(tst / 512f) * 512;
                                    do
                                    {
                                        posVoiceless += 512;
                                        if (posVoiceless == tst2)
                                            break;
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(tailPoints, posX);
                                        if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                        List<float> voiceless;
                                        Complex[] spectrum = new Complex[1024];
                                        int _time = (int)time;
                                        float _portion = time - _time;
                                        float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[_time], nextSymbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // Tail noise uses the next symbol's Valleys.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time][h], nextSymbolIndex.VSDX.Valleys[_time][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time + 1][h], nextSymbolIndex.VSDX.Valleys[_time + 1][h + 1], d), _portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time][512], nextSymbolIndex.VSDX.Valleys[_time + 1][512], _portion);
                                        voiceless = VSMath.IFFT(spectrum);
                                        int j = 0;
                                        for (; j < 512; j++)
                                            Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                        for (; j < 1024; j++)
                                            Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while (true);
                                    posVoiceless = End;
                                    // The tail's voiced samples use the next symbol's Peaks, from
                                    // End up to tst.
                                    for (; posVoiceless < tst; posVoiceless++)
                                    {
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(tailPoints, posX);
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = nextSymbolIndex.VSDX.pf;
                                        int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));

                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                }
                            }
                            else
                            {
                                // Valleys crossfade family: the noise blends the two symbols'
                                // Valleys between st2 and posz.
                                int noiseP = (VoicelessStart / 512);
                                // noiseP and vrsp start as in the other Valleys family.
                                int vrsp = noiseP % VSMath.NoiseCount;
                                for (int i = 0; i < 512; i++)
                                    Voiceless.Add(0);
                                // Example: VoicelessStart 2048 gives noiseP 4 and a cursor at
                                // 2048.
                                int countVoiceless = 0, posVoiceless = noiseP * 512;
                                int countsp = Start;
                                if (lastSyllable == null)
                                {
                                    // For a head, countsp becomes the note start, so the lead-in
                                    // frames stop there.
                                    countsp = track.project.Pos2Index(points[0].x);
                                    do
                                    {
                                        posVoiceless += 512;
                                        if (posVoiceless >= countsp)
                                            break;
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(headPoints, posX);
                                        if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                        List<float> voiceless;
                                        Complex[] spectrum = new Complex[1024];
                                        int index = (int)time;
                                        float portion = time - index;
                                        float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        byte q = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // Lead-in noise uses this symbol's Valleys.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Valleys[index][h], symbolIndex.VSDX.Valleys[index][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Valleys[index + 1][h], symbolIndex.VSDX.Valleys[index + 1][h + 1], d), portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Valleys[index][512], symbolIndex.VSDX.Valleys[index + 1][512], portion);
                                        voiceless = VSMath.IFFT(spectrum);
                                        for (int i = 0; i < 512; i++)
                                            Voiceless[countVoiceless++] += voiceless[i] * VSMath.Blackman2CosWin[i];
                                        for (int i = 512; i < 1024; i++)
                                            Voiceless.Add(voiceless[i] * VSMath.Blackman2CosWin[i]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while (true);
                                    // The same cursor restore as in the other families.
                                    int savedPos = posVoiceless - 512;
                                    posVoiceless = Start;
                                    for (; posVoiceless < countsp; posVoiceless++)
                                    {
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(headPoints, posX);
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = symbolIndex.VSDX.pf;
                                        int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }

                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                    posVoiceless = savedPos;
                                }

                                do
                                {
                                    posVoiceless += 512;
                                    if (posVoiceless >= End)
                                        break;
                                    float posX = (float)track.project.Index2Pos(posVoiceless);
                                    byte gen = track.GEN[(int)posX];
                                    // Each body frame picks its region from time: this symbol
                                    // before st2, the blend until posz, and the next symbol after
                                    // that.
                                    float time = VSMath.GetValue(points, posX);
                                    if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                    List<float> voiceless;
                                    int j;
                                    if (time < st2)
                                    {
                                        Complex[] spectrum = new Complex[1024];
                                        int _time = (int)time;
                                        float _portion = time - _time;
                                        float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            float v = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][h], symbolIndex.VSDX.Valleys[_time][h + 1], d), VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time + 1][h], symbolIndex.VSDX.Valleys[_time + 1][h + 1], d), _portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][512], symbolIndex.VSDX.Valleys[_time + 1][512], _portion);
                                        voiceless = VSMath.IFFT(spectrum);
                                    }
                                    else if (time < posz)
                                    {
                                        // The same portion used for the voiced crossfade below.
                                        float portion = (time - st2) / (posz - st2);
                                        // The blend reads this symbol at the raw curve value and
                                        // the next one at the mapped value, as in the Peaks
                                        // crossfade family.
                                        Complex[] spectrum = new Complex[1024];
                                        int _time = (int)time;
                                        float _portion = time - _time;
                                        // nextindex + 1 must exist in the next symbol's ZEnd and
                                        // Valleys.
                                        float nextTime = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int nextindex = (int)nextTime;
                                        float nextPortion = nextTime - nextindex;
                                        float ZE = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion), 
                                            VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[nextindex], nextSymbolIndex.VSDX.ZEnd[nextindex + 1], nextPortion), portion);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // Two bilinear Valleys reads blended by portion.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][h], 
                                                symbolIndex.VSDX.Valleys[_time][h + 1], d), 
                                                VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time + 1][h], 
                                                symbolIndex.VSDX.Valleys[_time + 1][h + 1], d), _portion), 
                                                VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[nextindex][h], 
                                                nextSymbolIndex.VSDX.Valleys[nextindex][h + 1], d), 
                                                VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[nextindex + 1][h], 
                                                nextSymbolIndex.VSDX.Valleys[nextindex + 1][h + 1], d), nextPortion), portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        // Bin 512 blends the last Valleys column of both symbols
                                        // by portion.
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(
                                            VSMath.LineLerp(symbolIndex.VSDX.Valleys[_time][512], symbolIndex.VSDX.Valleys[_time + 1][512], _portion), 
                                            VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[nextindex][512], nextSymbolIndex.VSDX.Valleys[nextindex + 1][512], nextPortion), portion
                                            );
                                        voiceless = VSMath.IFFT(spectrum);
                                    }
                                    else
                                    {
                                        Complex[] spectrum = new Complex[1024];
                                        // After posz the noise reads only the next symbol's
                                        // Valleys.
                                        float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int Tm = (int)_time;
                                        float Ti = _time - Tm;
                                        float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm][h], nextSymbolIndex.VSDX.Valleys[Tm][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm + 1][h], nextSymbolIndex.VSDX.Valleys[Tm + 1][h + 1], d), Ti);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[Tm][512], nextSymbolIndex.VSDX.Valleys[Tm + 1][512], Ti);
                                        voiceless = VSMath.IFFT(spectrum);
                                    }
                                    for (j = 0; j < 512; j++)
                                        Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                    for (; j < 1024; j++)
                                        Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                    if (track.Runable != 0) return false;
                                }
                                while (true);
                                // Voiced resumes right after the lead-in samples.
                                posVoiceless = countsp;
                                for (; posVoiceless < End; posVoiceless++)
                                {
                                    float averageF = track.frequency[posVoiceless];
                                    int pitch = Theory.GetPitchPercent(averageF);
                                    float posX = (float)track.project.Index2Pos(posVoiceless);
                                    byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                    float time = VSMath.GetValue(points, posX);
                                    // The voiced part uses Peaks in all families; only the noise
                                    // depends on Valleys.
                                    if (time < st2)
                                    {
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = symbolIndex.VSDX.pf;
                                        int pfpc = pitch - symbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index], symbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                                
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);

                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }

                                        Voiced.Add(VSMath.Sum(result));
                                    }
                                    else if (time < posz)
                                    {
                                        // portion is 0 at st2 and approaches 1 at posz. Example:
                                        // st2 8, posz 10 and time 9.5 give 0.75.
                                        float portion = (time - st2) / (posz - st2);
                                        int index = (int)time;
                                        float rt = time - index;
                                        float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int nextindex = (int)_time;
                                        float nextPortion = _time - nextindex;
                                        // The reference pitch is blended across the crossfade.
                                        float pf = VSMath.LineLerp(symbolIndex.VSDX.pf, nextSymbolIndex.VSDX.pf, portion);
                                        // The two recorded pitch percents are blended, and the
                                        // blend is truncated to int before the subtraction.
                                        int pfpc = pitch - (int)VSMath.LineLerp(symbolIndex.VSDX.pfpc, nextSymbolIndex.VSDX.pfpc, portion);
                                        float ZE = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.ZEnd[index],
                                            symbolIndex.VSDX.ZEnd[index + 1], rt), VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[nextindex],
                                                nextSymbolIndex.VSDX.ZEnd[nextindex + 1], nextPortion), portion);

                                        float start = 0;
                                        // The blended cutoff sets the harmonic count during the
                                        // crossfade.
                                        float cutTail = VSMath.GEN(gen, ZE * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], 
                                                    symbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], 
                                                    symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][bin], 
                                                    nextSymbolIndex.VSDX.Peaks[nextindex][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin], 
                                                    nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin + 1], fraction), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), rt), VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][pos], nextSymbolIndex.VSDX.Peaks[nextindex][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos], nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos + 1], t), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][bin], symbolIndex.VSDX.Peaks[index][bin + 1], fraction), 
                                                    VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][bin], symbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), rt), 
                                                    VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][bin], nextSymbolIndex.VSDX.Peaks[nextindex][bin + 1], fraction), 
                                                    VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin], nextSymbolIndex.VSDX.Peaks[nextindex + 1][bin + 1], fraction), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Peaks[index][pos], symbolIndex.VSDX.Peaks[index][pos + 1], t), 
                                                VSMath.LineLerp(symbolIndex.VSDX.Peaks[index + 1][pos], symbolIndex.VSDX.Peaks[index + 1][pos + 1], t), rt), 
                                                VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex][pos], nextSymbolIndex.VSDX.Peaks[nextindex][pos + 1], t), 
                                                VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos], nextSymbolIndex.VSDX.Peaks[nextindex + 1][pos + 1], t), nextPortion), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }

                                        // One blended harmonic sum per sample, as in the Peaks
                                        // crossfade family.
                                        Voiced.Add(VSMath.Sum(result));

                                    }
                                    else
                                    {
                                        // The next symbol's mapped frame, computed per sample
                                        // after posz.
                                        float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                        int index = (int)_time;
                                        float portion = _time - index;
                                        float pf = nextSymbolIndex.VSDX.pf;
                                        int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                        float zEnd2 = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd2 * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);

                                            
                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                    }
                                    // The phase advance covers all three regions.
                                    phase += averageF;
                                    if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                    if (track.Runable != 0) return false;
                                }
                                // Tail for the chain's last syllable.
                                if (nextSyllable == null)
                                {

                                    // The last frame position is recovered from the buffer length
                                    // before the tail frames are added.
                                    posVoiceless = VoicelessStart + Voiceless.Count - 512;
                                    // tst marks where the tail's voiced samples stop.
                                    int tst = track.project.Pos2Index(tailPoints[tailPoints.Count - 1].x);
                                    int tst2 = Mathf.CeilToInt(tst / 512f) * 512;
                                    do
                                    {
                                        posVoiceless += 512;
                                        if (posVoiceless == tst2)
                                            break;
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte gen = track.GEN[(int)posX];
                                        // The tail curve gives next-symbol frames from PP to EP.
                                        float time = VSMath.GetValue(tailPoints, posX);
                                        if (++vrsp == VSMath.NoiseCount) vrsp = 0;
                                        List<float> voiceless;
                                        Complex[] spectrum = new Complex[1024];
                                        int _time = (int)time;
                                        float _portion = time - _time;
                                        float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[_time], nextSymbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                        byte q2 = (byte)(255 - (byte)(Mathf.Min(1, ZE / 16000f) * (255 - track.GWL[(int)posX])));
                                        spectrum[0] = VSMath.Noises[vrsp][0];
                                        for (int i = 1; i < 512; i++)
                                        {
                                            float height = VSMath.GEN(gen, i);
                                            int h = (int)height;
                                            float d = height - h;
                                            // Tail noise is shaped by the next symbol's Valleys.
                                            float v = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time][h], nextSymbolIndex.VSDX.Valleys[_time][h + 1], d), VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time + 1][h], nextSymbolIndex.VSDX.Valleys[_time + 1][h + 1], d), _portion);
                                            spectrum[i] = VSMath.Noises[vrsp][i] * v;
                                            spectrum[1024 - i] = VSMath.Noises[vrsp][1024 - i] * v;
                                        }
                                        spectrum[512] = VSMath.Noises[vrsp][512] * VSMath.LineLerp(nextSymbolIndex.VSDX.Valleys[_time][512], nextSymbolIndex.VSDX.Valleys[_time + 1][512], _portion);
                                        voiceless = VSMath.IFFT(spectrum);
                                        int j = 0;
                                        for (; j < 512; j++)
                                            Voiceless[countVoiceless++] += voiceless[j] * VSMath.Blackman2CosWin[j];
                                        for (; j < 1024; j++)
                                            Voiceless.Add(voiceless[j] * VSMath.Blackman2CosWin[j]);
                                        if (track.Runable != 0) return false;
                                    }
                                    while (true);
                                    posVoiceless = End;
                                    // The last syllable's Voiced therefore ends at tst.
                                    for (; posVoiceless < tst; posVoiceless++)
                                    {
                                        float averageF = track.frequency[posVoiceless];
                                        int pitch = Theory.GetPitchPercent(averageF);
                                        float posX = (float)track.project.Index2Pos(posVoiceless);
                                        byte str = track.STR[(int)posX], bri = track.BRI[(int)posX], gen = track.GEN[(int)posX];
                                        float time = VSMath.GetValue(tailPoints, posX);
                                        int index = (int)time;
                                        float portion = time - index;
                                        float pf = nextSymbolIndex.VSDX.pf;
                                        int pfpc = pitch - nextSymbolIndex.VSDX.pfpc;
                                        float zEnd = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[index], nextSymbolIndex.VSDX.ZEnd[index + 1], portion);
                                        float start = 0;
                                        float cutTail = VSMath.GEN(gen, zEnd * VSMath.hr) / VSMath.hr / averageF;
                                        float[] result, height;
                                        int count;
                                        if (VSMath.CR(averageF / pf) >= 1)
                                        {
                                            count = Math.Min((int)cutTail, 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i);

                                        }
                                        else
                                        {
                                            count = Mathf.Min((int)(cutTail * VSMath.CR(averageF / pf)), 128);
                                            if (count < 1)
                                            {
                                                Voiced.Add(start);
                                                phase += averageF;
                                                if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                                if (track.Runable != 0) return false;
                                                continue;
                                            }
                                            height = VSMath.GEN(gen, averageF, count);
                                            result = new float[count + 1];
                                            result[0] = start;
                                            int i = 1;
                                            for (; i < count; i++)
                                            {
                                                float dt = height[i];
                                                int bin = (int)dt;
                                                float fraction = dt - bin;
                                                result[i] = VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][bin], nextSymbolIndex.VSDX.Peaks[index][bin + 1], fraction), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][bin], nextSymbolIndex.VSDX.Peaks[index + 1][bin + 1], fraction), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                            }
                                            float rs = height[i];
                                            int pos = (int)rs;
                                            float t = rs - pos;
                                            result[i] = (cutTail - (int)cutTail) * VSMath.LineLerp(VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index][pos], nextSymbolIndex.VSDX.Peaks[index][pos + 1], t), VSMath.LineLerp(nextSymbolIndex.VSDX.Peaks[index + 1][pos], nextSymbolIndex.VSDX.Peaks[index + 1][pos + 1], t), portion) * VSMath.Sin(phase * i) * VSMath.Balance(pfpc, i) * VSMath.Drop(i, VSMath.CR(averageF / pf));
                                        }

                                        if (bri != 128)
                                        {
                                            VSMath.BRI(bri, averageF, result);
                                        }
                                        if (str != 128)
                                        {
                                            for (int i = 1; i < count; i++)
                                                result[i] *= VSMath.STR(str, i);
                                        }
                                        Voiced.Add(VSMath.Sum(result));
                                        phase += averageF;
                                        if (phase > track.project.samplesPerSec) phase -= track.project.samplesPerSec;
                                        if (track.Runable != 0) return false;
                                    }
                                }
                            }
                        }
                        // The waveform view is told to redraw only on a normal finish. Exits
                        // through Runable leave these fields as they were.
                        if (VSEditor.EditTrack == track)
                        {
                            // NeedDraw asks the waveform view to redraw once this syllable has
                            // finished.
                            NoteTrackWaveRender.NeedDraw = true;
                            // RenderingSyllable is cleared so the view stops marking this syllable
                            // as in progress.
                            NoteTrackWaveRender.RenderingSyllable = null;
                        }
                    }
                    else
                    {
                        // With either index null, both buffers are emptied, and the syllable is
                        // still marked rendered below.
                        Voiced.Clear();
                        // Clearing both buffers means neither keeps audio from an earlier layout.
                        Voiceless.Clear();
                    }
                }
                catch
                {
                    // isRendered is set so the syllable is not rendered again until invalidated,
                    // and true marks that no new audio was produced.
                    isRendered = true;
                    // The catch takes every exception type, so callers only see the true return.
                    return true;
                }
                // Reached only on a full run; interrupted runs return from inside the loops with
                // isRendered false.
                isRendered = true;
                // isRendered is set here only after every loop and the waveform notification have
                // finished.
                return false;
            }
            // Already rendered: nothing is done.
            return true;
        }

        /// <summary>
        /// Adds each frame's recorded pitch deviation from the voice-bank average onto track.PIT,
        /// scaled by ZEnd, over the same regions Render uses, then rebuilds the sample frequency.
        /// Each call adds again, so calling twice doubles the deviation. It returns the first
        /// position written and the added offsets.
        /// </summary>
        public ShakeHandle.ShakeParam Shake()
        {
            // Every value added to PIT is recorded here in write order, so the catch can take them
            // back out and the caller receives them.
            var offsets = new List<short>();
            // index holds the first PIT position that the layout code writes. It stays 0 if the
            // method fails before that point is reached.
            int index = 0;
            #region Shakation
            // The try covers voice-data loading and every frame and PIT index below; any failure
            // rolls back the offsets written so far.
            try
            {
                // The same blank borrowing as in Render, so offsets for a blank use the
                // neighbour's recorded pitch.
                if (symbolIndex != null && nextSymbolIndex != null)
                {
                    #region Blank
                    {
                        // Voice data is loaded on demand exactly as Render does.
                        if (symbolIndex.VSDX == null)
                            symbolIndex.VSDX = track.Singer.GetVSDX(symbolIndex);
                        if (nextSymbolIndex.VSDX == null)
                            nextSymbolIndex.VSDX = track.Singer.GetVSDX(nextSymbolIndex);
                        // The blank borrows its neighbour's pitch values here too, so Shake and
                        // Render see the same values for a blank.
                        if (symbolIndex.VSDX == VSDX.BlankVSDX)
                        {
                            if (nextSymbolIndex.VSDX != VSDX.BlankVSDX)
                            {
                                VSDX.BlankVSDX.pf = nextSymbolIndex.VSDX.pf;
                                VSDX.BlankVSDX.pfpc = nextSymbolIndex.VSDX.pfpc;
                                VSDX.BlankVSDX.Frequency[0] = nextSymbolIndex.VSDX.Frequency[0];
                                VSDX.BlankVSDX.Frequency[1] = nextSymbolIndex.VSDX.Frequency[1];
                            }
                        }
                        else
                        {
                            if (nextSymbolIndex.VSDX == VSDX.BlankVSDX)
                            {
                                VSDX.BlankVSDX.pf = symbolIndex.VSDX.pf;
                                VSDX.BlankVSDX.pfpc = symbolIndex.VSDX.pfpc;
                                VSDX.BlankVSDX.Frequency[0] = symbolIndex.VSDX.Frequency[symbolIndex.VSDX.Frequency.Count - 2];
                                VSDX.BlankVSDX.Frequency[1] = symbolIndex.VSDX.Frequency[symbolIndex.VSDX.Frequency.Count - 1];
                            }
                        }
                    }
                    #endregion
                    // Default voice data has no recorded pitch, so nothing is added to PIT and the
                    // frequency is not rebuilt.
                    if (symbolIndex.VSDX == VSDX.DefaultVSDX || nextSymbolIndex.VSDX == VSDX.DefaultVSDX)
                    {
                        // Nothing has been added to PIT at this point, so returning null leaves
                        // the track unchanged.
                        return null;
                    }
                    // The same timing set-up as Render; it must stay identical, or the offsets
                    // would not line up with the rendered regions.
                    float ssc = GetShortCount(this);
                    // For a head, totalFrame is measured from the note start, as in Render.
                    float totalFrame = End - (lastSyllable == null ? track.project.Pos2Index(points[0].x) : Start);
                    float st;
                    float len = nextSymbolIndex.CP - nextSymbolIndex.Overlap;
                    float ll = Mathf.Min(-len, symbolIndex.EP - symbolIndex.SP);
                    float st2;
                    float syllableTimeCount = GetTimeCount(this);
                    float posz;
                    // These branches must match Render's, so that posz and st2 split the positions
                    // at the same frames.
                    if (syllableTimeCount > totalFrame)
                    {
                        
                        if (totalFrame > ssc)
                        {
                            st = 1;
                            posz = symbolIndex.EP - (syllableTimeCount - totalFrame) / 512;
                            st2 = posz - ll;
                        }
                        else
                        {
                            st = totalFrame / ssc;
                            st2 = symbolIndex.PP + st * (symbolIndex.SP - symbolIndex.PP);
                            posz = st2 + st * ll;
                        }
                    }
                    else
                    {
                        st = 1;
                        posz = symbolIndex.EP;
                        st2 = symbolIndex.EP - ll;
                    }



                    #region Shakation
                    // The gap family uses the current symbol before posz and the next symbol from
                    // st2.
                    if (len >= 0)
                    {
                        // Positions are taken as integers, and PIT is indexed by them.
                        int n = Mathf.CeilToInt(points[0].x);
                        // index is one past n because the loops increment n before the first
                        // write. Example: points[0].x 20.3 gives n 21, and a non-head writes first
                        // at 22.
                        index = n + 1;
                        if (lastSyllable == null)
                        {
                            // A head starts from its lead-in start instead, so the lead-in's
                            // positions are written before the body's.
                            n = Mathf.CeilToInt(headPoints[0].x);
                            index = n + 1;
                            // The comparison uses n before the increment and the body uses n after
                            // it, so positions ceil(start)+1 up to the first integer at or past
                            // points[0].x are written. index holds that first position.
                            while (n++ < points[0].x)
                            {
                                // headPoints is sampled at integer positions, one PIT entry per
                                // position, unlike Render's per-sample reads.
                                float time = VSMath.GetValue(headPoints, n);
                                int _time = (int)time;
                                float _portion = time - _time;
                                // ZEnd weights the offset, so frames with a low cutoff value add
                                // less pitch deviation.
                                float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                // The offset is min(1, ZE/16000) times (pitch percent of the
                                // recorded frequency at this frame minus pitch percent of the
                                // recorded average), truncated to short. Example: ZE 8000 with a
                                // difference of 50 gives 25.
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(symbolIndex.VSDX.Frequency[_time], symbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(symbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                // PIT entries accumulate; the offset adds onto whatever value the
                                // position already holds.
                                track.PIT[n] += offset;
                            }
                            // The failed test still incremented n; stepping back makes the body
                            // loop resume at the next position with no gap or repeat. Example:
                            // head from 10 to 14 writes 11 to 14, and the body starts at 15.
                            n = n - 1;
                        }
                        // The test compares the pre-increment n with the last point's x, so the
                        // last written position is the first integer at or above it.
                        while (n++ < points[points.Count - 1].x)
                        {
                            // time picks the region per position, exactly as Render does per
                            // sample.
                            float time = VSMath.GetValue(points, n);
                            // In the gap between posz and st2 no offset is added, matching the
                            // silence Render produces there; a 0 keeps the offsets in step with
                            // the positions, as ShakeHandle applies them one after the other.
                            if (time < posz)
                            {
                                int _time = (int)time;
                                float _portion = time - _time;
                                float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(symbolIndex.VSDX.Frequency[_time], symbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(symbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                            else if (!(time < st2))
                            {
                                // The same mapping into the next symbol's frames as Render uses.
                                float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                // Tm + 1 must exist in the next symbol's ZEnd and Frequency.
                                int Tm = (int)_time;
                                float Ti = _time - Tm;
                                float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                // The next symbol's deviation is measured against its own recorded
                                // average.
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(nextSymbolIndex.VSDX.Frequency[Tm], nextSymbolIndex.VSDX.Frequency[Tm + 1], Ti)) - Theory.GetPitchPercent(nextSymbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                            else
                            {
                                offsets.Add(0);
                            }
                        }
                        // Only the last syllable writes tail positions; otherwise n stays where
                        // the body stopped.
                        if (nextSyllable == null)
                        {
                            // The same step-back, so the tail continues right after the body.
                            n = n - 1;
                            // The tail runs to the first integer at or past the last tailPoints x.
                            while (n++ < tailPoints[tailPoints.Count - 1].x)
                            {
                                float time = VSMath.GetValue(tailPoints, n);
                                int _time = (int)time;
                                float _portion = time - _time;
                                // Tail offsets read only the next symbol's ZEnd and Frequency.
                                float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[_time], nextSymbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(nextSymbolIndex.VSDX.Frequency[_time], nextSymbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(nextSymbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                        }
                    }
                    else
                    {

                        // Crossfade family: offsets blend both symbols between st2 and posz.
                        int n = Mathf.CeilToInt(points[0].x);
                        // index is set as in the gap family, one past the starting n.
                        index = n + 1;
                        if (lastSyllable == null)
                        {
                            n = Mathf.CeilToInt(headPoints[0].x);
                            index = n + 1;
                            // The head's lead-in offsets are the same in both families; only the
                            // body differs.
                            while (n++ < points[0].x)
                            {
                                float time = VSMath.GetValue(headPoints, n);
                                int _time = (int)time;
                                float _portion = time - _time;
                                float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(symbolIndex.VSDX.Frequency[_time], symbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(symbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                            // The same step-back as in the gap family, so the body resumes at the
                            // next position.
                            n = n - 1;
                        }
                        // Every body position writes an offset in this family; there is no silent
                        // gap.
                        while (n++ < points[points.Count - 1].x)
                        {
                            float time = VSMath.GetValue(points, n);
                            // Before st2 only the current symbol contributes, as in Render's
                            // crossfade layout.
                            if (time < st2)
                            {
                                int _time = (int)time;
                                float _portion = time - _time;
                                float ZE = VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(symbolIndex.VSDX.Frequency[_time], symbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(symbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                            else if (time < posz)
                            {
                                // The recorded frequency and its average are both blended by the
                                // crossfade portion, like the spectra in Render.
                                float portion = (time - st2) / (posz - st2);
                                // _time reads the current symbol at the raw curve value, while
                                // nextTime below reads the next symbol at the mapped value.
                                int _time = (int)time;
                                float _portion = time - _time;
                                float nextTime = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                int nextindex = (int)nextTime;
                                float nextPortion = nextTime - nextindex;
                                // ZE blends both cutoffs by portion, so the weight moves smoothly
                                // between the two symbols.
                                float ZE = VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.ZEnd[_time], symbolIndex.VSDX.ZEnd[_time + 1], _portion),
                                    VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[nextindex], nextSymbolIndex.VSDX.ZEnd[nextindex + 1], nextPortion), portion);
                                // The pitch of the blended recorded frequency minus the pitch of
                                // the blended average.
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(VSMath.LineLerp(symbolIndex.VSDX.Frequency[_time],
                                    symbolIndex.VSDX.Frequency[_time + 1], _portion), VSMath.LineLerp(nextSymbolIndex.VSDX.Frequency[nextindex],
                                    nextSymbolIndex.VSDX.Frequency[nextindex + 1], nextPortion), portion))
                                    - Theory.GetPitchPercent(VSMath.LineLerp(symbolIndex.VSDX.averageF, nextSymbolIndex.VSDX.averageF, portion))));
                                // Example: a blended recorded pitch 40 percent above the blended
                                // average, with ZE 4000, adds 10.
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                            else
                            {
                                // After posz only the next symbol's recorded pitch is used.
                                float _time = time - posz + nextSymbolIndex.PP - (nextSymbolIndex.PP - nextSymbolIndex.Overlap) * st;
                                int Tm = (int)_time;
                                float Ti = _time - Tm;
                                float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[Tm], nextSymbolIndex.VSDX.ZEnd[Tm + 1], Ti);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(nextSymbolIndex.VSDX.Frequency[Tm], nextSymbolIndex.VSDX.Frequency[Tm + 1], Ti)) - Theory.GetPitchPercent(nextSymbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                track.PIT[n] += offset;
                            }
                        }
                        // Tail offsets from the next symbol, only for the chain's last syllable.
                        if (nextSyllable == null)
                        {
                            // The same step-back before the tail as in the gap family.
                            n = n - 1;
                            while (n++ < tailPoints[tailPoints.Count - 1].x)
                            {
                                float time = VSMath.GetValue(tailPoints, n);
                                int _time = (int)time;
                                float _portion = time - _time;
                                float ZE = VSMath.LineLerp(nextSymbolIndex.VSDX.ZEnd[_time], nextSymbolIndex.VSDX.ZEnd[_time + 1], _portion);
                                short offset = (short)(Mathf.Min(1, ZE / 16000f) * (Theory.GetPitchPercent(VSMath.LineLerp(nextSymbolIndex.VSDX.Frequency[_time], nextSymbolIndex.VSDX.Frequency[_time + 1], _portion)) - Theory.GetPitchPercent(nextSymbolIndex.VSDX.averageF)));
                                offsets.Add(offset);
                                // Tail positions, like all the others, add onto PIT in place.
                                track.PIT[n] += offset;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch
            {
                // Offsets written before the error are taken back out of PIT (the last one, if
                // its PIT index threw, was never written), and nothing counts as shaken.
                for (int i = 0; i < offsets.Count && index + i < track.PIT.Count; i++)
                    track.PIT[index + i] -= offsets[i];
                // null also tells the caller that PIT holds no offsets from this call.
                return null;
            }
            #endregion
            #region Re-Interp

            // PIT must be updated before this call, because the sample frequency over the
            // syllable, lead-in and tail is rebuilt from it.
            track.ReFrequency(
                track.project.Pos2Index(lastSyllable == null ? headPoints[0].x : points[0].x),
                track.project.Pos2Index(nextSyllable == null ? tailPoints[tailPoints.Count - 1].x : points[points.Count - 1].x)
                );
            // This runs after the frequency rebuild, and the cascade also invalidates later
            // syllables whose phase depends on it.
            IsRendered = false;
            #endregion
            // index is the first PIT position written, and offsets are in write order.
            return new ShakeHandle.ShakeParam(this, index, offsets);
        }

        /// <summary>
        /// Sums natural lengths; a syllable missing either index counts as one 512-sample frame.
        /// </summary>
        public static float GetTimeCount(List<Syllable> syllables)
        {
            // count is accumulated in samples, not frames.
            float count = 0;
            for (int i = 0; i < syllables.Count; i++)
            {
                // Only null indices count as one frame here; DefaultSymbolIndex entries are summed
                // from their markers like any other.
                if (syllables[i].symbolIndex == null || syllables[i].nextSymbolIndex == null)
                    count += 512;
                else
                    count += (syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP + syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap)
                        * 512;
            }
            // Example: syllables with natural lengths 5120 and 4096, plus one missing an index,
            // sum to 9728.
            return count;
        }

        /// <summary>
        /// Natural length in samples: this symbol from PP to EP plus the next symbol from Overlap
        /// to PP, in 512-sample frames. Example: PP 2, EP 10, next PP 3, next Overlap 1 gives 10 *
        /// 512 = 5120. Both indices must be set.
        /// </summary>
        public static float GetTimeCount(Syllable syllable)
        {
            return (syllable.symbolIndex.EP - syllable.symbolIndex.PP + syllable.nextSymbolIndex.PP - syllable.nextSymbolIndex.Overlap)
                * 512;
        }

        /// <summary>
        /// The shortest body at which st stays 1, in samples. When EP-SP exceeds Overlap-CP, it is
        /// the attack PP..SP plus the next symbol from CP to PP. Example: PP 2, SP 6, next CP 2,
        /// next PP 3 gives 5 * 512 = 2560. Otherwise it equals GetTimeCount, so any short body goes
        /// to the scaled case.
        /// </summary>
        public static float GetShortCount(Syllable syllable)
        {
            // x is EP - SP in frames, the value ll takes when it is below -len.
            float x = syllable.symbolIndex.EP - syllable.symbolIndex.SP;
            // This is -len as used in Render, so x > y is the case where ll = -len.
            float y = syllable.nextSymbolIndex.Overlap - syllable.nextSymbolIndex.CP;
            // x > y means the crossfade width is limited by -len. The minimum body is then the
            // attack plus the next symbol's CP-to-PP span.
            if (x > y)
                return (syllable.nextSymbolIndex.PP - syllable.nextSymbolIndex.CP + syllable.symbolIndex.SP - syllable.symbolIndex.PP) * 512;
            // Example: PP 2, SP 5, EP 6, next CP 0, Overlap 2 and PP 3 give x 1 and y 2, so the
            // result is (3 - 2 + 6 - 2) * 512 = 2560, equal to GetTimeCount.
            return (syllable.nextSymbolIndex.PP - syllable.nextSymbolIndex.Overlap + syllable.symbolIndex.EP - syllable.symbolIndex.PP) * 512;
        }
    }
}
