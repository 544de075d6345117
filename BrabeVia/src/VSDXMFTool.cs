using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UTAU;

namespace BrabeVia
{
    /// <summary>
    /// Marker-file tool: opens a dictionary (.lsd) and a marker file (.vsdxmf or oto.ini), lists
    /// its entries as Marker rows, and hands a copy of them to the OTOConverter panel. The
    /// converter's "import" (CoverMarkFile) replaces the entries with the converted ones and
    /// overwrites the opened file with them, in its own format.
    /// </summary>
    public class VSDXMFTool : MonoBehaviour
    {
        /// <summary>
        /// The dictionary that rows and the converter check symbols against; empty until one is
        /// opened.
        /// </summary>
        public static LSD LSD = LSD.OpenLSD(null);
        /// <summary>
        /// The names of the .wav files in the marker file's folder.
        /// </summary>
        public static List<string> WaveNames = new List<string>();

        public OTOConverter OTOConverter;
        public GameObject P_Marker;
        public Transform MarkerContent;
        public Text LSDPath;
        public Text MarkFilePath;
        List<VSDXMF> VSDXMFs = new List<VSDXMF>();
        List<Marker> Markers = new List<Marker>();
        string markFilePath;

        void Awake()
        {
            OpenLSD();
            OpenMarkFile();
        }

        public void OpenLSD()
        {
            string path = FileHandle.OpenFile("请选择字典文件", Filter.LSDFILTER);
            if (path == null)
                return;
            LSD = LSD.OpenLSD(path);
            LSDPath.text = path;
            // The symbol checks of the rows depend on the dictionary.
            foreach (var marker in Markers)
                marker.CorrectUI();
        }

        public void OpenMarkFile()
        {
            string path = FileHandle.OpenFile("请选择标记文件", Filter.MFFILTER);
            if (path == null)
                return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            List<VSDXMF> vsdxmfs;
            if (Path.GetExtension(path).ToLower() == ".ini")
            {
                List<string> samples = new List<string>();
                List<OTO> otos = OTO.ReadOTO(path, samples);
                vsdxmfs = otos == null ? null : OTO.OTO2VSDXMF(dir, otos, samples);
            }
            else
                vsdxmfs = VSDXMF.ReadVSDXMF(path);
            if (vsdxmfs == null)
            {
                MarkFilePath.text = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">文件无效！</color>";
                return;
            }
            markFilePath = path;
            MarkFilePath.text = path;
            WaveNames = new List<string>();
            foreach (var item in new DirectoryInfo(dir).GetFiles())
                if (item.Extension == ".wav")
                    WaveNames.Add(item.Name);
            ShowMarkers(vsdxmfs);
        }

        /// <summary>
        /// Opens the converter on a copy of the entries, so that they change only when the
        /// converter imports them back.
        /// </summary>
        public void ShowConverter()
        {
            OTOConverter.Show(Copy(VSDXMFs));
        }

        /// <summary>
        /// Takes the given entries (copied) as the marker file's and writes them over the opened
        /// file: oto.ini through UTAU.OTO, anything else as .vsdxmf.
        /// </summary>
        public void CoverMarkFile(List<VSDXMF> vsdxmfs)
        {
            ShowMarkers(Copy(vsdxmfs));
            if (markFilePath == null)
                return;
            if (Path.GetExtension(markFilePath).ToLower() == ".ini")
                OTO.WriteOTO(OTO.VSDXMF2OTO(VSDXMFs), markFilePath);
            else
                VSDXMF.WriteVSDXMF(VSDXMFs, markFilePath);
        }

        void ShowMarkers(List<VSDXMF> vsdxmfs)
        {
            foreach (var marker in Markers)
                Destroy(marker.gameObject);
            Markers.Clear();
            VSDXMFs = vsdxmfs;
            foreach (var vsdxmf in VSDXMFs)
            {
                Marker marker = Instantiate(P_Marker, MarkerContent).GetComponent<Marker>();
                marker.VSDXMF = vsdxmf;
                marker.CorrectUI();
                Markers.Add(marker);
            }
        }

        static List<VSDXMF> Copy(List<VSDXMF> vsdxmfs)
        {
            List<VSDXMF> copy = new List<VSDXMF>();
            foreach (var v in vsdxmfs)
                copy.Add(new VSDXMF(v.Symbol, v.FileName, v.CP, v.PP, v.SP, v.EP, v.Overlap));
            return copy;
        }
    }
}
