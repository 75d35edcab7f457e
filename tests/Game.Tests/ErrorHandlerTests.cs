/*
 * Checks that warnings logged through Debug reach ErrorHandler's report. Each test resets the
 * Host, puts the handler on a fresh GameObject and advances frames so its Update can drain the
 * buffered lines. The first test then reads the non-public Logs list by reflection; the second
 * checks the ErrorData handed to OnReportError.
 */
using System.Collections.Generic;
using System.Reflection;
using com.drarezo.errorhandler;
using com.drarezo.utilities.SceneLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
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
            // One frame passes before logging, so the handler is running when the warning is sent.
            Host.Frame();

            Debug.LogWarning("disk almost full");
            Host.Frame();

            var logs = (List<LogEntry>)typeof(ErrorHandler)
                .GetField("Logs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
            Assert.Contains(logs, e => e.condition == "disk almost full" && e.type == LogType.Warning);
        }

        // A shown report hands its listener this report's data, each log line with its severity.
        [Fact]
        public void ReportListenerGetsThisReportWithSeverities()
        {
            Host.Reset();
            // SceneLoader.instance is static, so it is set by hand here and cleared again after
            // the report, keeping it from leaking into later tests of the collection.
            var loader = new GameObject("SceneLoader");
            loader.SetActive(false);
            SceneLoader.instance = loader.AddComponent<SceneLoader>();
            SceneLoader.instance.escPopUp = new GameObject("EscPopUp");
            var go = new GameObject("ErrorHandler");
            var handler = go.AddComponent<ErrorHandler>();
            handler.UiCanvas = new GameObject("ErrorReportCanvas");
            // Each UI reference is given a bare component, so none of them is null when the report
            // is shown.
            handler.SendButton = new GameObject("sendReportBtn").AddComponent<Button>();
            handler.CancelButton = new GameObject("cancelReportBtn").AddComponent<Button>();
            handler.ScreenshotPreview = new GameObject("ScreenshotPreview").AddComponent<Image>();
            handler.LogData = new GameObject("LogData").AddComponent<InputField>();
            handler.SystemData = new GameObject("SystemData").AddComponent<TMP_InputField>();
            ErrorData reported = null;
            handler.OnReportError = data => reported = data;
            Host.Frame();

            Debug.LogWarning("disk almost full");
            Host.Frame();
            handler.StartCoroutine(handler.ShowReportCtn());
            // RunUntil stops after a bounded number of frames; if no report comes, the NotNull
            // check below fails instead of the test hanging.
            Host.RunUntil(() => reported != null, 10);
            SceneLoader.instance = null;

            Assert.NotNull(reported);
            // The severity is a string, here the name of LogType.Warning.
            Assert.Contains(reported.log, l => l.condition == "disk almost full" && l.severity == "Warning");
        }
    }
}
