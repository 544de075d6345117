using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// Base of tracks (note, mono and stereo tracks).
    /// Gain, pan, mute and solo live in the track panel's controls (gain slider = dB * 10, pan slider = pan * 100),
    /// so VSEditor.InstantiateTrack must create the TrackPanel before these four are used.
    /// </summary>
    public abstract class Track
    {
        public static VSEditor VSEditor;
        /// <summary>
        /// Owning project
        /// </summary>
        public Project project;
        public string Name;
        /// <summary>
        /// Track panel, set by VSEditor.InstantiateTrack
        /// </summary>
        public TrackPanel TrackPanel;
        /// <summary>
        /// Track box, set by VSEditor.InstantiateTrack
        /// </summary>
        public TrackBox TrackBox;
        public bool IsSelected;

        protected Track(string name, Project project)
        {
            Name = name;
            this.project = project;
        }

        /// <summary>
        /// Gain (dB)
        /// </summary>
        public float Gain
        {
            get => TrackPanel.GainSlider.value / 10f;
            set => TrackPanel.GainSlider.value = value * 10f;
        }
        /// <summary>
        /// Pan, -1 (left) to 1 (right)
        /// </summary>
        public float Pan
        {
            get => TrackPanel.PanSlider.value / 100f;
            set => TrackPanel.PanSlider.value = value * 100f;
        }
        public bool IsMute
        {
            get => TrackPanel.Mute.isOn;
            set => TrackPanel.Mute.isOn = value;
        }
        public bool IsSolo
        {
            get => TrackPanel.Solo.isOn;
            set => TrackPanel.Solo.isOn = value;
        }
        /// <summary>
        /// Whether it sounds: with a solo track in the project only solo tracks do, else unmuted ones (solo beats mute, as in NoteTrack.Render).
        /// Call project.CorrectHasSolo first.
        /// </summary>
        public bool HasVoice => project.HasSolo ? IsSolo : !IsMute;

        /// <summary>
        /// Track length (tick)
        /// </summary>
        public abstract int Duration { get; }
        /// <summary>
        /// Track end sample index (exclusive)
        /// </summary>
        public abstract int EI { get; }
        /// <summary>
        /// Track head image
        /// </summary>
        public abstract Sprite Head { get; }
        public abstract Color Color { get; set; }
        public abstract void OnColorChange(Color color);
        public abstract Color SelectedColor { get; set; }
        public abstract void OnSelectedColorChange(Color color);
        /// <summary>
        /// Number of notes or audio sequences
        /// </summary>
        public abstract int Total { get; }
        /// <summary>
        /// Quads drawn for the visible range of the track box (left to right, pixels)
        /// </summary>
        public abstract List<UIVertex[]> GetVertices(float left, float right);
        /// <summary>
        /// Interleaved stereo data (L, R, L, R...) of count samples from sample index, length 2 * count
        /// </summary>
        public abstract float[] GetFloatData(int index, int count);
        /// <summary>
        /// Exports the track as wav; info, index, total, progress report progress
        /// </summary>
        public abstract void WriteWAV(string path, out string info, out int index, out int total, out float progress);
    }
}
