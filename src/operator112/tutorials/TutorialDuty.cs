/*
 * Runs the first duty tutorial. It spawns a fixed tutorial incident in the first district and has
 * the nearest police unit sent to it. It plays the onsite tutorial inline, then waits for the unit
 * to leave the scene and may start a tutorial call. TaskStarted pauses time, stops incident
 * generation, and saves and clears the scene-merge setting. FinishTutorial, reached from both
 * Abort and TaskEnded, writes the saved setting back. Execute's steps share tutorialIncident and
 * unit: SpawnTutorialIncident sets the first and SendUnitToIncident sets the second, so their
 * order matters.
 */
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    public class TutorialDuty : GenericTutorial
    {
        public override string Id { get { return "TutorialManager.TUTORIAL_DUTY"; } }

        #region Inspector variables

        [SerializeField] private RectTransform mainInfoRect;
        [SerializeField] private RectTransform layersContent;
        [SerializeField] private Animator incidentAnimator;
        [SerializeField] private Button layersButton;

        #endregion Inspector variables

        private Incident tutorialIncident;
        /// <summary>
        /// The police unit sent to the tutorial incident. Execute later waits on its atOnsite
        /// field.
        /// </summary>
        private Unit unit;

        /// <summary>
        /// The scene-merge setting saved in TaskStarted. Its default false is written back if
        /// FinishTutorial runs before TaskStarted.
        /// </summary>
        private bool lastSceneMergeState;

        /// <summary>
        /// Set by the confirm button listener during SendUnitToIncident, and never reset.
        /// </summary>
        private bool playerClickedOnTimeSpeed;

        public override void Abort()
        {
            FinishTutorial();
        }

        public override IEnumerator Execute()
        {
            TimeController.PauseGame();

            yield return new ClickConfirmButtonTask(this, "cutscene1_alpha", TutorialPanelScreenPositions.MIDDLE);
            yield return new ClickConfirmButtonTask(this, "map", TutorialPanelScreenPositions.LEFT);
            yield return new ClickConfirmButtonTask(this, "teams", TutorialPanelScreenPositions.LEFT);
            yield return new ClickConfirmButtonTask(this, "wait_incident", TutorialPanelScreenPositions.LEFT);

            yield return SpawnTutorialIncident();
            yield return SendUnitToIncident();
            // Yields the tutorial whose Id is "TutorialManager.TUTORIAL_ONSITE", then marks it as
            // played so it is not offered on its own.
            yield return MonoBehaviourSingleton<TutorialManager>.instance.GetTutorials
                                                .Find(tut => tut.Id == "TutorialManager.TUTORIAL_ONSITE");

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialAsPlayed("TutorialManager.TUTORIAL_ONSITE");

            TimeController.SetTimeSpeed2();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialBlockingLayerState(false);
            // Blocking is lifted and time runs at speed 2 until the unit's atOnsite becomes null,
            // meaning it has left the incident scene.
            yield return new WaitUntil(() => unit.atOnsite == null);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialBlockingLayerState(true);

            // Starts a random tutorial call only if the call tutorial has never been started, with
            // the fixed final argument "1".
            if (!MonoBehaviourSingleton<TutorialManager>.instance.IsTutorialHasBeenStarted("TutorialManager.TUTORIAL_CALL"))
            {
                yield return MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow
                    .StartCall(Singleton<Config>.instance.devConfig.tutorialConfig.tutorialCallIds.RandomElement(), true, false, false, null, "1");
            }

            TimeController.PauseGame();
            yield return new ClickConfirmButtonTask(this, "reputation", TutorialPanelScreenPositions.MIDDLE);
            yield return new ClickConfirmButtonTask(this, "cutscene3", TutorialPanelScreenPositions.MIDDLE);
            TimeController.UnPauseGame();
        }

        private IEnumerator SpawnTutorialIncident()
        {
            // Merged scenes are toggled off before spawning. TaskStarted has already turned off
            // scene merging in the config.
            MonoBehaviourSingleton<GameManager>.instance.CityArea.ToggleMergedScenes(false, true);
            var distric = MonoBehaviourSingleton<GameManager>.instance.CityArea.Districts[0];
            // The generator is taken with as, so it is null unless GameManager's generator is a
            // PerDistrictIncidentGenerator.
            var generator = MonoBehaviourSingleton<GameManager>.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
            // Each CoroutineResponse is filled by the coroutine it is passed to. Its
            // responseObject is read only after that coroutine has been yielded to the end.
            var resultInstance = new CoroutineResponse<IncidentInstance>();
            yield return generator.NewIncidentByIdInDistrict(Singleton<Config>.instance.devConfig.tutorialConfig.tutorialIncidentId, distric, false, resultInstance);
            var resultIncident = new CoroutineResponse<Incident>();
            yield return MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.SpawnIncident(resultInstance.responseObject, resultIncident);
            tutorialIncident = resultIncident.responseObject;
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("new_incident", this, TutorialPanelScreenPositions.LEFT);
            yield return new FocusOnRect(MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.newIncidentAnimator.GetComponent<RectTransform>(), FocusOnRect.FocusType.CIRCLE, false, MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.newIncidentButton);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("read_incident", this, TutorialPanelScreenPositions.LEFT);
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            // Waits for the incident panel's show animation state before highlighting
            // mainInfoRect, as TutorialCall does for its panel.
            while (!incidentAnimator.GetCurrentAnimatorStateInfo(0).IsName("IncidentInfoPanel_show"))
            {
                yield return null;
            }
            yield return new FocusOnRect(mainInfoRect, FocusOnRect.FocusType.RECT, true);
        }

        private IEnumerator SendUnitToIncident()
        {
            var scene = tutorialIncident.scenes[0];
            var incidentPosition = scene.transform.position;
            unit = GetUnit(incidentPosition);
            // The first map focus uses the unit's vehicle background with a left click to select
            // it. The second uses the scene's pulse outline with a right click to send it.
            var mapObject = unit.tag.vehicleBackground.transform;
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("select_unit", this, MonoBehaviourSingleton<TutorialManager>.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT, mapObject));
            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapObject, PointerEventData.InputButton.Left, () => MonoBehaviourSingleton<GameManager>.instance.SelectUnit(unit), true);
            var mapScene = tutorialIncident.GetScenes()[0];
            mapObject = mapScene.tag.pulseOutline.transform;
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("send_unit", this, MonoBehaviourSingleton<TutorialManager>.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT, mapObject));
            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapObject, PointerEventData.InputButton.Right, () => MoveUnitToScene(new List<Unit> { unit }, mapScene), true);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("unit_moves", this, TutorialPanelScreenPositions.LEFT);
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            // The listener lets WaitForUnitToArriveToIncident know the player confirmed
            // "unit_moves". It is removed once the unit is onsite or the wait ends.
            MonoBehaviourSingleton<TutorialManager>.instance.confirmButton.onClick.AddListener(PlayerClickedOk);
            yield return WaitForUnitToArriveToIncident(unit, mapScene);
            MonoBehaviourSingleton<TutorialManager>.instance.confirmButton.onClick.RemoveListener(PlayerClickedOk);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }

        /// <summary>
        /// Opens the layers panel, then highlights the child at index 2 of layersContent. A
        /// temporary button passed to the focus step runs ActionOnClickLayer, and the button is
        /// destroyed afterwards.
        /// </summary>
        private IEnumerator FocusOnLayers()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("map_filters", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(layersButton, FocusOnRect.FocusType.RECT);
            var policeLayer = layersContent.GetChild(2);
            var layerToHighlight = policeLayer.GetComponent<RectTransform>();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("click_stations", this, TutorialPanelScreenPositions.MIDDLE);
            var layerButton = new GameObject().AddComponent<Button>();
            layerButton.onClick.AddListener(() => ActionOnClickLayer(layerToHighlight));
            yield return new FocusOnRect(layerToHighlight, FocusOnRect.FocusType.RECT, false, layerButton);
            Destroy(layerButton.gameObject);
            yield return new ClickConfirmButtonTask(this, "see_stations", TutorialPanelScreenPositions.LEFT);
        }

        /// <summary>
        /// Until the player confirms, this adds each frame's game-time delta to scene.timeToReact
        /// while no squad is onsite. For example, 40 frames of 0.05 add 2. If a squad arrives
        /// first, yield break ends the whole method and the speed hint is skipped. After the
        /// confirm, time pauses, the speed-4 button is focused, and the same increase goes on until
        /// the unit's atOnsite is set.
        /// </summary>
        private IEnumerator WaitForUnitToArriveToIncident(Unit unit, Scene scene)
        {
            while (!playerClickedOnTimeSpeed)
            {
                if (!scene.Onsite.GetSquads().Any())
                {
                    scene.timeToReact += TimeController.GameTimeDelta;
                }
                else
                {
                    yield break;
                }
                yield return null;
            }

            TimeController.PauseGame();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("change_speed", this, TutorialPanelScreenPositions.UP);
            yield return new FocusOnRect(MonoBehaviourSingleton<GameManager>.instance.InGameUI.speed4Button, FocusOnRect.FocusType.RECT);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            while (unit.atOnsite == null)
            {
                if (!scene.Onsite.GetSquads().Any())
                {
                    scene.timeToReact += TimeController.GameTimeDelta;
                }
                yield return null;
            }
        }

        private void PlayerClickedOk()
        {
            playerClickedOnTimeSpeed = true;
        }

        private void MoveUnitToScene(List<Unit> list, Scene scene)
        {
            // Time is unpaused before the move order, so the unit actually travels after the right
            // click.
            TimeController.UnPauseGame();
            MonoBehaviourSingleton<GameManager>.instance.MoveUnitsToScene(list, scene, "aar_squad_order_solve");
        }

        /// <summary>
        /// Turns the highlighted layer's Toggle on and hides the whole layers panel.
        /// </summary>
        private void ActionOnClickLayer(RectTransform layerToHighlight)
        {
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            layerToHighlight.GetComponent<Toggle>().isOn = true;
            layersContent.gameObject.SetActive(false);
        }

        public override void TaskEnded()
        {
            FinishTutorial();
        }

        private void FinishTutorial()
        {
            Singleton<Config>.instance.devConfig.cityGeometry.sceneMergeEnabled = lastSceneMergeState;
        }

        public override void TaskStarted()
        {
            base.TaskStarted();
            TimeController.PauseGame();
            IncidentSpawner.LockGenerationAllIncidents();
            // Saves the current setting before overwriting it, so FinishTutorial can restore it.
            lastSceneMergeState = Singleton<Config>.instance.devConfig.cityGeometry.sceneMergeEnabled;
            Singleton<Config>.instance.devConfig.cityGeometry.sceneMergeEnabled = false;
        }

        /// <summary>
        /// Sets every Toggle under layersContent to state, including those on inactive objects.
        /// </summary>
        private void SetStateLayerToggles(bool state)
        {
            var toggles = layersContent.GetComponentsInChildren<Toggle>(true);
            foreach (var toggle in toggles)
            {
                toggle.isOn = state;
            }
        }

        public override void CheckAssertions()
        {
            CheckObject(mainInfoRect);
            CheckObject(layersContent);
            CheckObject(incidentAnimator);
            CheckObject(layersButton);
        }

        /// <summary>
        /// Passes police units to LinqPlus.AnyMinBy, scored by the distance from AttachedToNode to
        /// the incident position, and takes the first result. FirstOrDefault gives null when that
        /// result is empty.
        /// </summary>
        private Unit GetUnit(Vector3 incidentPosition)
        {
            return LinqPlus.AnyMinBy(MonoBehaviourSingleton<GameManager>.instance.unitList
                .Where(u => u.Squad.Type == ManagementObject.ObjectType.POLICE),
                u => Vector3.Distance(u.AttachedToNode, incidentPosition))
                .FirstOrDefault();
        }
    }
}
