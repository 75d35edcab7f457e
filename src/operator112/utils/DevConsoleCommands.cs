/*
 * Developer console commands that change config values, import spreadsheet and web data into
 * files, switch game states, toggle localisation debug display, and destroy objects or clear
 * static caches for memory testing. Each command is a method tagged as a command handler. Awake
 * registers the handlers returned by PublicCommandHandler.RegisterInitialHandlers and keeps their
 * string keys in registeredHandlers. OnDestroy unregisters those keys one by one and then
 * unregisters every handler bound to this instance. Long-running commands run as coroutines: the
 * city import runs on this component and the continue-and-return loop runs on the SceneLoader
 * singleton. Static flags such as optymalization1 and optymalization2 are written here for code
 * elsewhere to read.
 */
using Opencoding.CommandHandlerSystem;
using System.Linq;
using System.Collections.Generic;
using com.drarezo.operator112.util;
using System;
using UnityEngine;
using com.drarezo.operator112.webservices;
using System.Text;
using System.IO;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.menu.districtsView;
using LocalizationEditor;
using TMPro;
using com.drarezo.operator112.animation;
using System.Collections;
using UnityEngine.PostProcessing;
using com.drarezo.operator112.UI.common;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.workshop;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.managers_;
using com.drarezo.utilities.visual;
using GamesOperators.Launcher.Runtime;
using GamesOperators.Launcher.Runtime.Core;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using com.drarezo.operator112.updates;

namespace com.drarezo.operator112.utils
{

    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "These methods are used from the JGCommandsHandler module.")]
    public class DevConsoleCommands : MonoBehaviourSingleton<DevConsoleCommands>
    {
        /// <summary>
        /// Keys returned by PublicCommandHandler.RegisterInitialHandlers in Awake. The field is
        /// null until Awake runs, which is why OnDestroy checks it before unregistering each key.
        /// </summary>
        private List<string> registeredHandlers;
        /// <summary>
        /// Picks which of the two static flags below SetOptymalization writes.
        /// </summary>
        public enum EOptymalization
        {
            optymalization1 = 0,
            optymalization2 = 1,
        }
        /// <summary>
        /// Static, so they can be read without the singleton instance. Both start false and are set
        /// through SetOptymalization here.
        /// </summary>
        public static bool optymalization1 = false;
        public static bool optymalization2 = false;
        /// <summary>
        /// DebugOptymalizeMenuTurnOffObject matches each member's ToString() against GameObject
        /// names. Each member must therefore equal an object name exactly, or, for the two suffixed
        /// members, an object name minus its trailing digit.
        /// </summary>
        public enum EHelpDebugOptymalizeMenuTurnOffObject
        {
            klawiatura2,
            krzeslo03,
            stolik001,
            Facet_low_v0,
            Kobieta_low_v0
        }

        /// <summary>
        /// Selects which static cache ODCleanStatic clears. All clears every listed cache and also
        /// BaseMoveTask, which has no member of its own.
        /// </summary>
        public enum EODStaticClean
        {
            All = 0,
            Updatables = 1,
            Navigation = 2,
            POI = 3,
            AStar = 4,
            ListView = 5,
            CityArea = 6,
            District = 7,
            CityData = 8,
            NavNode = 9,
        }

        /// <summary>
        /// Imports the calls spreadsheet to CALLS_EXPORT_PATH, using subfolders and a "data"
        /// wrapper tag. A non-empty callsImportSpreadSheetId in the dev config replaces the default
        /// sheet id, so another spreadsheet can be imported without a code change.
        /// </summary>
        [CommandHandler]
        private void ImportCalls(string sheetName)
        {
            string calls112SpreadSheetId = GoogleSheetXmlImporter.CALLS_112_SHEET_ID;

            if( ! String.IsNullOrEmpty( Config.instance.devConfig.incidents.callsImportSpreadSheetId) )
            {
                calls112SpreadSheetId = Config.instance.devConfig.incidents.callsImportSpreadSheetId;
            }
            var importer = new GoogleSheetXmlImporter.Importer( GoogleSheetXmlImporter.CALLS_EXPORT_PATH, calls112SpreadSheetId) 
            {
                RootElement = GoogleSheetXmlImporter.CALLS_ROOT_ELEMENT,
                NestingElements = GoogleSheetXmlImporter.CALLS_NESTING_ELEMENTS,
                CreateSubfolders = true,
                ExportLocPath = LEManager.LOC_PATH,
                MergeFilePrefix = string.Empty,
                WrapperTag = "data",
                processLocKey = (List<string> v) =>
                {
                    // Prefixes each localisation key path, so a key ["x","y"] becomes
                    // ["incident","x","y"].
                    v.Insert(0, "incident");
                    return;
                },
                Filter = (SheetProperties s) => s.title == sheetName
            };
            // Only sheets whose title equals sheetName pass the Filter, so a name that matches no
            // sheet title selects nothing.
            importer.DoImportWithNotification();
        }

        /// <summary>
        /// Imports the incidents spreadsheet into StreamingAssets/Incidents without subfolders. It
        /// skips INCIDENTS_NOTEXPORTED_ELEMENTS and accepts only the sheet whose title is the fixed
        /// string in the Filter below.
        /// </summary>
        [CommandHandler]
        private void ImportIncidents()
        {
            var importer = new GoogleSheetXmlImporter.Importer(Application.streamingAssetsPath + "/Incidents", GoogleSheetXmlImporter.INCIDENTS_SHEET_ID)
            {
                RootElement = GoogleSheetXmlImporter.INCIDENTS_ROOT_ELEMENT,
                NestingElements = GoogleSheetXmlImporter.INCIDENTS_NESTING_ELEMENTS,
                ignoredElements = GoogleSheetXmlImporter.INCIDENTS_NOTEXPORTED_ELEMENTS,
                CreateSubfolders = false,
                ExportLocPath = LEManager.LOC_PATH,
                MergeFilePrefix = string.Empty,
                processLocKey = (List<string> v) =>
                {
                    // Unlike ImportCalls, this replaces the first key segment instead of
                    // prepending one, so ["x","y"] becomes ["incident","y"]. An empty list would
                    // throw an index exception here.
                    v[0] = "incident";
                    return;
                },
                Filter = (SheetProperties s) => s.title == "do sprawdzenia"
            };
            importer.DoImportWithNotification();
        }














        #region Campaign

        /// <summary>
        /// Cities fetched one after another by ImportCampaignCities. Each name goes into the
        /// request query string and into the output JSON file name.
        /// </summary>
        static string[] campaignCities = new[] { "Berlin", "Istanbul", "London", "Madrid", "Moscow", "Paris", "Rome", "Warsaw" };

        /// <summary>
        /// Loads a save by bare file name from the save directory, with names suggested by
        /// LoadGamesAutocomplete. It then switches to a ManagementState that starts from that saved
        /// LevelData.
        /// </summary>
        [PublicCommandHandler(unlocked = true)]
        [CommandHandler]
        private void LoadGame([Autocomplete(typeof(DevConsoleCommands), "LoadGamesAutocomplete")] string fileName)
        {
            LevelData data = Serializer.LoadObjectGraph<LevelData>($"{GameSaves.GetSaveDirectory()}/{fileName}");
            GameStateManager.instance.SetState(new ManagementState(new StartWithSavedGame(data, false), false, "GameplayTest"));
        }

        /// <summary>
        /// Reads the global progress, calls Unlock with PRINCIPAL, and writes the same object back.
        /// The save comes after Unlock so the changed data is what gets stored.
        /// </summary>
        [PublicCommandHandler(unlocked = true)]
        [CommandHandler]
        private void UnlockAllCareerStages()
        {
            ProgressData data = GameSaves.LoadGlobalProgress();
            data.Unlock(LevelData.CareerStage.PRINCIPAL);
            GameSaves.SaveGlobalProgress(data);
        }

        /// <summary>
        /// Runs an assignment expression against the Config instance and then saves the config. For
        /// example, path "devConfig.districtDetectionOffsetValue" with value "2" builds the script
        /// "devConfig.districtDetectionOffsetValue = 2".
        /// </summary>
        [CommandHandler]
        private void SetConfig(string path, string value)
        {
            var exp = new OperatorExpressions();
            exp.Run(Config.instance, $"{path} = {value}");
            Config.instance.Save__DeveloperUseOnly();
        }

        #endregion Campaign













        [CommandHandler]
        private void LoadRandomDistrict()
        {
            GameStateManager.instance.SetState(new LoadRandomDistrictState());
        }



        /// <summary>
        /// Changes the value in memory only; unlike SetConfig, it does not save the config.
        /// </summary>
        [CommandHandler]
        private void ChangeDevConfigDistrictDetectionOffsetValue(float _districtDetectionOffsetValue)
        {
            Config.instance.devConfig.districtDetectionOffsetValue = _districtDetectionOffsetValue;
        }




        [PublicCommandHandler(unlocked = true)]
        [CommandHandler]
        private void ResetConfig()
        {
            Config.instance.Reset();
        }



        /// <summary>
        /// Runs the download as a coroutine on this component, so Unity stops it if this
        /// component's object is destroyed.
        /// </summary>
        [CommandHandler]
        private void ImportCampaignCities()
        {
            this.StartCoroutine(this.ImportCitiesRoutine());
        }

        /// <summary>
        /// Creates one WebServiceManagerRoutines and initialises its addresses once. It then yields
        /// on each city in turn, so requests run one at a time rather than in parallel. A failed
        /// city is logged and the loop moves on to the next.
        /// </summary>
        private IEnumerator ImportCitiesRoutine()
        {
            var webServiceManager = new WebServiceManagerRoutines();
            webServiceManager.InitializeAddresses();

            foreach (var city in campaignCities)
            {
                yield return ImportCity(webServiceManager, city);
            }
        }

        private IEnumerator ImportCity(WebServiceManagerRoutines webService, string name)
        {
            var response = new WebServiceManagerRoutines.Response();
            // Nested coroutine: execution resumes only after CustomRequest has finished and filled
            // in response.
            yield return webService.CustomRequest($"CampaignDistricts?city={name}", null, response);

            if (response.code == WebServiceManager.ResponseCode.PASS)
            {
                // Writes the raw response body, decoded as UTF-8, to
                // StreamingAssets/BuiltinMaps/DistrictsData/<city>.json, replacing any earlier
                // file for that city.
                File.WriteAllText($"{Application.streamingAssetsPath}/BuiltinMaps/DistrictsData/{name}.json", Encoding.UTF8.GetString(response.request.downloadHandler.data));
            }
            else
            {
                Debug.LogError("Error during downloading campaign city: " + name);
            }
        }


        /// <summary>
        /// Registers after the base Awake has run. The returned keys are kept so OnDestroy can
        /// remove exactly these.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.registeredHandlers = PublicCommandHandler.RegisterInitialHandlers(this);
        }

        /// <summary>
        /// Removes the publicly registered handlers by key first, then every handler bound to this
        /// instance.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.registeredHandlers != null)
            {
                foreach (var handler in this.registeredHandlers)
                {
                    CommandHandlers.UnregisterCommandHandler(handler);
                }
            }
            CommandHandlers.UnregisterCommandHandlers(this);
        }

        /// <summary>
        /// Lists every file in the save directory by bare file name, dropping Unity .meta files.
        /// LoadGame joins the chosen name back onto the same directory.
        /// </summary>
        private static IEnumerable<string> LoadGamesAutocomplete()
        {
            var dir = Directory.GetFiles(GameSaves.GetSaveDirectory());
            return dir.Where(f => !f.EndsWith(".meta")).Select(Path.GetFileName);
        }






        [CommandHandler]
        private void ShowLauncher()
        {
            Launcher.Show(false, new GoogleAnalyticsProvider(), new SteamworksProvider());
        }






        /// <summary>
        /// Works only when a DistrictsViewPanel exists in the loaded scene; otherwise it just logs
        /// an error.
        /// </summary>
        [CommandHandler]
        private void ShowTotalCostAllDistrict()
        {
            DistrictsViewPanel _districtsViewPanel =
                                    UnityEngine.Object.FindObjectOfType(typeof(DistrictsViewPanel)) as DistrictsViewPanel;
            if (_districtsViewPanel != null)
            {
                Debug.Log("AllDistrictPrice=" + _districtsViewPanel.CalculateAllDistrictPrice());
            }
            else
            {
                Debug.LogError("need DistrictsViewPanel to work");
            }
        }






        #region Localisation

        /// <summary>
        /// Each of these toggles flips a static LEManager debug flag, so running the same command
        /// twice restores the previous state.
        /// </summary>
        [CommandHandler]
        private void LEManagerToggleShowKey()
        {
            LEManager.debugShowKey = !LEManager.debugShowKey;
        }

        [CommandHandler]
        private void LEMToggleShowShortKey()
        {
            LEManager.debugShowShortKey = !LEManager.debugShowShortKey;
        }

        [CommandHandler]
        private void LEMSetTranslateRed()
        {
            LEManager.debugTextRed = !LEManager.debugTextRed;
        }

        /// <summary>
        /// Parameter names as they stand: key is stored in nameToYelow here, and name is stored in
        /// keyToYelow below. LEMNameKeyReset sets both back to null.
        /// </summary>
        [CommandHandler]
        private void LEMNameToYellow(string key)
        {
            LEManager.nameToYelow = key;
        }

        [CommandHandler]
        private void LEMKeyToYellow(string name)
        {
            LEManager.keyToYelow = name;
        }

        [CommandHandler]
        private void LEMNameKeyReset()
        {
            LEManager.keyToYelow = null;
            LEManager.nameToYelow = null;
        }

        /// <summary>
        /// Colours the text of each StaticTranslateText that is active at call time. Objects
        /// created afterwards are not affected.
        /// </summary>
        [CommandHandler]
        private void LEMStaticTranslateGrean()
        {
            StaticTranslateText[] staticTranslateTextTabel =
               FindObjectsOfType<StaticTranslateText>();
            foreach (StaticTranslateText statTransText in staticTranslateTextTabel)
            {
                statTransText.translateText.color = Color.green;
            }
        }

        /// <summary>
        /// Colours cyan each component whose key equals the argument by exact, case-sensitive
        /// string comparison.
        /// </summary>
        [CommandHandler]
        private void LEMStaticTranslateFindByKey(string key)
        {
            StaticTranslateText[] staticTranslateTextTabel =
                FindObjectsOfType<StaticTranslateText>();
            for (int i = 0; i < staticTranslateTextTabel.Length; i++)
            {
                if (staticTranslateTextTabel[i].key == key)
                {
                    staticTranslateTextTabel[i].translateText.color = Color.cyan;
                }

            }
        }

        /// <summary>
        /// Matches on the displayed text rather than the key, and colours matches magenta.
        /// </summary>
        [CommandHandler]
        private void LEMTranslateFindByName(string name)
        {
            StaticTranslateText[] staticTranslateTextTabel =
               FindObjectsOfType<StaticTranslateText>();
            for (int i = 0; i < staticTranslateTextTabel.Length; i++)
            {
                if (staticTranslateTextTabel[i].translateText.text == name)
                {
                    staticTranslateTextTabel[i].translateText.color = Color.magenta;
                }
            }
        }

        /// <summary>
        /// Calls LEManager.LanguageChanged without changing the current language set.
        /// </summary>
        [CommandHandler]
        private void LEMRefresh()
        {
            LEManager.LanguageChanged();
        }

        #endregion Localisation






        #region DEV Overlay District Price

        /// <summary>
        /// Sets a static flag on DistrictDataTag; no command here clears it again.
        /// </summary>
        [CommandHandler]
        private void ODShowToolTipIdDistrictId()
        {
            DistrictDataTag.forCheatShowIDDistrict = true;
        }

        #endregion DEV Overlay District Price








        #region Localisation 2

        /// <summary>
        /// Any exception from the CurrentLocSet setter is caught and only logged, so the console
        /// command itself does not fail.
        /// </summary>
        [PublicCommandHandler(unlocked = true)]
        [CommandHandler]
        private void ChangeLangTo(string lang)
        {
            var path = Application.streamingAssetsPath + CommandManager.languagesPath;
            Debug.Log("CHANGING LANGUAGE TO " + lang);
            try
            {
                LEManager.CurrentLocSet = lang;
            }
            catch (Exception)
            {
                Debug.Log("Can't load language file");
            }
            
        }

        #endregion Localisation 2

        #region optimalProcessingWithSERVERGarbage

        /// <summary>
        /// GameObject.Find returns only an active object with that name. That object is destroyed
        /// and then a managed garbage collection is forced.
        /// </summary>
        [CommandHandler]
        private void ODRmoveGameObjectByName(string name)
        {
            var objectExisting = GameObject.Find(name);
            Destroy(objectExisting);
            System.GC.Collect();
        }

        /// <summary>
        /// Destroys the GameObject of each active Transform, including the object this component
        /// sits on, then forces a collection.
        /// </summary>
        [CommandHandler]
        private void ODRmoveAllGameObject()
        {
            Transform[] allTransform = FindObjectsOfType<Transform>();
            foreach (Transform eachTransform in allTransform)
            {
                Destroy(eachTransform.gameObject);
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Same as the previous command, but spares objects named ConsoleCommands and DebugConsole.
        /// Each Transform is checked by its own name, so a differently named child of a spared
        /// object is still destroyed.
        /// </summary>
        [CommandHandler]
        private void ODRmoveAlmostAllGameObject()
        {
            Transform[] allTransform = FindObjectsOfType<Transform>();
            for (int i = 0; i < allTransform.Length; i++)
            {
                if (allTransform[i].gameObject.name != "ConsoleCommands" &&
                        allTransform[i].gameObject.name != "DebugConsole")
                {
                    Destroy(allTransform[i].gameObject);
                }
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Every branch ends in a forced GC.Collect. All is the only choice that also clears
        /// BaseMoveTask.
        /// </summary>
        [CommandHandler]
        private void ODCleanStatic(EODStaticClean whatClean)
        {
            Debug.Log("ODCleanStatic1 whatClean=" + whatClean);
            if (whatClean == EODStaticClean.All)
            {
                UpdateSystem.CleanStatic();
                Navigation.CleanStatic();
                POI.CleanStatic();
                AstarPath.CleanStatic();
                ListViewAbstract.CleanStatic();
                CityArea.CleanStatic();
                District.CleanStatic();
                CityData.CleanStatic();
                NavNode.CleanStatic();
                BaseMoveTask.CleanStatic();
            }
            else if (whatClean == EODStaticClean.Updatables)
            {
                UpdateSystem.CleanStatic();
            }
            else if (whatClean == EODStaticClean.Navigation)
            {
                Navigation.CleanStatic();
            }
            else if (whatClean == EODStaticClean.POI)
            {
                POI.CleanStatic();
            }
            else if (whatClean == EODStaticClean.AStar)
            {
                AstarPath.CleanStatic();
            }
            else if (whatClean == EODStaticClean.ListView)
            {
                ListViewAbstract.CleanStatic();
            }
            else if (whatClean == EODStaticClean.CityArea)
            {
                CityArea.CleanStatic();
            }
            else if (whatClean == EODStaticClean.District)
            {
                District.CleanStatic();
            }
            else if (whatClean == EODStaticClean.CityData)
            {
                CityData.CleanStatic();
            }
            else if (whatClean == EODStaticClean.NavNode)
            {
                NavNode.CleanStatic();
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Allocates an int array of the given length and drops the reference at once, leaving it
        /// as garbage. For example, 1000 allocates 1000 ints, about 4 KB plus the array header. A
        /// negative length throws OverflowException.
        /// </summary>
        [CommandHandler]
        public void ODAllocateMemoryOnHeap(int howMuchmemory)
        {
            int[] mem;
            mem = new int[howMuchmemory];
            mem = null;
        }

        /// <summary>
        /// Sets a static flag on CommandManager; no command here clears it.
        /// </summary>
        [CommandHandler]
        private void ODListViewStopUpdate()
        {
            CommandManager.debugStopUpdateList = true;
        }

        [CommandHandler]
        public void ODSetLoadingWithManyGCCollect(bool loadingWithManyGCCollectValue)
        {
            Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect = loadingWithManyGCCollectValue;
        }

        [CommandHandler]
        public void DebugOptymalizeCutscene(bool turnOnOff)
        {
            Cutscenes.OptymalizationExpirementalTurnOffObject = turnOnOff;
        }

        /// <summary>
        /// Enables or disables the first active PostProcessingBehaviour found. If none is active in
        /// the scene, nothing happens.
        /// </summary>
        [CommandHandler]
        public void DebugOptymalizeMenuTurnOffPostProces(bool turnOnOff)
        {
            PostProcessingBehaviour ppb = (PostProcessingBehaviour)FindObjectOfType(typeof(PostProcessingBehaviour));
            if (ppb != null)
            {
                ppb.enabled = turnOnOff;
            }
        }




        /// <summary>
        /// For the two suffixed members, looks for objects named by the member plus a digit from 0
        /// to 8; for example, Kobieta_low_v0 with 3 gives "Kobieta_low_v03". Other members match
        /// their exact name. Resources.FindObjectsOfTypeAll also returns inactive objects, so this
        /// command can re-enable objects it turned off.
        /// </summary>
        [CommandHandler]
        public void DebugOptymalizeMenuTurnOffObject(bool turnOnOff, EHelpDebugOptymalizeMenuTurnOffObject helpDebugOptymalizeMenuTurnOffObject)
        {
            if (helpDebugOptymalizeMenuTurnOffObject ==
                    EHelpDebugOptymalizeMenuTurnOffObject.Facet_low_v0 ||
                    helpDebugOptymalizeMenuTurnOffObject == EHelpDebugOptymalizeMenuTurnOffObject.Kobieta_low_v0)
            {
                for (int i = 0; i < 9; i++)
                {
                    // Runs a full FindObjectsOfTypeAll scan once per suffix, nine scans in all.
                    var gameObjectsByTagName = Resources.FindObjectsOfTypeAll<GameObject>().Where(obj => obj.name == helpDebugOptymalizeMenuTurnOffObject.ToString() + i);
                    if (gameObjectsByTagName != null)
                    {
                        foreach (GameObject obj in gameObjectsByTagName)
                        {
                            obj.gameObject.SetActive(turnOnOff);
                        }
                    }
                }
            }
            else
            {
                var gameObjectsByTagName = Resources.FindObjectsOfTypeAll<GameObject>().Where(obj => obj.name == helpDebugOptymalizeMenuTurnOffObject.ToString());
                foreach (GameObject obj in gameObjectsByTagName)
                {
                    obj.gameObject.SetActive(turnOnOff);
                }
            }
        }

        [CommandHandler]
        private void ChangePostProces(bool lowPostProcesCutscene)
        {
            Config.instance.devConfig.optimizationConfig.lowPostProcesCutscene = lowPostProcesCutscene;
        }




        /// <summary>
        /// Starts the loop on the SceneLoader singleton, so its lifetime is tied to that object
        /// rather than to this component.
        /// </summary>
        [CommandHandler]
        private void ContinueGameAndGoToMenu(int howManyTime, float waitTime = 15f)
        {
            MonoBehaviourSingleton<SceneLoader>.instance.StartCoroutine(ContinueGameAndGoToMenuCorutine(howManyTime, waitTime));
        }




        /// <summary>
        /// The loop condition is count &lt;= howManyTime, so it runs howManyTime + 1 cycles; for
        /// example, 2 gives 3. Each cycle yields on the nested coroutine, so cycles never overlap.
        /// </summary>
        private static IEnumerator ContinueGameAndGoToMenuCorutine(int howManyTime, float waitTime)
        {
            int count = 0;
            while (count <= howManyTime)
            {
                count++;
                var myClass3 = MonoBehaviourSingleton<SceneLoader>.instance.StartCoroutine(LoadGameContinueThenGoToMenu(waitTime));
                yield return myClass3;
            }
        }


        /// <summary>
        /// Three polling stages, each retried once a second until its target is found. First it
        /// presses Continue on PlayMenuPanelMain. After waitTime it retries the tips screen's start
        /// action until that returns true. After another waitTime it calls GoToMenu2Cheat on
        /// SceneLoader. If a target never appears, that stage keeps polling indefinitely.
        /// </summary>
        private static IEnumerator LoadGameContinueThenGoToMenu(float waitTime)
        {
            while (true)
            {
                PlayMenuPanelMain _playMenuPanelMain = GameObject.FindObjectOfType<PlayMenuPanelMain>();
                if (_playMenuPanelMain != null)
                {
                    _playMenuPanelMain.ContinueBtnForCheat();
                    Debug.Log("LoadGameContinueThenGoToMenuPart1Finish");
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(waitTime);
            while (true)
            {
                TipsSceneLoader _tipsSceneLoader = GameObject.FindObjectOfType<TipsSceneLoader>();
                // The null check comes first, so StartButtonActionCheat is called only on a loader
                // that was found. A false return means the stage retries after another second.
                if ((_tipsSceneLoader != null) && (_tipsSceneLoader.StartButtonActionCheat()))
                {
                    Debug.Log("LoadGameContinueThenGoToMenuPart2Finish");
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(waitTime);
            while (true)
            {
                SceneLoader _sceneLoader = GameObject.FindObjectOfType<SceneLoader>();
                if (_sceneLoader != null)
                {
                    _sceneLoader.GoToMenu2Cheat();
                    Debug.Log("LoadGameContinueThenGoToMenuPart3Finish");
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(waitTime);
        }




        [CommandHandler]
        private void CheckDevConfig()
        {
            Debug.Log("start CheckDevConfig");
            Debug.Log("end CheckDevConfig");
        }

        [PublicCommandHandler(unlocked = true)]
        [CommandHandler]
        private void UploadMods()
        {
            MonoBehaviourSingleton<WorkshopUploader>.instance.ShowPanel();
        }




        //START Optymalization optymalization1, optymalization2

        [CommandHandler]
        private void SetOptymalization(EOptymalization optymalization, bool _value = true)
        {
            // Writes one of the two static flags. _value defaults to true, so passing only the
            // enum turns the flag on.
            if (optymalization == EOptymalization.optymalization1)
            {
                optymalization1 = _value;
            }
            else
                if (optymalization == EOptymalization.optymalization2)
            {
                optymalization2 = _value;
            }
        }

        //END Optymalization optymalization1, optymalization2

        //START POI

        [CommandHandler]
        private void SetPOIHowMuchPoiinBucket(int howMuchPoiinBucket)
        {
            // Assigns the value as given to the static POI field, with no range check here.
            POI.howMuchPoiinBucket=howMuchPoiinBucket;
        }

        //END POI

        #endregion optimalProcessingWithSERVERGarbage



    }
}
