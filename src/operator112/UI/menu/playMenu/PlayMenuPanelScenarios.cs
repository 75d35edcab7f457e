/*
 * Builds the play menu's scenario list. On activation it gathers scenario data from three sources
 * in turn: subfolders of the streaming-assets scenarios directory, "sc_" text assets under
 * Resources/Scenarios, and scenario-type mods. It then sorts them and creates one tag per scenario
 * in the viewport. Each loaded scenario gets a files provider and its districts data, and a
 * scenario that fails to parse is logged and skipped. Deactivation clears the viewport's children,
 * so every activation rebuilds the list from disk.
 */
using com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.webservices;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.workshop.mods;
using System.IO;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class PlayMenuPanelScenarios : PlayMenuPanel
    {
        [SerializeField]
        private GameObject viewportConent;
        [SerializeField]
        private ScenarioTag scenarioTag;

        public override void Activate(PlayMenuPanel openedBy)
        {
            base.Activate(openedBy);
            LoadFiles();
            if (playMenu != null)
            {
                playMenu.CenterOnEarth();
                playMenu.CenterOnScreen();
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            viewportConent.transform.RemoveAllChildren();
            if (playMenu != null)
            {
                playMenu.HideLoadBtn();
            }
        }

        private void LoadFiles()
        {
            List<ScenarioData> scenarios = GetScenarios();

            // Progress is loaded once and the same object is passed to every tag.
            ScenariosProgress progress = GameSaves.LoadScenarioProgress();
            // False sorts before true, so scenarios not flagged as mods come first. Within each
            // group they sort by order, then by dlc.
            var datas = scenarios.OrderBy(f => f.IsFromMod).ThenBy(f => f.order).ThenBy(f => f.dlc);
            foreach (ScenarioData data in datas)
            {
                ScenarioTag modTag = Instantiate(scenarioTag, viewportConent.transform) as ScenarioTag;
                modTag.Init(data, this, progress);
            }
        }

        public List<ScenarioData> GetScenarios()
        {
            List<ScenarioData> result = new List<ScenarioData>();
            // The call order here does not decide display order, because LoadFiles re-sorts.
            // Duplicates across sources are kept.
            LoadStreamingAssetsScenarios(result);
            LoadResourcesScenarios(result);
            LoadModsScenarios(result);
            return result;
        }

        public void LoadStreamingAssetsScenarios(List<ScenarioData> result)
        {
            // The configured directory is joined by plain string concatenation, so it must carry
            // its own leading separator.
            DirectoryInfo directory = new DirectoryInfo(Application.streamingAssetsPath + Singleton<Config>.instance.devConfig.storyModulesConfig.scenariosDirectory);
            LoadFromDirectory(result, directory, false);
        }

        public void LoadResourcesScenarios(List<ScenarioData> result)
        {
            TextAsset[] scenariosAssets = Resources.LoadAll<TextAsset>("Scenarios");

            foreach (TextAsset scenarioAsset in scenariosAssets)
            {
                // Only assets named with the "sc_" prefix count as scenarios. Their districts are
                // read through the provider under the name "districts.json".
                if (scenarioAsset.name.StartsWith("sc_"))
                {
                    try
                    {
                        ScenarioData data = Serializer.ParseJsonFast<ScenarioData>(scenarioAsset.bytes);
						data.filesProvider = new ResourcesAssetsProvider(scenarioAsset.name);
						data.districtsData = Serializer.ParseJsonFast<DistrictsData>(data.filesProvider.GetText("districts.json"));
                        result.Add(data);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Error when loading scenario form resources: " + scenarioAsset.name + " - " + e.Message + e.StackTrace);
                    }
                }
            }
        }

        public void LoadModsScenarios(List<ScenarioData> result)
        {
            List<DirectoryInfo> modsToLoad = ModsLoader.GetModsOfType(ModType.SCENARIOS);

            foreach (DirectoryInfo directory in modsToLoad)
            {
                // Each mod directory is scanned like the streaming-assets root, so every subfolder
                // in it is one scenario.
                LoadFromDirectory(result, directory, isFromMod: true);
            }
        }

        public void LoadFromDirectory(List<ScenarioData> result, DirectoryInfo directory, bool isFromMod)
        {
            // Only immediate subfolders are scanned. Nested folders are not searched.
            DirectoryInfo[] modsFolders = directory.GetDirectories();

            foreach (DirectoryInfo folder in modsFolders)
            {
                // The scenario file must be named after its folder. For example, folder "Harbor"
                // needs "Harbor.json". Folders without it are skipped without a log message.
                FileInfo[] scenarioFiles = folder.GetFiles(folder.Name + ".json");

                if (!scenarioFiles.IsNullOrEmpty())
                {
                    try
                    {
                        ScenarioData data = Serializer.ParseJsonFast<ScenarioData>(System.IO.File.ReadAllBytes(scenarioFiles[0].FullName));
                        // If "districts.json" is missing, GetScenarioDistricts throws on index 0.
                        // The catch then logs the error and the scenario is left out of the list.
                        data.districtsData = GetScenarioDistricts(folder);
						data.filesProvider = new StreamingAssetsProvider(folder);
						data.IsFromMod = isFromMod;
                        result.Add(data);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Error when loading scenario: " + folder.FullName + " - " + e.Message);
                    }
                }
            }
        }

        public DistrictsData GetScenarioDistricts(DirectoryInfo scenarioDir)
        {
            FileInfo[] districts = scenarioDir.GetFiles("districts.json");
            DistrictsData dists = Serializer.ParseJsonFast<DistrictsData>(System.IO.File.ReadAllBytes(districts[0].FullName));
            return dists;
        }

        public void ShowOnEarth(float lat, float lon)
        {
            if (playMenu != null)
            {
                playMenu.ShowOnEarth(lat, lon);
            }
        }

        public void ResetEarth()
        {
            if (playMenu != null)
            {
                playMenu.Earth.SetIdleState();
            }
        }

        public void ShowDistricts(ScenarioData chosenScenario)
        {
            // Difficulty is reset on the shared scenario object before it becomes the menu's
            // chosen scenario and its districts are shown.
            chosenScenario.Dificulty = null;
            playMenu.ChosenScenario = chosenScenario;
            playMenu.ShowDistricts(chosenScenario.districtsData);
        }
    }
}
