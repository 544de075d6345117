using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// The sample list of SRDXTool, a Dropdown inside SRDXTool.DropList. Option 0 (none) clears
    /// the sample, option i+1 is SRDXTool.Samples[i]; a pick goes to every selected row.
    /// </summary>
    [RequireComponent(typeof(Dropdown))]
    public class SampleName : MonoBehaviour
    {
        public SRDXTool SRDXTool;
        private Dropdown dropdown => GetComponent<Dropdown>();
        // Cleared while the value is set from code, so that change is not taken as a pick.
        private bool isUser = true;

        void Awake()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }

        /// <summary>
        /// Fills the list with the current samples, marks the sample of the first selected row,
        /// and opens it.
        /// </summary>
        public void Show()
        {
            isUser = false;
            dropdown.options.Clear();
            dropdown.options.Add(new Dropdown.OptionData("无"));
            foreach (var sample in SRDXTool.Samples)
                dropdown.options.Add(new Dropdown.OptionData(sample));
            string current = "";
            if (SRDXTool.SelectPitchSample.Count > 0)
                SRDXTool.Map.TryGetValue((Pitch)SRDXTool.Pitchs.IndexOf(SRDXTool.SelectPitchSample[0]), out current);
            dropdown.value = SRDXTool.Samples.IndexOf(current) + 1;
            isUser = true;
            dropdown.Show();
        }

        void OnValueChanged(int index)
        {
            if (isUser)
                SRDXTool.SetSample(index == 0 ? "" : SRDXTool.Samples[index - 1]);
        }
    }
}
