/*
 * Builds file-type filter strings from a description and a list of extensions. It also holds
 * shared static filters for the file kinds the program works with, labeled with Chinese
 * descriptions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    public class Filter
    {
        private string discription;
        public List<string> formats;

        /// <summary>
        /// Joins the extensions as "*.ext" separated by semicolons. It returns the description, the
        /// pattern in brackets, a null character and then the bare pattern, so {"wav","mp3"} with
        /// "d" gives "d(*.wav;*.mp3)\0*.wav;*.mp3". formats needs at least one entry, because
        /// formats[0] is always read.
        /// </summary>
        public string filter
        {
            get
            {
                string filter = "*.";
                filter += formats[0];
                for (int i = 1; i < formats.Count; i++)
                {
                    filter += ";*.";
                    filter += formats[i];
                }
                return discription + "(" + filter + ")\0" + filter;
            }
        }

        public Filter(string format)
        {
            formats = new List<string>();
            formats.Add(format);
            discription = "";
        }

        public Filter(string format, string discription)
        {
            formats = new List<string>();
            formats.Add(format);
            this.discription = discription;
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes to that list change
        /// the filter.
        /// </summary>
        public Filter(List<string> formats, string discription)
        {
            this.formats = formats;
            this.discription = discription;
        }

        /// <summary>
        /// The "*" entry expands to the pattern "*.*". These instances are static and formats is
        /// public, so changing one changes it for every user.
        /// </summary>
        public static Filter ALLFILTER = new Filter("*", "所有文件");
        public static Filter VSPXFILTER = new Filter("vspx", "VS工程文件");
        public static Filter PROJECTFILTER = new Filter(new List<string> { "vspx", "vsqx", "svp", "mid" }, "工程文件");
        public static Filter SRDXFILTER = new Filter("srdx", "歌手配置文件");
        public static Filter WAVEFILTER = new Filter("wav", "波形文件");
        public static Filter MUSICFILTER = new Filter(new List<string> { "wav", "mp3" }, "音频文件");
        public static Filter IMAGEFILTER = new Filter(new List<string> { "jpg", "png" }, "图片文件");
        public static Filter INIFILTER = new Filter("ini", "配置文件");
        public static Filter VSDXMFFILTER = new Filter("vsdxmf", "VS标记文件");
        public static Filter MFFILTER = new Filter(new List<string> { "vsdxmf", "ini" }, "标记文件");
        public static Filter LSDFILTER = new Filter("lsd", "VS字典文件");
        public static Filter LSDVSDXMFFILTER = new Filter(new List<string> { "lsd", "vsdxmf" }, "VS字典文件或标记文件");
    }
}
