using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Singer-config tool: one PitchSample row per pitch (C0..G10), each showing the sample that
    /// pitch uses. Rows are selected with the mouse (PitchSample); a right-click opens the sample
    /// list (SampleName) at the mouse, and the chosen sample goes to every selected row. The
    /// config is the .srdx that Singer reads (Singer.ReadSRDX / WriteSRDX); the samples offered
    /// are the voice banks (*.vsdxindex) in the folder of the opened .srdx.
    /// </summary>
    public class SRDXTool : MonoBehaviour
    {
        public GameObject P_PitchSample;
        public Transform PitchContent;
        public RectTransform DropList;
        public SampleName SampleName;
        public Text SRDXPath;
        public List<PitchSample> Pitchs = new List<PitchSample>();
        public List<PitchSample> SelectPitchSample = new List<PitchSample>();
        /// <summary>
        /// The sample names offered, in file-name order.
        /// </summary>
        public List<string> Samples = new List<string>();
        /// <summary>
        /// The config being edited: pitch → sample name; a pitch without a sample is absent.
        /// </summary>
        public Dictionary<Pitch, string> Map = new Dictionary<Pitch, string>();

        public bool Ctrl { get => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }

        void Awake()
        {
            PitchSample.SRDXTool = this;
            SampleName.SRDXTool = this;
            for (int i = 0; i < (int)Pitch.Count; i++)
            {
                PitchSample pitchSample = Instantiate(P_PitchSample, PitchContent).GetComponent<PitchSample>();
                pitchSample.transform.Find("Pitch").GetComponent<Text>().text = Theory.PitchString((Pitch)i);
                pitchSample.SetSample("");
                Pitchs.Add(pitchSample);
            }
            Open();
        }

        /// <summary>
        /// Opens a .srdx. A path that does not exist yet starts an empty config in that folder.
        /// </summary>
        public void Open()
        {
            string path = FileHandle.OpenFile("请选择歌手配置文件", Filter.SRDXFILTER);
            if (path == null)
                return;
            Dictionary<Pitch, string> map = File.Exists(path) ? Singer.ReadSRDX(path) : new Dictionary<Pitch, string>();
            if (map == null)
            {
                SRDXPath.text = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">文件无效！</color>";
                return;
            }
            SRDXPath.text = path;
            List<string> samples = new List<string>();
            foreach (var file in Singer.GetFiles(Path.GetDirectoryName(Path.GetFullPath(path)), "*.vsdxindex"))
                samples.Add(Path.GetFileNameWithoutExtension(file));
            Samples = samples;
            Map = map;
            for (int i = 0; i < Pitchs.Count; i++)
                Pitchs[i].SetSample(Map.TryGetValue((Pitch)i, out string sample) ? sample : "");
        }

        public void Save()
        {
            string path = FileHandle.SaveFile("请选择保存路径", "srdx");
            if (path == null)
                return;
            Singer.WriteSRDX(path, Map);
            SRDXPath.text = path;
        }

        /// <summary>
        /// Gives every selected row the sample; "" clears it.
        /// </summary>
        public void SetSample(string sample)
        {
            foreach (var pitchSample in SelectPitchSample)
            {
                Pitch pitch = (Pitch)Pitchs.IndexOf(pitchSample);
                if (sample == "")
                    Map.Remove(pitch);
                else
                    Map[pitch] = sample;
                pitchSample.SetSample(sample);
            }
        }
    }
}
