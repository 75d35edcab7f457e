/*
 * Runs a tips-based loading screen and gathers shared helpers: data serialization, object pooling,
 * singleton base classes, and a small set of status types. TipsSceneLoader is wired up by Init
 * with its parent SceneLoader, then driven by the LoadScene coroutine. LoadScene shows tips,
 * starts an asynchronous scene load and moves a progress bar until WaitUntilSceneReady lets it
 * continue. After that, the start button lets the player in, or the cancel button sends the game
 * back to the main menu. Serializer keeps one static FullSerializer instance for object-graph
 * JSON, and separately wraps XmlSerializer, Unity's JsonUtility and Utf8Json.
 */
using Call911.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.UI.totd;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker;
using FullSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region ./com.drarezo/scripts/utilities/SceneLoader/TipsSceneLoader.cs
namespace com.drarezo.utilities.SceneLoader
{
    /// <summary>
    /// Loading screen that plays tips while a scene loads. Init must be called before the buttons
    /// or LoadScene are used, because the handlers and the parent reference are only set there.
    /// </summary>
    public class TipsSceneLoader : MonoBehaviour, ILoader
    {
        [SerializeField]
        private TipsManager tipsPanel;
        [SerializeField]
        private Slider loadingBar;
        [SerializeField]
        private TextMeshProUGUI loadingInfo;
        [SerializeField]
        private CanvasGroup loadingScreen;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private string fadeInAnimName;
        [SerializeField]
        private string fadeOutAnimName;
        [SerializeField]
        private float animDuration;
        [SerializeField]
        private Button startButton;
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private CanvasGroup startBtnCanvas;
        [SerializeField]
        private CanvasGroup cancelBtnCanvas;
        [SerializeField]
        private GameObject downloadError;

        /// <summary>
        /// Set only by AllowSceneActivation. While it is false, WaitUntilSceneReady keeps looping
        /// for the "GameplayTest" scene.
        /// </summary>
        private bool canLoadScene = false;
        private AsyncOperation async;
        /// <summary>
        /// Set by CancelButtonAction and checked by LoadScene after the wait, so a cancelled load
        /// never reveals the start button.
        /// </summary>
        private bool loadingCanceled = false;
        private SceneLoader parent;

       
        public void Init(SceneLoader parent)
        {
            // Both buttons are bound here, so pressing start or cancel before Init has run does
            // nothing.
            ButtonAssignment.Assign(startButton, StartButtonAction);
            ButtonAssignment.Assign(cancelButton, CancelButtonAction);
            this.parent = parent;
        }

        public void StartButtonAction()
        {
            // Undoes the input lock and music change made in LoadScene, then runs the hide
            // transition as a coroutine on this component.
            UserInput.keyInputEnabled = true;
            UserInput.SetScrollWheelState(true);
            MenuAudio.instance.SetMusicVolume(0f);
            parent.HideLoader();
            tipsPanel.HideButtons();
            StartCoroutine(HideLoader());
        }

        /// <summary>
        /// Does the same work as StartButtonAction, but only when the start button is active,
        /// enabled and interactable. It returns whether the work ran, so a shortcut cannot skip the
        /// load before SwapCancelStartButtons has made the button usable.
        /// </summary>
        public bool StartButtonActionCheat()
        {
            if (startButton.isActiveAndEnabled && startButton.interactable)
            {
                UserInput.keyInputEnabled = true;
                UserInput.SetScrollWheelState(true);
                MenuAudio.instance.SetMusicVolume(0f);
                parent.HideLoader();
                tipsPanel.HideButtons();
                StartCoroutine(HideLoader());
                return true;
            }
            else
            {
                return false;
            }
        }

        private void CancelButtonAction()
        {
            loadingCanceled = true;
            // Sets a static flag on CityTileMap and then changes the game state. The loading
            // screen itself is not hidden here.
            CityTileMap.END_THREADS = true;
            GameStateManager.instance.SetState(new MainMenuState());
        }

        private IEnumerator HideLoader()
        {
            // Hides the loading screen behind the transition first; the tip animation and buttons
            // are only changed once it has finished.
            yield return ShowTransition(false);
            tipsPanel.PauseTipAnimation();
            tipsPanel.HideButtons(false);
            // Puts the bar's alpha back to 1 after the fade at the end of WaitUntilSceneReady, so
            // the next load starts with a visible bar.
            loadingBar.GetComponent<CanvasGroup>().alpha = 1;
        }

        public IEnumerator LoadScene(object scene)
        {
            // Accepts either a build index (int) or a scene name (string); any other type reaches
            // the string branch as null.
            LoadingProgress.Reset();

            loadingCanceled = false;
            // Hides the start button and shows the cancel button. Cancel still blocks raycasts but
            // can't be clicked until the tips and transition are on screen.
            startBtnCanvas.interactable = false;
            startBtnCanvas.alpha = 0;
            cancelBtnCanvas.alpha = 1;
            cancelBtnCanvas.interactable = false;
            cancelBtnCanvas.blocksRaycasts = true;
            // Reset the loading bar
            loadingBar.value = 0;
            loadingInfo.text = string.Empty;

            downloadError.SetActive(false);

            MenuAudio.instance.SetMusicVolume(1f);
            // Keyboard and scroll input stay off for the whole load and are only turned back on by
            // a start action.
            UserInput.keyInputEnabled = false;
            UserInput.SetScrollWheelState(false);

            // The tip clip, its first frame, the fade-in and the buttons are each awaited in turn,
            // so the scene load only begins once the loading screen covers the view.
            yield return tipsPanel.GetTipClip(-1);
            yield return tipsPanel.ShowFirstFrame();
            yield return ShowTransition(true);
            yield return tipsPanel.ShowButtons();

            cancelBtnCanvas.interactable = true;
            
            canLoadScene = false;
            string sceneName;
            if (scene is int)
            {
                async = SceneManager.LoadSceneAsync(((int)scene), LoadSceneMode.Single);
                // The name for an int scene is read back from its build index; it matters to
                // WaitUntilSceneReady, which treats "GameplayTest" differently from every other
                // scene.
                sceneName = SceneManager.GetSceneByBuildIndex(Convert.ToInt32(scene)).name;
            }
            else
            {
                async = SceneManager.LoadSceneAsync(scene as string, LoadSceneMode.Single);
                sceneName = (scene as string);
            }

            // Control returns here after the scene is done loading and, for "GameplayTest", after
            // AllowSceneActivation has been called.
            yield return WaitUntilSceneReady(sceneName);

            if (!loadingCanceled)
            {
                yield return SwapCancelStartButtons();
            }
        }

        /// <summary>
        /// Runs in two phases. The first follows Unity's load progress until the operation is done.
        /// The second, for "GameplayTest" only, follows LoadingProgress until AllowSceneActivation
        /// sets canLoadScene.
        /// </summary>
        private IEnumerator WaitUntilSceneReady(string sceneName)
        {
            float timeLastFrame = Time.realtimeSinceStartup;
            // Declared but not read anywhere below.
            float timeCheck = 1f / 15f;
            
            LoadingProgress.Reset();

            while (!async.isDone)
            {
                // Mirror Unity loading bar
                if (async.progress < 0.9F)
                {
                    // MoveTowards caps the step at Time.deltaTime per frame, so the bar needs at
                    // least one second to cross its full range. At 60 fps, going from 0 to 0.5
                    // takes about 30 frames. Values at or above 0.9 are not followed.
                    loadingBar.value = Mathf.MoveTowards(loadingBar.value, async.progress, Time.deltaTime);
                }

                yield return null;
            }

            // Tips start animating only once the scene is loaded, which means during the
            // "GameplayTest" initialization wait.
            tipsPanel.PlayTipAnimation();

            float loadingProgress = 0;

            // cout counts up to a 60-frame delay after each stage change. lastInt2 counts frames
            // after that delay, and lastInt steps once every 15 of those frames to pick how many
            // dots to show.
            int lastInt = 0, lastInt2 = 0, cout = 0;
            string lastStage = LoadingProgress.Stage;
            while (!canLoadScene)
            {
                // Shows the error object once, the first frame LoadingProgress reports a failed
                // download. It stays active until the next LoadScene.
                if (LoadingProgress.downloadFailed && !downloadError.activeSelf)
                {
                    downloadError.SetActive(true);
                }

                if (sceneName == "GameplayTest")
                {
                    // Wait until gameplay is initialized
                    loadingProgress = LoadingProgress.Percent / 100f;
                    loadingInfo.text = LoadingProgress.Stage;
                    if (lastStage != LoadingProgress.Stage)
                    {
                        lastStage = LoadingProgress.Stage;
                        // A new stage restarts the dot animation and the 60-frame delay.
                        lastInt = lastInt2 = cout = 0;
                    }

                    if (cout < 60)
                        cout++;
                    else {
                        lastInt2++;
                        if (lastInt2 % 15 == 0)
                            lastInt++;
                        // Cycles through four texts as lastInt goes 1, 2, 3, 0: one dot, two dots,
                        // three dots, then no match, which leaves the plain stage text set earlier
                        // in the frame. With 15 frames per step at 60 fps, each state lasts a
                        // quarter second.
                        if (lastInt % 4 == 0 + 1)
                            loadingInfo.text = LoadingProgress.Stage + " .";
                        else if (lastInt % 4 == 1 + 1)
                            loadingInfo.text = LoadingProgress.Stage + " ..";
                        else if (lastInt % 4 == 2 + 1)
                            loadingInfo.text = LoadingProgress.Stage + " ...";
                    }
                }

                // Always allow progress bar to catch up if necessary
                if (loadingBar.value < loadingProgress)
                {
                    // For scenes other than "GameplayTest", loadingProgress stays 0 and the bar is
                    // never below it. The else branch therefore breaks on the first pass, and only
                    // "GameplayTest" waits for canLoadScene.
                    loadingBar.value = Mathf.MoveTowards(loadingBar.value, loadingProgress, Time.deltaTime);
                }
                else if (sceneName != "GameplayTest")
                {
                    break;
                }

                yield return null;
            }

            // After scene is loaded/initialized, finish the progress bar
            loadingBar.value = Mathf.Lerp(loadingBar.value, 1f, 1f);
            yield return FadeCanvasGroup.Fade(loadingBar.GetComponent<CanvasGroup>(), 0f, 1);
            // The value and text are cleared only after the fade coroutine has finished.
            loadingBar.value = 0;
            loadingInfo.text = string.Empty;
        }

        /// <summary>
        /// Fade-in trigger, then the screen switch, then the fade-out trigger. The loading screen
        /// changes while the fade-in covers it. Each trigger waits animDuration, so the whole
        /// transition takes twice that.
        /// </summary>
        public IEnumerator ShowTransition(bool showLoadingScene)
        {
            yield return SetAnimatorTrigger(fadeInAnimName);
            ShowLoadingScene(showLoadingScene);
            yield return SetAnimatorTrigger(fadeOutAnimName);
        }

        /// <summary>
        /// Besides changing alpha, this toggles blocksRaycasts so a hidden loading screen does not
        /// swallow clicks meant for the scene.
        /// </summary>
        public void ShowLoadingScene(bool show)
        {
            if (show)
            {
                loadingScreen.alpha = 1f;
                loadingScreen.blocksRaycasts = true;
            }
            else
            {
                loadingScreen.alpha = 0f;
                loadingScreen.blocksRaycasts = false;
            }
        }

        private IEnumerator SetAnimatorTrigger(string triggerName)
        {
            // With no animator, no trigger fires and no wait happens, so ShowTransition switches
            // the screen right away.
            if (animator)
            {
                animator.SetTrigger(triggerName);
                yield return new WaitForSeconds(animDuration);
            }
        }

        /// <summary>
        /// Ends the waiting loop in WaitUntilSceneReady; the activateFunc argument is not used.
        /// </summary>
        internal void AllowSceneActivation(Action activateFunc)
        {
            this.canLoadScene = true;
        }

        private IEnumerator SwapCancelStartButtons()
        {
            // Cancel stops taking input before its fade starts. The start button becomes
            // interactable only after its own fade, so neither button can be pressed halfway
            // through the swap.
            cancelBtnCanvas.interactable = false;
            cancelBtnCanvas.blocksRaycasts = false;

            yield return FadeCanvasGroup.Fade(cancelBtnCanvas, 0f, 1f);

            yield return FadeCanvasGroup.Fade(startBtnCanvas, 1f, 1f);
            startBtnCanvas.interactable = true;

        }
    }
}
#endregion

#region ./com.drarezo/scripts/utilities/Serializer.cs
namespace com.drarezo.utilities
{
    /// <summary>
    /// Static helpers shared by all callers. The FullSerializer methods use one shared _serializer
    /// instance, so its state carries over between calls until CreateNewFsSerializer replaces it.
    /// </summary>
    public static class Serializer
    {
        #region VARIABLES
        private static FullSerializer.fsSerializer _serializer = new FullSerializer.fsSerializer();
        #endregion

        public static void CreateNewFsSerializer()
        {
            // Throws away the shared instance along with whatever it has built up, and gives later
            // FullSerializer calls a fresh one.
            _serializer = new FullSerializer.fsSerializer();
        }

        public static void SaveXml(string path, object obj)
        {
            // extraTypes lets the serializer write and read Policeman, Medic and Fireman objects
            // where their base type is declared.
            var serializer = new XmlSerializer(obj.GetType(), extraTypes);

            // With append set to false, an existing file at path is overwritten, not added to.
            var writer = new StreamWriter(path, false, System.Text.Encoding.UTF8);

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);    // Remove suffix/otherwise unity will not be able to read it

            serializer.Serialize(writer, obj, namespaces);
            writer.Close();
        }

        public static T LoadXml<T>(string path)
        {
            // The path is turned into a file URL by GetFileURL and read through WWW; the bytes
            // then go to the byte-array overload.
            WWW www = new WWW(GetFileURL(path));
            return LoadXml<T>(www.bytes);
        }

        public static T LoadXml<T>(byte[] data)
        {
            // Uses the same extraTypes as SaveXml, so the derived team member types it writes can
            // be read back.
            var serializer = new XmlSerializer(typeof(T), extraTypes);
            var stream = new MemoryStream(data);
            var result = (T)serializer.Deserialize(stream);
            stream.Close();
            return result;
        }

        public static string SaveObjectGraphToString<T>(T data)
        {
            fsData _fsdata;
            // AssertSuccessWithoutWarnings makes a warning as fatal as a failure. The overload
            // below hands the result to the caller instead.
            _serializer.TrySerialize(data, out _fsdata).AssertSuccessWithoutWarnings();

            return (fsJsonPrinter.PrettyJson(_fsdata));
        }

        public static string SaveObjectGraphToString<T>(T data, out fsResult _fsResult)
        {
            fsData _fsdata;
            _fsResult = _serializer.TrySerialize(data, out _fsdata);

            return (fsJsonPrinter.PrettyJson(_fsdata));
        }

        /// <summary>
        /// Save the object to the file given the type.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="data">Data.</param>
        public static void SaveObjectGraph<T>(string path, T data)
        {
            fsResult _fsResult;

            string json = SaveObjectGraphToString<T>(data, out _fsResult);

            // Warnings are logged as errors but the file is still written. On failure nothing is
            // written and the exception is only logged, not thrown.
            if (!_fsResult.Failed)
            {
                if (_fsResult.HasWarnings)
                {
                    Debug.LogError("SaveObjectGraph hasWarning");
                    Debug.LogError("SaveObjectGraph _fsResult.FormattedMessages=" + _fsResult.FormattedMessages);
                }

                File.WriteAllText(path, json);
            }
            else
            {
                Debug.LogError("SaveObjectGraph fail");
                Debug.LogError("SaveObjectGraph _fsResult.Failed _fsResult.RawMessages=" + _fsResult.RawMessages);
                Debug.LogException(_fsResult.AsException);
            }
        }

        /// <summary>
        /// Save the object to the file given the type.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="data">Data.</param>
        public static string SaveObjectGraphAndReturnString<T>(string path, T data)
        {
            fsResult _fsResult;

            string json = SaveObjectGraphToString<T>(data, out _fsResult);

            // Follows the same rules as SaveObjectGraph, but the JSON is returned even when
            // serialization failed and the file was not written.
            if (!_fsResult.Failed)
            {
                if (_fsResult.HasWarnings)
                {
                    Debug.LogError("SaveObjectGraph hasWarning");
                    Debug.LogError("SaveObjectGraph _fsResult.FormattedMessages=" + _fsResult.FormattedMessages);
                }

                File.WriteAllText(path, json);
            }
            else
            {
                Debug.LogError("SaveObjectGraph fail");
                Debug.LogError("SaveObjectGraph _fsResult.Failed _fsResult.RawMessages=" + _fsResult.RawMessages);
                Debug.LogException(_fsResult.AsException);
            }

            return json;
        }

        /// <summary>
        /// Load the object from the file given the type.
        /// </summary>
        /// <param name="path">Path.</param>
        public static T LoadObjectGraph<T>(string path)
        {
            // File.ReadAllText throws if the file is missing; nothing here catches that.
            string dataAsJson = File.ReadAllText(path);

            return ParseObjectGraph<T>(dataAsJson);
        }

        public static T ParseObjectGraph<T>(string json)
        {
            var data = fsJsonParser.Parse(json);

            // deserialize into an object
            object deserialized = null;
            // Parsing and deserializing both use the shared _serializer. Any warning throws
            // through AssertSuccessWithoutWarnings.
            _serializer.TryDeserialize(data, typeof(T), ref deserialized).AssertSuccessWithoutWarnings();

            return (T)deserialized;
        }

        private static System.Type[] extraTypes = new System.Type[]
        {
            typeof(Policeman),
            typeof(Medic),
            typeof(Fireman),
        };
        private static readonly ISerializer fastSerializer = new Utf8JsonWrapper();

        /// <summary>
        /// Names skipped by HandleUnknownAttribute and HandleUnknownElement, so these known extra
        /// fields produce no log.
        /// </summary>
        private static string[] ignoredAttributes = new string[] { "texten" };
        private static string[] ignoredElements = new string[] { "description" };

        /// <summary>
        /// Creates Object in-game JSON
        /// </summary>
        /// <returns>The to json string.</returns>
        /// <param name="obj">Object.</param>
        /// <param name="pretty">If set to <c>true</c> pretty.</param>
        public static string ObjectToJson(object obj, bool pretty = false)
        {
            // Goes through Unity's JsonUtility, not the shared FullSerializer instance, so its
            // output can differ from SaveObjectGraphToString for the same object.
            var result = JsonUtility.ToJson(obj, pretty);

            return result;
        }

        /// <summary>
        /// Adapts Utf8Json to ISerializer; fastSerializer below is the one instance the Fast
        /// methods use.
        /// </summary>
        public class Utf8JsonWrapper : ISerializer
        {
            public T Deserialize<T>(byte[] json)
            {
                return Utf8Json.JsonSerializer.Deserialize<T>(json);
            }

            public T Deserialize<T>(string json)
            {
                return Utf8Json.JsonSerializer.Deserialize<T>(json);
            }

            public string Serialize(object obj, bool pretty = false)
            {
                return Utf8Json.JsonSerializer.ToJsonString(obj);
            }
        }

        /// <summary>
        /// The Fast methods go through Utf8Json and never touch the shared FullSerializer state.
        /// </summary>
        public static T ParseJsonFast<T>(byte[] json)
        {
            return fastSerializer.Deserialize<T>(json);
        }

        public static T ParseJsonFast<T>(string json)
        {
            return fastSerializer.Deserialize<T>(json);
        }

        public static string ObjectToJsonFast(object obj, bool pretty = false)
        {
            return fastSerializer.Serialize(obj, pretty);
        }

        public static XmlSerializer GetVerboseXmlParser(Type type, string fileName)
        {
            // Note, only intended for use in the editor
            var parser = new XmlSerializer(type);

            return parser;
        }

        private static void HandleUnknownNode(object sender, XmlNodeEventArgs e, string fName)
        {
            // Logs only when the serializer debug flag in Config is on.
            if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeralizer)
                Debug.LogErrorFormat("Unknown node of type {0} at line {1} ({2}) in {3}", e.NodeType, e.LineNumber, e.LinePosition, fName);
        }

        private static void HandleUnknownElement(object sender, XmlElementEventArgs e, string fName)
        {
            // Needs both the debug flag on and the annoying-logs flag off, and skips names listed
            // in ignoredElements.
            if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeralizer && !Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
            {
                if (ignoredElements.Contains(e.Element.Name))
                    return;

                Debug.LogErrorFormat("Unknown element {0} at line {1} ({2}) in {3}", e.Element.Name, e.LineNumber, e.LinePosition, fName);
            }
        }

        private static void HandleUnknownAttribute(object sender, XmlAttributeEventArgs e, string fName)
        {
            // Uses the same two flags as HandleUnknownElement, with the ignoredAttributes list.
            if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeralizer && !Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
            {
                if (ignoredAttributes.Contains(e.Attr.Name))
                    return;

                Debug.LogErrorFormat("Unknown attribute {0} at line {1} ({2}) in {3}", e.Attr.Name, e.LineNumber, e.LinePosition, fName);
            }
        }

        public static string GetFileURL(string path)
        {
            return new System.Uri(path).AbsoluteUri;
        }
    }
}
#endregion


#region ./Utils/SimplePool.cs
namespace Call911.General
{
    /// <summary>
    /// Reuses instances through a stack, so the most recently returned object is handed out first.
    /// The pool has no size limit and grows by one for each object returned.
    /// </summary>
    public class SimplePool<T> where T : class, new()
    {
        private System.Collections.Generic.Stack<T> objects = new System.Collections.Generic.Stack<T>();
        private Action<T> clearDelegate;

        public SimplePool(Action<T> clearFunction = null)
        {
            this.clearDelegate = clearFunction;
        }

        public T GetObject()
        {
            if (objects.Count > 0)
            {
                return objects.Pop();
            }

            // An empty pool never fails; it builds a new instance through the parameterless
            // constructor the type constraint requires.
            return new T();
        }

        public void ReturnObject(T obj)
        {
            // The optional clear delegate runs on return, not on GetObject, so pooled objects wait
            // in their cleared state. Returning the same object twice pushes it twice, and two
            // later GetObject calls can then hand out the same instance.
            if (clearDelegate != null)
                clearDelegate(obj);
            objects.Push(obj);
        }
    }
}
#endregion

#region ./com.drarezo/scripts/utilities/templates/CoroutineResponse.cs
namespace com.drarezo.utilities.templates
{
    /// <summary>
    /// Lets a coroutine hand a result back to its caller, since iterator methods cannot have out or
    /// ref parameters.
    /// </summary>
    public class CoroutineResponse<T>
    {
        public T responseObject;
    }
}
#endregion

#region ./com.drarezo/scripts/utilities/templates/MonoBehaviourSingleton.cs
/// <summary>
/// Usage:
/// 
/// Derive by using ; 
/// 
/// public class YourManager : MonoBehaviourSingleton<YourManager>
/// </summary>
public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
    
    public static T instance;

    public static T getInstance()
    {
        // Logs an error but still returns null when no instance exists.
        if (instance == null) Debug.LogError("UNINITIALIZED ACESSS");
        return instance;
    }

    protected MonoBehaviourSingleton<T> InstanceCheck(MonoBehaviourSingleton<T> instanceCheck)
    {
        // The first instance to wake keeps the static slot; any later copy destroys its own
        // GameObject and leaves the existing instance in place.
        if (instanceCheck != null && instanceCheck != this)
        {
            // This has been instantiated second due to DDOL and the spawn from GameStateManager, destory self.
            Destroy(gameObject);
            return instanceCheck;
        }

        return this;
    }

    protected virtual void Awake()
    {
        instance = InstanceCheck(instance) as T;

        // InitializeSingleton runs only on the surviving instance, never on a copy that destroyed
        // itself.
        if (instance == this)
        {
            InitializeSingleton();
        }
    }

    protected virtual void InitializeSingleton()
    {

    }

    protected virtual void OnDestroy()
    {
        // Clears the slot only when the registered instance is destroyed, so a destroyed duplicate
        // leaves the original reachable.
        if (instance == this)
            instance = null;
    }
}
#endregion

#region ./com.drarezo/scripts/utilities/templates/Singleton.cs
/// <summary>
/// Lazily creates one instance of T on first access. Every access takes the lock, so creation
/// happens once even when several threads read instance together.
/// </summary>
public abstract class Singleton<T> where T : Singleton<T>, new()
{
    private static volatile T _instance;
    private static readonly object padlock = new object();

    public static T instance
    {
        get
        {
            lock (padlock)
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }
    }
}
#endregion

namespace GooglePlayGames.BasicApi
{
    public class CommonTypesUtil
    {
        public static bool StatusIsSuccess(ResponseStatus status)
        {
            // Compares the enum's underlying value: any status above zero counts as success, zero
            // or below does not.
            return status > 0;
        }
    }
}

namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Immutable result of an advertising call; its fields are set once in the constructor.
    /// </summary>
    public struct AdvertisingResult
    {
        private readonly ResponseStatus mStatus;
        private readonly string mLocalEndpointName;

        public AdvertisingResult(ResponseStatus status, string localEndpointName)
        {
            this.mStatus = status;
            // The endpoint name goes through CheckNotNull before it is stored.
            this.mLocalEndpointName = GooglePlayGames.OurUtils.Misc.CheckNotNull<string>(localEndpointName);
        }

        public bool Succeeded
        {
            get
            {
                // Matches only ResponseStatus.Success exactly. That is narrower than
                // StatusIsSuccess, which accepts any positive status.
                return this.mStatus == ResponseStatus.Success;
            }
        }

        public ResponseStatus Status
        {
            get
            {
                return this.mStatus;
            }
        }

        public string LocalEndpointName
        {
            get
            {
                return this.mLocalEndpointName;
            }
        }
    }
}
