// Stand-in for the game engine (UnityEngine): the console log, written to Engine.Log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message?.ToString() ?? "Null");
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: " + (message?.ToString() ?? "Null"));
        }

        public static void LogError(object message)
        {
            Write("Error: " + (message?.ToString() ?? "Null"));
        }

        public static void LogException(Exception exception)
        {
            Engine.ReportException(exception);
        }

        private static void Write(string line)
        {
            lock (Engine.Log)
            {
                Engine.Log.WriteLine(line);
            }
        }
    }
}
