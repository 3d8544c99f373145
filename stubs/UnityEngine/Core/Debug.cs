// Stand-in for UnityEngine.Debug (Unity engine): the console log; lines also go to Engine.Logs for the host and tests.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);

        public static void Log(object message, Object context) => Write("Log", message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        public static void LogError(object message, Object context) => Write("Error", message);

        public static void LogException(Exception exception) => Write("Exception", exception);

        private static void Write(string level, object message)
        {
            string line = level + ": " + (message ?? "Null");
            Engine.Logs.Add(line);
            if (Engine.EchoLogs)
            {
                Console.WriteLine(line);
            }
        }
    }
}
