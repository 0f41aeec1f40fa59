// Stand-in for the Unity engine's Debug (UnityEngine.dll): log lines to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Stand-in only: silences Log and LogWarning (errors are always printed).
        public static bool Quiet;

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
        public static void Log(object message) { if (!Quiet) Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { if (!Quiet) Console.Out.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }
}
