/*
 * Builds a full marker table for a pronunciation dictionary chosen at startup, lets the user
 * overwrite its entries from an imported marker file, and saves the table. Awake lays the table
 * out in three blocks. Import reads and converts markers, and Apply puts them into the table. Save
 * writes the whole table.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using BrabeVia;
using UnityEngine.UI;

namespace BrabeVia
{
    public class IndividualTool : MonoBehaviour
    {
        LSD LSD;
        List<string> pronunciations;
        public Text LSDPath;
        List<VSDXMF> VSDXMFs;
        List<VSDXMF> ImportMarker;
        /// <summary>
        /// The app quits when no dictionary file is chosen. For P pronunciations the table has P +
        /// P*P + P entries: with a and b it is ' a' and ' b', then 'a a', 'b a', 'a b' and 'b b',
        /// then 'a ' and 'b '.
        /// </summary>
        void Awake()
        {
            var LSDFile = FileHandle.OpenFile("请选择字典文件", Filter.LSDFILTER);
            if (LSDFile == null)
            {
                Application.Quit();
                return;
            }
            LSDPath.text = LSDFile;
            LSD = LSD.OpenLSD(LSDFile);
            VSDXMFs = new List<VSDXMF>();
            // Read once and kept, so its order matches the first block of VSDXMFs, which Apply
            // depends on.
            pronunciations = LSD.Pronunciations;
            foreach (var item in pronunciations)
            {
                VSDXMFs.Add(new VSDXMF(" " + item, item + ".wav", 0,0,0,0,0));
            }
            foreach (var item in pronunciations)
            {
                var source = "# " + item;
                for (int i = 0;i<pronunciations.Count;i++)
                {
                    VSDXMFs.Add(new VSDXMF(pronunciations[i] + " " + item, source, 0, 0, 0, 0, 0));
                }
            }
            foreach (var item in pronunciations)
            {
                VSDXMFs.Add(new VSDXMF(item + " ", item + ".wav", 0, 0, 0, 0, 0));
            }
        }
        private void Start()
        {

        }
        private void Update()
        {

        }
        public void Import()
        {
            var MfFile = FileHandle.OpenFile("请选择标记文件", Filter.MFFILTER);
            if (MfFile == null)
            {
                return;
            }
            string extension = Path.GetExtension(MfFile);
            switch (extension)
            {
                case ".ini":
                    // The OTO reader fills samples, and the markers are converted together with
                    // the .ini file's folder.
                    string dir = Path.GetDirectoryName(MfFile);
                    List<string> samples = new List<string>();
                    ImportMarker = UTAU.OTO.OTO2VSDXMF(dir, UTAU.OTO.ReadOTO(MfFile, samples), samples);
                    Apply();
                    break;
                case ".vsdxmf":
                    break;
            }
        }
        /// <summary>
        /// ImportMarker must be set by Import first. A marker named exactly like the pronunciation
        /// at position i gets a leading space and replaces VSDXMFs[i], the first-block entry. Any
        /// other marker replaces the first entry with the same Symbol, and a marker with no match
        /// is dropped.
        /// </summary>
        public void Apply()
        {
            foreach (var item in ImportMarker)
            {
                var i = pronunciations.IndexOf(item.Symbol);
                if (i != -1)
                {
                    item.Symbol = " " + item.Symbol;
                    VSDXMFs[i] = item;
                }
                else
                {
                    for (int j = 0; j < VSDXMFs.Count; j++)
                    {
                        if (VSDXMFs[j].Symbol == item.Symbol)
                        {
                            VSDXMFs[j] = item;
                            break;
                        }
                    }
                }
            }
        }
        public void Save()
        {
            // Nothing is written when the save dialog returns null.
            string path = FileHandle.SaveFile("请选择保存路径", "vsdxmf");
            if (path != null)
            {
                VSDXMF.WriteVSDXMF(VSDXMFs, path);
            }
        }
    }
}
