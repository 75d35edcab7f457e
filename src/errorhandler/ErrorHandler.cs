/*
 * Collects every Unity log message into a list via a fixed-size ring buffer, then builds and posts
 * a bug report from it. Log messages arrive through HandleLogThreaded, which Start subscribes and
 * OnDestroy unsubscribes, and each frame Update moves the buffered entries into Logs. ShowReport
 * captures a screenshot, system and screen properties, game build, mods and DLC state into
 * payloadData and opens the report UI. SendReport adds the player's description and possibly the
 * last save, posts the payload as JSON, and WaitForRequest hides the UI and fires OnSendOk or
 * OnSendError. CancelReport drops the pending payload.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.build;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.utilities.SceneLoader;

namespace com.drarezo.errorhandler
{
    public partial class ErrorHandler : MonoBehaviourSingleton<ErrorHandler>
    {
        // Log entry buffer for multithreaded logging without the loss of log
        private const int LOG_BUFFER_LENGTH = 100;
        /// <summary>
        /// Entries that Update has taken from the ring buffer; ShowReportCtn reads all of them for
        /// both the text view and the payload.
        /// </summary>
        private List<LogEntry> Logs = new List<LogEntry>();
        /// <summary>
        /// Ticket of the newest entry written into the ring buffer; -1 means nothing has been
        /// written yet.
        /// </summary>
        private long BufferTicketId = -1;
        /// <summary>
        /// Ticket of the last entry Update has consumed, so Update only reads tickets after this
        /// one up to BufferTicketId.
        /// </summary>
        private long BufferTicketProcessingId = -1;
        /// <summary>
        /// Ticket n is stored in slot n % LOG_BUFFER_LENGTH, so a slot is reused every 100 tickets.
        /// </summary>
        private LogEntry[] logEntryBuffer = new LogEntry[LOG_BUFFER_LENGTH];

        public GameObject UiCanvas;
        public Button SendButton;
        public Button CancelButton;
        public GameObject ProgressCircleObj;
        public Image ScreenshotPreview;
        public LogType LogLevel;
        public InputField ProblemDescription;
        public TMP_InputField SystemData;
        public InputField LogData;
        public UnityAction<ErrorData> OnReportError;
        public string WwwSendEndpoint;
        public UnityEvent OnSendOk;
        public ErrorReporterSendError OnSendError;

        /// <summary>
        /// Built by ShowReportCtn, completed by SendReport and cleared by CancelReport, so
        /// SendReport relies on a report having been shown first.
        /// </summary>
        private ErrorData payloadData;

        protected override void Awake()
        {
            Debug.Log("Awake ErrorHandler");
            base.Awake();

            // Keeps the handler and its collected logs alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            Debug.Log("Start ErrorHandler");
            Application.logMessageReceived += HandleLogThreaded;
            UiCanvas.SetActive(false);
        }

        protected override void OnDestroy()
        {
            Debug.Log("OnDestroy ErrorHandler");
            Application.logMessageReceived -= HandleLogThreaded;
        }

        public void ShowReport()
        {
            ProgressCircleObj.SetActive(false);

            // The screenshot and report are built in a coroutine because the capture has to wait
            // for the end of the frame.
            StartCoroutine(ShowReportCtn());

            if (GameManager.instance != null)
            {
                GameManager.instance.LogScenesState();
            }
        }

        public IEnumerator ShowReportCtn()
        {
            // Buttons are re-enabled here because SendReport locks them and nothing else unlocks
            // them after a send.
            LockUi(false);

            // The escape pop-up is hidden for the single captured frame so it stays out of the
            // screenshot, then shown again.
            SceneLoader.instance.escPopUp.SetActive(false);
            yield return new WaitForEndOfFrame();

            Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture(1);
            SceneLoader.instance.escPopUp.SetActive(true);

            Rect rect = new Rect(0, 0, texture.width, texture.height);

            ScreenshotPreview.sprite = Sprite.Create(texture, rect, Vector2.zero);
            UiCanvas.SetActive(true);

            // Shows one "type: message" line per collected entry; stack traces go only into the
            // payload.
            LogData.text = String.Join("\n", Logs.Select(entry => String.Format("{0}: {1}", entry.type, entry.condition)).ToArray());

            Dictionary<string, string> systemData = new Dictionary<string, string>();
            // The "sys_" and "scr_" prefixes keep keys from the two types apart, since
            // Dictionary.Add throws on a duplicate key.
            ReadSystemData(typeof(UnityEngine.SystemInfo), "sys_", systemData);
            ReadSystemData(typeof(UnityEngine.Screen), "scr_", systemData);

            // This text is built before the version, mod and DLC keys below are added, so those
            // appear only in the sent payload.
            SystemData.text = String.Join("\n", systemData.Select((x, y) => String.Format(@"""{0}"": {1}", x.Key, x.Value)).ToArray());

            string build = VersionCloudBuild.VERSION;
            if (string.IsNullOrEmpty(build))
            {
                build = "v0.0-7184";
            }

            systemData["drarezo.game.version"] = build;
            // Lists only mods whose ModId is not disabled, each on its own line as "itemId title",
            // or "<in_development> title" when it has no item id.
            systemData["installedMods"] = ModsLoader.allMods.Count > 0 ? string.Join(", ", ModsLoader.allMods.Where(a => !ModsLoader.disabledMods.Contains(a.ModId)).Select(m => "\n" + (m.itemId.HasValue ? m.itemId.Value.ToString() + " " + m.title : "<in_development> " + m.title)).ToArray()) : string.Empty;
            systemData["DLCFacilities"] = DLCInfo.FACILITIES.ToString();
            systemData["DLCWater"] = DLCInfo.WATER.ToString();
            systemData["DLCPandemic"] = DLCInfo.PANDEMIC.ToString();
            systemData["DLCLastDuty"] = DLCInfo.ZOMBIE.ToString();

            payloadData = new ErrorData();
            payloadData.systemData = new SystemData();
            payloadData.systemData.entries = systemData.Select(entry =>
            {
                SystemDataEntry sysEntry = new SystemDataEntry();
                sysEntry.name = entry.Key;
                sysEntry.value = entry.Value;

                return sysEntry;
            }).ToArray();
            // The screenshot travels inside the JSON as a Base64-encoded JPG.
            payloadData.screenshot = Convert.ToBase64String(texture.EncodeToJPG());
            payloadData.log = Logs.Select(entry =>
            {
                Log log = new Log();
                log.severity = entry.type.ToString();
                log.condition = entry.condition;
                log.stacktrace = entry.stackTrace;

                return log;
            }).ToArray();

            if (OnReportError != null)
            {
                OnReportError(payloadData);
            }
        }

        public void SendReport()
        {
            // Buttons stay locked until the report is shown again through ShowReportCtn.
            LockUi(true);

            payloadData.userDescription = ProblemDescription.text;
            // The last save is attached only if it exists and its Length doubled is under the size
            // limit; otherwise lastSave keeps its default.
            if (GameSaves.lastLevelDataSave != null && GameSaves.lastLevelDataSave.Length * 2 < 104508200)
            {
                payloadData.lastSave = GameSaves.lastLevelDataSave;
            }

            string jsonPayload = JsonUtility.ToJson(payloadData);

            Dictionary<string, string> ContentType = new Dictionary<string, string>();
            ContentType.Add("Content-Type", "application/json");

            byte[] data = Encoding.UTF8.GetBytes(jsonPayload);
            // Passing a request body makes WWW send a POST with the JSON content-type header.
            WWW www = new WWW(WwwSendEndpoint, data, ContentType);

            StartCoroutine(WaitForRequest(www));
        }

        private void LockUi(bool isLock)
        {
            SendButton.interactable = !isLock;
            CancelButton.interactable = !isLock;
        }

        public void CancelReport()
        {
            UiCanvas.SetActive(false);
            ProgressCircleObj.SetActive(false);

            payloadData = null;
        }

        private IEnumerator WaitForRequest(WWW data)
        {
            // Yielding a WWW suspends the coroutine until the request completes.
            yield return data;
            if (data.error != null)
            {
                Debug.LogWarningFormat("Error report - error: {0} \n {1}", data.error, data.text);
                UiCanvas.SetActive(false);
                if (OnSendError != null)
                {
                    // The WWW itself is passed so listeners can read its error and response text.
                    OnSendError.Invoke(data);
                }
            }
            else
            {
                Debug.Log("Error report OK");
                UiCanvas.SetActive(false);
                if (OnSendOk != null)
                {
                    OnSendOk.Invoke();
                }
                // The description is cleared only on success, so after a failed send the typed
                // text remains for another try.
                ProblemDescription.text = string.Empty;
            }
        }

        private void ReadSystemData(Type type, string prefix, Dictionary<string, string> systemData)
        {
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead)
                {
                    // Reads the property with a null target, that is as a static property; a null
                    // value is stored as "[null]".
                    object value = property.GetValue(null, null);
                    systemData.Add(prefix + property.Name,
                        value != null ? value.ToString() : "[null]");
                }
            }
        }

        private void Update()
        {
            // Takes one snapshot of the newest ticket so entries written while this loop runs are
            // left for the next frame.
            long ticketId = BufferTicketId;

            int processedCount = 0;
            // Example: with processing id 4 and ticket 9, slots 5 through 9 are read and the
            // processing id becomes 9.
            for (long i = BufferTicketProcessingId + 1; i <= ticketId; i++)
            {
                if (logEntryBuffer[i % LOG_BUFFER_LENGTH] != null)
                {
                    Logs.Add(logEntryBuffer[i % LOG_BUFFER_LENGTH]);
                }
                processedCount += 1;

                // Only 100 slots exist, so beyond that older entries were overwritten; example:
                // processing id -1 and ticket 250 reads 100 entries and reports 250 - (-1) - 100 =
                // 151 missed.
                if (processedCount >= LOG_BUFFER_LENGTH)
                {
                    Logs.Add(new LogEntry()
                    {
                        condition = String.Format(" ... log entry buffer overflow - missed {0} logs ...", (ticketId - BufferTicketProcessingId - LOG_BUFFER_LENGTH)),
                        stackTrace = string.Empty,
                        type = LogType.Warning
                    });
                    break;
                }
            }

            // Jumps to the snapshot even after an overflow break, so the skipped tickets are never
            // read.
            BufferTicketProcessingId = ticketId;
        }

        public bool ShouldSaveLog(LogType type)
        {
            // Returns true for every type; LogLevel is not consulted.
            return true;
        }
    }
}
