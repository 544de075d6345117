// Stand-in for the game engine's player: builds a program's scene, runs frames and plays device events read as text lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Run(program, frames, input, output): resets the engine, builds the program's scene
    /// (Scenes.All) as a scene load, runs the frames, then executes input lines until the end of
    /// input, "quit" or Application.Quit(), and sends OnApplicationQuit. While it runs, Debug.Log,
    /// the exceptions of messages and Console (the file dialog) use input and output. The scene
    /// is left in place afterwards for inspection (Engine.Find).
    ///
    /// Lines (paths are '/'-separated object names from a root, name#N for the N-th of
    /// same-named siblings; x y are screen pixels, bottom-left
    /// origin, by default the centre of the object's rect; the button is left unless given):
    ///   click &lt;path&gt; [left|right|middle] [x y]    pointer enter, down, a frame, up, click, a frame
    ///   dblclick &lt;path&gt; [left|right|middle] [x y] the same twice, clickCount 1 then 2
    ///   drag &lt;path&gt; [left|right|middle] x0 y0 x1 y1 [steps]
    ///       down at (x0, y0), a frame; per step (default 5): mouse moved, BeginDrag (first step),
    ///       Drag, a frame; then up, click (if still eligible), EndDrag, a frame
    ///   move &lt;path&gt; [x y]                         pointer exit/enter only, a frame
    ///   scroll &lt;path&gt; dy [x y]                    mouse wheel for one frame (Input.mouseScrollDelta, OnScroll)
    ///   key &lt;KeyCode&gt;...                          pressed together for a frame, released, a frame
    ///   hold &lt;KeyCode&gt;... / release &lt;KeyCode&gt;...  press / release, a frame
    ///   type &lt;path&gt; &lt;text&gt;                       InputField: focus, a frame, text set, end edit, a frame;
    ///       Dropdown: the option with that text (or index) chosen; Slider/Scrollbar: a number;
    ///       Toggle: on/off/true/false
    ///   frames &lt;N&gt;                               runs N frames
    ///   tree [path]                               prints the objects, their states and components
    ///   quit                                      ends the run
    /// Blank lines and lines starting with '#' are skipped. Unknown commands, objects and keys
    /// print one line and the run goes on.
    /// </summary>
    public static class Host
    {
        private static TextWriter Out = Console.Out;
        private static GameObject hovered;

        public static int Run(string program, int frames, TextReader input, TextWriter output)
        {
            if (!Scenes.All.TryGetValue(program, out Action build))
            {
                output.WriteLine("unknown program: " + program + " (programs: " + string.Join(", ", Scenes.Names) + ")");
                return 2;
            }
            TextWriter oldLog = Engine.Log;
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            bool redirect = output != oldOut;
            output = TextWriter.Synchronized(output);
            Out = output;
            Engine.Log = output;
            if (redirect)
            {
                Console.SetOut(output);
            }
            if (input != oldIn)
            {
                Console.SetIn(input);
            }
            try
            {
                Engine.Reset();
                hovered = null;
                try
                {
                    Engine.LoadScene(build);
                }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                    return 1;
                }
                Engine.RunFrames(frames);
                string line;
                while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
                {
                    if (!Execute(line))
                    {
                        break;
                    }
                }
                Engine.SendApplicationQuit();
                return 0;
            }
            finally
            {
                Engine.Log = oldLog;
                if (redirect)
                {
                    Console.SetOut(oldOut);
                }
                if (input != oldIn)
                {
                    Console.SetIn(oldIn);
                }
                Out = oldOut;
            }
        }

        /// <summary>Executes one input line; false for "quit".</summary>
        public static bool Execute(string line)
        {
            List<string> t = Tokenize(line);
            if (t.Count == 0 || t[0].StartsWith("#", StringComparison.Ordinal))
            {
                return true;
            }
            try
            {
                switch (t[0].ToLowerInvariant())
                {
                    case "click":
                    case "dblclick":
                        {
                            int i = 2;
                            GameObject go = Target(t);
                            if (go == null || !Button(t, ref i, out PointerEventData.InputButton button))
                            {
                                break;
                            }
                            Position(t, ref i, go, out Vector2 pos);
                            if (!End(t, i, line))
                            {
                                break;
                            }
                            Click(go, button, pos, 1);
                            if (t[0].ToLowerInvariant() == "dblclick")
                            {
                                Click(go, button, pos, 2);
                            }
                            break;
                        }
                    case "drag":
                        {
                            int i = 2;
                            GameObject go = Target(t);
                            if (go == null || !Button(t, ref i, out PointerEventData.InputButton button))
                            {
                                break;
                            }
                            if (t.Count - i < 4 || !Number(t[i], out float x0) || !Number(t[i + 1], out float y0) || !Number(t[i + 2], out float x1) || !Number(t[i + 3], out float y1))
                            {
                                Out.WriteLine("drag needs x0 y0 x1 y1: " + line);
                                break;
                            }
                            i += 4;
                            int steps = 5;
                            if (i < t.Count)
                            {
                                if (!int.TryParse(t[i], out steps) || steps < 1)
                                {
                                    Out.WriteLine("bad step count: " + line);
                                    break;
                                }
                                i++;
                            }
                            if (End(t, i, line))
                            {
                                Drag(go, button, new Vector2(x0, y0), new Vector2(x1, y1), steps);
                            }
                            break;
                        }
                    case "move":
                        {
                            int i = 2;
                            GameObject go = Target(t);
                            if (go == null)
                            {
                                break;
                            }
                            Position(t, ref i, go, out Vector2 pos);
                            if (End(t, i, line))
                            {
                                MoveTo(go, pos);
                                Engine.RunFrame();
                            }
                            break;
                        }
                    case "scroll":
                        {
                            GameObject go = Target(t);
                            if (go == null)
                            {
                                break;
                            }
                            if (t.Count < 3 || !Number(t[2], out float dy))
                            {
                                Out.WriteLine("scroll needs dy: " + line);
                                break;
                            }
                            int i = 3;
                            Position(t, ref i, go, out Vector2 pos);
                            if (End(t, i, line))
                            {
                                Scroll(go, pos, dy);
                            }
                            break;
                        }
                    case "key":
                    case "hold":
                    case "release":
                        {
                            List<KeyCode> keys = Keys(t);
                            if (keys == null)
                            {
                                break;
                            }
                            string cmd = t[0].ToLowerInvariant();
                            foreach (KeyCode k in keys)
                            {
                                Input.SetKey(k, cmd != "release");
                            }
                            Engine.RunFrame();
                            if (cmd == "key")
                            {
                                foreach (KeyCode k in keys)
                                {
                                    Input.SetKey(k, false);
                                }
                                Engine.RunFrame();
                            }
                            break;
                        }
                    case "type":
                        {
                            GameObject go = Target(t);
                            if (go != null)
                            {
                                Type(go, TextAfterPath(line), line);
                            }
                            break;
                        }
                    case "frames":
                        {
                            if (t.Count != 2 || !int.TryParse(t[1], out int n) || n < 0)
                            {
                                Out.WriteLine("frames needs a count: " + line);
                                break;
                            }
                            Engine.RunFrames(n);
                            break;
                        }
                    case "tree":
                        {
                            if (t.Count == 1)
                            {
                                foreach (GameObject root in Engine.Roots)
                                {
                                    Tree(root, 0);
                                }
                            }
                            else
                            {
                                GameObject go = Target(t);
                                if (go != null)
                                {
                                    Tree(go, 0);
                                }
                            }
                            break;
                        }
                    case "quit":
                        return false;
                    default:
                        Out.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                Engine.ReportException(e);
            }
            Engine.FlushDestroyed();
            return true;
        }

        // ---- pointer ----

        /// <summary>Moves the mouse over go at pos: pointer exit to what it leaves, enter to what it enters.</summary>
        public static void MoveTo(GameObject go, Vector2 pos)
        {
            Input.mousePosition = pos;
            PointerEventData e = new PointerEventData { position = pos };
            GameObject old = hovered ? hovered : null;
            if (old == go)
            {
                return;
            }
            GameObject common = CommonRoot(old, go);
            for (Transform tr = old != null ? old.transform : null; tr != null; tr = tr.parent)
            {
                if (common != null && tr == common.transform)
                {
                    break;
                }
                Send<IPointerExitHandler>(tr.gameObject, h => h.OnPointerExit(e));
            }
            hovered = go;
            for (Transform tr = go != null ? go.transform : null; tr != null; tr = tr.parent)
            {
                if (common != null && tr == common.transform)
                {
                    break;
                }
                Send<IPointerEnterHandler>(tr.gameObject, h => h.OnPointerEnter(e));
            }
        }

        /// <summary>Press on go, a frame, release (up, click), a frame.</summary>
        public static void Click(GameObject go, PointerEventData.InputButton button, Vector2 pos, int clickCount)
        {
            // clickCount is whatever the caller passes. Unity instead counts it from presses on
            // the same object that come within a short time of the previous one.
            PointerEventData e = Press(go, button, pos, clickCount);
            Engine.FlushDestroyed();
            Engine.RunFrame();
            Release(go, e);
            Engine.RunFrame();
        }

        /// <summary>Press at from, a frame, then per step a move (BeginDrag first), Drag and a frame; release; a frame.</summary>
        public static void Drag(GameObject go, PointerEventData.InputButton button, Vector2 from, Vector2 to, int steps)
        {
            PointerEventData e = Press(go, button, from, 1);
            e.pointerDrag = HandlerObject<IDragHandler>(go);
            Engine.FlushDestroyed();
            Engine.RunFrame();
            for (int s = 1; s <= steps; s++)
            {
                Vector2 p = from + (to - from) * ((float)s / steps);
                e.position = p;
                Input.mousePosition = p;
                if (e.pointerDrag != null)
                {
                    if (!e.dragging)
                    {
                        // BeginDrag is sent on the first step however short the move. Unity waits
                        // until the pointer has moved past the EventSystem's pixelDragThreshold
                        // when the event's useDragThreshold is set.
                        Send<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                        e.dragging = true;
                    }
                    if (e.pointerPress != e.pointerDrag)
                    {
                        if (e.pointerPress != null)
                        {
                            Send<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                        }
                        e.eligibleForClick = false;
                        e.pointerPress = null;
                    }
                    Send<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
                }
                Engine.FlushDestroyed();
                Engine.RunFrame();
            }
            Release(go, e);
            Engine.RunFrame();
        }

        private static PointerEventData Press(GameObject go, PointerEventData.InputButton button, Vector2 pos, int clickCount)
        {
            MoveTo(go, pos);
            PointerEventData e = new PointerEventData
            {
                button = button,
                position = pos,
                clickCount = clickCount,
                eligibleForClick = true,
            };
            Input.SetMouseButton((int)button, true);
            // Pointer down goes to the object named by the path, not to whatever a raycast would
            // hit at pos. Unlike Unity's StandaloneInputModule, pressing sends no
            // InitializePotentialDrag and leaves the EventSystem's selected object unchanged.
            GameObject press = SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(e));
            e.pointerPress = press ?? HandlerObject<IPointerClickHandler>(go);
            return e;
        }

        private static void Release(GameObject over, PointerEventData e)
        {
            Input.SetMouseButton((int)e.button, false);
            if (e.pointerPress != null)
            {
                Send<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
            }
            // The click target is found from the object the gesture started on. Unity uses what
            // lies under the pointer at release, so here a drag ending elsewhere still clicks when
            // eligibleForClick is still set.
            GameObject clickHandler = over ? HandlerObject<IPointerClickHandler>(over) : null;
            if (e.pointerPress != null && e.pointerPress == clickHandler && e.eligibleForClick)
            {
                Send<IPointerClickHandler>(e.pointerPress, h => h.OnPointerClick(e));
            }
            // EndDrag is sent, but no Drop goes to the object under the pointer, which Unity's
            // input module sends when a drag ends.
            if (e.pointerDrag != null && e.dragging)
            {
                Send<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
            }
            e.pointerPress = null;
            e.dragging = false;
            Engine.FlushDestroyed();
        }

        private static void Scroll(GameObject go, Vector2 pos, float dy)
        {
            MoveTo(go, pos);
            Vector2 delta = new Vector2(0, dy);
            Input.mouseScrollDelta = delta;
            PointerEventData e = new PointerEventData { position = pos, scrollDelta = delta };
            SendUp<IScrollHandler>(go, h => h.OnScroll(e));
            Engine.FlushDestroyed();
            Engine.RunFrame();
        }

        /// <summary>The handlers of type T on go that may receive events (enabled behaviours).</summary>
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            if (!go || !go.activeInHierarchy)
            {
                return list;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    list.Add(handler);
                }
            }
            return list;
        }

        /// <summary>go or its nearest ancestor that has a T handler, or null.</summary>
        private static GameObject HandlerObject<T>(GameObject go) where T : class
        {
            for (Transform tr = go.transform; tr != null; tr = tr.parent)
            {
                if (Handlers<T>(tr.gameObject).Count > 0)
                {
                    return tr.gameObject;
                }
            }
            return null;
        }

        /// <summary>Calls every T handler of go; exceptions are reported and the rest still run.</summary>
        private static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            List<T> handlers = Handlers<T>(go);
            foreach (T h in handlers)
            {
                try
                {
                    call(h);
                }
                catch (Exception ex)
                {
                    Engine.ReportException(ex);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends to the nearest object from go upward that handles T; returns it (or null).</summary>
        private static GameObject SendUp<T>(GameObject go, Action<T> call) where T : class
        {
            GameObject target = HandlerObject<T>(go);
            if (target != null)
            {
                Send(target, call);
            }
            return target;
        }

        private static GameObject CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            for (Transform x = a.transform; x != null; x = x.parent)
            {
                if (b.transform.IsChildOf(x))
                {
                    return x.gameObject;
                }
            }
            return null;
        }

        /// <summary>The centre of the object's rect on screen (its world position for a plain Transform).</summary>
        public static Vector2 Centre(GameObject go)
        {
            // The world position is read as screen pixels and the local rect centre is added
            // unscaled. This matches Unity's screen point only for an unrotated, unscaled Screen
            // Space - Overlay canvas, since no camera, canvas scale factor or rotation is applied.
            Vector2 p = go.transform.position;
            if (go.transform is RectTransform rt)
            {
                p += rt.rect.center;
            }
            return p;
        }

        // ---- typing ----

        private static void Type(GameObject go, string text, string line)
        {
            if (!go.activeInHierarchy)
            {
                Out.WriteLine("not active: " + Engine.PathOf(go));
                return;
            }
            InputField field = go.GetComponent<InputField>();
            Dropdown dropdown = go.GetComponent<Dropdown>();
            Slider slider = go.GetComponent<Slider>();
            Scrollbar scrollbar = go.GetComponent<Scrollbar>();
            Toggle toggle = go.GetComponent<Toggle>();
            if (field != null)
            {
                field.ActivateInputField();
                Engine.RunFrame();
                field.text = text;
                field.DeactivateInputField();
            }
            else if (dropdown != null)
            {
                int index = dropdown.options.FindIndex(o => o.text == text);
                if (index < 0)
                {
                    index = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
                }
                if (index < 0 && (!int.TryParse(text, out index) || index < 0 || index >= dropdown.options.Count))
                {
                    Out.WriteLine("no option \"" + text + "\" in " + Engine.PathOf(go));
                    return;
                }
                dropdown.Show();
                Engine.RunFrame();
                dropdown.value = index;
                dropdown.Hide();
            }
            else if ((slider != null || scrollbar != null) && Number(text, out float v))
            {
                if (slider != null)
                {
                    slider.value = v;
                }
                else
                {
                    scrollbar.value = v;
                }
            }
            else if (toggle != null && (text == "on" || text == "off" || text == "true" || text == "false"))
            {
                toggle.isOn = text == "on" || text == "true";
            }
            else
            {
                Out.WriteLine("cannot type into " + Engine.PathOf(go) + ": " + line);
                return;
            }
            Engine.FlushDestroyed();
            Engine.RunFrame();
        }

        // ---- tree ----

        private static void Tree(GameObject go, int depth)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf)
            {
                sb.Append(" (inactive)");
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is Transform))
                {
                    sb.Append(" [").Append(Describe(c)).Append(']');
                }
            }
            Out.WriteLine(sb.ToString());
            foreach (Transform child in go.transform)
            {
                Tree(child.gameObject, depth + 1);
            }
        }

        private static string Describe(Component c)
        {
            string s = c.GetType().Name;
            switch (c)
            {
                case Text text:
                    s += " " + Quote(text.text);
                    break;
                case InputField field:
                    s += " " + Quote(field.text) + (field.isFocused ? " focused" : "");
                    break;
                case Toggle toggle:
                    s += toggle.isOn ? " on" : " off";
                    break;
                case Slider slider:
                    s += " " + Num(slider.value);
                    break;
                case Scrollbar bar:
                    s += " value=" + Num(bar.value) + " size=" + Num(bar.size);
                    break;
                case Dropdown dropdown:
                    s += " " + dropdown.value + (dropdown.value < dropdown.options.Count ? " " + Quote(dropdown.options[dropdown.value].text) : "") + " of " + dropdown.options.Count + (dropdown.IsExpanded ? " open" : "");
                    break;
            }
            if (c is Graphic graphic)
            {
                s += " verts=" + graphic.BuiltMesh.currentVertCount;
            }
            return s;
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        private static string Num(float f)
        {
            return f.ToString("0.###", CultureInfo.InvariantCulture);
        }

        // ---- parsing ----

        /// <summary>Words separated by blanks; "double quotes" keep blanks in a word.</summary>
        private static List<string> Tokenize(string line)
        {
            List<string> words = new List<string>();
            StringBuilder sb = null;
            bool quoted = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    sb = sb ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (sb != null)
                    {
                        words.Add(sb.ToString());
                        sb = null;
                    }
                }
                else
                {
                    (sb = sb ?? new StringBuilder()).Append(ch);
                }
            }
            if (sb != null)
            {
                words.Add(sb.ToString());
            }
            return words;
        }

        /// <summary>The rest of a "type" line after the path, without one pair of enclosing quotes.</summary>
        private static string TextAfterPath(string line)
        {
            string rest = line.TrimStart();
            rest = rest.Substring(rest.IndexOfAny(new[] { ' ', '\t' }) + 1).TrimStart();
            if (rest.StartsWith("\"", StringComparison.Ordinal))
            {
                int close = rest.IndexOf('"', 1);
                rest = close > 0 ? rest.Substring(close + 1) : "";
            }
            else
            {
                int space = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = space >= 0 ? rest.Substring(space + 1) : "";
            }
            if (rest.Length >= 2 && rest.StartsWith("\"", StringComparison.Ordinal) && rest.EndsWith("\"", StringComparison.Ordinal))
            {
                rest = rest.Substring(1, rest.Length - 2);
            }
            return rest;
        }

        private static GameObject Target(List<string> t)
        {
            if (t.Count < 2)
            {
                Out.WriteLine(t[0] + " needs an object path");
                return null;
            }
            GameObject go = Engine.Find(t[1].Trim('/'));
            if (go == null)
            {
                Out.WriteLine("no object: " + t[1]);
            }
            else if (t[0].ToLowerInvariant() != "tree" && t[0].ToLowerInvariant() != "type" && !go.activeInHierarchy)
            {
                Out.WriteLine("not active: " + t[1]);
                return null;
            }
            return go;
        }

        private static bool Button(List<string> t, ref int i, out PointerEventData.InputButton button)
        {
            button = PointerEventData.InputButton.Left;
            if (i < t.Count && !Number(t[i], out _))
            {
                switch (t[i].ToLowerInvariant())
                {
                    case "left":
                        break;
                    case "right":
                        button = PointerEventData.InputButton.Right;
                        break;
                    case "middle":
                        button = PointerEventData.InputButton.Middle;
                        break;
                    default:
                        Out.WriteLine("unknown button: " + t[i]);
                        return false;
                }
                i++;
            }
            return true;
        }

        private static void Position(List<string> t, ref int i, GameObject go, out Vector2 pos)
        {
            pos = Centre(go);
            if (i + 1 < t.Count && Number(t[i], out float x) && Number(t[i + 1], out float y))
            {
                pos = new Vector2(x, y);
                i += 2;
            }
        }

        private static bool End(List<string> t, int i, string line)
        {
            if (i < t.Count)
            {
                Out.WriteLine("unexpected \"" + t[i] + "\": " + line);
                return false;
            }
            return true;
        }

        private static List<KeyCode> Keys(List<string> t)
        {
            if (t.Count < 2)
            {
                Out.WriteLine(t[0] + " needs a KeyCode");
                return null;
            }
            List<KeyCode> keys = new List<KeyCode>();
            for (int i = 1; i < t.Count; i++)
            {
                if (!Enum.TryParse(t[i], true, out KeyCode k) || !Enum.IsDefined(typeof(KeyCode), k) || int.TryParse(t[i], out _))
                {
                    Out.WriteLine("unknown key: " + t[i]);
                    return null;
                }
                keys.Add(k);
            }
            return keys;
        }

        private static bool Number(string s, out float f)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }
    }
}
