// Stand-in for the game engine's player: the scene of the VSDXMFTool program (the marker-file tool and its OTOConverter panel).
using BrabeVia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// VSDXMFTool: texts LSDPath and MarkFilePath, rows under Markers, buttons OpenLSD, OpenMarkFile,
        /// ShowConverter. OTOConverter (hidden: CanvasGroup alpha 0): input fields Prefix, Suffix, PrefixRemove,
        /// SuffixRemove, Origin, Current; rows under Markers (a row's Symbol field ends its edit through
        /// Marker.OnInputEnd); Message with its MessageVertical scrollbar; OTOPath; one button per handler.
        /// Awake asks for the .lsd, then for the marker file.
        /// </summary>
        public static void VSDXMFTool()
        {
            GameObject root = Ui("VSDXMFTool", null);
            BrabeVia.VSDXMFTool tool = root.AddComponent<BrabeVia.VSDXMFTool>();
            tool.LSDPath = Ui("LSDPath", root.transform, typeof(Text)).GetComponent<Text>();
            tool.MarkFilePath = Ui("MarkFilePath", root.transform, typeof(Text)).GetComponent<Text>();
            tool.MarkerContent = Ui("Markers", root.transform).transform;
            tool.P_Marker = MarkerToolParts.MarkerRow("P_Marker", false);
            MarkerToolParts.Button(root, "OpenLSD", tool.OpenLSD);
            MarkerToolParts.Button(root, "OpenMarkFile", tool.OpenMarkFile);
            MarkerToolParts.Button(root, "ShowConverter", tool.ShowConverter);

            GameObject panel = Ui("OTOConverter", null, typeof(CanvasGroup));
            CanvasGroup group = panel.GetComponent<CanvasGroup>();
            group.alpha = 0;
            group.blocksRaycasts = false;
            OTOConverter converter = panel.AddComponent<OTOConverter>();
            tool.OTOConverter = converter;
            converter.VSDXMFTool = tool;
            converter.Prefix = MarkerToolParts.Field("Prefix", panel);
            converter.Suffix = MarkerToolParts.Field("Suffix", panel);
            converter.PrefixRemove = MarkerToolParts.Field("PrefixRemove", panel);
            converter.SuffixRemove = MarkerToolParts.Field("SuffixRemove", panel);
            converter.Origin = MarkerToolParts.Field("Origin", panel);
            converter.Current = MarkerToolParts.Field("Current", panel);
            converter.MarkerContent = Ui("Markers", panel.transform).transform;
            converter.Marker = MarkerToolParts.MarkerRow("P_ConverterMarker", true);
            converter.MessageVertical = Ui("MessageVertical", panel.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
            converter.Message = Ui("Message", panel.transform, typeof(Text)).GetComponent<Text>();
            converter.OTOPath = Ui("OTOPath", panel.transform, typeof(Text)).GetComponent<Text>();
            MarkerToolParts.Button(panel, "DeletePrefix", converter.DeletePrefix);
            MarkerToolParts.Button(panel, "DeleteSuffix", converter.DeleteSuffix);
            MarkerToolParts.Button(panel, "RemovePrefix", converter.RemovePrefix);
            MarkerToolParts.Button(panel, "RemoveSuffix", converter.RemoveSuffix);
            MarkerToolParts.Button(panel, "ConvertCV", converter.ConvertCV);
            MarkerToolParts.Button(panel, "DeleteUseless", converter.DeleteUseless);
            MarkerToolParts.Button(panel, "DeleteRepeat", converter.DeleteRepeat);
            MarkerToolParts.Button(panel, "RePlace", converter.RePlace);
            MarkerToolParts.Button(panel, "SaveToVSDXMF", converter.SaveToVSDXMF);
            MarkerToolParts.Button(panel, "SaveToOTO", converter.SaveToOTO);
            MarkerToolParts.Button(panel, "ImportToVSDXMF", converter.ImportToVSDXMF);
            MarkerToolParts.Button(panel, "LoadAuto", converter.LoadAuto);
            MarkerToolParts.Button(panel, "Cancel", converter.Cancel);
            MarkerToolParts.Button(panel, "Clear", converter.Clear);
        }
    }

    /// <summary>Parts shared by the scenes of the marker-file, template and singer-config tools.</summary>
    static class MarkerToolParts
    {
        /// <summary>A Button child of parent whose click calls handler.</summary>
        public static void Button(GameObject parent, string name, UnityAction handler)
        {
            Scenes.Ui(name, parent.transform, typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(handler);
        }

        /// <summary>An InputField child of parent.</summary>
        public static InputField Field(string name, GameObject parent)
        {
            return Scenes.Ui(name, parent.transform, typeof(InputField)).GetComponent<InputField>();
        }

        /// <summary>
        /// A Marker row template: Image (Back), InputField Symbol with its Text (InputText), Text Info. With
        /// endEdit, the field's end of editing calls the row's OnInputEnd (the converter's rows).
        /// </summary>
        public static GameObject MarkerRow(string name, bool endEdit)
        {
            GameObject row = Scenes.Prefab(name, typeof(Image));
            Marker marker = row.AddComponent<Marker>();
            marker.Back = row.GetComponent<Image>();
            marker.Symbol = Field("Symbol", row);
            marker.InputText = Scenes.Ui("Text", marker.Symbol.transform, typeof(Text)).GetComponent<Text>();
            marker.Symbol.textComponent = marker.InputText;
            marker.Info = Scenes.Ui("Info", row.transform, typeof(Text)).GetComponent<Text>();
            if (endEdit)
            {
                // Bound to the row, as the inspector binds a method without arguments to onEndEdit, so the
                // copies of the template call their own row.
                marker.Symbol.onEndEdit.AddPersistentListener(Scenes.Bind<Marker, string>(marker, MarkerEndEdit));
            }
            return row;
        }

        static void MarkerEndEdit(Marker marker, string text)
        {
            marker.OnInputEnd();
        }
    }
}
