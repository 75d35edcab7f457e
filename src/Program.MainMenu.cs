using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using com.drarezo.operator112.credits;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.UI.menu.earth;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.workshop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildMainMenu()
        {
            Root("EventSystem").AddComponent<EventSystem>();
            var stateManager = Root("GameStateManager").AddComponent<GameStateManager>();
            stateManager.startOption = GameStateManager.StartOption.StartOnMainMenu;
            Root("DevConsole").AddComponent<DevConsoleCommands>();

            // Popups and the districts view's area labels spawn from the scene's prefab database;
            // the options' save shows a notification.
            var prefabs = ScriptableObject.CreateInstance<PrefabsSet>();
            prefabs.Prefabs.Add(new PrefabSetItem(PopUpPanelPrefab()));
            prefabs.Prefabs.Add(new PrefabSetItem(Tag<AreaLabel>("AreaLabel").gameObject));
            Root("PrefabsDatabase").AddComponent<PrefabsDatabase>().PrefabsSources.Add(prefabs);
            BuildNotifications();
            Root("UpdateSystem").AddComponent<UpdateSystem>();
            var creditsOverlay = CreditsCanvas();
            Host.RegisterPrefab("CreditsCanvas", creditsOverlay);
            Set(Root("CreditsManager").AddComponent<CreditsManager>(), "CreditsCanvase", creditsOverlay);

            var menu = Root("PlayMenu");
            var playMenu = menu.AddComponent<PlayMenu>();
            var canvas = Child(menu, "Canvas").AddComponent<Canvas>();
            // The globe stands before the big-screen camera (CameraManager/MenuCamera), above the
            // districts map's camera; its land turns under the latitude and longitude turns.
            var earth = Child(menu, "Earth").AddComponent<MenuEarth>();
            earth.transform.position = new Vector3(0f, 100f, 3f);
            var lat = Child(earth.gameObject, "latTransform");
            var lon = Child(lat, "lonTransform");
            Child(lon, "land").AddComponent<MeshCollider>().sharedMesh = GlobeLand();
            Set(earth, "latTransform", lat.transform);
            Set(earth, "lonTransform", lon.transform);
            Blanks(earth);
            var globe = Child(menu, "Globe").AddComponent<GlobeClicker>();
            globe.earth = earth;
            // The room's screen shows the screen canvas, whose earth image (the globe panel) is the
            // big-screen camera's picture.
            var screenCanvas = Child(menu, "ScreenCanvas").AddComponent<RectTransform>();
            screenCanvas.sizeDelta = new Vector2(1920f, 1080f);
            var earthCanvas = Child(screenCanvas.gameObject, "EarthCanvas").AddComponent<EarthCanvas>();
            Set(earthCanvas, "rect", earthCanvas.gameObject.AddComponent<RectTransform>());
            ((RectTransform)earthCanvas.transform).sizeDelta = new Vector2(1280f, 720f);
            Set(earthCanvas, "speed", 1f);
            Blanks(earthCanvas);
            var room = Child(menu, "RoomCamera").AddComponent<MainMenuRoomCamera>();
            room.transform.position = new Vector3(0f, 100f, -20f);
            var screen = Child(menu, "ekran-big");
            screen.transform.position = new Vector3(0f, 100f, -18f);
            screen.transform.localScale = new Vector3(3.2f, 1.8f, 1f);
            screen.AddComponent<MeshCollider>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) },
                uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 },
            };
            globe.roomCamera = room.gameObject.AddComponent<Camera>();
            globe.earthImageCanvas = screenCanvas;
            globe.earthImage = (RectTransform)earthCanvas.transform;
            Blanks(globe);
            var track = Child(room.gameObject, "trackCamera").AddComponent<CinemachineVirtualCamera>();
            // Back from the screen the camera rides a two-point dolly track, then blends to idle.
            var path = Child(track.gameObject, "path").AddComponent<CinemachinePath>();
            path.m_Waypoints = new CinemachinePath.Waypoint[2];
            track.gameObject.AddComponent<CinemachineTrackedDolly>().m_Path = path;
            var blends = ScriptableObject.CreateInstance<CinemachineBlenderSettings>();
            blends.m_CustomBlends = new CinemachineBlenderSettings.CustomBlend[2];
            Set(room, "trackCamera", track);
            Set(room, "trackCameraSpeed", 1f);
            Set(room, "blenderSettings", blends);
            Blanks(room);

            MouseTooltip(canvas.gameObject);
            var panels = Child(canvas.gameObject, "Panels").AddComponent<PanelContainer>();
            // Continue, Load and the continue background are hidden by their state changers; the
            // main panel has no back buttons to show.
            panels.playMenuPanel = Panel<PlayMenuPanelMain>(panels.gameObject, "MainPanel", (main, content) =>
            {
                Set(main, "backButton", Hidden<Button>(content, "backButton"));
                Set(main, "millstoneBackButton", Hidden<Button>(content, "millstoneBackButton"));
                foreach (var (state, shown) in new[] { ("continueBackGroundSetActivetveChange", "continueBackGround"), ("continueBtnSetActivetveChange", "continueBtn"), ("loadGameBtnSetActivetveChange", "loadBtn") })
                {
                    var target = Child(content, shown);
                    if (shown != "continueBackGround")
                        Set(main, shown, target.AddComponent<Button>());
                    var change = Child(content, state).AddComponent<GameObjectSetActivetveChange>();
                    Set(change, "gameObjectToChange", target);
                    Set(main, state, change);
                }
            });
            // One button a campaign city, named after the city, reading its districts file.
            panels.campaignPanel = Panel<PlayMenuPanelCampaign>(panels.gameObject, "CampaignPanel", (campaign, content) =>
            {
                foreach (string city in (string[])typeof(DevConsoleCommands).GetField("campaignCities", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                {
                    var button = Child(content, city).AddComponent<CampaignButton>();
                    button.gameObject.AddComponent<Button>();
                    Set(button, "cityName", city);
                    Set(button, "cityFileName", city);
                }
            });
            panels.scenariosPanel = Panel<PlayMenuPanelScenarios>(panels.gameObject, "ScenariosPanel", (scenarios, content) =>
            {
                Set(scenarios, "viewportConent", Child(content, "viewportConent"));
                Set(scenarios, "scenarioTag", Tag<ScenarioTag>("ScenarioTag"));
            });
            panels.districtsViewPanel = BuildDistricts(panels.gameObject, playMenu);
            panels.searchPanel = Panel<PlayMenuPanelSearch>(panels.gameObject, "SearchPanel", (search, content) =>
            {
                var suggestions = Child(content, "suggestionPanel");
                Set(search, "suggestionPanel", suggestions);
                Set(search, "suggestionContent", Child(suggestions, "suggestionContent"));
                Set(search, "suggestionTag", Tag<CitySuggestionTag>("CitySuggestionTag").gameObject);
                Set(search, "globeClicker", globe);
                Set(search, "zoomBlocker", Child(content, "zoomBlocker").AddComponent<EarthZoomBlocker>());
            });
            panels.loadGamePanel = LoadGamePanel(panels.gameObject, "LoadGamePanel", false, null);
            // Extras holds the mods list, which the console's UploadMods shows.
            panels.extrasPanel = Panel<PlayMenuPanel>(panels.gameObject, "ExtrasPanel", (extras, content) =>
            {
                var uploader = extras.gameObject.AddComponent<WorkshopUploader>();
                uploader.parent = content;
                uploader.modsList = Child(content, "ModsList").AddComponent<ModsList>();
                uploader.infoPanel = Child(content, "ModInfoPanel").AddComponent<ModInfoPanel>();
                uploader.infoPanel.uploader = Child(content, "ModUploader").AddComponent<ModUploader>();
                foreach (Component part in new Component[] { uploader.modsList, uploader.infoPanel, uploader.infoPanel.uploader })
                    Blanks(part);
                BlanksUnder(uploader, content);
                BuildInstalledMods(content);
            });

            Set(playMenu, "panels", panels);
            Set(playMenu, "canvas", canvas);
            Set(playMenu, "earth", earth);
            Set(playMenu, "globeClicker", globe);
            Set(playMenu, "earthCanvas", earthCanvas);
            Set(playMenu, "roomCamera", room);
            Set(playMenu, "countriesFlags", new SpriteAtlas());
            // The globe's load button shows only for a save shown on the globe.
            Set(playMenu, "loadGameBtn", Hidden<Button>(canvas.gameObject, "loadGameBtn"));
            Blanks(playMenu);
        }

        // The globe's land, a coarse placeholder: a row a 10 degrees of latitude from the north
        // pole, a column a 10 degrees of longitude from 180 W; # is land.
        static readonly string[] GlobeLandMap =
        {
            "............##......................",
            ".....##########....#......######....",
            "#############...#.##################",
            "..##########.....###############.#..",
            ".....#######.....###############....",
            "......#####......###############....",
            "......###.......###############.....",
            "........##......#######..######.....",
            "..........###....######.....##......",
            ".........######....###......#####...",
            "..........####.....####.......###...",
            "..........####.....###.......#####..",
            "..........###......##........####...",
            "..........##......................#.",
            "..........#.........................",
            "...........##.........############..",
            "..###########....###################",
            "####################################",
        };

        /// <summary>
        /// The point of the unit globe at a latitude and longitude: the earth's turns to show a
        /// place (Euler(-lat, 0, 0) over Euler(0, lon, 0)) bring it to the front, toward -z.
        /// </summary>
        static Vector3 GlobePoint(float lat, float lon)
        {
            lat *= Mathf.Deg2Rad;
            lon *= Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(lat) * Mathf.Sin(lon), Mathf.Sin(lat), -Mathf.Cos(lat) * Mathf.Cos(lon));
        }

        /// <summary>
        /// The globe's land: the map's land cells on the unit globe, facing out, with
        /// equirectangular texture coordinates (u from the longitude, v from the latitude).
        /// </summary>
        static Mesh GlobeLand()
        {
            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            for (int row = 0; row < GlobeLandMap.Length; row++)
                for (int column = 0; column < GlobeLandMap[row].Length; column++)
                {
                    if (GlobeLandMap[row][column] != '#')
                        continue;
                    int first = vertices.Count;
                    // South-west, north-west, north-east and south-east corners.
                    foreach (var (lat, lon) in new[] { (80 - row * 10, column * 10 - 180), (90 - row * 10, column * 10 - 180), (90 - row * 10, column * 10 - 170), (80 - row * 10, column * 10 - 170) })
                    {
                        vertices.Add(GlobePoint(lat, lon));
                        uv.Add(new Vector2(lon / 360f + 0.5f, lat / 180f + 0.5f));
                    }
                    triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
            return new Mesh { vertices = vertices.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
        }

        /// <summary>
        /// A play menu panel: what it shows (its blank parts included) sits under its panelObject,
        /// which Activate shows; fill sets the parts that must be real before the blanks.
        /// </summary>
        static T Panel<T>(GameObject parent, string name, Action<T, GameObject> fill = null) where T : PlayMenuPanel
        {
            var panel = Child(parent, name).AddComponent<T>();
            var shown = Child(panel.gameObject, name + "Content");
            shown.SetActive(false);
            Set(panel, "panelObject", shown.transform);
            fill?.Invoke(panel, shown);
            BlanksUnder(panel, shown);
            return panel;
        }

        /// <summary>
        /// The tooltip as its prefab holds it: each icon in its frame, the frames in one icons row
        /// (hidden together for a tooltip without icons), the status text in its block, the
        /// skill, team member and transported lists.
        /// </summary>
        static void MouseTooltip(GameObject canvas)
        {
            var tooltip = Child(canvas, "Tooltip");
            tooltip.AddComponent<RectTransform>();
            var tip = tooltip.AddComponent<Tooltip>();
            var icons = Child(tooltip, "icons");
            foreach (var (frame, images) in new[] { ("primaryIcon", new[] { "primaryIconPartOne", "primaryIconPartTwo", "primaryIconPartThree" }), ("secondaryIcon", new[] { "secondaryIconPartOne" }), ("rank", new[] { "rankImage" }) })
            {
                var shown = Child(icons, frame);
                foreach (string image in images)
                    Set(tip, image, Child(shown, image).AddComponent<Image>());
            }
            tip.statusGO = Child(tooltip, "statusGO");
            tip.status = Child(tip.statusGO, "status").AddComponent<TextMeshProUGUI>();
            Fill(tip);
        }

        /// <summary>
        /// A part that the scene holds hidden until the code shows it.
        /// </summary>
        static T Hidden<T>(GameObject parent, string name) where T : Component
        {
            var hidden = Child(parent, name);
            hidden.SetActive(false);
            return hidden.AddComponent<T>();
        }

        /// <summary>
        /// Blanks, with the blank objects put under what the component shows.
        /// </summary>
        static void BlanksUnder(Component component, GameObject shown)
        {
            int before = component.transform.childCount;
            Blanks(component);
            while (component.transform.childCount > before)
                component.transform.GetChild(before).SetParent(shown.transform, false);
        }

        /// <summary>
        /// A list row prefab (save, scenario, city suggestion, area, story module), made once: the
        /// row is clicked on its own Toggle or Button, and pointer events go to its handler.
        /// </summary>
        static T Tag<T>(string name) where T : MonoBehaviour
        {
            GameObject made = Host.FindPrefab(name);
            if (made != null)
                return made.GetComponent<T>();
            var tag = Root(name);
            T row = tag.AddComponent<T>();
            const BindingFlags fields = BindingFlags.Instance | BindingFlags.NonPublic;
            FieldInfo toggle = typeof(T).GetField("toggle", fields);
            Component click = toggle != null ? tag.AddComponent<Toggle>() : (Component)tag.AddComponent<Button>();
            (toggle ?? typeof(T).GetField("button", fields))?.SetValue(row, click);
            typeof(T).GetField("onPointerHandler", fields)?.SetValue(row, tag.AddComponent<OnPointerHandler>());
            Blanks(row);
            Host.RegisterPrefab(name, tag);
            return row;
        }

        static PlayMenuPanelLoadGame LoadGamePanel(GameObject parent, string name, bool saveNotLoad, SceneLoader sceneLoader)
        {
            return Panel<PlayMenuPanelLoadGame>(parent, name, (load, content) =>
            {
                Set(load, "viewportConent", Child(content, "viewportConent"));
                Set(load, "savedGameTag", Tag<SavedGameTag>("SavedGameTag"));
                Set(load, "isSaveNotLoad", saveNotLoad);
                Set(load, "sceneLoader", sceneLoader);
                Set(load, "countriesFlags", new SpriteAtlas());
            });
        }

        static GameObject PopUpPanelPrefab()
        {
            GameObject made = Host.FindPrefab("PopUpPanel");
            if (made != null)
                return made;
            var popUp = Root("PopUpPanel");
            Blanks(popUp.AddComponent<PopUpWindowVariables>());
            Host.RegisterPrefab("PopUpPanel", popUp);
            return popUp;
        }

        static void BuildNotifications()
        {
            var notifications = Root("Notifications").AddComponent<Notifications>();
            var config = ScriptableObject.CreateInstance<NotificationConfig>();
            config.Info = new NotificationMessage();
            config.Success = new NotificationMessage();
            config.Failure = new NotificationMessage();
            Set(notifications, "config", config);
            var exec = notifications.gameObject.AddComponent<TaskExecuter>();
            exec.defaultUpdateCategory = UpdateCategory.NOTIFICATION;
            Set(notifications, "exec", exec);
            Blanks(notifications);
        }

        /// <summary>
        /// The options panel, kept on the SceneLoader: its tabs and buttons sit under the canvas
        /// that Activate shows.
        /// </summary>
        static OptionsPanel BuildOptions(GameObject sceneLoader)
        {
            var options = Child(sceneLoader, "OptionsPanel").AddComponent<OptionsPanel>();
            var shown = Child(options.gameObject, "OptionsCanvas");
            shown.SetActive(false);
            Set(options, "canvasGameObject", shown);
            Set(options, "sceneLoaderCanvas", sceneLoader.GetComponent<Canvas>());

            var graphics = Child(shown, "GraphicsOptions").AddComponent<GraphicsOptionsPanel>();
            var resolutionHider = Child(graphics.gameObject, "resolutionHider").AddComponent<SetActiveOnHoverCondishion>();
            Set(graphics, "resolutionHider", resolutionHider);
            var audio = Child(shown, "AudioOptions").AddComponent<AudioOptionsPanel>();
            // The language and 3D buildings rows are hidden during a game.
            var gameplay = Child(shown, "GameplayOptions").AddComponent<GameplayOptionsPanel>();
            Set(gameplay, "language", Child(Child(gameplay.gameObject, "languageRow"), "language").AddComponent<TMP_Dropdown>());
            Set(gameplay, "showBuildings3dToggle", Child(Child(gameplay.gameObject, "showBuildings3dRow"), "showBuildings3dToggle").AddComponent<Toggle>());
            Set(gameplay, "flags", new SpriteAtlas());
            var controls = Child(shown, "ControlsOptions").AddComponent<ControlsOptionsPanel>();
            foreach (FieldInfo field in typeof(ControlsOptionsPanel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(ControlsButton)))
            {
                var button = Child(controls.gameObject, field.Name).AddComponent<ControlsButton>();
                Set(button, "button", button.gameObject.AddComponent<Button>());
                Set(button, "text", Child(button.gameObject, "text").AddComponent<TextMeshProUGUI>());
                field.SetValue(controls, button);
            }
            Set(options, "graphicsOptions", graphics);
            Set(options, "audioOptions", audio);
            Set(options, "gameplayOptions", gameplay);
            Set(options, "controlsOptions", controls);
            foreach (Component tab in new Component[] { graphics, resolutionHider, audio, gameplay, controls })
                Blanks(tab);
            BlanksUnder(options, shown);
            return options;
        }

        /// <summary>
        /// The ESC popup on the SceneLoader: its window of buttons, and the load and save windows
        /// that its Load and Save buttons open.
        /// </summary>
        static void BuildEscPopUp(SceneLoader sceneLoader)
        {
            var escPopUp = Child(sceneLoader.gameObject, "EscPopUp");
            escPopUp.SetActive(false);
            var window = Child(escPopUp, "popUp");
            foreach (string button in new[] { "backBtn", "settingsBtn", "saveBtn", "loadGame", "reportBugBtn", "goToMenuBtn", "exitGameBtn" })
                Set(sceneLoader, button, Child(window, button).AddComponent<Button>());
            var saveBtn = window.transform.Find("saveBtn").gameObject;
            Child(saveBtn, "text").AddComponent<TextMeshProUGUI>();
            var saveState = Child(window, "SaveButtonState").AddComponent<ButtonInteractableChange>();
            Set(saveState, "button", saveBtn.GetComponent<Button>());
            Blanks(saveState);
            Set(sceneLoader, "saveBtnInteractableChange", saveState);
            Set(sceneLoader, "popUp", window);
            Set(sceneLoader, "playMenuPanelLoadGame", LoadGamePanel(escPopUp, "LoadGameWindow", false, sceneLoader));
            var slots = Child(escPopUp, "saveButtonsWindowSlots");
            Set(sceneLoader, "saveButtonsWindowSlots", slots);
            Set(sceneLoader, "playMenuPanelSaveGame", LoadGamePanel(slots, "SaveGameWindow", true, sceneLoader));
            sceneLoader.escPopUp = escPopUp;
        }

        /// <summary>
        /// The districts panel. The districts view (campaign and free game) is found by the panel's
        /// and the campaign buttons' look-ups at start, so its canvas is active then, its controls
        /// faded out; it holds the career stage and difficulty windows. The scenario view shows
        /// with the panel.
        /// </summary>
        static PlayMenuPanelDistricts BuildDistricts(GameObject panels, PlayMenu playMenu)
        {
            return Panel<PlayMenuPanelDistricts>(panels, "DistrictsPanel", (districts, content) =>
            {
                var scenario = DistrictsView<DistrictsViewScenarioPanel>(content, "ScenarioView", false, (view, controls) =>
                {
                    foreach (var (field, dificulty) in new[] { ("easy", LevelData.Dificulty.EASY), ("medium", LevelData.Dificulty.NORMAL), ("hard", LevelData.Dificulty.HARD) })
                    {
                        var choice = Child(controls, field).AddComponent<ScenarioDifficulty>();
                        Set(choice, "button", choice.gameObject.AddComponent<Button>());
                        Set(choice, "dificulty", dificulty);
                        Blanks(choice);
                        Set(view, field, choice);
                    }
                });
                // The scenario view has no continue button.
                Set(scenario, "continueBtn", null);
                DistrictsView<DistrictsViewSelectPanel>(districts.gameObject, "DistrictsView", true, (view, controls) =>
                {
                    var shown = controls.transform.parent.gameObject;
                    var careerStages = Child(shown, "careerStageWindow");
                    careerStages.SetActive(false);
                    var careerStageWindow = careerStages.AddComponent<CareerStageWindow>();
                    Set(careerStageWindow, "carrerStages", Enum.GetValues(typeof(LevelData.CareerStage)).Cast<LevelData.CareerStage>().Select(stage =>
                    {
                        var label = Child(careerStages, stage.ToString()).AddComponent<CareerStageLabel>();
                        label.careerStage = stage;
                        label.button = label.gameObject.AddComponent<Button>();
                        label.button.targetGraphic = label.gameObject.AddComponent<Image>();
                        Blanks(label);
                        return label;
                    }).ToArray());
                    Set(careerStageWindow, "districtsView", view);
                    careerStageWindow.OnSelect = new CareerStageClickedEvent();
                    careerStageWindow.OnSelect.AddListener(view.SetCareerPointsForStage);
                    Blanks(careerStageWindow);

                    var levels = Child(shown, "levelDificultyWindow");
                    levels.SetActive(false);
                    var levelWindow = levels.AddComponent<LevelDificultyWindow>();
                    var customize = Child(levels, "customizeGameWindow").AddComponent<CustomizeGameWindow>();
                Set(customize, "districtsView", view);
                    Set(customize, "eventLabel", Tag<EventLabel>("EventLabel"));
                    Blanks(customize);
                    Set(levelWindow, "customizeGameWindow", customize);
                    Set(levelWindow, "playMenu", playMenu);
                    Set(levelWindow, "districtsView", view);
                    Set(levelWindow, "levelDificulties", Enum.GetValues(typeof(LevelData.Dificulty)).Cast<LevelData.Dificulty>().Select(dificulty =>
                    {
                        var label = Child(levels, dificulty.ToString()).AddComponent<LevelDificultyLabel>();
                        label.dificulty = dificulty;
                        label.button = label.gameObject.AddComponent<Button>();
                        Blanks(label);
                        return label;
                    }).ToArray());
                    Blanks(levelWindow);

                    Set(view, "careerStageWindow", careerStageWindow);
                    Set(view, "levelDificultyWindow", levelWindow);
                    Set(view, "playMenu", playMenu);
                    Set(view, "objectsToDeactivateWhenCampaign", new List<GameObject>());
                    Set(districts, "levelDificultyWindow", levelWindow);
                });
                Set(districts, "scenarioView", scenario);
            });
        }

        /// <summary>
        /// A districts view: a RectTransform object whose canvas holds the viewport of the districts
        /// map and, under a canvas group that fades them in, the view's controls.
        /// </summary>
        static T DistrictsView<T>(GameObject parent, string name, bool shownAtStart, Action<T, GameObject> fill) where T : DistrictsViewPanel
        {
            var view = Child(parent, name).AddComponent<T>();
            view.gameObject.AddComponent<RectTransform>();
            var shown = Child(view.gameObject, "canvas");
            shown.SetActive(shownAtStart);
            Set(view, "canvas", shown.transform);
            var viewport = Child(shown, "districtsViewport").AddComponent<DistrictsViewport>();
            foreach (string material in new[] { "lineMaterial", "initialLineMaterial", "foregroundMaterial" })
                Set(viewport, material, new Material((Shader)null));
            // The districts' animation shows each district's area (and its collider, which the
            // map's clicks hit) once the district has loaded.
            var districtAnimation = new RuntimeAnimatorController();
            districtAnimation.ShowWhile("loaded", "area");
            Set(viewport, "districtAnimationController", districtAnimation);
            Set(view, "districtsViewport", viewport);
            Set(view, "districtTagMaterial", new Material((Shader)null));
            var controls = Child(shown, "controls").AddComponent<CanvasGroup>();
            controls.alpha = 0f;
            controls.interactable = false;
            Set(view, "controls", controls);
            var areaLeftList = Child(controls.gameObject, "areaLeftList").AddComponent<AreaLeftList>();
            Blanks(areaLeftList);
            Set(view, "areaLeftList", areaLeftList);
            Set(view, "startBtnTooltipTriger", Child(controls.gameObject, "startBtnTooltipTriger").AddComponent<TooltipTrigger>());
            Set(view, "tooltipTrigger", Child(controls.gameObject, "tooltipTrigger").AddComponent<TooltipTrigger>());
            var startBtn = Child(controls.gameObject, "startBtn");
            Set(view, "startBtn", startBtn.AddComponent<Button>());
            Child(startBtn, "text").AddComponent<TextMeshProUGUI>();
            // Continue shows only while the city has a campaign autosave.
            Set(view, "continueBtn", Hidden<Button>(controls.gameObject, "continueBtn"));
            Set(view, "tabTurnOffWhenChoseDificulty", new GameObject[0]);
            Set(view, "tabToActivateWhenChoosingDifficultyInCampaign", new GameObject[0]);
            fill(view, controls.gameObject);
            BlanksUnder(view, controls.gameObject);
            return view;
        }
    }
}
