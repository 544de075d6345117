using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// 音轨基类（音符轨、单声道音轨、立体声音轨）。
    /// 增益、声像、静音、独奏保存在音轨面板的控件上（增益滑块 = 分贝 * 10，声像滑块 = 声像 * 100），
    /// 所以必须先由VSEditor.InstantiateTrack创建TrackPanel，再读写这四个属性。
    /// </summary>
    public abstract class Track
    {
        public static VSEditor VSEditor;
        /// <summary>
        /// 所属工程
        /// </summary>
        public Project project;
        public string Name;
        /// <summary>
        /// 音轨面板，由VSEditor.InstantiateTrack设置
        /// </summary>
        public TrackPanel TrackPanel;
        /// <summary>
        /// 音轨显示框，由VSEditor.InstantiateTrack设置
        /// </summary>
        public TrackBox TrackBox;
        public bool IsSelected;

        protected Track(string name, Project project)
        {
            Name = name;
            this.project = project;
        }

        /// <summary>
        /// 增益（分贝）
        /// </summary>
        public float Gain
        {
            get => TrackPanel.GainSlider.value / 10f;
            set => TrackPanel.GainSlider.value = value * 10f;
        }
        /// <summary>
        /// 声像，-1（左）到1（右）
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
        /// 是否发声：工程中有独奏音轨时只有独奏音轨发声，否则未静音的音轨发声（独奏优先于静音，与NoteTrack.Render相同）。
        /// 读取前先调用project.CorrectHasSolo。
        /// </summary>
        public bool HasVoice => project.HasSolo ? IsSolo : !IsMute;

        /// <summary>
        /// 音轨长度（tick）
        /// </summary>
        public abstract int Duration { get; }
        /// <summary>
        /// 音轨结束的采样点序号（不含）
        /// </summary>
        public abstract int EI { get; }
        /// <summary>
        /// 音轨头像
        /// </summary>
        public abstract Sprite Head { get; }
        public abstract Color Color { get; set; }
        public abstract void OnColorChange(Color color);
        public abstract Color SelectedColor { get; set; }
        public abstract void OnSelectedColorChange(Color color);
        /// <summary>
        /// 音符或音频序列的个数
        /// </summary>
        public abstract int Total { get; }
        /// <summary>
        /// 音轨框中可见范围（left到right，像素）的绘制四边形
        /// </summary>
        public abstract List<UIVertex[]> GetVertices(float left, float right);
        /// <summary>
        /// 从第index个采样点开始num个采样点的立体声交错数据（左、右、左、右……），长度2 * num
        /// </summary>
        public abstract float[] GetFloatData(int index, int num);
        /// <summary>
        /// 导出音轨为wav，info、index、total、progress报告进度
        /// </summary>
        public abstract void WriteWAV(string path, out string info, out int index, out int total, out float progress);
    }
}
