// Stand-in for the game engine's Debug: log lines go to the console (standard error) and to
// anyone listening on logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static event Action<string, string> logMessageReceived;

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);

        private static void Write(string type, object message)
        {
            Console.Error.WriteLine($"[{type}] {message}");
            logMessageReceived?.Invoke(type, message?.ToString());
        }
    }
}
