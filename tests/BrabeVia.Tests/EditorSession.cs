using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia.Tests
{
    /// <summary>The editor as the host starts it (Player editor), for the tests that drive it; and the host's input lines.</summary>
    static class EditorSession
    {
        public static VSEditor Editor => Engine.Find("Canvas").GetComponent<VSEditor>();

        public static T Get<T>(string path) => Engine.Find(path).GetComponent<T>();

        public static string[] Menu(string menu, string entry) => new[] { "click Canvas/Menu/" + menu, "click Canvas/Menu/" + menu + "/Panel/" + entry };

        /// <summary>The packer's (VSDXPackTool's) message.</summary>
        public static string InfoText => Get<Text>("Pack/Info").text;

        /// <summary>A new temp folder for the editor.</summary>
        public static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "BrabeViaEditor" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>Loads the editor scene in a new engine and runs its first two frames, as the host does.</summary>
        public static VSEditor Start()
        {
            Engine.Reset();
            Engine.LoadScene(Player.Scenes.Editor);
            Engine.RunFrames(2);
            return Editor;
        }

        /// <summary>
        /// Starts the editor in a new folder (with this singer folder in its settings, or the
        /// shipped one), runs check in it, then quits as the host does, which ends the render
        /// threads; returns the log (console output included). No line may follow the quit.
        /// </summary>
        public static string Run(string singer, Action check)
        {
            Application.RootPath = NewRoot();
            if (singer != null)
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "Setting.ini"), "SingerPath=" + singer + "\r\n");
            StringWriter log = new StringWriter();
            TextWriter stdout = Console.Out;
            Engine.Log = log;
            Console.SetOut(log);
            try
            {
                Start();
                check();
            }
            finally
            {
                Engine.SendApplicationQuit();
                Engine.Log = stdout;
                Console.SetOut(stdout);
            }
            return log.ToString();
        }

        /// <summary>
        /// Waits (at most 60 s) until the track's render thread has rendered every syllable. No
        /// frame runs meanwhile: the wave view, redrawn after each note edit, reads what that
        /// thread writes.
        /// </summary>
        /// <summary>Runs the action with the thread's culture set to the named one.</summary>
        public static void InCulture(string name, Action action)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try { action(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        public static void WaitRendered(NoteTrack track)
        {
            for (DateTime end = DateTime.Now.AddSeconds(60); !Rendered(track) && DateTime.Now < end; Thread.Sleep(10)) ;
            Xunit.Assert.True(Rendered(track));
        }

        static bool Rendered(NoteTrack track) => track.Notes.All(n => n.Syllables.All(g => g.All(s => s.IsRendered)));

        /// <summary>Host lines; a line after a file dialog's line is its path; "wait" runs 0.6 s of frames.</summary>
        public static void Do(params string[] lines)
        {
            TextReader stdin = Console.In;
            Console.SetIn(new StringReader(string.Join("\n", lines.Skip(1)) + "\n"));
            try
            {
                for (string line = lines.FirstOrDefault(); line != null; line = Console.In.ReadLine())
                {
                    if (line == "wait")
                        Engine.RunFrames((int)(0.6f / Engine.FrameTime));
                    else
                        Player.Host.Execute(line);
                }
            }
            finally
            {
                Console.SetIn(stdin);
            }
        }

        /// <summary>Input lines for Host.Run; "wait" runs frames until done() (at most 60 s).</summary>
        public sealed class Lines : TextReader
        {
            readonly Queue<string> lines;
            readonly Func<bool> done;
            readonly Stopwatch clock = Stopwatch.StartNew();

            public Lines(Func<bool> done, params string[] lines)
            {
                this.lines = new Queue<string>(lines);
                this.done = done;
            }

            public override string ReadLine()
            {
                if (lines.Count == 0)
                    return null;
                if (lines.Peek() == "wait" && !done() && clock.Elapsed.TotalSeconds < 60)
                {
                    Thread.Sleep(5);
                    return "frames 1";
                }
                string line = lines.Dequeue();
                return line == "wait" ? "frames 1" : line;
            }
        }
    }
}
