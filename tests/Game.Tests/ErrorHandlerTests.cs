using System.Collections.Generic;
using System.Reflection;
using com.drarezo.errorhandler;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class ErrorHandlerTests
    {
        // ErrorHandler takes log lines through HandleLogThreaded into its ring buffer, and its
        // Update moves them into the log that the error report sends.
        [Fact]
        public void ErrorHandlerKeepsLoggedLinesForTheReport()
        {
            Host.Reset();
            var go = new GameObject("ErrorHandler");
            var handler = go.AddComponent<ErrorHandler>();
            handler.UiCanvas = new GameObject("ErrorReportCanvas");
            Host.Frame();

            Debug.LogWarning("disk almost full");
            Host.Frame();

            var logs = (List<LogEntry>)typeof(ErrorHandler)
                .GetField("Logs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
            Assert.Contains(logs, e => e.condition == "disk almost full" && e.type == LogType.Warning);
        }
    }
}
