/*
 * Defines a set of tutorial steps as GenericTutorial subclasses, each named by its Id string and
 * run through an Execute coroutine. Most steps show the tutorial panel through TutorialManager and
 * then yield either a confirm-button task or a focus task. That focus is on a UI rect or on a map
 * element, often after the game camera moves to an incident scene at a configured height. Several
 * steps pause time in Execute and resume it in TaskEnded or Abort, so those calls must stay
 * paired. CheckExecutionConditions overrides read live UI state, animator flags or event-set
 * fields to report whether a step's situation still holds.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI;
using static com.drarezo.operator112.UI.IncidentInfo;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;


namespace com.drarezo.operator112.tutorials_v2
{
    /// <summary>
    /// Points the player at the duty summary's incident list and stops holding once an
    /// IncidentLabelNew button is clicked or the summary is hidden.
    /// </summary>
    public class TutorialV2EndDuty : GenericTutorial
    {
        [SerializeField] private RectTransform incidentsSummary = null;

        /// <summary>
        /// Set by OnClickIncidentLabelNew through the static IncidentLabelNew.onButtonAction event;
        /// once true, CheckExecutionConditions returns false whatever the summary's state.
        /// </summary>
        private bool wasClickIncidentLabelNew;

        public override string Id
        {
            get { return "tutorial_v2_end_duty"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // An empty summary leaves nothing to focus on, so the step logs an error and ends its
            // enumerator before subscribing or showing any panel.
            if (incidentsSummary.childCount == 0)
            {
                Debug.LogErrorFormat("Tutorial error - no incients in {0}",Id);
                yield break;
            }

            // The subscription comes before the focus is yielded, so a click made while the focus
            // is shown still sets the flag.
            IncidentLabelNew.onButtonAction += OnClickIncidentLabelNew;
            
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(incidentsSummary, FocusOnRect.FocusType.RECT, false);
        }

        public void OnClickIncidentLabelNew()
        {
            wasClickIncidentLabelNew = true;
        }

        public override bool CheckExecutionConditions()
        {
            if (wasClickIncidentLabelNew)
                return false;

            // Otherwise the step holds only while the DutySummary animator's game object is active
            // in the hierarchy, so hiding the summary also returns false.
            return MonoBehaviourSingleton<DutySummary>.instance.animator.gameObject.activeInHierarchy;
        }

        public override void TaskEnded()
        {
            base.TaskEnded();
            // Runs after base.TaskEnded on every call of this override; the grant does not depend
            // on which condition ended the step.
            AchievementsGranter.GrantAchivField();
        }
    }


    /// <summary>
    /// Moves the camera to the latest fire incident and then waits on a confirm panel with the game
    /// paused.
    /// </summary>
    public class TutorialV2FireStart : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_fire_start"; }
        }

        public override void Abort()
        {
        }
        public override void CheckAssertions()
        {
        }
        public override IEnumerator Execute()
        {
            // Takes the first scene of the fire grid's lastFireIncident, so that incident must
            // have at least one scene for the indexing to succeed.
            Scene fireScene = MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.lastFireIncident.scenes[0];
            // The target keeps the scene's x and z and replaces y with the configured zoomForFire
            // height; for example, a scene at (12, 0, 30) with zoomForFire 45 gives (12, 45, 30).
            Vector3 fireScenePos = new Vector3(fireScene.transform.position.x,
                                               Singleton<Config>.instance.devConfig.tutorialConfig.zoomForFire,
                                               fireScene.transform.position.z);

            yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(fireScenePos);

            // Pausing happens only after the camera move has been yielded and the enumerator
            // resumed; TaskEnded undoes it.
            TimeController.PauseGame();

            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }

        public override void TaskEnded()
        {
            // Undoes the pause from Execute; this override does not call base.TaskEnded.
            TimeController.UnPauseGame();
        }
    }

    /// <summary>
    /// Plays a fixed sequence of four confirm panels with time paused, then lets time run again.
    /// </summary>
    public class TutorialV2FirstDuty : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_duty"; }
        }

        public override void Abort()
        {
            // Undoes the pause from Execute, so aborting partway through the four panels does not
            // leave the game paused.
            TimeController.UnPauseGame();
        }
        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            TimeController.PauseGame();

            // Each confirm task is yielded in turn, so the four text keys are shown one after
            // another in this order.
            yield return new ClickConfirmButtonTask(this, "cutscene1_alpha", TutorialPanelScreenPositions.TOP_LEFT);
            yield return new ClickConfirmButtonTask(this, "map", TutorialPanelScreenPositions.TOP_LEFT);
            yield return new ClickConfirmButtonTask(this, "teams", TutorialPanelScreenPositions.TOP_LEFT);
            yield return new ClickConfirmButtonTask(this, "wait_incident", TutorialPanelScreenPositions.TOP_LEFT);

            // Reached only after the fourth confirm task has been yielded and the enumerator
            // resumed again.
            TimeController.UnPauseGame();
        }
    }


    public class TutorialV2IncidentPanel : GenericTutorial
    {
        [SerializeField] private RectTransform mainInfoRect = null;

        public override string Id
        {
            get { return "tutorial_v2_incident_panel"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // Time stays paused while mainInfoRect is focused and resumes in TaskEnded.
            TimeController.PauseGame();

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.TOP_LEFT);
            yield return new FocusOnRect(mainInfoRect, FocusOnRect.FocusType.RECT, true);
        }

        public override void TaskEnded()
        {
            TimeController.UnPauseGame();
        }
    }


    /// <summary>
    /// Highlights the management panel buttons and holds while the management group is visible and
    /// the info tab has not changed since Execute started.
    /// </summary>
    public class TutorialV2Management : GenericTutorial
    {
        [SerializeField] private RectTransform panelButtons = null;

        /// <summary>
        /// Captured at the start of Execute; before that it holds the enum's default value.
        /// </summary>
        private InfoType startingInfo;

        public override string Id
        {
            get { return "tutorial_v2_management"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            startingInfo = MonoBehaviourSingleton<ManagementUI>.instance.CurrentInfo;

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(panelButtons, FocusOnRect.FocusType.RECT, true);
        }

        public override bool CheckExecutionConditions()
        {
            // Holds while the management group's alpha is above zero and the current info equals
            // the one captured at start, unless the step started on NONE, when any info counts;
            // for example, starting on one tab and switching to another returns false.
            return MonoBehaviourSingleton<ManagementUI>.instance.managementGroup.alpha > 0 &&
                   (startingInfo == InfoType.NONE ||
                    startingInfo == MonoBehaviourSingleton<ManagementUI>.instance.CurrentInfo);
        }
    }

    /// <summary>
    /// The management sub-steps share one shape: a confirm panel on the right that holds while one
    /// management panel is active; this step watches districtsPanel.
    /// </summary>
    public class TutorialV2ManagementDistricts : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_mgmt_districts"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.RIGHT);
        }

        public override bool CheckExecutionConditions()
        {
            return MonoBehaviourSingleton<ManagementUI>.instance.districtsPanel.activeInHierarchy;
        }
    }


    public class TutorialV2ManagementMails : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_mgmt_mails"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.RIGHT);
        }

        public override bool CheckExecutionConditions()
        {
            return MonoBehaviourSingleton<ManagementUI>.instance.mailPanel.activeInHierarchy;
        }
    }

    public class TutorialV2ManagementMissions : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_mgmt_missions"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.RIGHT);
        }

        public override bool CheckExecutionConditions()
        {
            return MonoBehaviourSingleton<ManagementUI>.instance.objectivesPanel.activeInHierarchy;
        }
    }

    public class TutorialV2ManagementStatistics : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_mgmt_stats"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.RIGHT);
        }

        public override bool CheckExecutionConditions()
        {
            // Either statistics panel keeps this step holding, so switching between general and
            // incident statistics does not end it.
            return MonoBehaviourSingleton<ManagementUI>.instance.generalStatsPanel.activeInHierarchy ||
                   MonoBehaviourSingleton<ManagementUI>.instance.incidentStatsPanel.activeInHierarchy;
        }
    }

    public class TutorialV2ManagementWeather : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_mgmt_weather"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.RIGHT);
        }

        public override bool CheckExecutionConditions()
        {
            return MonoBehaviourSingleton<ManagementUI>.instance.weatherPanel.gameObject.activeInHierarchy;
        }
    }


    /// <summary>
    /// Circles the new-call indicator with time paused, holding while the new-call animator reports
    /// it is shown.
    /// </summary>
    public class TutorialV2NewCall : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_new_call"; }
        }

        public override void PreStart()
        {
            base.PreStart();
            // After base.PreStart, calls TutorialManager's AbortTutorial before this step runs.
            MonoBehaviourSingleton<TutorialManager>.instance.AbortTutorial();
        }

        public override void Abort()
        {
        }
        public override void CheckAssertions()
        {
        }
        /// <summary>
        /// Hashing the IsShown parameter once avoids converting the string on every
        /// CheckExecutionConditions call.
        /// </summary>
        private static int SHOWN_ANIM = Animator.StringToHash("IsShown");
        public override IEnumerator Execute()
        {
            TimeController.PauseGame();

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.TOP_LEFT);
            // Focuses in circle mode on the RectTransform of the new-call animator's object and
            // passes newCallButton along with it.
            yield return new FocusOnRect(
                                        MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel
                                                                           .newCallAnimator.GetComponent<RectTransform>(),
                                        FocusOnRect.FocusType.CIRCLE, false,
                                        MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel
                                                                           .newCallButton);
            // ZoomOff runs only after the focus has been yielded and the enumerator resumed.
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }

        public override void TaskEnded()
        {
            base.TaskEnded();
            // Resumes time after base.TaskEnded, pairing with the pause at the start of Execute.
            TimeController.UnPauseGame();
        }

        public override bool CheckExecutionConditions()
        {
            // Holds while the new-call animator's IsShown bool is true.
            return
                MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.newCallAnimator
                                                   .GetBool(SHOWN_ANIM);
        }
    }

    public class TutorialV2NewIncident : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_new_incident"; }
        }

        public override void Abort()
        {
        }
        public override void CheckAssertions()
        {
        }
        private static int SHOWN_ANIM = Animator.StringToHash("IsShown");
        public override IEnumerator Execute()
        {
            TimeController.PauseGame();
            // Besides pausing, blocks time changes; TaskEnded lifts the block before unpausing,
            // the reverse of this order.
            TimeController.SetBlockChangeTime(true);

            // Merged scenes are toggled with arguments false and true before the panel is shown.
            MonoBehaviourSingleton<GameManager>.instance.CityArea.ToggleMergedScenes(false, true);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.TOP_LEFT);
            yield return new FocusOnRect(
                                        MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel
                                                                           .newIncidentAnimator.GetComponent<RectTransform>(),
                                        FocusOnRect.FocusType.CIRCLE, false,
                                        MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel
                                                                           .newIncidentButton);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }

        public override void TaskEnded()
        {
            base.TaskEnded();
            TimeController.SetBlockChangeTime(false);
            TimeController.UnPauseGame();
        }

        public override bool CheckExecutionConditions()
        {
            // Same IsShown check as the new-call step, but on the new-incident animator.
            return
                MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.newIncidentAnimator
                                                   .GetBool(SHOWN_ANIM);
        }
    }


    public class TutorialV2Onsite : GenericTutorial
    {
        [SerializeField] private RectTransform mainInfoRect = null;

        public override string Id
        {
            get { return "tutorial_v2_onsite"; }
        }

        public override void Abort()
        {
        }
        public override void CheckAssertions()
        {
        }
        public override IEnumerator Execute()
        {
            // Centers the camera on the scene of the incident currently held in
            // GameManager.incidentInfo before the panel and focus appear.
            MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.CenterCameraOnIncidentScene(
                                                                                                    MonoBehaviourSingleton<GameManager>.instance.incidentInfo
                                                                                                                                      .scene);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.TOP_LEFT);
            yield return new FocusOnRect(mainInfoRect, FocusOnRect.FocusType.RECT, true);
        }

        /// <summary>
        /// Empty override, so base.TaskEnded is not run for this step.
        /// </summary>
        public override void TaskEnded()
        {
        }

        public override bool CheckExecutionConditions()
        {
            // Holds while the incident info reports its on-site view as enabled.
            return MonoBehaviourSingleton<GameManager>.instance.incidentInfo.IsOnSiteViewEnable();
        }
    }


    /// <summary>
    /// Shows only a confirm panel at the top left and inherits GenericTutorial's
    /// CheckExecutionConditions, as do the reinforcements, select-search and stations steps.
    /// </summary>
    public class TutorialV2Radio : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_radio"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }


    public class TutorialV2Reinforcements : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_reinforcements"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // The only step in this set that places its confirm panel at the MIDDLE position.
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.MIDDLE);
        }
    }


    public class TutorialV2SelectSearch : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_select_search"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }

    public class TutorialV2ShootoutHelp : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_shootout_help"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // Uses the scene TutorialManager stored as lastShootoutScene instead of searching the
            // incident list as the shootout-start step does.
            Scene shooutoutScene =
                MonoBehaviourSingleton<TutorialManager>.instance.lastShootoutScene;

            // Keeps the scene's x and z and uses the configured zoomForShootout as the camera
            // height.
            yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(
                new Vector3(shooutoutScene.transform.position.x,
                            Singleton<Config>.instance.devConfig.tutorialConfig.zoomForShootout,
                            shooutoutScene.transform.position.z));
            // The scene tag's pulse outline anchors both the panel position and the circle focus.
            Transform mapElement = shooutoutScene.tag.pulseOutline.transform;

            // The panel position is computed from the TOP_LEFT preset together with mapElement
            // rather than passed as a bare preset.
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                MonoBehaviourSingleton<TutorialManager>.instance
                                                                                       .GetPositionForTutorialWindow(
                                                                                                                     TutorialPanelScreenPositions
                                                                                                                          .TOP_LEFT,
                                                                                                                     mapElement));

            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapElement,
                                                                                            FocusOnRect.FocusType
                                                                                                       .CIRCLE);
        }
    }

    public class TutorialV2ShootoutStart : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_shootout_start"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // With no matching incident the step ends at once, with nothing moved or shown.
            Incident incident = IncidentTryFindShootout();
            if (incident == null)
            {
                 yield break;
            }

            if (incident.HasScenes())
            {
                // Only the first scene is used, which is the scene IncidentTryFindShootout tested.
                Scene shooutoutScene = incident.scenes[0];

                yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(
                    new Vector3(shooutoutScene.transform.position.x,
                                Singleton<Config>.instance.devConfig.tutorialConfig.zoomForShootout,
                                shooutoutScene.transform.position.z));

                Transform mapElement = shooutoutScene.tag.pulseOutline.transform;

                MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                    MonoBehaviourSingleton<TutorialManager>.instance
                                                                                           .GetPositionForTutorialWindow(TutorialPanelScreenPositions
                                                                                                                              .TOP_LEFT,
                                                                                                                         mapElement));
                yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapElement,
                                                                                                FocusOnRect.FocusType
                                                                                                           .CIRCLE);
            }
            else
            {
                Debug.LogError("pls fix me TutorialV2ShootoutStart have incydent that not have scene");
            }
        }

        /// <summary>
        /// Returns the first incident in list order that is non-null, has scenes and whose first
        /// scene has at least two dangerous suspects; for example, first scenes with 1, 3 and 2
        /// suspects match the second incident. Execute treats a null result as no match.
        /// </summary>
        private Incident IncidentTryFindShootout()
        {
            return MonoBehaviourSingleton<GameManager>.instance.incidentList.Find(x => x != null && x.HasScenes() &&
                                                                                       x.scenes[0].IncidentScene
                                                                                        .DangerousSuspects >= 2);
        }
    }


    public class TutorialV2Stations : GenericTutorial
    {
        public override string Id
        {
            get { return "tutotial_v2_stations"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }


    /// <summary>
    /// Focuses on the first selected unit's vehicle and holds until the player ignores the
    /// incident, or the unit changes status and is executing a task.
    /// </summary>
    public class TutorialV2UnitSelected : GenericTutorial
    {
        /// <summary>
        /// First entry of GameManager.selectedUnits when Execute runs; its Status event is
        /// subscribed and later removed through this field.
        /// </summary>
        private Unit highlightedUnit;

        /// <summary>
        /// Set by OnIgnore; makes CheckExecutionConditions return false.
        /// </summary>
        private bool wasIgnoreScene;
        /// <summary>
        /// Set by the first OnStatusChanged call; it ends the step only together with the unit
        /// executing a task.
        /// </summary>
        private bool statusChangeWas;

        public override string Id
        {
            get { return "tutorial_v2_unit_selected"; }
        }

        public override void PreStart()
        {
            base.PreStart();
            // Like the new-call step, calls TutorialManager's AbortTutorial after base.PreStart.
            MonoBehaviourSingleton<TutorialManager>.instance.AbortTutorial();
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            TimeController.PauseGame();

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                TutorialPanelScreenPositions.TOP_LEFT);
            // With no selected unit there is nothing to focus on, so the step logs an error and
            // ends; this exit comes after the pause and the panel setup above.
            if (MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Count == 0)
            {
                Debug.LogErrorFormat("Tutorial error - no units selected in {0}",Id);
                yield break;
            }

            highlightedUnit = MonoBehaviourSingleton<GameManager>.instance.selectedUnits[0];

            // The status handler is added only when the unit and its Status exist; OnStatusChanged
            // and TaskEnded use the same check before removing it.
            if (highlightedUnit != null && highlightedUnit.Status != null)
            {
                highlightedUnit.Status.OnStatusChanged += OnStatusChanged;
            }

            // OnIgnore is a static event on IncidentInfo, so the handler must be removed later;
            // OnIgnore itself and TaskEnded both do this.
            IncidentInfo.OnIgnore += OnIgnore;

            Transform mapObject = highlightedUnit.tag.vehicleBackground.transform;

            // Repositions the panel set at the top of Execute, now anchored to the unit's vehicle
            // background.
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                MonoBehaviourSingleton<TutorialManager>.instance
                                                                                       .GetPositionForTutorialWindow(TutorialPanelScreenPositions.TOP_LEFT,
                                                                                                                     mapObject));
            // Focuses on the vehicle background for a left-button click; the callback reselects
            // highlightedUnit through GameManager.SelectUnit.
            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapObject,
                                                                                            PointerEventData
                                                                                               .InputButton.Left,
                                                                                            () =>
                                                                                            {
                                                                                                MonoBehaviourSingleton<GameManager>
                                                                                                   .instance.SelectUnit(highlightedUnit);
                                                                                            },
                                                                                            true);
        }

        public void OnIgnore()
        {
            // Removes itself first, so each subscription delivers at most one call.
            IncidentInfo.OnIgnore -= OnIgnore;
            wasIgnoreScene = true;
        }

        public void OnStatusChanged(UnitStatusType statusType)
        {
            // Records the first change and unsubscribes, so later status changes no longer reach
            // this step; the status value itself is not read.
            statusChangeWas = true;

            if (highlightedUnit != null && highlightedUnit.Status != null)
            {
                highlightedUnit.Status.OnStatusChanged -= OnStatusChanged;
            }
        }

        public override void TaskEnded()
        {
            // Unpausing comes before base.TaskEnded here, the opposite order from the new-call and
            // new-incident steps.
            TimeController.UnPauseGame();

            base.TaskEnded();

            // Removing a delegate that is not subscribed has no effect in C#, so these removals
            // change nothing when the handlers already removed themselves.
            if (highlightedUnit != null && highlightedUnit.Status != null)
            {
                highlightedUnit.Status.OnStatusChanged -= OnStatusChanged;
            }

            IncidentInfo.OnIgnore -= OnIgnore;
        }

        public override bool CheckExecutionConditions()
        {
            if (wasIgnoreScene)
                return false;

            // Both parts must hold: a status change while the unit is not executing a task still
            // leaves the step returning true.
            if (highlightedUnit != null && highlightedUnit.GetTaskExecuter().IsExecutingTask && statusChangeWas)
                return false;

            return true;
        }
    }


    public class TutorialV2Vip : GenericTutorial
    {
        public override string Id
        {
            get { return "tutorial_v2_vip"; }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // Picks the first incident whose type id equals the configured VIP call id and takes
            // its first scene, so such an incident with at least one scene must exist for this
            // line to succeed.
            Scene vipScene = MonoBehaviourSingleton<GameManager>.instance.incidentList
                                                                .Find(x => x.incidentInstance.Type.id ==
                                                                           Singleton<Config>.instance.devConfig
                                                                                            .eventConfig
                                                                                            .vipEventConfig.callId)
                                                                .scenes[0];

            // Same camera move as the shootout steps, with the configured zoomForVip as the
            // height.
            yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(
                new Vector3(vipScene.transform.position.x,
                            Singleton<Config>.instance.devConfig.tutorialConfig.zoomForVip,
                            vipScene.transform.position.z));
            // As in the shootout steps, the panel position and the circle focus are both anchored
            // to this scene's pulse outline.
            Transform mapElement = vipScene.tag.pulseOutline.transform;

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this,
                                                MonoBehaviourSingleton<TutorialManager>.instance
                                                                                       .GetPositionForTutorialWindow(
                                                                                                                     TutorialPanelScreenPositions
                                                                                                                          .TOP_LEFT,
                                                                                                                     mapElement));

            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapElement,
                                                                                            FocusOnRect.FocusType
                                                                                                       .CIRCLE);
        }
    }
}
