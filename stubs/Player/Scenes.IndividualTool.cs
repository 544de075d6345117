// Stand-in for the game engine's player: the scene of the IndividualTool program (marker template from a dictionary).
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// IndividualTool: text LSDPath, buttons Import and Save. Awake asks for the .lsd (Cancel quits).
        /// </summary>
        public static void IndividualTool()
        {
            GameObject root = Ui("IndividualTool", null);
            BrabeVia.IndividualTool tool = root.AddComponent<BrabeVia.IndividualTool>();
            tool.LSDPath = Ui("LSDPath", root.transform, typeof(Text)).GetComponent<Text>();
            MarkerToolParts.Button(root, "Import", tool.Import);
            MarkerToolParts.Button(root, "Save", tool.Save);
        }
    }
}
