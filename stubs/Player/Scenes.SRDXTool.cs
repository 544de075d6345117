// Stand-in for the game engine's player: the scene of the SRDXTool program (the singer config, pitch to sample).
using BrabeVia;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// SRDXTool: text SRDXPath, rows under Pitchs (made by Awake from P_PitchSample: Image, PitchSample,
        /// texts Pitch and Sample), DropList with the Dropdown SampleName (moved to the mouse on a right-click
        /// of a row), buttons Open and Save. Awake asks for the .srdx.
        /// </summary>
        public static void SRDXTool()
        {
            GameObject root = Ui("SRDXTool", null);
            BrabeVia.SRDXTool tool = root.AddComponent<BrabeVia.SRDXTool>();
            tool.SRDXPath = Ui("SRDXPath", root.transform, typeof(Text)).GetComponent<Text>();
            tool.PitchContent = Ui("Pitchs", root.transform).transform;
            GameObject row = Prefab("P_PitchSample", typeof(Image), typeof(PitchSample));
            Ui("Pitch", row.transform, typeof(Text));
            Ui("Sample", row.transform, typeof(Text));
            tool.P_PitchSample = row;
            tool.DropList = (RectTransform)Ui("DropList", root.transform).transform;
            tool.SampleName = Ui("SampleName", tool.DropList, typeof(Dropdown), typeof(SampleName)).GetComponent<SampleName>();
            MarkerToolParts.Button(root, "Open", tool.Open);
            MarkerToolParts.Button(root, "Save", tool.Save);
        }
    }
}
