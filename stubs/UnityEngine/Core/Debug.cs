// Stand-in for UnityEngine.Debug (Unity engine): the console log; lines also go to Engine.Logs for the host and tests.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write("Log", message);

        public static void Log(object message, Object context) => Write("Log", message);

        public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args));

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args));

        public static void LogError(object message) => Write("Error", message);

        public static void LogError(object message, Object context) => Write("Error", message);

        public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args));

        public static void LogException(Exception exception) => Write("Exception", exception);

        public static void LogException(Exception exception, Object context) => Write("Exception", exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0f)
        {
        }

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
