/*
 * Draws the editor's track window and holds helper data types for it and for the voice bank.
 * TrackWindowRender and VOC are MaskableGraphic subclasses. Their Draw methods flip the graphic's
 * color so that Unity rebuilds the mesh through OnPopulateMesh. TrackWindowRender fills the
 * visible area, lays vertical bar and beat lines from the project's beat markers, places pooled
 * bar number labels and redraws visible track boxes; VOC plots the edited track's byte values.
 * UTF8XML writes and reads a tag-per-line text format by plain string search. VSDX, VSDXIndex,
 * SymbolIndex and VSDXMF hold spectral frame data, read a binary symbol index per sample, and read
 * or write a comma-separated marker file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
   /// <summary>
   /// 轨道窗口界面的绘制类。
   /// </summary>
   public class TrackWindowRender : MaskableGraphic
   {
      /// <summary>
      /// Logical line thickness before canvas scaling; OnPopulateMesh rounds it to whole physical
      /// pixels. It is static, so every TrackWindowRender shares it.
      /// </summary>
      public static float LineWidth = 1f;

      /// <summary>
      /// Label components of the pooled bar markers, appended in DrawBarIndex in step with BarIndex
      /// so that one index names a marker and its label; being static, the list outlives any single
      /// instance.
      /// </summary>
      public static List<Text> BarText = new List<Text>();
      /// <summary>
      /// Pool of bar marker instances; it only grows, and markers the current view does not need
      /// are hidden rather than destroyed.
      /// </summary>
      List<RectTransform> BarIndex = new List<RectTransform>();

      public VSEditor VSEditor;

      public RectTransform BarIndexRect;

      public Color Line;
      public Color BarLine;
      public Color BeatLine;
      public Image TrackWindow;
      public Image TrackList;
      public RectTransform Self;
      public RectTransform View;

      /// <summary>
      /// Bottom edge of the visible area in local space (zero or negative); written by each
      /// OnPopulateMesh and read by the track box methods to find the last visible track row.
      /// </summary>
      public float up;
      /// <summary>
      /// Alternates on each Draw so the assigned color always differs from the previous one.
      /// </summary>
      bool state;

      /// <summary>调出轨道线颜色选择窗口。</summary>
      public void ShowLine() => VSEditor.ColorPicker.Show(Line, SetLine);
      /// <summary>颜色确认结果。</summary>
      /// <param name="color"></param>
      public void SetLine(Color color)
      {
         // The new background color is also copied into every track's box before both the lines
         // and the boxes are redrawn.
         Line = color;
         foreach (Track track in VSEditor.EditProject.Tracks)
         {
            track.TrackBox.Back = Line;
         }
         Draw();
         OnAllTrackBoxDraw();
      }
      /// <summary>调出轨道小节线颜色选择窗口。</summary>
      public void ShowBarLine() => VSEditor.ColorPicker.Show(BarLine, SetBarLine);
      /// <summary>颜色确认结果。</summary>
      /// <param name="color"></param>
      public void SetBarLine(Color color)
      {
         BarLine = color;
         Draw();
      }
      /// <summary>调出拍线颜色选择窗口。</summary>
      public void ShowBeatLine() => VSEditor.ColorPicker.Show(BeatLine, SetBeatLine);
      /// <summary>颜色确认结果。</summary>
      /// <param name="color"></param>
      public void SetBeatLine(Color color)
      {
         BeatLine = color;
         Draw();
      }
      /// <summary>调出轨道窗口背景颜色选择窗口。</summary>
      public void ShowTrackWindow() => VSEditor.ColorPicker.Show(TrackWindow.color, SetTrackWindow);
      /// <summary>颜色确认结果。</summary>
      /// <param name="color"></param>
      public void SetTrackWindow(Color color)
      {
         // Track window and track list share one background color.
         TrackWindow.color = color;
         TrackList.color = color;
         Draw();
      }

      protected override void Awake() { }

      void Update() { }

      /// <summary>
      /// Builds a mesh for the visible part only: one background quad from the top of the view down
      /// to up, then a thin vertical quad per subdivision line, in the bar line color at bar starts
      /// and the beat line color elsewhere. Lines sit 1920 / barDivide project units apart and
      /// every beatPerBar-th line starts a bar, so barDivide 4 and beatPerBar 4 give a line every
      /// 480 units and a bar every 1920.
      /// </summary>
      protected override void OnPopulateMesh(VertexHelper v)
      {
         // For the width below: scale 1.5 and LineWidth 1 give (int)1.5 = 1 pixel, then 1 / 1.5 /
         // 2 ≈ 0.333 units on each side of a line's x, which is one physical pixel in all; scale
         // 0.5 gives 1 unit per side, so the line never drops below one pixel.
         v.Clear();

         // 线宽
         float width = (int)(Math.Max(VSEditor.CanvasScaler.scaleFactor, 1) * LineWidth) / VSEditor.CanvasScaler.scaleFactor / 2;

         // 界面内轨道坐标范围
         float left = -Self.anchoredPosition.x, right = left + View.rect.width;
         // The top of the view is -anchoredPosition.y and the bottom is clamped to the content
         // height: view height 400, anchored y 100 and content 300 give up = -min(500, 300) =
         // -300.
         up = -Mathf.Min(View.rect.height + Self.anchoredPosition.y, Self.rect.height);

         // 绘制所有轨道线。
         UIVertex[] verts = new UIVertex[4];
         // Corners go top-left, top-right, bottom-right, bottom-left, the order AddUIVertexQuad
         // splits into two triangles.
         verts[0].position = new Vector3(left, -Self.anchoredPosition.y);
         verts[1].position = new Vector3(right, -Self.anchoredPosition.y);
         verts[2].position = new Vector3(right, up);
         verts[3].position = new Vector3(left, up);

         for (int i = 0; i < 4; i++)
         {
            verts[i].color = Line;
         }

         v.AddUIVertexQuad(verts);

         // 界面内轨道工程坐标范围
         double posMin = VSEditor.TrackX2Pos(left);
         double posMax = VSEditor.TrackX2Pos(right);

         // 获取界面内有效节奏数据。

         // 获取最后一个在界面内的标记。
         int beatIndex = VSEditor.EditProject.Beats.Count - 1;
         // Scans down to the last marker starting before the right edge; both this scan and the
         // next one stop at index 0 regardless, so Beats must hold at least one marker and marker
         // 0 is the fallback.
         for (; beatIndex > 0; beatIndex--)
            if (posMax > VSEditor.EditProject.Beats[beatIndex].Pos) break;

         // 记录最后一个在界面内的标记。
         int lastIndex = beatIndex;

         // 获取第一个在界面内的拍数据。
         for (; beatIndex > 0; beatIndex--)
            if (posMin > VSEditor.EditProject.Beats[beatIndex].Pos) break;

         // 获取当前拍的单拍细分数。
         int beatDivide = VSEditor.EditProject.Beats[beatIndex].barDivide;

         // 获取拍标记距离当前拍线的偏移。
         int offset = (int)Math.Ceiling((posMin - VSEditor.EditProject.Beats[beatIndex].Pos) / 1920d * beatDivide);

         // 遍历拍数据绘制界面内拍线。
         for (; beatIndex < lastIndex; beatIndex++)
         {
            // Before this loop offset is the first line index at or past the left edge, counted
            // from the chosen marker: marker at 0, posMin 1000 and barDivide 4 give ceil(2.08) =
            // 3, a line at 1440. i counts the lines up to the next marker, beatPerBar per bar
            // between them.
            for (int i = VSEditor.EditProject.Beats[beatIndex].beatPerBar * (VSEditor.EditProject.Beats[beatIndex + 1].barIndex - VSEditor.EditProject.Beats[beatIndex].barIndex); offset < i; offset++)
            {
               // A view starting left of the first marker gives negative offsets; the C# remainder
               // keeps the sign, so only exact multiples of beatPerBar yield 0 and become bar
               // lines.
               if (offset % VSEditor.EditProject.Beats[beatIndex].beatPerBar == 0)
               {
                  UIVertex[] uiVertexs = new UIVertex[4];
                  // offset * 1920 / beatDivide is integer arithmetic, so a barDivide that does not
                  // divide 1920 truncates, e.g. barDivide 7 and offset 1 give 274.
                  float trackX = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / beatDivide);
                  uiVertexs[0].position = new Vector3(trackX - width, -Self.anchoredPosition.y);
                  uiVertexs[1].position = new Vector3(trackX + width, -Self.anchoredPosition.y);
                  uiVertexs[2].position = new Vector3(trackX + width, up);
                  uiVertexs[3].position = new Vector3(trackX - width, up);

                  for (int n = 0; n < 4; n++)
                  {
                     uiVertexs[n].color = BarLine;
                  }

                  v.AddUIVertexQuad(uiVertexs);
               }
               else
               {
                  UIVertex[] uiVertexs = new UIVertex[4];
                  float trackX = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / beatDivide);
                  uiVertexs[0].position = new Vector3(trackX - width, -Self.anchoredPosition.y);
                  uiVertexs[1].position = new Vector3(trackX + width, -Self.anchoredPosition.y);
                  uiVertexs[2].position = new Vector3(trackX + width, up);
                  uiVertexs[3].position = new Vector3(trackX - width, up);

                  for (int n = 0; n < 4; n++)
                  {
                     uiVertexs[n].color = BeatLine;
                  }

                  v.AddUIVertexQuad(uiVertexs);
               }
            }

            // 先记录好移动长度
            beatDivide = VSEditor.EditProject.Beats[beatIndex + 1].barDivide;
            // The next segment counts from its own marker, which sits on a bar start, so offset 0
            // there draws a bar line.
            offset = 0;
         }

         // 绘制最后一个拍数据之后的拍线。
         for (float i = 0; i < right; )
         {
            // Past the last marker the grid keeps that marker's spacing; i holds the x of the
            // latest line, so the first line at or past right is still drawn, and since i starts
            // at 0 nothing is drawn when right is not positive.
            int beat = offset % VSEditor.EditProject.Beats[beatIndex].beatPerBar;
            if (beat == 0)
            {
               UIVertex[] uiVertexs = new UIVertex[4];
               i = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / beatDivide);
               uiVertexs[0].position = new Vector3(i - width, -Self.anchoredPosition.y);
               uiVertexs[1].position = new Vector3(i + width, -Self.anchoredPosition.y);
               uiVertexs[2].position = new Vector3(i + width, up);
               uiVertexs[3].position = new Vector3(i - width, up);

               for (int n = 0; n < 4; n++)
               {
                  uiVertexs[n].color = BarLine;
               }

               v.AddUIVertexQuad(uiVertexs);
            }
            else
            {
               UIVertex[] uiVertexs = new UIVertex[4];
               i = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / beatDivide);
               uiVertexs[0].position = new Vector3(i - width, -Self.anchoredPosition.y);
               uiVertexs[1].position = new Vector3(i + width, -Self.anchoredPosition.y);
               uiVertexs[2].position = new Vector3(i + width, up);
               uiVertexs[3].position = new Vector3(i - width, up);

               for (int n = 0; n < 4; n++)
               {
                  uiVertexs[n].color = BeatLine;
               }

               v.AddUIVertexQuad(uiVertexs);
            }

            offset++;
         }
      }

      /// <summary>
      /// Rows are 80 units tall: anchored y 100 and up -500 give _start 1 and _end 6.25, so tracks
      /// 1 to 6 are drawn, the last one only partly visible.
      /// </summary>
      public void OnAllTrackBoxDraw()
      {
         int _start = (int)(Self.anchoredPosition.y / 80f);
         // _end stays fractional so a partly visible last row still passes i < _end, and the clamp
         // to Tracks.Count keeps the index in range.
         float _end = Mathf.Min(-up / 80f, VSEditor.EditProject.Tracks.Count);

         for (int i = _start; i < _end; i++)
         {
            VSEditor.EditProject.Tracks[i].TrackBox.Draw();
         }
      }
      public void OnAudioTrackBoxDraw()
      {
         int _start = (int)(Self.anchoredPosition.y / 80f);
         float _end = Mathf.Min(-up / 80f, VSEditor.EditProject.Tracks.Count);

         for (int i = _start; i < _end; i++)
         {
            // Same visible row range as OnAllTrackBoxDraw, but note tracks are left as they are.
            if (VSEditor.EditProject.Tracks[i] is not NoteTrack)
               VSEditor.EditProject.Tracks[i].TrackBox.Draw();
         }
      }

      /// <summary>切换颜色以触发重绘，并刷新节标、轨道和游标。</summary>
      public void Draw()
      {
         color = state ? Color.white : Color.black;
         state = !state;

         // Assigning color only marks the mesh dirty; the rebuild, and with it the new up, comes
         // later in the canvas update, so the steps below use the up from the previous build.
         DrawBarIndex();
         OnAllTrackBoxDraw();
         VSEditor.DrawTrackCursor();
         VSEditor.DrawTrackStart();
         VSEditor.DrawTrackEnd();
      }
      /// <summary>
      /// Places one numbered marker per bar start, using the same marker search as OnPopulateMesh
      /// but stepping by bars. divide = barDivide / beatPerBar is bars per 1920 units, so barDivide
      /// 8 and beatPerBar 4 give a marker every 960 units, matching the bar lines in the mesh.
      /// </summary>
      public void DrawBarIndex()
      {
         List<float> index = new List<float>();
         List<int> text = new List<int>();

         // Only the left edge is widened: left moves 20 units out and right = left + width + 20
         // falls back on the view's right edge, so a label whose bar lies just off the left still
         // shows.
         float left = -Self.anchoredPosition.x - 20f, right = left + View.rect.width + 20f;

         double posMin = VSEditor.TrackX2Pos(left);
         double posMax = VSEditor.TrackX2Pos(right);

         // 获取最后一个在界面内的标记。
         int beatIndex = VSEditor.EditProject.Beats.Count - 1;
         for (; beatIndex > 0; beatIndex--)
            if (posMax > VSEditor.EditProject.Beats[beatIndex].Pos) break;

         // 记录最后一个在界面内的标记。
         int lastIndex = beatIndex;

         // 获取第一个在界面内的拍数据。
         for (; beatIndex > 0; beatIndex--)
            if (posMin > VSEditor.EditProject.Beats[beatIndex].Pos) break;

         // 获取当前拍的单拍细分数。
         float divide = (float)VSEditor.EditProject.Beats[beatIndex].barDivide / VSEditor.EditProject.Beats[beatIndex].beatPerBar;

         // 获取拍标记距离当前拍线的偏移。
         int offset = (int)Math.Ceiling((posMin - VSEditor.EditProject.Beats[beatIndex].Pos) * divide / 1920);

         // 遍历拍数据记录界面内节标。
         for (; beatIndex < lastIndex; beatIndex++)
         {
            // Bars between this marker and the next; labels read barIndex + offset, so marker
            // barIndex 5 with offset 2 is labeled 7.
            for (int i = VSEditor.EditProject.Beats[beatIndex + 1].barIndex - VSEditor.EditProject.Beats[beatIndex].barIndex; offset < i; offset++)
            {
               // divide is a float, so this position is computed in floating point.
               index.Add(VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / divide));
               text.Add(VSEditor.EditProject.Beats[beatIndex].barIndex + offset);
            }

            divide = (float)VSEditor.EditProject.Beats[beatIndex + 1].barDivide / VSEditor.EditProject.Beats[beatIndex + 1].beatPerBar;
            offset = 0;
         }

         // 记录最后一个拍数据之后的节标。
         for (float i = 0; i < right; )
         {
            // As in the mesh, markers continue from the last beat marker until one reaches right,
            // that one included; nothing is added when right is not positive.
            i = VSEditor.Pos2TrackX(VSEditor.EditProject.Beats[beatIndex].Pos + offset * 1920 / divide);
            index.Add(i);
            text.Add(VSEditor.EditProject.Beats[beatIndex].barIndex + offset);

            offset++;
         }

         // New markers come from the P_BarIndex prefab under BarIndexRect; each needs a child
         // named "Text", which takes the color of TrackAxisRender's first axis label.
         while (BarIndex.Count < index.Count)
         {
            RectTransform rect = Instantiate(VSEditor.P_BarIndex, BarIndexRect).GetComponent<RectTransform>();
            BarIndex.Add(rect);
            Text label = rect.Find("Text").GetComponent<Text>();
            label.color = VSEditor.TrackAxisRender.Text[0].color;
            BarText.Add(label);
         }

         // 设置节标的位置和文本。
         int i2 = 0;
         // Markers are filled and activated in order from index 0, so the active markers always
         // form a prefix of the pool.
         for (; i2 < index.Count; i2++)
         {
            BarIndex[i2].anchoredPosition = new Vector2(index[i2], 0);
            BarText[i2].text = text[i2].ToString();

            if (!BarIndex[i2].gameObject.activeSelf)
               BarIndex[i2].gameObject.SetActive(true);
         }

         // 如果需要隐藏的节标数量范围到了隐藏节标，设置后续所有节标为隐藏
         for (; i2 < BarIndex.Count; i2++)
         {
            // Because active markers are a prefix, the first inactive one marks where the previous
            // call stopped, and all after it are inactive too.
            if (!BarIndex[i2].gameObject.activeSelf)
               break;

            BarIndex[i2].gameObject.SetActive(false);
         }
      }
   }

   /// <summary>
   /// 对自制的xml可扩展标记语言进行处理。
   /// </summary>
   public class UTF8XML
   {
      /// <summary>
      /// 值数据。
      /// </summary>
      static string True = true.ToString();

      /// <summary>
      /// 获取xml填入的文本，
      /// 会自动加上<>和</>,
      /// \r\n会自动换行。
      /// </summary>
      public static byte[] GetLine(string type, string data, int tab)
      {
         // One tab per indent level; tab is a value parameter, so counting it down leaves the
         // caller's variable alone.
         string tabs = "";
         for (; tab > 0; tab--)
            tabs += "\t";

         // Data goes in unescaped: GetLine("Name", "a", 1) gives "\t<Name>a</Name>\r\n" as UTF-8.
         return Encoding.UTF8.GetBytes($"{tabs}<{type}>{data}</{type}>\r\n");
      }
      /// <summary>
      /// 获取数据。
      /// 会自动加上<>和</>,
      /// \r\n会自动换行。
      /// </summary>
      public static byte[] GetLine(string type, object data, int tab)
      {
         string tabs = "";
         for (; tab > 0; tab--)
            tabs += "\t";

         // String interpolation formats the object in the current culture, and the number readers
         // below parse with the current culture as well.
         return Encoding.UTF8.GetBytes($"{tabs}<{type}>{data}</{type}>\r\n");
      }
      /// <summary>
      /// 使用根标记包裹当前内容，
      /// 会自动加上<>和</>,
      /// \r\n会自动换行。
      /// </summary>
      public static byte[] RootStart(string root, ref int tab)
      {
         // The opening tag uses the current depth and then raises it, so later lines indent one
         // more level; pair it with RootEnd on the same variable.
         string tabs = "";
         for (int i = 0; i < tab; i++)
            tabs += "\t";
         tab++;
         return Encoding.UTF8.GetBytes($"{tabs}<{root}>\r\n");
      }
      /// <summary>
      /// 同上。
      /// </summary>
      public static byte[] RootEnd(string root, ref int tab)
      {
         string tabs = "";
         // Depth drops before indenting, so the closing tag lines up: tab 1 makes RootStart write
         // "\t<root>" and leave 2, and RootEnd returns it to 1 and writes "\t</root>".
         tab--;
         for (int i = 0; i < tab; i++)
            tabs += "\t";

         return Encoding.UTF8.GetBytes($"{tabs}</{root}>\r\n");
      }
      /// <summary>
      /// 获取CDATA。
      /// 会自动加上<>和</>和![CDATA[]],
      /// \r\n会自动换行。
      /// </summary>
      public static byte[] CDATA(string type, string data, int tab)
      {
         string tabs = "";
         for (; tab > 0; tab--)
            tabs += "\t";

         // Data sits in a CDATA section unchanged; GetCDATA reads it back up to the first "]]>".
         return Encoding.UTF8.GetBytes($"{tabs}<{type}><![CDATA[{data}]]></{type}>\r\n");
      }
      /// <summary>
      /// 数据末尾是否为根标记。
      /// </summary>
      /// <param name="end">去除&lt;/和&gt;的标记</param>
      public static bool IsEnd(string data, string end)
      {
         // True when the closing tag appears anywhere in data, not only at its end.
         return data.Contains("</" + end + ">");
      }
      /// <summary>
      /// 根据标记类型，通过给定键取值的方式获取文本数据。
      /// </summary>
      public static string GetString(string data, string sign, string key, string value)
      {
         try
         {
            // Takes the text between the first opening tag with exactly this key and quoted value
            // and the first closing tag of that name anywhere in the string.
            string head = $"<{sign} {key}=\"{value}\">";
            string end = $"</{sign}>";
            int s = data.IndexOf(head) + head.Length;
            int c = data.IndexOf(end);
            // A missing closing tag, or one before the start, makes Substring throw and the catch
            // returns ""; a missing opening tag makes IndexOf return -1, so s becomes head.Length
            // - 1.
            return data.Substring(s, c - s);
         }
         catch
         {
            return "";
         }
      }
      /// <summary>
      /// 根据标记类型，获取文本数据。
      /// </summary>
      public static string GetString(string data, string sign)
      {
         try
         {
            // Same search for a tag without attributes: "<A>1</A>" with sign "A" gives "1"; a tag
            // written with attributes does not match this head.
            string head = $"<{sign}>";
            string end = $"</{sign}>";
            int s = data.IndexOf(head) + head.Length;
            int c = data.IndexOf(end);
            return data.Substring(s, c - s);
         }
         catch
         {
            return "";
         }
      }
      /// <summary>
      /// 获取文本数据。
      /// </summary>
      public static string GetCDATA(string data)
      {
         try
         {
            string head = "<![CDATA[";
            string end = "]]>";
            int s = data.IndexOf(head) + head.Length;
            int c = data.IndexOf(end);
            return data.Substring(s, c - s);
         }
         catch
         {
            return "";
         }
      }

      /// <summary>
      /// 使用特定方式获取int数值。
      /// </summary>
      public static int GetInt32(string data, string sign, string key, string value)
      {
         // A missing tag makes GetString return "", and Convert.ToInt32("") throws
         // FormatException, so these numeric readers fail where GetString quietly returns empty.
         return Convert.ToInt32(GetString(data, sign, key, value));
      }
      /// <summary>
      /// 根据标记类型，获取int数值。
      /// </summary>
      public static int GetInt32(string data, string sign)
      {
         return Convert.ToInt32(GetString(data, sign));
      }
      /// <summary>
      /// 根据标记类型，获取short数值。
      /// </summary>
      public static short GetShort(string data, string sign)
      {
         // Values outside -32768 to 32767 throw OverflowException.
         return Convert.ToInt16(GetString(data, sign));
      }
      /// <summary>
      /// 根据标记类型，获取float数值。
      /// </summary>
      public static float GetSingle(string data, string sign)
      {
         return Convert.ToSingle(GetString(data, sign));
      }
      /// <summary>
      /// 根据标记类型，获取double数值。
      /// </summary>
      public static double GetDouble(string data, string sign)
      {
         return Convert.ToDouble(GetString(data, sign));
      }
      /// <summary>
      /// 根据标记类型，获取bool数值。
      /// </summary>
      public static bool GetBool(string data, string sign)
      {
         // True holds true.ToString(), "True", and the compare is case sensitive, so "true" reads
         // as false; a missing tag also gives false rather than an error.
         return GetString(data, sign) == True;
      }
      /// <summary>
      /// 根据标记类型，获取byte数值。
      /// </summary>
      public static byte GetByte(string data, string sign)
      {
         // Only 0 to 255 convert; other numbers throw OverflowException.
         return Convert.ToByte(GetString(data, sign));
      }
      /// <summary>
      /// 根据指定标记类型获取文本数据。
      /// 类似于起点到终点的计算。
      /// </summary>
      public static string GetData(string data, string start, string end)
      {
         // No catch here: if end is missing or comes first, Substring throws; end is searched from
         // the start of data, not after start.
         int s = data.IndexOf(start) + start.Length;
         int c = data.IndexOf(end);
         return data.Substring(s, c - s);
      }
      /// <summary>
      /// 获取开头标记类型。
      /// </summary>
      public static string GetStartSign(string data)
      {
         try
         {
            // Returns the first tag name, e.g. "<Name>x</Name>" gives "Name"; a leading closing
            // tag keeps its slash, "/Name".
            return GetData(data, "<", ">");
         }
         catch
         {
            return "";
         }
      }
   }

   /// <summary>
   /// Plots the edited track's per-position byte values across the piano view, only while the Show
   /// toggle is on, with a thicker line and a dark backdrop while Edit is on.
   /// </summary>
   public class VOC : MaskableGraphic
   {
      public VSEditor VSEditor;
      public Toggle Show;
      public Toggle Edit;
      public Color Color;
      bool isShow => Show.isOn;
      public bool isEdit => Edit.isOn;
      bool state;

      void Update() { }

      protected override void OnPopulateMesh(VertexHelper vh)
      {
         // Clearing first leaves an empty mesh when the curve is hidden.
         vh.Clear();

         if (isShow)
         {
            float width = GetComponent<RectTransform>().rect.width, height = GetComponent<RectTransform>().rect.height;

            // x values are made relative to left before drawing, so the curve starts at this
            // graphic's left edge whatever the piano scroll.
            float left = -VSEditor.PianoInterface.anchoredPosition.x, right = left + width;
            // Values 0 to 255 span the full height: 255 reaches height, 0 the bottom.
            float scale = height / 255;

            float line;

            if (isEdit)
            {
               line = 2;

               // The backdrop is added before the curve, so the curve's quads draw over it.
               vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, .25f)));
            }
            else
            {
               line = 1;
            }

            if (VSEditor.PianoScaleX >= 1)
            {
               // One point per position from the left edge up to, but not including, the position
               // at the right edge; consecutive points are joined by quads of width line.
               int startPos = (int)VSEditor.PianoX2Pos(left);
               int endPos = (int)VSEditor.PianoX2Pos(right);
               List<Vector2> top = new List<Vector2>();

               // 每个位置绘制一条线。
               for (int i = startPos; i < endPos; i++)
               {
                  // 记录坐标用于绘制曲线。
                  top.Add(new(VSEditor.Pos2PianoX(i) - left, VSEditor.EditTrack.VOC[i] * scale));
               }

               // 按坐标绘制曲线。
               for (int i = 0; i < top.Count - 1; i++)
               {
                  // n points give n - 1 segments; fewer than two points draw nothing.
                  vh.AddUIVertexQuad(VSMath.GetQuad(top[i], top[i + 1], Color, line));
               }
            }
            else
            {
               // halfLine pads each bar up and down so a flat stretch (low equal to high) still
               // shows at full line thickness.
               float halfLine = line / 2;

               // 一个像素点内有多个位置点，要求取最大值和最小值，来绘制条块。
               int endPos = (int)VSEditor.PianoX2Pos(left);
               // pos starts one past the left position because the loop decrements it first.
               int pos = endPos + 1;

               // 界面左坐标。
               float x = left;
               byte low = VSEditor.EditTrack.VOC[pos], high = low;

               // 循环绘制吧。
               for (; x < right - line; x += line)
               {
                  // Stepping back includes the previous column's last position, so neighbouring
                  // bars share a boundary sample and join: left position 100 and column end 103
                  // give 100 to 103, and the next column starts at 103.
                  pos--;
                  endPos = (int)VSEditor.PianoX2Pos(x + line);
                  low = VSEditor.EditTrack.VOC[pos];
                  high = low;

                  // 取上一个像素点结束到这一个像素点范围内的最值
                  for (pos++; pos <= endPos; pos++)
                  {
                     if (VSEditor.EditTrack.VOC[pos] < low)
                        low = VSEditor.EditTrack.VOC[pos];
                     if (VSEditor.EditTrack.VOC[pos] > high)
                        high = VSEditor.EditTrack.VOC[pos];
                  }

                  vh.AddUIVertexQuad(VSMath.GetQuad(x - left, x + line - left, high * scale + halfLine, low * scale - halfLine, Color));
               }

               // 绘制最后那一点...
               for (int i = (int)VSEditor.PianoX2Pos((int)right); pos <= i; pos++)
               {
                  // low and high are not reset, so the last column also keeps the extremes of the
                  // column before it while extending to the position at right.
                  if (VSEditor.EditTrack.VOC[pos] < low)
                     low = VSEditor.EditTrack.VOC[pos];
                  if (VSEditor.EditTrack.VOC[pos] > high)
                     high = VSEditor.EditTrack.VOC[pos];
               }
               // The last column runs from the final x up to the right edge, which covers the
               // part narrower than one line width.
               vh.AddUIVertexQuad(VSMath.GetQuad(x - left, right - left, high * scale + halfLine, low * scale - halfLine, Color));
            }
         }
      }

      /// <summary>切换颜色以触发重绘。</summary>
      public void Draw()
      {
         color = state ? Color.white : Color.black;
         state = !state;
      }
   }

   /// <summary>
   /// 频谱帧数据，包含各谐频的峰/谷、频率、终点和相位。
   /// </summary>
   public class VSDX
   {
      /// <summary>
      /// 默认VSDX。
      /// </summary>
      public static VSDX DefaultVSDX;
      /// <summary>
      /// 空白VSDX。
      /// </summary>
      public static VSDX BlankVSDX;

      static VSDX()
      {
         // Initialise VSDX: both have the same content but are different objects, since Syllable.Render tells them apart by reference and rewrites the blank VSDX.
         DefaultVSDX = Zero();
         BlankVSDX = Zero();
      }

      /// <summary>
      /// A VSDX of two all-zero frames.
      /// </summary>
      private static VSDX Zero()
      {
         // 峰/谷 和 频率 和 终点，个数相同，均为0
         List<float[]> peaks = new();
         // Two frames of 513 values each; peaks, valleys, frequency and zEnd all get two entries
         // so the per-frame lists keep the same length.
         peaks.Add(new float[513]);
         peaks.Add(new float[513]);
         List<float> frequency = new();
         frequency.Add(0);
         frequency.Add(0);
         List<float> zEnd = new();
         zEnd.Add(0);
         zEnd.Add(0);
         // 相位不重要
         float[] phases = new float[1];

         // pf 0 makes the constructor fall back to averageF.
         float pf = 0;
         List<float[]> valleys = new();
         valleys.Add(new float[513]);
         valleys.Add(new float[513]);

         return new VSDX(peaks, frequency, zEnd, phases, pf, valleys);
      }

      /// <summary>
      /// 每个峰/谷 和 频率 和 终点的个数相同，以利于计算。
      /// 相位最多保留128个。
      /// pf不大于0时使用平均频率。
      /// </summary>
      public VSDX(List<float[]> peaks, List<float> frequency, List<float> zEnd, float[] phases, float pf, List<float[]> valleys = null)
      {
         // Lists are stored as given, not copied, so later changes by the caller show here;
         // Valleys stays null when not passed.
         Peaks = peaks;
         Valleys = valleys;
         Frequency = frequency;
         ZEnd = zEnd;
         // averageF comes from frequency and zEnd through VSMath.Average, and pfpc is derived from
         // averageF even when an explicit pf is kept.
         averageF = VSMath.Average(frequency, zEnd);

         if (pf > 0)
            this.pf = pf;
         else
            this.pf = averageF;
         pfpc = Theory.GetPitchPercent(averageF);

         // Shorter input leaves the rest of Phase at 0.
         if (phases.Length >= 128)
         {
            for (int i = 0; i < 128; i++)
            {
               Phase[i] = phases[i];
            }
         }
         else
         {
            for (int i = 0; i < phases.Length; i++)
            {
               Phase[i] = phases[i];
            }
         }
      }

      public List<float[]> Peaks;
      public List<float[]> Valleys;
      public List<float> Frequency;
      public float averageF;
      public float pf;
      public int pfpc;

      /// <summary>
      /// 第几个谐频结束了。
      /// </summary>
      public List<float> ZEnd;

      /// <summary>
      /// 当前区间的128个相位信息。
      /// </summary>
      public readonly float[] Phase = new float[128];
   }

   /// <summary>
   /// VSDX索引，符号到符号索引的映射。
   /// </summary>
   public class VSDXIndex
   {
      /// <summary>
      /// 读取VSDX索引文件。
      /// </summary>
      public static VSDXIndex ReadVSDXIndex(string singerPath, string sample)
      {
         // Path joined with a backslash: singerPath "voice" and sample "a" give
         // "voice\a.vsdxindex".
         string path = singerPath + "\\" + sample + ".vsdxindex";

         VSDXIndex vSDXIndex = new VSDXIndex();

         // A missing file throws here; nothing in this method catches it.
         using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
         {
            using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8))
            {
               // Records follow back to back until the stream ends; a truncated last record throws
               // EndOfStreamException.
               while (fs.Position != fs.Length)
               {
                  // Each record opens with a length-prefixed UTF-8 symbol, then one Int32 that is
                  // read and discarded.
                  string symbol = br.ReadString();
                  br.ReadInt32();
                  // C# evaluates arguments left to right, so the reads follow file order:
                  // dataIndex, dataCount, samplesPerSec, then CP, PP, SP, EP, Overlap.
                  SymbolIndex index = new SymbolIndex(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), new float[] { br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle() });
                  index.sample = sample;
                  // Dictionary.Add throws ArgumentException on a repeated symbol, which aborts the
                  // whole read.
                  vSDXIndex.SymbolIndexs.Add(symbol, index);
               }

               // Returning inside the using blocks still disposes the reader and the stream.
               return vSDXIndex;
            }
         }
      }

      Dictionary<string, SymbolIndex> SymbolIndexs = new Dictionary<string, SymbolIndex>();

      /// <summary>
      /// 创建VSDX索引，仅内部使用。
      /// </summary>
      private VSDXIndex() { }

      /// <summary>
      /// 获取指定符号的索引信息。
      /// </summary>
      public SymbolIndex GetSymbolIndex(string symbol)
      {
         // Unknown symbols get the shared BlankSymbolIndex rather than null, so every miss returns
         // the same instance, whose sample is unset.
         if (SymbolIndexs.ContainsKey(symbol))
            return SymbolIndexs[symbol];
         return SymbolIndex.BlankSymbolIndex;
      }
   }

   /// <summary>
   /// 符号索引，VSDX索引的值。
   /// </summary>
   public class SymbolIndex
   {
      /// <summary>
      /// 默认符号索引。
      /// </summary>
      public static SymbolIndex DefaultSymbolIndex = new SymbolIndex(0, 0, 44100, new float[5]);
      /// <summary>
      /// 空白符号索引。
      /// </summary>
      public static SymbolIndex BlankSymbolIndex = new SymbolIndex(0, 0, 44100, new float[] { .0f,.011609977f, .011609977f, .023219954f, .011609977f });

      /// <summary>
      /// markIndex is kept by reference and needs at least five entries, since the CP to Overlap
      /// properties read indexes 0 to 4.
      /// </summary>
      internal SymbolIndex(int dataIndex, int dataCount, int samplesPerSec, float[] markIndex)
      {
         this.dataIndex = dataIndex;
         this.dataCount = dataCount;
         this.samplesPerSec = samplesPerSec;
         this.markIndex = markIndex;
      }

      /// <summary>
      /// ReadVSDXIndex sets this after construction; the constructor leaves it null.
      /// </summary>
      public string sample;
      /// <summary>
      /// 起始地址。
      /// </summary>
      public int dataIndex;
      /// <summary>
      /// 数据大小。
      /// </summary>
      public int dataCount;
      /// <summary>
      /// 采样率。
      /// </summary>
      public int samplesPerSec;
      /// <summary>
      /// 数组形式的标记。
      /// 第一个值是CP，
      /// 第二个值是PP，
      /// 第三个值是SP，
      /// 第四个值是EP，
      /// 第五个值是Overlap，
      /// 以上数据都是以秒为单位的相对值。
      /// </summary>
      public float[] markIndex;

      /// <summary>
      /// 当前索引对应的VSDX频谱数据。
      /// </summary>
      public VSDX VSDX;

      /// <summary>
      /// CP句首值。
      /// </summary>
      public float CP => markIndex[0];
      /// <summary>
      /// PP核心值。
      /// </summary>
      public float PP => markIndex[1];
      /// <summary>
      /// SP稳定值。
      /// </summary>
      public float SP => markIndex[2];
      /// <summary>
      /// EP终点值。
      /// </summary>
      public float EP => markIndex[3];
      /// <summary>
      /// 重叠长度。
      /// </summary>
      public float Overlap => markIndex[4];
   }

   /// <summary>
   /// VSDX的标记。
   /// </summary>
   public class VSDXMF
   {
      /// <summary>
      /// 音节信息。
      /// </summary>
      public string Symbol;
      /// <summary>
      /// CP句首值。
      /// </summary>
      public float CP;
      /// <summary>
      /// PP核心值。
      /// </summary>
      public float PP;
      /// <summary>
      /// SP稳定值。
      /// </summary>
      public float SP;
      /// <summary>
      /// EP终点值。
      /// </summary>
      public float EP;
      /// <summary>
      /// 重叠长度。
      /// </summary>
      public float Overlap;

      /// <summary>
      /// SDX文件名。
      /// </summary>
      public string FileName;

      /// <summary>
      /// 构造函数。
      /// </summary>
      public VSDXMF(string symbol, string fileName, float cp, float pp, float sp, float ep, float overlap)
      {
         Symbol = symbol;
         CP = cp;
         PP = pp;
         SP = sp;
         EP = ep;
         Overlap = overlap;
         FileName = fileName;
      }

      /// <summary>
      /// 重新设置标记。
      /// </summary>
      public void ReMarker(float cp, float pp, float sp, float ep, float overlap)
      {
         // Symbol and FileName stay; only the five marks change.
         CP = cp;
         PP = pp;
         SP = sp;
         EP = ep;
         Overlap = overlap;
      }

      /// <summary>
      /// 写入VSDX标记文件。
      /// </summary>
      public static void WriteVSDXMF(List<VSDXMF> vsdxmfs, string filePath)
      {
         // FileMode.Create replaces any existing file.
         using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
         {
            using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
            {
               foreach (VSDXMF vsdxmf in vsdxmfs)
               {
                  // Each marker is written as one comma-separated UTF-8 line. Raw bytes are
                  // written, so there is no length prefix, and the numbers are formatted in the
                  // invariant culture (a '.' decimal point); a comma in a name breaks ReadVSDXMF.
                  bw.Write(Encoding.UTF8.GetBytes(vsdxmf.Symbol + "," + vsdxmf.FileName + "," + Convert.ToString(vsdxmf.CP, CultureInfo.InvariantCulture) + "," +
                                                  Convert.ToString(vsdxmf.PP, CultureInfo.InvariantCulture) + "," + Convert.ToString(vsdxmf.SP, CultureInfo.InvariantCulture) + "," +
                                                  Convert.ToString(vsdxmf.EP, CultureInfo.InvariantCulture) + "," + Convert.ToString(vsdxmf.Overlap, CultureInfo.InvariantCulture) + "\r\n"));
               }
            }
         }
      }

      /// <summary>
      /// 读取VSDX标记文件。
      /// </summary>
      public static List<VSDXMF> ReadVSDXMF(string filePath)
      {
         try
         {
            // ReadAllLines splits on the line breaks WriteVSDXMF writes and yields no entry after
            // the final one, so the record count matches.
            string[] allLines = File.ReadAllLines(filePath);
            List<VSDXMF> vsdxmfs = new List<VSDXMF>();

            for (int i = 0; i < allLines.Length; i++)
            {
               // Fields are read by position as written: symbol, file name, CP, PP, SP, EP,
               // Overlap; any extra fields are ignored.
               string[] fields = allLines[i].Split(',');
               vsdxmfs.Add(new VSDXMF(fields[0], fields[1], Convert.ToSingle(fields[2], CultureInfo.InvariantCulture), Convert.ToSingle(fields[3], CultureInfo.InvariantCulture),
                                                      Convert.ToSingle(fields[4], CultureInfo.InvariantCulture), Convert.ToSingle(fields[5], CultureInfo.InvariantCulture), Convert.ToSingle(fields[6], CultureInfo.InvariantCulture)));
            }

            return vsdxmfs;
         }
         catch
         {
            // Any failure, such as a missing file, a line with fewer than seven fields or a bad
            // number, discards everything read and returns null, so callers must check for null.
            return null;
         }
      }
   }
}
