// Stand-in for the game engine (UnityEngine): the console log, written to Engine.Log.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message?.ToString() ?? "Null");
        }

        public static void LogError(object message)
        {
            Write("Error: " + (message?.ToString() ?? "Null"));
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
