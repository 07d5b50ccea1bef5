// Stand-in for Unity's Debug and Application: log messages go to Application.logMessageReceived
// (the host prints or collects them); no editor, no build settings.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        private static void Write(object message, LogType type) => Application.Raise(message?.ToString() ?? "Null", Environment.StackTrace, type);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every Debug message; with no listener, errors and exceptions go to standard error.</summary>
        public static event LogCallback logMessageReceived;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
            else if (type == LogType.Error || type == LogType.Exception) System.Console.Error.WriteLine("[" + type + "] " + condition + "\n" + stackTrace);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
