// Stand-in for the game engine's player: the scene of the VSDXPackTool program.
using UnityEngine;
using UnityEngine.UI;
using V = Player.VoiceBankUi;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The packer: Pack holds VSDXPackTool and its window. VSDXMFName and Info show the loaded
        /// file and the messages; Load (the file dialog reads the .vsdxmf path) and Start (validate,
        /// then pack in the background into &lt;folder&gt;.vsdx/.vsdx+/.vsdxindex); the fields HF, LF
        /// (a pitch name becomes Hz when editing ends), LowCutF, LowCutGain, VLerp; the ZEnd
        /// auto-marking fields CutF (Hz), Lerp (s), Voiceless (space-separated) with ZEnd and ReZEnd.
        /// </summary>
        public static void VSDXPackTool()
        {
            GameObject pack = Place(Ui("Pack", null, typeof(BrabeVia.VSDXPackTool)), 0, 0, 1920, 1080, 0, 0);
            BrabeVia.VSDXPackTool tool = pack.GetComponent<BrabeVia.VSDXPackTool>();
            tool.VSDXMFName = Place(Ui("VSDXMFName", pack.transform, typeof(Text)), 20, 1020, 1400, 40, 0, 0).GetComponent<Text>();
            tool.Info = Place(Ui("Info", pack.transform, typeof(Text)), 20, 960, 1400, 40, 0, 1).GetComponent<Text>();
            tool.LoadButton = Place(Ui("Load", pack.transform, typeof(Button)), 1500, 1020, 160, 40, 0, 0);
            tool.LoadButton.GetComponent<Button>().onClick.AddPersistentListener(tool.Load);
            tool.StartButton = Place(Ui("Start", pack.transform, typeof(Button)), 1700, 1020, 160, 40, 0, 0);
            tool.StartButton.GetComponent<Button>().onClick.AddPersistentListener(tool.StartPack);

            tool.HF = V.Field(pack.transform, "HF", 0, "220");
            tool.HF.onEndEdit.AddPersistentListener(s => tool.OnHFInputEnd());
            tool.LF = V.Field(pack.transform, "LF", 1, "440");
            tool.LF.onEndEdit.AddPersistentListener(s => tool.OnLFInputEnd());
            tool.LowCutF = V.Field(pack.transform, "LowCutF", 2, "100");
            tool.LowCutGain = V.Field(pack.transform, "LowCutGain", 3, "12");
            tool.VLerp = V.Field(pack.transform, "VLerp", 4, "3");
            tool.CutF = V.Field(pack.transform, "CutF", 5, "5000");
            tool.Lerp = V.Field(pack.transform, "Lerp", 6, "0.05");
            tool.Voiceless = V.Field(pack.transform, "Voiceless", 7, "k t p s h");
            Place(Ui("ZEnd", pack.transform, typeof(Button)), 1500, 600, 160, 40, 0, 0).GetComponent<Button>().onClick.AddPersistentListener(tool.ChangeZEnd);
            Place(Ui("ReZEnd", pack.transform, typeof(Button)), 1700, 600, 160, 40, 0, 0).GetComponent<Button>().onClick.AddPersistentListener(tool.ReZEnd);
        }
    }

    public static partial class VoiceBankUi
    {
        /// <summary>An input field with its text, in the column of fields at the right.</summary>
        public static InputField Field(Transform parent, string name, int row, string text)
        {
            InputField field = Scenes.Place(Scenes.Ui(name, parent, typeof(InputField)), 1500, 940 - row * 40, 360, 36, 0, 0).GetComponent<InputField>();
            field.text = text;
            return field;
        }
    }
}
