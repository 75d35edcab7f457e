/*
 * Plain data holders for an error report, made of system name/value pairs, log lines, user text, a
 * screenshot and a last save as strings, plus an event type that carries a WWW request.
 */
using UnityEngine;
using UnityEngine.Events;

namespace com.drarezo.errorhandler
{
    /// <summary>
    /// Unlike Log, it is not marked serializable and keeps Unity's LogType enum rather than a
    /// severity string.
    /// </summary>
    public class LogEntry
    {
        public string condition;
        public string stackTrace;
        public LogType type;
    }

    [System.Serializable]
    public class Log
    {
        public string severity;
        public string condition;
        public string stacktrace;
    }

    [System.Serializable]
    public class SystemData
    {
        public SystemDataEntry[] entries;
    }

    [System.Serializable]
    public class SystemDataEntry
    {
        public string name;
        public string value;
    }

    [System.Serializable]
    public class ErrorData
    {
        public SystemData systemData;
        public string userData;
        public string screenshot;
        public Log[] log;
        public string userDescription;
        public string lastSave;
    }

    /// <summary>
    /// The non-generic subclass lets Unity serialize the event, for example in the inspector.
    /// </summary>
    [System.Serializable]
    public class ErrorReporterSendError : UnityEvent<WWW> { }
}
