/*
 * Loads and saves the editor's preferences as a text file of key=value lines at
 * VSEditor.SettingPath, applying each value directly to the VSEditor control it belongs to.
 * SetSetting needs VSEditor to be assigned and its dropdowns, scale slider and scroll table to be
 * in place. A value that cannot be used falls back to a default chosen for its key, and unknown
 * keys are ignored. SaveSetting writes the same keys in a fixed order with CRLF line ends, in
 * forms SetSetting parses back: enum names, True/False, and numbers formatted for the current
 * culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BrabeVia
{
    public static class Setting
    {
        static string Version = "Beta0.0.0";
        public static VSEditor VSEditor;
        public static void SetSetting()
        {
            string[] lines = File.ReadAllLines(VSEditor.SettingPath);
            string[] keyValue;
            foreach (string s in lines)
            {
                // Only the text between the first and second '=' is used as the value, and a line
                // whose key matches no case is skipped.
                keyValue = s.Split('=');
                switch (keyValue[0])
                {
                    case "Version":
                        Version = keyValue[1];
                        break;
                    case "ColorSetting":
                        // Colors are stored by display name and matched to a position in
                        // ColorSettings.
                        int index = VSEditor.ColorSettings.IndexOf(keyValue[1]);
                        if (index == -1) //If the file's gone.
                            VSEditor.ColorChoose.value = VSEditor.ColorSettings.IndexOf("Default");
                        else
                            VSEditor.ColorChoose.value = index;
                        break;
                    case "Scale":
                        float scale;
                        try
                        {
                            // Convert.ToSingle uses the current culture, which matches how
                            // SaveSetting formats the number; a value that fails to parse sets the
                            // slider to 0.
                            scale = Convert.ToSingle(keyValue[1]);
                        }
                        catch
                        {
                            scale = 0;
                        }
                        VSEditor.Scale.Slider.value = scale;
                        break;
                    case "ScaleByUser":
                        VSEditor.ScaleByUser = Convert.ToBoolean(keyValue[1]);
                        break;
                    case "Scroll.None":
                        // The entry is removed first so the parsed value, or the fallback when the
                        // text is not a ScrollType member, replaces any value already there; each
                        // modifier key has its own fallback.
                        VSEditor.ScrollMatch.Remove("None");
                        try
                        {
                            VSEditor.ScrollMatch.Add("None", (VSEditor.ScrollType)Enum.Parse(typeof(VSEditor.ScrollType), keyValue[1]));
                        }
                        catch
                        {
                            VSEditor.ScrollMatch.Add("None", VSEditor.ScrollType.Scale);
                        }
                        break;
                    case "Scroll.Ctrl":
                        VSEditor.ScrollMatch.Remove("Ctrl");
                        try
                        {
                            VSEditor.ScrollMatch.Add("Ctrl", (VSEditor.ScrollType)Enum.Parse(typeof(VSEditor.ScrollType), keyValue[1]));
                        }
                        catch
                        {
                            VSEditor.ScrollMatch.Add("Ctrl", VSEditor.ScrollType.Horizontalmove);
                        }
                        break;
                    case "Scroll.Shift":
                        VSEditor.ScrollMatch.Remove("Shift");
                        try
                        {
                            VSEditor.ScrollMatch.Add("Shift", (VSEditor.ScrollType)Enum.Parse(typeof(VSEditor.ScrollType), keyValue[1]));
                        }
                        catch
                        {
                            VSEditor.ScrollMatch.Add("Shift", VSEditor.ScrollType.VerticalMove);
                        }
                        break;
                    case "Scroll.Alt":
                        VSEditor.ScrollMatch.Remove("Alt");
                        try
                        {
                            VSEditor.ScrollMatch.Add("Alt", (VSEditor.ScrollType)Enum.Parse(typeof(VSEditor.ScrollType), keyValue[1]));
                        }
                        catch
                        {
                            VSEditor.ScrollMatch.Add("Alt", VSEditor.ScrollType.Quantification);
                        }
                        break;
                    case "InputDevice":
                        // The stored name is matched against the option texts, and when nothing
                        // matches, the current selection stays.
                        for (int i = 0; i < VSEditor.InputDevices.options.Count; i++)
                        {
                            if (VSEditor.InputDevices.options[i].text == keyValue[1])
                            {
                                VSEditor.InputDevices.value = i;
                                break;
                            }
                        }
                        break;
                    case "SingerPath":
                        // Each SingerPath line appends one path, so the list keeps the paths in
                        // file order, duplicates included.
                        VSEditor.UserSingerPaths.Add(keyValue[1]);
                        break;
                    default:
                        break;
                }
            }
            // Unless the user set a scale, the DPI picks one against 96 dpi: 144 dpi gives a ratio
            // of 1.5, about 3.44 on the slider. An unknown DPI (0) leaves the scale as it is.
            if (!VSEditor.ScaleByUser)
            {
                float dpi = Screen.dpi;
                if (dpi != 96 && dpi > 0)
                    VSEditor.Scale.Slider.value = Mathf.Log(dpi / 96, Scale.sensitivity);
            }
        }
        public static void SaveSetting()
        {
            string file = VSEditor.SettingPath;
            string ini = "";
            #region Version
            ini += "Version";
            ini += "=";
            ini += Version;
            ini += "\r\n";
            #endregion
            #region ColorSetting
            ini += "ColorSetting";
            ini += "=";
            // The color is saved as the selected option's text, which SetSetting looks up in
            // ColorSettings, so the names in both lists have to agree for the choice to load back.
            ini += VSEditor.ColorChoose.options[VSEditor.ColorChoose.value].text;
            ini += "\r\n";
            #endregion
            #region Scale
            ini += "Scale";
            ini += "=";
            // The float is written with the current culture's formatting, the same formatting
            // Convert.ToSingle reads.
            ini += VSEditor.Scale.Slider.value;
            ini += "\r\n";
            #endregion
            #region Scale.ByUser
            ini += "ScaleByUser";
            ini += "=";
            // The bool is written as True or False, which Convert.ToBoolean reads back.
            ini += VSEditor.ScaleByUser;
            ini += "\r\n";
            #endregion
            #region Scroll
            //None
            ini += "Scroll.None";
            ini += "=";
            // The indexer needs all four modifier entries to be present in ScrollMatch; the enum
            // value is written by name so Enum.Parse can read it back.
            ini += VSEditor.ScrollMatch["None"];
            ini += "\r\n";
            //Ctrl
            ini += "Scroll.Ctrl";
            ini += "=";
            ini += VSEditor.ScrollMatch["Ctrl"];
            ini += "\r\n";
            //Shift
            ini += "Scroll.Shift";
            ini += "=";
            ini += VSEditor.ScrollMatch["Shift"];
            ini += "\r\n";
            //Alt
            ini += "Scroll.Alt";
            ini += "=";
            ini += VSEditor.ScrollMatch["Alt"];
            ini += "\r\n";
            #endregion
            #region Devices
            // The device line is left out when no record device is set, so the next load keeps
            // whatever InputDevices already selects.
            if (VSEditor.recordDevice != null)
            {
                ini += "InputDevice";
                ini += "=";
                ini += VSEditor.recordDevice;
                ini += "\r\n";
            }
            #endregion
            #region Singers
            for (int i = 0; i < VSEditor.UserSingerPaths.Count; i++)
            {
                ini += "SingerPath";
                ini += "=";
                ini += VSEditor.UserSingerPaths[i];
                ini += "\r\n";
            }
            #endregion
            // The whole file is replaced with the text built above.
            File.WriteAllText(file, ini);
        }
    }
}
