/*
 * Colour themes are loaded and saved through one static entry point that must have VSEditor
 * assigned first. SetColor reads every line of the chosen theme file, splits it at '=', and hands
 * the parsed colour to the matching setter on the piano, track, track axis or function panel
 * reached through VSEditor. GetColor turns each saved text back into a Color. SaveColor walks the
 * same panels in the same key order, reads their current colours and writes the whole theme in one
 * call, so a file it writes can be reloaded by SetColor key for key.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Colour themes, one ini file per theme named after it, with key=value lines whose values are
    /// Color.ToString() text.
    /// </summary>
    public static class ColorSetting
    {
        /// <summary>
        /// Shared by all three methods and never assigned in this class; every panel lookup goes
        /// through it, so it must point at the live editor before a theme is loaded or saved.
        /// </summary>
        public static VSEditor VSEditor;
        /// <summary>
        /// Keys must match the names written by SaveColor; unknown keys are ignored and missing
        /// ones leave the current colour.
        /// </summary>
        public static void SetColor(string name)
        {
            // The name is used as given, so a theme named Dark is read from ColorSettingPath
            // followed by a backslash and Dark.ini. All lines are read before the loop starts, so
            // a missing file throws before any colour changes.
            string[] lines = File.ReadAllLines(VSEditor.ColorSettingPath + "\\" + name + ".ini");
            // One array is reused for every line; only index 0 and 1 are read, so any text after a
            // second '=' is dropped.
            string[] keyValue;
            // ReadAllLines splits on CR, LF or CRLF, so the CRLF line ends that SaveColor writes
            // never reach the split.
            foreach (string s in lines)
            {
                // A known key without '=' throws here.
                keyValue = s.Split('=');
                // Keys are matched exactly and case-sensitively, with no trimming, so a leading
                // space or different casing sends the line to default.
                switch (keyValue[0])
                {
                    // Each case parses its value before calling its setter, so a bad colour throws
                    // out of the loop midway: lines above it are already applied and lines below
                    // are not, leaving a mixed theme. A repeated key calls its setter again, in
                    // file order.
                    case "PianoWriteKey":
                        VSEditor.PianoWindowRender.SetWriteKey(GetColor(keyValue[1]));
                        break;
                    case "PianoBlackKey":
                        VSEditor.PianoWindowRender.SetBlackKey(GetColor(keyValue[1]));
                        break;
                    case "PianoKeyLine":
                        VSEditor.PianoWindowRender.SetKeyLine(GetColor(keyValue[1]));
                        break;
                    case "PianoGroupLine":
                        VSEditor.PianoWindowRender.SetGroupLine(GetColor(keyValue[1]));
                        break;
                    case "PianoBarLine":
                        VSEditor.PianoWindowRender.SetBarLine(GetColor(keyValue[1]));
                        break;
                    case "PianoBeatLine":
                        VSEditor.PianoWindowRender.SetBeatLine(GetColor(keyValue[1]));
                        break;
                    case "PianoQuantificationLine":
                        VSEditor.PianoWindowRender.SetQuantificationLine(GetColor(keyValue[1]));
                        break;
                    case "PianoImage":
                        VSEditor.PianoWindowRender.SetImage(GetColor(keyValue[1]));
                        break;
                    // TrackBack feeds the track window's SetLine, and SaveColor writes this key
                    // from TrackWindowRender.Line, so the names differ but the pair round-trips
                    // together.
                    case "TrackBack":
                        VSEditor.TrackWindowRender.SetLine(GetColor(keyValue[1]));
                        break;
                    case "TrackWindow":
                        VSEditor.TrackWindowRender.SetTrackWindow(GetColor(keyValue[1]));
                        break;
                    case "TrackBarLine":
                        VSEditor.TrackWindowRender.SetBarLine(GetColor(keyValue[1]));
                        break;
                    case "TrackBeatLine":
                        VSEditor.TrackWindowRender.SetBeatLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisBack":
                        VSEditor.TrackAxisRender.SetBack(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisBarLine":
                        VSEditor.TrackAxisRender.SetBarLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisBeatLine":
                        VSEditor.TrackAxisRender.SetBeatLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisQuantificationLine":
                        VSEditor.TrackAxisRender.SetQuantificationLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisHLine":
                        VSEditor.TrackAxisRender.SetHLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisSideHLine":
                        VSEditor.TrackAxisRender.SetSideHLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisSideVLine":
                        VSEditor.TrackAxisRender.SetSideVLine(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisText":
                        VSEditor.TrackAxisRender.SetText(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisTBBack":
                        VSEditor.TrackAxisRender.SetTBBack(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisTBText":
                        VSEditor.TrackAxisRender.SetTBText(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisCursor":
                        VSEditor.TrackAxisRender.SetCursor(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisCursorHead":
                        VSEditor.TrackAxisRender.SetCursorHead(GetColor(keyValue[1]));
                        break;
                    case "TrackAxisStartAndEnd":
                        VSEditor.TrackAxisRender.SetStartAndEnd(GetColor(keyValue[1]));
                        break;
                    case "FunctionLine":
                        VSEditor.Function.SetLine(GetColor(keyValue[1]));
                        break;
                    case "FunctionBack":
                        VSEditor.Function.SetBack(GetColor(keyValue[1]));
                        break;
                    case "FunctionText":
                        VSEditor.Function.SetText(GetColor(keyValue[1]));
                        break;
                    case "FunctionButton":
                        VSEditor.Function.SetButton(GetColor(keyValue[1]));
                        break;
                    case "FunctionButtonHighLight":
                        VSEditor.Function.SetButtonHighLight(GetColor(keyValue[1]));
                        break;
                    case "FunctionButtonBack":
                        VSEditor.Function.SetButtonBack(GetColor(keyValue[1]));
                        break;
                    case "FunctionParameterButton":
                        VSEditor.Function.SetParameterButton(GetColor(keyValue[1]));
                        break;
                    case "FunctionParameterText":
                        VSEditor.Function.SetParameterText(GetColor(keyValue[1]));
                        break;
                    case "FunctionSliderBack":
                        VSEditor.Function.SetSliderBack(GetColor(keyValue[1]));
                        break;
                    case "FunctionSliderFrame":
                        VSEditor.Function.SetSliderFrame(GetColor(keyValue[1]));
                        break;
                    case "FunctionSliderHandle":
                        VSEditor.Function.SetSliderHandle(GetColor(keyValue[1]));
                        break;
                    // Blank lines split into a single empty key and also end up here, so they do
                    // no harm.
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Where a colour is shared by several graphics, only the first one's colour is read, so
        /// all of them are taken to hold the same colour.
        /// </summary>
        public static void SaveColor(string name)
        {
            // Built exactly as in SetColor, so saving under a name and loading that name touch the
            // same file.
            string file = VSEditor.ColorSettingPath + "\\" + name + ".ini";
            // Each entry is appended as key, '=', the colour's ToString text and CRLF; opaque red
            // gives PianoWriteKey=RGBA(1.000, 0.000, 0.000, 1.000), which GetColor parses back.
            string ini = "";
            //Piano
            #region PianoWindowRender
            ini += "PianoWriteKey";
            ini += "=";
            // Plain Color values are read straight from the renderer here, while later keys read
            // .color from a Graphic or from element 0 of a collection.
            ini += VSEditor.PianoWindowRender.WriteKey.ToString();
            ini += "\r\n";
            ini += "PianoBlackKey";
            ini += "=";
            ini += VSEditor.PianoWindowRender.BlackKey.ToString();
            ini += "\r\n";
            ini += "PianoKeyLine";
            ini += "=";
            ini += VSEditor.PianoWindowRender.KeyLine.ToString();
            ini += "\r\n";
            ini += "PianoGroupLine";
            ini += "=";
            ini += VSEditor.PianoWindowRender.GroupLine.ToString();
            ini += "\r\n";
            ini += "PianoBarLine";
            ini += "=";
            ini += VSEditor.PianoWindowRender.BarLine.ToString();
            ini += "\r\n";
            ini += "PianoBeatLine";
            ini += "=";
            ini += VSEditor.PianoWindowRender.BeatLine.ToString();
            ini += "\r\n";
            ini += "PianoQuantificationLine";
            ini += "=";
            ini += VSEditor.PianoWindowRender.QuantificationLine.ToString();
            ini += "\r\n";
            ini += "PianoImage";
            ini += "=";
            // PianoImage is read from VSEditor.Image, while loading applies it through
            // PianoWindowRender.SetImage.
            ini += VSEditor.Image.color.ToString();
            ini += "\r\n";
            #endregion
            //Track
            #region TrackWindowRender
            ini += "TrackBack";
            ini += "=";
            ini += VSEditor.TrackWindowRender.Line.ToString();
            ini += "\r\n";
            ini += "TrackWindow";
            ini += "=";
            // TrackWindow is the one Track key read from a Graphic's color rather than from a
            // stored Color value.
            ini += VSEditor.TrackWindowRender.TrackWindow.color.ToString();
            ini += "\r\n";
            ini += "TrackBarLine";
            ini += "=";
            ini += VSEditor.TrackWindowRender.BarLine.ToString();
            ini += "\r\n";
            ini += "TrackBeatLine";
            ini += "=";
            ini += VSEditor.TrackWindowRender.BeatLine.ToString();
            ini += "\r\n";
            #endregion
            #region TrackAxisRender
            // The TrackAxis entries mix stored Color values such as Back and BarLine with
            // first-element reads of graphic groups such as HLine and Text.
            ini += "TrackAxisBack";
            ini += "=";
            ini += VSEditor.TrackAxisRender.Back.ToString();
            ini += "\r\n";
            ini += "TrackAxisBarLine";
            ini += "=";
            ini += VSEditor.TrackAxisRender.BarLine.ToString();
            ini += "\r\n";
            ini += "TrackAxisBeatLine";
            ini += "=";
            ini += VSEditor.TrackAxisRender.BeatLine.ToString();
            ini += "\r\n";
            ini += "TrackAxisQuantificationLine";
            ini += "=";
            ini += VSEditor.TrackAxisRender.QuantificationLine.ToString();
            ini += "\r\n";
            ini += "TrackAxisHLine";
            ini += "=";
            // Element 0 stands for the whole HLine group; an empty group makes this index throw
            // and the save stops before anything is written.
            ini += VSEditor.TrackAxisRender.HLine[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisSideHLine";
            ini += "=";
            ini += VSEditor.TrackAxisRender.SideHLine[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisSideVLine";
            ini += "=";
            ini += VSEditor.TrackAxisRender.SideVLine[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisText";
            ini += "=";
            // TrackAxisText comes from the first Text element's color, and SetColor hands it back
            // through SetText as a single colour.
            ini += VSEditor.TrackAxisRender.Text[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisTBBack";
            ini += "=";
            ini += VSEditor.TrackAxisRender.TBBack.ToString();
            ini += "\r\n";
            ini += "TrackAxisTBText";
            ini += "=";
            ini += VSEditor.TrackAxisRender.TBText.ToString();
            ini += "\r\n";
            ini += "TrackAxisCursor";
            ini += "=";
            ini += VSEditor.TrackAxisRender.Cursor[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisCursorHead";
            ini += "=";
            ini += VSEditor.TrackAxisRender.CursorHead[0].color.ToString();
            ini += "\r\n";
            ini += "TrackAxisStartAndEnd";
            ini += "=";
            ini += VSEditor.TrackAxisRender.StartAndEnd[0].color.ToString();
            ini += "\r\n";
            #endregion
            //Function
            #region Function
            ini += "FunctionLine";
            ini += "=";
            // FunctionLine is read from a single graphic, while every other Function key reads
            // element 0 of its group.
            ini += VSEditor.Function.Line.color.ToString();
            ini += "\r\n";
            ini += "FunctionBack";
            ini += "=";
            ini += VSEditor.Function.Back[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionText";
            ini += "=";
            ini += VSEditor.Function.Text[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionButton";
            ini += "=";
            ini += VSEditor.Function.Button[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionButtonHighLight";
            ini += "=";
            ini += VSEditor.Function.ButtonHighLight[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionButtonBack";
            ini += "=";
            ini += VSEditor.Function.ButtonBack[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionParameterButton";
            ini += "=";
            ini += VSEditor.Function.ParameterButton[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionParameterText";
            ini += "=";
            ini += VSEditor.Function.ParameterText[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionSliderBack";
            ini += "=";
            ini += VSEditor.Function.SliderBack[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionSliderFrame";
            ini += "=";
            ini += VSEditor.Function.SliderFrame[0].color.ToString();
            ini += "\r\n";
            ini += "FunctionSliderHandle";
            ini += "=";
            ini += VSEditor.Function.SliderHandle[0].color.ToString();
            ini += "\r\n";
            #endregion
            // The text is only written after every key has been built, so an earlier throw leaves
            // any existing file as it was; WriteAllText creates the file or replaces it whole.
            File.WriteAllText(file, ini);
        }
        /// <summary>
        /// Expects the "RGBA(r, g, b, a)" form Color.ToString() writes; splitting on ',', '(' and
        /// ')' leaves the prefix at index 0 and the four parts at 1..4.
        /// </summary>
        public static Color GetColor(string color)
        {
            // Tracing "RGBA(0.500, 0.250, 1.000, 1.000)" gives RGBA, 0.500, " 0.250", " 1.000", "
            // 1.000" and an empty last element after ')', which is ignored. Any prefix works, as
            // only positions 1 to 4 are read. Fewer than four numbers throws
            // IndexOutOfRangeException, and non-numeric text throws FormatException. Values are
            // not clamped, so numbers outside 0 to 1 pass into the Color unchanged.
            string[] colors = color.Split(',', '(', ')');
            // Convert.ToSingle accepts the leading space after each comma. Values were saved with
            // three decimals and '.', so they are read in the invariant culture, and a save and
            // reload can round them.
            return new Color(Convert.ToSingle(colors[1], CultureInfo.InvariantCulture), Convert.ToSingle(colors[2], CultureInfo.InvariantCulture), Convert.ToSingle(colors[3], CultureInfo.InvariantCulture), Convert.ToSingle(colors[4], CultureInfo.InvariantCulture));
        }
    }
}
