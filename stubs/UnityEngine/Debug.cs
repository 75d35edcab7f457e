// Stand-in for UnityEngine's Debug: log lines go to the console with their level and raise Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object consoleLock = new object();
        [ThreadStatic] static bool reporting;

        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        static void Write(LogType type, object message)
        {
            string condition = message == null ? "Null" : message.ToString();
            // Unity gives every message a stack trace; only errors get one here, since
            // building one for each of the many plain logs would slow a run down.
            string stackTrace = type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, true).ToString();
            Write(type, condition, stackTrace);
        }

        static void Write(LogType type, string condition, string stackTrace)
        {
            lock (consoleLock)
            {
                if (type == LogType.Log || type == LogType.Warning)
                    Console.Out.WriteLine("[" + type + "] " + condition);
                else
                    Console.Error.WriteLine("[" + type + "] " + (type == LogType.Exception ? stackTrace : condition));
            }
            // A handler that logs does not raise the event again, so it cannot loop.
            if (reporting)
                return;
            reporting = true;
            try
            {
                // Raised on whichever thread logged; Unity raises logMessageReceived only on the
                // main thread.
                Application.RaiseLogMessage(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                lock (consoleLock)
                    Console.Error.WriteLine("[Exception] in a logMessageReceived handler: " + e);
            }
            finally
            {
                reporting = false;
            }
        }
    }
}
