/*
 * Drives incoming calls from scheduling to hang-up. TryStartCall paces calls across the duty.
 * StartCall loads a conversation and arms a pick-up deadline, and StartConversation spawns the
 * call's incident and prints the first line once the player answers. Each printed line is typed
 * out by a coroutine in step with its voice clip; PrintFinish then runs the line's end action, and
 * GetNextConversationElement either picks a weighted caller reply or builds operator option
 * buttons. Update drives reminders while the player is choosing and cross-fades two background
 * audio sources, EndConversation tears the call down, and SetLocation places the caller's scene on
 * the map.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.templates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.calls
{
    /// <summary>
    /// Expects an IncidentInfo on the same GameObject, fetched in Awake. The static events let
    /// other systems follow the call life cycle without holding a reference to the window.
    /// </summary>
    public class CallWindow : MonoBehaviour
    {
        /// <summary>
        /// Raised from StartCall(Conversation) with a shared args object whose canStart is reset to
        /// true first. Any handler can set it to false to cancel the call before it rings.
        /// </summary>
        public static event CallWindow.StartCallEvent CallStarting;

        /// <summary>
        /// Raised at the end of StartCall(Conversation), after the call is ringing and, outside
        /// test mode, its pick-up deadline is running.
        /// </summary>
        public static event Action CallStarted;

        /// <summary>
        /// Raised when the player answers, before the incident is spawned and the first line is
        /// printed.
        /// </summary>
        public static event Action CallPickedUp;

        /// <summary>
        /// Raised from EndConversation after the call state is cleared and time speed is handed
        /// back, but before unspawned scenes are auto-solved and background audio stops.
        /// </summary>
        public static event Action CallEnded;

        /// <summary>
        /// Raised by CallPickUpDeadline when an unanswered, non-forced call times out, after that
        /// call has been ended and ignored.
        /// </summary>
        public static event Action OnCallPickUpDeadline;

        /// <summary>
        /// Raised by CallPickUpDeadline when a forceStart call runs out its ring time without being
        /// picked up; this class takes no further action on it there.
        /// </summary>
        public static event Action OnCallForced;

        /// <summary>
        /// True from StartConversationCoroutine until EndConversation; TryStartCall waits on it
        /// before queuing.
        /// </summary>
        public bool IsCurrentCallPickedUp
        {
            get
            {
                return this.callPickedUp;
            }
        }

        /// <summary>
        /// Set when an operator element offers two or more options; Update counts reminder time
        /// only while it is true.
        /// </summary>
        public bool WaitingForAnswer
        {
            get
            {
                return this.waitingForAnswer;
            }
            set
            {
                this.waitingForAnswer = value;
            }
        }

        /// <summary>
        /// Claimed by StartCall(string) and released by EndConversation, IgnoreCallIncident or a
        /// failed load. StartCall and TryStartCall wait while it is set, so calls started through
        /// them run one at a time.
        /// </summary>
        public bool AnyCallIsPlaying
        {
            get
            {
                return this.anyCallIsPlaying;
            }
        }

        private void Awake()
        {
            // The reminder interval includes the caller caption delay. For example, 5 s between
            // reminders and a 1 s caption delay give 6 s of waiting before a reminder line plays.
            this.timeToReminder = Singleton<Config>.instance.devConfig.incidents.timeBetweenReminders + Singleton<Config>.instance.devConfig.incidents.delayForCallerCaptionSec;
            this.callTimeoutPenalty = Singleton<Config>.instance.devConfig.incidents.callTimeoutPenalty;
            ButtonAssignment.Assign(this.endCallBtn, new UnityEngine.Events.UnityAction(this.EndConversation), ClickType.NORMAL, null);
            this.incidentInfo = base.GetComponent<IncidentInfo>();
            // Both mixer channels feed the voice volume, so the handler is subscribed to either
            // change and applied once right away; OnDestroy removes these handlers.
            AudioMixer.MainVolumeChanged += this.AudioVolumeChanged;
            AudioMixer.DialogsVolumeChanged += this.AudioVolumeChanged;
            this.AudioVolumeChanged();
        }

        /// <summary>
        /// Shows the report panel for the finished call's incident. It prefers the caller scene
        /// that is already on the map and falls back to the info of the caller scene not yet
        /// spawned. When there is no incident, or the incident has no scenes of either kind, it
        /// only logs a warning.
        /// </summary>
        private void OpenReportForm()
        {
            if (this.callIncident != null)
            {
                // When scenes exist but none is flagged as the caller scene, neither branch sets a
                // scene, yet the location panel is still shown and the method returns.
                if (this.callIncident.scenes.Count > 0 || this.callIncident.scenesToSpawn.Count > 0)
                {
                    Scene scene = this.callIncident.scenes.FirstOrDefault((Scene s) => s.IncidentScene.isCallerScene);
                    IncidentScene callerSceneToSpawn = this.callIncident.scenesToSpawn.FirstOrDefault((IncidentScene s) => s.isCallerScene);
                    if (scene != null)
                    {
                        this.incidentInfo.SetScene(scene);
                    }
                    else if (callerSceneToSpawn != null)
                    {
                        this.incidentInfo.ShowUnspawnedCallInfo(callerSceneToSpawn);
                    }
                    this.incidentInfo.callLocationPanel.ShowLocationPanel();
                    return;
                }
            }
            if (this.currentConversationScene != null)
            {
                IncidentType type = this.currentConversationScene.IncidentInstance.Type;
                Debug.LogWarningFormat("There is no callerScene at {0} active, report form will not be open", new object[]
                {
                    type.id
                });
                return;
            }
            Debug.LogWarning("OpenReportForm currentConversationScene is null shoud be??");
        }

        /// <summary>
        /// Unsubscribes from the mixer and drops every subscriber of the two instance events; the
        /// static events are left as they are.
        /// </summary>
        private void OnDestroy()
        {
            AudioMixer.MainVolumeChanged -= this.AudioVolumeChanged;
            AudioMixer.DialogsVolumeChanged -= this.AudioVolumeChanged;
            this.setLocation = null;
            this.onHangUpNoWay = null;
        }

        public void AudioVolumeChanged()
        {
            // The voice volume is the product of both channels, e.g. main 0.8 and dialogs 0.5 give
            // 0.4. Update uses the same product as the ceiling for background fades.
            this.dialogueAudioSource.volume = AudioMixer.Main * AudioMixer.Dialogs;
        }

        /// <summary>
        /// Entry point for answering the ringing call. The work runs as a coroutine because
        /// spawning the call's incident takes several frames.
        /// </summary>
        public void StartConversation()
        {
            base.StartCoroutine(this.StartConversationCoroutine());
        }

        public IEnumerator StartConversationCoroutine()
        {
            // NewCallAnswered resets the reminder counters and registers the call as unmapped, so
            // it has to run before any line prints.
            this.NewCallAnswered(this.currentConv);
            TimeController.SetTimeSpeed1();
            if (CallWindow.CallPickedUp != null)
            {
                CallWindow.CallPickedUp();
            }
            // Set after the CallPickedUp handlers have run, so those handlers still see the call
            // as not picked up.
            this.callPickedUp = true;
            this.incidentInfo.DisableOnSiteButton();
            this.incidentInfo.DisableInfoButton();
            this.incidentInfo.callLocationPanel.ShowLocationPanel();
            this.incidentInfo.scene = null;
            this.dialogueText.text = string.Empty;
            // rolling has to be true before printing starts: the typing coroutines quit, and
            // Update ignores the call, while it is false.
            this.currentConv.rolling = true;
            // Waits for the incident spawn so callIncident is set before the location data and
            // caller-scene lookups below use it.
            yield return this.SpawnIncidentOfCall();
            this.currentConv.SetCallIncidentLatLong();
            // Start was set by StartCall(string) from firstConversationId.
            this.currentConvEle = this.currentConv.Start;
            this.incidentInfo.callLocationPanel.SetConversationLocation(this.currentConv);
            GameManager.instance.displayedConversation = this.currentConv;
            // Keyed by conversation id, so a call replayed in the same duty is recorded once.
            if (!GameManager.instance.conversationsPlayedThisDuty.ContainsKey(this.currentConv.id))
            {
                GameManager.instance.conversationsPlayedThisDuty.Add(this.currentConv.id, this.currentConv);
            }
            GameStateManager.instance.GaV4.LogEvent("DIALOGUE_" + this.currentConv.id, "STARTED", "STARTED WITH " + this.currentConvEle.id, 0L);
            // Starts the call's base ambience, named after the conversation id with the suffix _0,
            // at full volume. Later elements that carry a bgsound cross-fade away from it.
            this.SetBackgroundSound(this.currentConv.id + "_0", 1f);
            if (this.currentConvEle.speakerType == ConversationElement.SpeakerType.OPERATOR)
            {
                this.PrintOperator(this.currentConvEle);
            }
            else
            {
                this.PrintCaller(this.currentConvEle, true);
            }
            // REDIRECTED and OPERATOR first elements share one title; only a call that opens with
            // the caller gets the caller title.
            if (this.currentConvEle.speakerType == ConversationElement.SpeakerType.REDIRECTED || this.currentConvEle.speakerType == ConversationElement.SpeakerType.OPERATOR)
            {
                this.dialogTitle.text = LocalizationEditor.LEManager.Get("text.descriptions.call_DialogTitle_OPERATOR_REDIRECTED");
            }
            else
            {
                this.dialogTitle.text = LocalizationEditor.LEManager.Get("text.descriptions.call_DialogTitle_CALLLER");
            }
            yield break;
        }

        /// <summary>
        /// Ends the call, or defers the end. While a location is being set it returns, leaving the
        /// end to EndConversationWithSetLocation. A forced call with no location first gets its
        /// scene spawned and then comes back here. Otherwise it appends the end marker, logs
        /// analytics, opens the report form, stops every coroutine on this component, hands back
        /// time speed, raises CallEnded, auto-solves eligible unspawned scenes and resets the
        /// per-call state.
        /// </summary>
        public void EndConversation()
        {
            GameManager.instance.displayedConversation = null;
            if (this.currentConv == null)
            {
                return;
            }
            // rolling is cleared before the early returns, so typing coroutines stop at their next
            // check even when the end is deferred.
            this.currentConv.rolling = false;
            if (this.currentConv.settingLocation)
            {
                return;
            }
            if (this.currentConv.forceStart && !this.currentConv.isLocationSet)
            {
                base.StartCoroutine(this.EndConversationWithSetLocation());
                return;
            }
            // Caller lines end in a closing color tag, so both endings count as already being on a
            // fresh line.
            if (!this.dialogueText.text.EndsWith("\n</color>") && !this.dialogueText.text.EndsWith("\n"))
            {
                TextMeshProUGUI textMeshProUGUI = this.dialogueText;
                textMeshProUGUI.text += "\n";
            }
            TextMeshProUGUI textMeshProUGUI2 = this.dialogueText;
            textMeshProUGUI2.text += LocalizationEditor.LEManager.Get("text.descriptions.CONVERSATION ENDED");
            // lastConversation keeps the call available to the ignore button and to
            // SolveIncidentIfNeed after currentConv is cleared below.
            this.lastConversation = this.currentConv;
            this.incidentInfo.ShowIgnoreButton(this.currentConv.incidentScene.ignorable);
            // A null current element is logged as a pick-up timeout rather than with an element
            // id.
            if (this.currentConvEle == null)
            {
                GameStateManager.instance.GaV4.LogEvent("DIALOGUE_" + this.currentConv.id, "ENDED", "PICKUP TIMEOUT", 0L);
            }
            else
            {
                GameStateManager.instance.GaV4.LogEvent("DIALOGUE_" + this.currentConv.id, "ENDED", "ENDED WITH " + this.currentConvEle.id, 0L);
            }
            this.currentConv = null;
            // The report form opens only when there is a current element.
            if (this.currentConvEle != null)
            {
                this.OpenReportForm();
            }
            this.callIncident = null;
            // Stops the typing coroutine and the pick-up deadline, along with any other coroutine
            // started on this component.
            base.StopAllCoroutines();
            this.waitingForAnswer = false;
            this.endCallBtn.gameObject.SetActive(false);
            this.ClearDialogueOptions();
            this.currentConversationScene = null;
            this.callActive = false;
            // Hands time speed back through TimeController after StartCall's SetCallSpeed and the
            // pick-up's SetTimeSpeed1.
            TimeController.SetPreCallSpeed();
            if (CallWindow.CallEnded != null)
            {
                CallWindow.CallEnded();
            }
            // Runs after CallEnded and uses the incident saved on lastConversation, since
            // callIncident was cleared above.
            this.SolveIncidentIfNeed(this.lastConversation.callIncident);
            this.BcgAudioSource.Stop();
            this.BcgAudioSource2.Stop();
            this.callProgress = string.Empty;
            this.callPickedUp = false;
            this.anyCallIsPlaying = false;
            Debug.Log("CALL ENDED");
            this.setLocation = null;
        }

        /// <summary>
        /// Solves every unspawned scene marked SolveIfNotSpawned and applies its opinion effect.
        /// The whole incident is auto-solved only when it had scenes to spawn, none of them were
        /// spawned, and every one was solved this way. Example: two unspawned scenes, both marked,
        /// and no spawned scenes lead to AutoSolve; one unmarked scene, or any spawned scene,
        /// leaves the incident open. A null incident, or one with no unspawned scenes, is left
        /// untouched.
        /// </summary>
        private void SolveIncidentIfNeed(Incident incident)
        {
            if (incident == null)
            {
                return;
            }
            bool allSpawnedScenesAreSolved = incident.scenesToSpawn.Count > 0 && incident.scenes.Count == 0;
            foreach (IncidentScene incidentScene in incident.scenesToSpawn)
            {
                if (incidentScene.SolveIfNotSpawned)
                {
                    incidentScene.Solve(false);
                    incident.SetOpinionEffectForNotSpawnedScene(incidentScene);
                }
                else
                {
                    allSpawnedScenesAreSolved = false;
                }
            }
            if (allSpawnedScenesAreSolved)
            {
                incident.AutoSolve(ForceFinishType.SOLVE_ALL);
            }
        }

        /// <summary>
        /// Spawns the incident that the conversation's scene belongs to. The result is stored in
        /// callIncident even when the spawn returns null, which is logged along with the duty-end
        /// flag and the conversation id. The incident list is refreshed either way.
        /// </summary>
        private IEnumerator SpawnIncidentOfCall()
        {
            CoroutineResponse<Incident> resultIncident = new CoroutineResponse<Incident>();
            yield return GameManager.instance.IncidentSpawner.SpawnIncident(this.currentConv.incidentScene.incident, resultIncident, null, null);
            if (resultIncident.responseObject == null)
            {
                Debug.LogError("Call incident couldn't be spawn !!");
                Debug.LogError("GameManager.instance.EndDutyFromCode =" + GameManager.instance.EndDutyFromCode);
                if (this.currentConv != null)
                {
                    Debug.LogError("this.currentConv.id=" + this.currentConv.id);
                }
            }
            this.callIncident = resultIncident.responseObject;
            GameManager.instance.UpdateIncidentList(true);
            yield break;
        }

        /// <summary>
        /// Pauses the game while a yes/no popup asks whether to ignore the call. Both answers
        /// unpause the game, and only yes goes on to IgnoreCallIncident.
        /// </summary>
        public void IgnoreCallIncidentPopUp(Conversation conversation)
        {
            TimeController.PauseGame();
            global::UnityEngine.Canvas gameUICanvas = GameManager.instance.InGameUI.gameUICanvas;
            string message = LocalizationEditor.LEManager.Get("text.descriptions.Call Incident Ignore");
            UnityEngine.Events.UnityAction onAccept = delegate ()
            {
                TimeController.UnPauseGame();
                this.IgnoreCallIncident(conversation);
            };
            UnityEngine.Events.UnityAction onDecline = new UnityEngine.Events.UnityAction(TimeController.UnPauseGame);
            PopUpWindow.CreatePopUpWindow(gameUICanvas, message, onAccept, onDecline, null, "Yes", "No", string.Empty, false);
        }

        /// <summary>
        /// Takes the call out of play. It drops the call from unmapped calls, books its ignore
        /// opinion both as reputation and on the incident, marks the scene ignored, and records the
        /// incident as removed from the map. It also fails and destroys the spawned call incident,
        /// hides the ignore UI and clears anyCallIsPlaying so queued calls can start.
        /// </summary>
        public void IgnoreCallIncident(Conversation conversation)
        {
            Debug.LogFormat("ignored call '{0}'", new object[]
            {
                conversation.id
            });
            if (GameManager.instance.unmappedCalls.Contains(conversation))
            {
                GameManager.instance.unmappedCalls.Remove(conversation);
            }
            // finalOpinionEffect takes opinionOnIgnore here, so a caller that wants a different
            // penalty sets opinionOnIgnore first, as CallPickUpDeadline does.
            conversation.incidentScene.finalOpinionEffect = conversation.incidentScene.opinionOnIgnore;
            LevelDataHelper.AddReputation(conversation.incidentScene.finalOpinionEffect, ReputationInfo.Reason.ignoreCall, LocalizationEditor.LEManager.Get("text.descriptions.IgnorCall"));
            conversation.incidentScene.incident.opinionEffect = conversation.incidentScene.finalOpinionEffect;
            conversation.incidentScene.Ignore(false);
            GameManager.instance.levelData.activeStatistics.incidentsRemovedFromMap.Add(conversation.incidentScene.incident);
            // The list removal runs in every case; the fail and destroy below run only for a
            // spawned call incident.
            GameManager.instance.incidentList.Remove(conversation.callIncident);
            if (conversation.callIncident != null)
            {
                conversation.callIncident.AutoFail();
                UnityEngine.Object.Destroy(conversation.callIncident.gameObject);
            }
            GameManager.instance.UpdateIncidentList(true);
            this.incidentInfo.HideIgnoreButton();
            if (this.lastConversation == conversation)
            {
                this.lastConversation = null;
            }
            this.incidentInfo.ScrollOut();
            this.anyCallIsPlaying = false;
        }

        /// <summary>
        /// Runs only while a conversation is rolling. While options are shown it accumulates
        /// reminder time, fires an onarrive element when the conversation allows it, and either
        /// plays the next reminder line or ends the call. It also fades the current background
        /// source up and the other one down, each at 2 volume units per second.
        /// </summary>
        private void Update()
        {
            if (this.currentConv != null && this.currentConv.rolling)
            {
                if (this.waitingForAnswer)
                {
                    float deltaTime = Time.deltaTime;
                    // Non-positive deltas are skipped, so a paused frame adds no waiting time.
                    if (deltaTime > 0f)
                    {
                        this.timeWaited += deltaTime;
                    }
                    // Checked every frame while waiting, so the onarrive element is chosen as soon
                    // as canTriggerOnArrive is true and the element exists. Outside test mode,
                    // choosing it clears waitingForAnswer.
                    if (this.currentConv.canTriggerOnArrive)
                    {
                        ConversationElement elementByID = this.currentConv.GetElementByID("onarrive", false);
                        if (elementByID != null)
                        {
                            this.ChooseDialogueOption(elementByID);
                        }
                    }
                    // Reminder ids run reminder, reminder2, reminder3 and so on. When the next id
                    // has no element, the caller hangs up: callTimeoutPenalty is added to the
                    // incident's opinion effect and the call ends. Example: a call that defines
                    // reminder and reminder2 ends on its third timeout.
                    if (this.timeWaited > this.timeToReminder)
                    {
                        string reminderId = this.GetReminderId(this.reminderID);
                        this.reminderID++;
                        ConversationElement elementByID2 = this.currentConv.GetElementByID(reminderId, false);
                        if (elementByID2 != null)
                        {
                            // Printed without registering, so the current element and the offered
                            // options stay as they are.
                            this.PrintCaller(elementByID2, false);
                        }
                        else
                        {
                            this.currentConv.incidentScene.incident.opinionEffect += this.callTimeoutPenalty;
                            Debug.Log("call timeout");
                            this.EndConversation();
                        }
                        // Reset after either branch, so each reminder waits a full interval after
                        // the previous one.
                        this.timeWaited = 0f;
                    }
                }
                // Example: a source at 0 reaches a ceiling of 1 after half a second; the clamp
                // keeps it under the mixer product.
                if (this.CurrentBcgAudioSource != null)
                {
                    AudioSource currentBcgAudioSource = this.CurrentBcgAudioSource;
                    currentBcgAudioSource.volume += Time.deltaTime * 2f;
                    this.CurrentBcgAudioSource.volume = Mathf.Clamp(this.CurrentBcgAudioSource.volume, 0f, AudioMixer.Main * AudioMixer.Dialogs);
                }
                // The source that is not current fades out at the same rate. Unity keeps
                // AudioSource volume within 0 to 1, so it bottoms out at silence.
                if (this.BcgAudioSource2 == this.CurrentBcgAudioSource)
                {
                    this.BcgAudioSource.volume -= Time.deltaTime * 2f;
                    return;
                }
                this.BcgAudioSource2.volume -= Time.deltaTime * 2f;
            }
        }

        /// <summary>
        /// Maps the counter to an element id: 0 or 1 give reminder, and 2 gives reminder2.
        /// </summary>
        private string GetReminderId(int id)
        {
            if (id <= 1)
            {
                return "reminder";
            }
            return string.Format("reminder{0}", id);
        }

        /// <summary>
        /// Used for forced calls that end with no location. It spawns the caller scene with camera
        /// centring, waits one more frame, then ends the call. settingLocation blocks re-entry and
        /// makes EndConversation return early; it is cleared before the final EndConversation, so
        /// that call proceeds now that isLocationSet is true.
        /// </summary>
        public IEnumerator EndConversationWithSetLocation()
        {
            if (this.currentConv == null)
            {
                yield break;
            }
            if (this.currentConv.settingLocation)
            {
                yield break;
            }
            this.currentConv.settingLocation = true;
            Debug.Log("Ending conversation with set location");
            yield return this.SetLocation(this.currentConv, true, null, CallWindow.SetLocationType.UNKNOWN, null);
            yield return null;
            this.currentConv.settingLocation = false;
            this.EndConversation();
            yield break;
        }

        /// <summary>
        /// Raised at the end of every SetLocation run, including when the location was already set.
        /// Exceptions from handlers are logged and not rethrown. OnDestroy, EndConversation and
        /// RemoveSetLocationEvent drop all handlers.
        /// </summary>
        public event Action setLocation;

        /// <summary>
        /// Raised once by PrintFinish when an element's end action hangs up with id noway, then
        /// cleared.
        /// </summary>
        public event Action onHangUpNoWay;

        /// <summary>
        /// Places the caller on the map the first time it runs for a conversation. It removes the
        /// call from unmapped calls, zeroes its location timer, spawns its scene into the given
        /// incident or else callIncident, and marks the location set. When callInc is given, it
        /// receives the scene's incident. CALL and BTS_SEARCH each add their own AddAarFormat entry
        /// to the scene; UNKNOWN adds none.
        /// </summary>
        public IEnumerator SetLocation(Conversation conversation, bool centerCamera, Incident incident = null, CallWindow.SetLocationType setLocationType = CallWindow.SetLocationType.UNKNOWN, CoroutineResponse<Incident> callInc = null)
        {
            if (!conversation.isLocationSet)
            {
                GameManager.instance.unmappedCalls.Remove(conversation);
                conversation.timeLeftToSetLocation = 0f;
                CoroutineResponse<Scene> result = new CoroutineResponse<Scene>();
                yield return GameManager.instance.IncidentSpawner.SpawnScene(conversation.incidentScene, result, (!(incident == null)) ? incident : this.callIncident, null, null, true, false);
                // Polls each frame until the spawner has filled the response, since every step
                // below needs the scene.
                while (result.responseObject == null)
                {
                    yield return null;
                }
                this.currentConversationScene = result.responseObject;
                if (callInc != null)
                {
                    callInc.responseObject = result.responseObject.incident;
                }
                if (setLocationType == CallWindow.SetLocationType.CALL)
                {
                    this.currentConversationScene.IncidentScene.AddAarFormat("aar_set_caller_location_dialogue", new object[0]);
                }
                if (setLocationType == CallWindow.SetLocationType.BTS_SEARCH)
                {
                    this.currentConversationScene.IncidentScene.AddAarFormat("aar_set_caller_location_bts", new object[0]);
                }
                conversation.isLocationSet = true;
                // Test runs neither move the camera nor select the scene here.
                if (centerCamera && !this.test)
                {
                    GameManager.instance.IncidentSpawner.CenterCameraOnIncidentScene(result.responseObject);
                    result.responseObject.OnClick();
                }
                conversation.InvokeOnSetLocation();
                // When the info panel already shows this scene, the call location panel is rebound
                // to the new map scene and the scene is selected, again if centring already did
                // so.
                if (this.incidentInfo.incidentScene == result.responseObject.IncidentScene)
                {
                    this.incidentInfo.callLocationPanel.SetIncident(this.currentConversationScene);
                    result.responseObject.OnClick();
                }
                result = null;
            }
            try
            {
                if (this.setLocation != null)
                {
                    this.setLocation();
                }
            }
            catch (Exception)
            {
                Debug.LogError("try catch CallWindow SetLocation");
            }
            yield break;
        }

        /// <summary>
        /// Re-flags the call incident's unspawned scenes so only the one with the given id is the
        /// caller scene, then points the conversation at it. A missing incident or an unknown id is
        /// logged and changes nothing. For conversation ids containing c_911 the first scene is
        /// also flagged. Since Find returns the first flagged scene, scenes [A, B] with B requested
        /// leave A as the conversation's scene.
        /// </summary>
        public void SetCallerScene(string id)
        {
            if (this.callIncident == null)
            {
                Debug.LogError("Can't change caller scene of empty incident");
                if (this.currentConv != null)
                {
                    Debug.LogErrorFormat("Current conversation was: {0}", new object[]
                    {
                        this.currentConv.id
                    });
                }
                return;
            }
            if (this.callIncident.scenesToSpawn.Count((IncidentScene s) => s.id.Equals(id)) == 0)
            {
                Debug.LogErrorFormat("Current call, don't contain scene with id: {0}", new object[]
                {
                    id
                });
                return;
            }
            foreach (IncidentScene incidentScene in this.callIncident.scenesToSpawn)
            {
                incidentScene.isCallerScene = incidentScene.id.Equals(id);
            }
            if (this.currentConv.id.Contains("c_911"))
            {
                if (this.callIncident.scenesToSpawn.Count > 0)
                {
                    this.callIncident.scenesToSpawn[0].isCallerScene = true;
                }
                else
                {
                    Debug.LogError("currentConv.id=" + this.currentConv.id + "false callIncident.scenesToSpawn.Count > 0");
                }
            }
            this.currentConv.incidentScene = this.callIncident.scenesToSpawn.Find((IncidentScene scene) => scene.isCallerScene);
        }

        /// <summary>
        /// Binds the call location panel directly to the given scene and selects it, without going
        /// through SetLocation.
        /// </summary>
        public void SpecialCaseSetCallLocationPanel(Scene scene)
        {
            Debug.Log("SpecialCaseSetCallLocationPanel");
            this.incidentInfo.callLocationPanel.SetIncident(scene);
            scene.OnClick();
        }

        /// <summary>
        /// Resets the per-call UI and timing for a call that was just answered, and registers it as
        /// unmapped until SetLocation removes it. The end-call button is usable only for ignorable
        /// scenes, and reminderID 1 makes the first reminder the plain reminder element.
        /// </summary>
        public void NewCallAnswered(Conversation call)
        {
            this.lastConversation = null;
            this.incidentInfo.HideIgnoreButton();
            GameManager.instance.unmappedCalls.Add(call);
            this.incidentInfo.callLocationPanel.ShowLocationPanel();
            this.endCallBtn.gameObject.SetActive(true);
            this.endCallBtn.interactable = call.incidentScene.ignorable;
            call.callWindow = this;
            this.timeWaited = 0f;
            this.reminderID = 1;
        }

        public bool IsRollingConversation
        {
            get
            {
                return this.currentConv != null && this.currentConv.rolling;
            }
        }

        /// <summary>
        /// Returns the text (not rolling) instead of an id when nothing is rolling.
        /// </summary>
        public string RollingConversationId
        {
            get
            {
                if (this.currentConv == null || !this.currentConv.rolling)
                {
                    return "(not rolling)";
                }
                return this.currentConv.id;
            }
        }

        /// <summary>
        /// Queues a call and starts it at its scheduled moment. While it waits, the id is taken out
        /// of the call generator and parked in tempRemovedIds. It first waits for the player to
        /// finish an answered call. Then it loops: wait until no call is playing, give up if the
        /// game has left DUTY mode, and start once lastCallStart + preferredTime has passed.
        /// </summary>
        public IEnumerator TryStartCall(string callID, bool forceReload = false, NiceDictionary<string, string> planedAnswered = null, string firstConversationId = "1", Action onCallStarted = null)
        {
            Debug.LogFormat("trying call '{0}'", new object[]
            {
                callID
            });
            LevelDataHelper.GetLevelData().GetCallGenerator().RemoveCallId(callID);
            LevelDataHelper.GetLevelData().GetCallGenerator().tempRemovedIds.SafeAdd(callID);
            yield return new WaitUntil(() => !this.IsCurrentCallPickedUp);
            for (; ; )
            {
                yield return new WaitUntil(() => !this.AnyCallIsPlaying);
                if (GameManager.instance.GameMode != GameMode.DUTY)
                {
                    Debug.LogWarningFormat("Skipping waiting call {0}", new object[]
                    {
                        callID
                    });
                    yield break;
                }
                // Example: lastCallStart 120, preferredTime 80 and 150 s into the duty give a 50 s
                // wait plus up to 0.5 s of jitter. It then checks again, since another call may
                // have taken the slot in the meantime.
                float timeToWait = this.lastCallStart + this.preferredTime - TimeController.TimeSinceDutyStart;
                if (timeToWait <= 0f)
                {
                    if (onCallStarted != null)
                    {
                        // onCallStarted fires before StartCall, so it runs even if the load fails
                        // or a CallStarting handler cancels the call.
                        onCallStarted();
                    }
                    yield return this.StartCall(callID, forceReload, false, true, planedAnswered, firstConversationId);
                    yield break;
                }
                yield return Utils.WaitByGameplayTime(timeToWait + UnityEngine.Random.value * 0.5f);
            }
        }

        /// <summary>
        /// Loads a call by id and rings it. It waits for the single-call flag and claims it,
        /// removes the id from the generator's lists, and counts the invocation. It then updates
        /// the schedule, and for planned calls lowers callsToRun, never below 0. A failed load
        /// releases the flag; a successful one sets the entry element and hands the conversation to
        /// StartCall(Conversation).
        /// </summary>
        public IEnumerator StartCall(string callID, bool forceReload = false, bool test = false, bool planned = true, NiceDictionary<string, string> planedAnswered = null, string firstConversationId = "1")
        {
            while (this.anyCallIsPlaying)
            {
                yield return null;
            }
            this.anyCallIsPlaying = true;
            ManagementController.instance.ChangeViewOnlny(false);
            this.planedAnswered = planedAnswered;
            Debug.LogFormat("starting call {0}", new object[]
            {
                callID
            });
            LevelDataHelper.GetLevelData().GetCallGenerator().RemoveCallId(callID);
            LevelDataHelper.GetLevelData().GetCallGenerator().tempRemovedIds.SafeRemove(callID);
            // Each start increments the stored invocation count for this id, creating an entry at
            // 1 on first use, and saves the player config right away.
            InvokedCallCount invokedCallCount = Singleton<Config>.instance.playerConfig.invokedCallsCount.FirstOrDefault((InvokedCallCount call) => call.callId.Equals(callID));
            if (invokedCallCount != null)
            {
                invokedCallCount.invokedCount += 1U;
            }
            else
            {
                Singleton<Config>.instance.playerConfig.invokedCallsCount.Add(new InvokedCallCount(callID, 1U));
            }
            Singleton<Config>.instance.SavePlayerConfig();
            // Scheduling is updated for every start, planned or not; only planned calls reduce the
            // remaining count.
            this.UpdateCallSchedulingData();
            if (planned)
            {
                this.callsToRun = Math.Max(0, this.callsToRun - 1);
            }
            GameManager.instance.InGameUI.SetCallIconSprite(callID);
            this.test = test;
            CoroutineResponse<IncidentInstance> iCO = new CoroutineResponse<IncidentInstance>();
            yield return GameManager.instance.ScenarioConversations.LoadConversationByID(callID, iCO, null, forceReload, null);
            if (iCO.responseObject == null || iCO.responseObject.Failed || iCO.responseObject.conversation == null)
            {
                Debug.LogWarningFormat("Failed to load call: '{0}'", new object[]
                {
                    callID
                });
                this.anyCallIsPlaying = false;
            }
            else
            {
                // The element keyed by firstConversationId, 1 by default, becomes the entry point
                // that StartConversationCoroutine prints first.
                iCO.responseObject.conversation.Start = iCO.responseObject.conversation.conversationElements[firstConversationId];
                this.StartCall(iCO.responseObject.conversation);
            }
            yield break;
        }

        /// <summary>
        /// Spreads the remaining duty time, measured from the last call start, over the calls still
        /// to come plus one, then stamps the current time as the new last start. Example with a 600
        /// s duty set up for 4 calls: a planned call at 130 s gives (600 − 0) / 5 = 120 and stamps
        /// 130. The next call waits until 250 s, where (600 − 130) / 4 = 117.5.
        /// </summary>
        private void UpdateCallSchedulingData()
        {
            this.preferredTime = (TimeController.DutyTime - this.lastCallStart) / (float)(this.callsToRun + 1);
            this.lastCallStart = TimeController.TimeSinceDutyStart;
        }

        /// <summary>
        /// Rings a loaded conversation unless a CallStarting handler vetoes it. It then makes the
        /// conversation current, shows the new-call button, switches to call speed and spawns the
        /// conversation's dialog timers. Outside test mode, a pick-up deadline starts.
        /// </summary>
        private void StartCall(Conversation c)
        {
            this.args.canStart = true;
            if (CallWindow.CallStarting != null)
            {
                CallWindow.CallStarting(c.id, this.args);
            }
            if (!this.args.canStart)
            {
                Debug.LogFormat("Call {0} not started", new object[]
                {
                    c.id
                });
                return;
            }
            this.SetConversation(c);
            GameManager.instance.InGameUI.newIncidentsButtonsPanel.ShowNewConversationButton(0f);
            TimeController.SetCallSpeed();
            this.callActive = true;
            // The counter is pre-incremented, so the timers are numbered 1, 2, 3 in list order.
            int dialogTimerCounter = 0;
            if (c.DialogTimers != null)
            {
                foreach (DialogTimer dialogTimer in c.DialogTimers)
                {
                    dialogTimer.Spawn(base.transform, c, c.id, ++dialogTimerCounter);
                }
            }
            if (!this.test)
            {
                base.StartCoroutine(this.CallPickUpDeadline(c));
            }
            if (CallWindow.CallStarted != null)
            {
                CallWindow.CallStarted();
            }
        }

        /// <summary>
        /// Counts ring time after a half-second wait, adding deltaTime scaled by
        /// TimeController.TimeSpeed, and feeds the fraction to the alert progress bar. Example:
        /// timeToExpired 20 at speed 2 runs out after about 10 s of frames. When time is up and the
        /// call is still current, a forced call not picked up raises OnCallForced. An unanswered
        /// call is ended, given the timeout penalty as its ignore opinion, and ignored. A rolling
        /// call is left alone.
        /// </summary>
        public IEnumerator CallPickUpDeadline(Conversation conversation)
        {
            float callTimeout = conversation.timeToExpired;
            float timeSinceStartCall = 0f;
            yield return new WaitForSeconds(0.5f);
            while (timeSinceStartCall < callTimeout)
            {
                GameManager.instance.InGameUI.newIncidentsButtonsPanel.SetCallAlertProgressBar(timeSinceStartCall / callTimeout);
                yield return null;
                timeSinceStartCall += Time.deltaTime * TimeController.TimeSpeed;
            }
            if (this.currentConv == conversation)
            {
                if (this.currentConv.forceStart && !this.callPickedUp)
                {
                    if (CallWindow.OnCallForced != null)
                    {
                        CallWindow.OnCallForced();
                    }
                }
                else if (!this.currentConv.rolling)
                {
                    this.EndConversation();
                    if (this.lastConversation != null && this.lastConversation.incidentScene != null)
                    {
                        // Must come before IgnoreCallIncident, which copies opinionOnIgnore into
                        // the scene's final opinion. EndConversation has just made
                        // lastConversation this same call.
                        this.lastConversation.incidentScene.opinionOnIgnore = this.callTimeoutPenalty;
                    }
                    this.IgnoreCallIncident(conversation);
                    GameManager.instance.InGameUI.newIncidentsButtonsPanel.HideNewConversationButton();
                    if (CallWindow.OnCallPickUpDeadline != null)
                    {
                        CallWindow.OnCallPickUpDeadline();
                    }
                }
            }
            else
            {
                // Another conversation replaced this one while it rang, so this expiry is dropped.
                Debug.LogWarning("Current conversation is different from conversation, that started coroutine, stopped pickup deadline");
            }
            yield break;
        }

        public void ClearUnmappedCalls()
        {
            GameManager.instance.unmappedCalls.Clear();
        }

        /// <summary>
        /// Also gives the conversation's incident a back reference to this window.
        /// </summary>
        public void SetConversation(Conversation conv)
        {
            this.currentConv = conv;
            conv.incidentScene.incident.callWindow = this;
        }

        /// <summary>
        /// Operator lines become the current element and remember the previous one for back
        /// navigation. They are marked clicked, so they are not offered or drawn again. Their audio
        /// plays with no delay unless the player muted the operator, and test mode skips typing and
        /// finishes the line at once.
        /// </summary>
        private void PrintOperator(ConversationElement ce)
        {
            ce.cameHereFrom = this.currentConvEle;
            this.currentConvEle = ce;
            ce.wasClicked = true;
            if (!Singleton<Config>.instance.playerConfig.options.audio.muteOperator)
            {
                this.SetDialogueAudio(ce, 0f);
            }
            if (!this.test)
            {
                this.PrintText(this.currentConvEle.getConvText(), this.currentConvEle.speakerType, this.dialogueAudioSource.clip, true);
                return;
            }
            this.PrintFinish(true, this.currentConvEle.speakerType);
        }

        /// <summary>
        /// Caller lines start their voice after the caption delay, and the plain typing path waits
        /// the same delay before it types. With register false, as used for reminders, the current
        /// element is unchanged and PrintFinish does not advance the conversation.
        /// </summary>
        private void PrintCaller(ConversationElement ce, bool register = true)
        {
            float delay = Singleton<Config>.instance.devConfig.incidents.delayForCallerCaptionSec;
            if (register)
            {
                ce.cameHereFrom = this.currentConvEle;
                this.currentConvEle = ce;
            }
            this.SetDialogueAudio(ce, delay);
            if (!this.test)
            {
                this.PrintText(ce.getConvText(), this.currentConvEle.speakerType, this.dialogueAudioSource.clip, register);
                return;
            }
            this.PrintFinish(register, this.currentConvEle.speakerType);
        }

        /// <summary>
        /// Follows the same steps as PrintCaller; both typing coroutines append redirected text in
        /// one go instead of typing it.
        /// </summary>
        private void PrintRedirected(ConversationElement ce, bool register = true)
        {
            float delay = Singleton<Config>.instance.devConfig.incidents.delayForCallerCaptionSec;
            if (register)
            {
                ce.cameHereFrom = this.currentConvEle;
                this.currentConvEle = ce;
            }
            this.SetDialogueAudio(ce, delay);
            if (!this.test)
            {
                this.PrintText(ce.getConvText(), this.currentConvEle.speakerType, this.dialogueAudioSource.clip, register);
                return;
            }
            this.PrintFinish(register, this.currentConvEle.speakerType);
        }

        /// <summary>
        /// Turns a conversation line into typed output. It fills in [[ADDRESS]] and
        /// [[COAST_DISTANCE]], adds a leading dash and a trailing newline, and cuts any remaining
        /// [[seconds]] timestamps into timed parts. A clean parse types the parts in step with
        /// their stamps; otherwise the whole text is typed over the voice clip's length. A line
        /// still being typed is stopped first and marked with an ellipsis in the stored
        /// conversation text.
        /// </summary>
        private void PrintText(string text, ConversationElement.SpeakerType speakerType, AudioClip aClip, bool register = true)
        {
            if (text.Contains("[[ADDRESS]]", StringComparison.OrdinalIgnoreCase))
            {
                // Without a stored address, the placeholder becomes four dots.
                string address = "....";
                if (!string.IsNullOrEmpty(this.currentConv.incidentScene.Location.address))
                {
                    address = this.currentConv.incidentScene.Location.address;
                }
                text = Regex.Replace(text, "\\[\\[ADDRESS\\]\\]", address, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            }
            if (text.Contains("[[COAST_DISTANCE]]", StringComparison.OrdinalIgnoreCase))
            {
                // Distances of 1000 m or more are shown in whole kilometres by integer division,
                // e.g. 2750 gives 2. Shorter ones are shown in metres, e.g. 650. A missing
                // distance is shown as 100 metres.
                int? coastDistance = this.currentConv.incidentScene.Location.CoastDistanceMeters();
                string coastDistanceStr;
                if (coastDistance != null)
                {
                    coastDistanceStr = coastDistance.Value.ToString();
                    if (coastDistance.Value >= 1000)
                    {
                        coastDistanceStr = LocalizationEditor.LEManager.GetFormat("text.descriptions.distanceKm", new object[]
                        {
                            (coastDistance.Value / 1000).ToString()
                        });
                    }
                    else
                    {
                        coastDistanceStr = LocalizationEditor.LEManager.GetFormat("text.descriptions.distanceMeters", new object[]
                        {
                            coastDistance.Value.ToString()
                        });
                    }
                }
                else
                {
                    coastDistanceStr = LocalizationEditor.LEManager.GetFormat("text.descriptions.distanceMeters", new object[]
                    {
                        "100"
                    });
                }
                text = Regex.Replace(text, "\\[\\[COAST_DISTANCE\\]\\]", coastDistanceStr, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            }
            // The newline added here leaves text after the last timestamp, so a line that ends in
            // a timestamp still parses.
            text = "-" + text + "\n";
            if (speakerType == ConversationElement.SpeakerType.REDIRECTED)
            {
                // Redirected text gets an extra leading newline, which sets it apart from the
                // preceding dialogue.
                text = "\n" + text;
            }
            float time = 0f;
            if (aClip != null)
            {
                time = aClip.length;
            }
            if (this.typingCoroutine != null)
            {
                base.StopCoroutine(this.typingCoroutine);
                this.wholeDialogue += "...\n";
                this.currentConv.text = this.wholeDialogue;
            }
            // Example: "-Hi [[1.5]]there[[3]]\n" with a 4 s clip yields the parts "-Hi ", "there"
            // and "\n", timed at 1.5, 3 and 4. The part after the last stamp takes the clip
            // length.
            bool wasGood = false;
            List<string> splitedTextParts = new List<string>();
            List<float> timesParts = new List<float>();
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            if (text.Contains("[[") && text.Contains("]]"))
            {
                try
                {
                    string textImutable = text;
                    float lastTime = 0f;
                    int count = 0;
                    bool error = false;
                    for (; ; )
                    {
                        // After 1000 stamps the loop stops without flagging an error, so the parts
                        // gathered so far are still used.
                        if (count > 1000)
                        {
                            Debug.LogError("trying0 parse time fail count more than 1000");
                            break;
                        }
                        int timeStampStartIndex = textImutable.IndexOf("[[") + 2;
                        int timeStampEndIndex = textImutable.IndexOf("]]");
                        // With no further [[ or ]], the rest of the text becomes the final part,
                        // timed at the clip length.
                        if (timeStampStartIndex - 2 == -1 || timeStampEndIndex == -1)
                        {
                            if (!string.IsNullOrEmpty(textImutable))
                            {
                                string subText2 = textImutable;
                                splitedTextParts.Add(subText2);
                                timesParts.Add(time);
                            }
                            wasGood = true;
                            break;
                        }
                        // A ]] placed before or right at the [[ gives a non-positive length and
                        // aborts the parse.
                        int timeStampLength = timeStampEndIndex - timeStampStartIndex;
                        if (timeStampLength <= 0)
                        {
                            Debug.LogError("trying4 parse time fail t=" + textImutable);
                            error = true;
                            break;
                        }
                        string textTimeStamp = textImutable.Substring(timeStampStartIndex, timeStampLength);
                        float parseTime = 0f;
                        // Only digits and a decimal point are accepted, read with the invariant
                        // culture. So 1.5 parses, while -1 or 1,5 fail and send the line to plain
                        // typing with its brackets intact.
                        if (float.TryParse(textTimeStamp, NumberStyles.AllowDecimalPoint, invariantCulture, out parseTime))
                        {
                            string subText = textImutable.Substring(0, timeStampStartIndex - 2);
                            splitedTextParts.Add(subText);
                            timesParts.Add(parseTime);
                            lastTime = parseTime;
                        }
                        else
                        {
                            Debug.LogErrorFormat("trying2 parse time fail at value: {0}", new object[]
                            {
                                textTimeStamp
                            });
                            error = true;
                            break;
                        }
                        // Text has to follow every stamp; the trailing newline added above
                        // satisfies this for the last one.
                        if (textImutable.Length - (timeStampEndIndex + 2) <= 0)
                        {
                            Debug.LogError("trying3 parse time fail");
                            error = true;
                            break;
                        }
                        textImutable = textImutable.Substring(timeStampEndIndex + 2, textImutable.Length - (timeStampEndIndex + 2));
                        count++;
                    }
                    if (!error)
                    {
                        wasGood = true;
                    }
                }
                catch
                {
                    Debug.LogError("trying parse time fail");
                }
            }
            // Timed parts are used only when the parse succeeded; otherwise the whole line is
            // typed as one piece.
            if (!wasGood)
            {
                this.typingCoroutine = base.StartCoroutine(this.TypeOutDialogueLine(text, speakerType, time, register));
                return;
            }
            this.typingCoroutine = base.StartCoroutine(this.TypeOutDialogueLine2(splitedTextParts, timesParts, speakerType, register));
        }

        /// <summary>
        /// Raises both the typing speed factor and the voice pitch to the configured skip speed.
        /// The typing loops read the factor every frame, so the current line speeds up, and each
        /// new line resets both to 1.
        /// </summary>
        public void SkipPrintingText()
        {
            Debug.Log("SkipDialogText");
            this.multiPlayerTextPrint = Singleton<Config>.instance.devConfig.incidents.skipSpeed;
            this.dialogueAudioSource.pitch = Singleton<Config>.instance.devConfig.incidents.skipSpeed;
        }

        /// <summary>
        /// Types pre-split parts, each over the gap between its stamp and the previous one, divided
        /// by the skip factor. For example, stamps 1.5, 3 and 4 give 1.5, 1.5 and 1 seconds.
        /// Redirected lines and quick-quotes mode append all parts at once. Afterwards it pauses
        /// briefly, then waits for the voice clip and any game stop, stores the transcript and
        /// calls PrintFinish.
        /// </summary>
        private IEnumerator TypeOutDialogueLine2(List<string> listDialogueLine, List<float> times, ConversationElement.SpeakerType speakerType = ConversationElement.SpeakerType.OPERATOR, bool register = true)
        {
            this.multiPlayerTextPrint = 1f;
            this.dialogueAudioSource.pitch = 1f;
            // Mismatched or empty lists end the coroutine without PrintFinish, so the conversation
            // does not advance.
            if (listDialogueLine.Count != times.Count || listDialogueLine.Count == 0)
            {
                yield break;
            }
            string currentDialogueLineProgress = string.Empty;
            string temp = string.Empty;
            // The transcript so far is captured once, and each update rebuilds the text from it
            // plus the partly typed line.
            this.wholeDialogue = this.dialogueText.text;
            if (!this.wholeDialogue.EndsWith("\n</color>") && !this.wholeDialogue.EndsWith("\n") && !string.IsNullOrEmpty(this.wholeDialogue))
            {
                this.wholeDialogue += "\n";
            }
            this.dialogueText.text = this.wholeDialogue;
            if (speakerType == ConversationElement.SpeakerType.REDIRECTED || Singleton<Config>.instance.playerConfig.quickQuotes)
            {
                for (int j = 0; j < listDialogueLine.Count; j++)
                {
                    this.wholeDialogue += listDialogueLine[j];
                }
                this.dialogueText.text = this.wholeDialogue;
                this.currentConv.text = this.wholeDialogue;
                this.PrintFinish(register, speakerType);
                yield break;
            }
            if (listDialogueLine.Count == times.Count)
            {
                string currentDialogueLineProgress2 = string.Empty;
                if (!this.dialogueText.text.EndsWith("\n") && !this.dialogueText.text.EndsWith("\n</color>"))
                {
                    currentDialogueLineProgress2 += "\n";
                }
                for (int i = 0; i < listDialogueLine.Count; i++)
                {
                    // Typing holds while the game is stopped and quits once the call stops
                    // rolling, which EndConversation causes.
                    while (SceneLoader.instance.GameStopped)
                    {
                        yield return null;
                    }
                    if (!this.currentConv.rolling)
                    {
                        yield break;
                    }
                    float startTime = Time.time;
                    float startLerpTime = 0f;
                    if (i - 1 >= 0)
                    {
                        startLerpTime = times[i - 1];
                    }
                    int lastIndex = -1;
                    // The number of characters shown follows the elapsed fraction of the segment,
                    // e.g. halfway through a 10-character part shows 5. The text is only rewritten
                    // when that count changes.
                    while (Time.time - startTime < (times[i] - startLerpTime) / this.multiPlayerTextPrint)
                    {
                        float lerpValue = (Time.time - startTime) / ((times[i] - startLerpTime) / this.multiPlayerTextPrint);
                        int curenIndex = (int)Mathf.Lerp(0f, (float)listDialogueLine[i].Length, lerpValue);
                        if (lastIndex != curenIndex)
                        {
                            lastIndex = curenIndex;
                            currentDialogueLineProgress = currentDialogueLineProgress2 + listDialogueLine[i].Substring(0, curenIndex);
                            temp = currentDialogueLineProgress;
                            // Caller text is wrapped in the color tag on every update, so the
                            // opening tag always has its closing tag.
                            if (speakerType == ConversationElement.SpeakerType.CALLLER)
                            {
                                temp = "<color=" + this.color + ">" + currentDialogueLineProgress + "</color>";
                            }
                            this.dialogueText.text = this.wholeDialogue + temp;
                            global::UnityEngine.Canvas.ForceUpdateCanvases();
                            this.callTextScroll.verticalNormalizedPosition = 0f;
                        }
                        yield return null;
                    }
                    if (speakerType == ConversationElement.SpeakerType.CALLLER)
                    {
                        temp = "<color=" + this.color + ">" + currentDialogueLineProgress2 + listDialogueLine[i] + "</color>";
                    }
                    this.dialogueText.text = this.wholeDialogue + temp;
                    // The finished part joins the prefix, so the next part is typed after it.
                    currentDialogueLineProgress2 += listDialogueLine[i];
                    global::UnityEngine.Canvas.ForceUpdateCanvases();
                    this.callTextScroll.verticalNormalizedPosition = 0f;
                    yield return null;
                }
            }
            // The pause after the line is the last stamp divided by the transcript length, times
            // 7, over the skip factor. Example: 4 s and a 280-character transcript give 0.1 s, and
            // any result above 10 s drops to 1 s over the factor. It is recomputed each frame, so
            // a skip shortens it.
            float time = 0f;
            if (this.wholeDialogue.Length > 0)
            {
                time = times[times.Count - 1] / (float)this.wholeDialogue.Length * 7f / this.multiPlayerTextPrint;
            }
            if (time > 10f)
            {
                Debug.LogError("Wait more than 10 secund wtf? change to 1");
                time = 1f / this.multiPlayerTextPrint;
            }
            float timeStart = Time.time;
            while (Time.time - timeStart < time)
            {
                if (this.wholeDialogue.Length > 0)
                {
                    time = times[times.Count - 1] / (float)this.wholeDialogue.Length * 7f / this.multiPlayerTextPrint;
                }
                if (time > 10f)
                {
                    time = 1f / this.multiPlayerTextPrint;
                }
                yield return null;
            }
            // Quick-quotes mode does not wait for the voice clip to end.
            while (this.dialogueAudioSource.isPlaying && !Singleton<Config>.instance.playerConfig.quickQuotes)
            {
                yield return null;
            }
            while (SceneLoader.instance.GameStopped)
            {
                yield return null;
            }
            // The finished text becomes the stored transcript before PrintFinish may print the
            // next line.
            this.wholeDialogue = this.dialogueText.text;
            this.currentConv.text = this.wholeDialogue;
            this.PrintFinish(register, speakerType);
            yield break;
        }

        /// <summary>
        /// Types a line one character at a time. Each character gets timePerChar or, with a voice
        /// clip, the clip length spread over the line, divided by the skip factor; for example, 3 s
        /// over 60 characters is 0.05 s. Non-operator lines first wait the caption delay.
        /// Quick-quotes mode starts at the last character with no delay, and redirected lines
        /// appear at once. After the line it waits seven character times and for the voice to
        /// finish, then calls PrintFinish.
        /// </summary>
        private IEnumerator TypeOutDialogueLine(string dialogueLine, ConversationElement.SpeakerType speakerType = ConversationElement.SpeakerType.OPERATOR, float timeToType = 0f, bool register = true)
        {
            this.multiPlayerTextPrint = 1f;
            this.dialogueAudioSource.pitch = 1f;
            int dialogueLineIndex = 0;
            this.skipOption = false;
            float timePerCharCurrent = this.timePerChar / this.multiPlayerTextPrint;
            if (timeToType != 0f && dialogueLine.Length > 0)
            {
                timePerCharCurrent = timeToType / (float)dialogueLine.Length / this.multiPlayerTextPrint;
            }
            string currentDialogueLineProgress = string.Empty;
            this.wholeDialogue = this.dialogueText.text;
            if (!this.wholeDialogue.EndsWith("\n</color>") && !this.wholeDialogue.EndsWith("\n") && !string.IsNullOrEmpty(this.wholeDialogue))
            {
                this.wholeDialogue += "\n";
            }
            this.dialogueText.text = this.wholeDialogue;
            this.currentConv.text = this.wholeDialogue;
            float startTime = Time.time;
            // This delay matches the delayed voice start that PrintCaller and PrintRedirected
            // request.
            float delayBeforeLine = Singleton<Config>.instance.devConfig.incidents.delayForCallerCaptionSec;
            if (Singleton<Config>.instance.playerConfig.quickQuotes)
            {
                dialogueLineIndex = dialogueLine.Length - 1;
                currentDialogueLineProgress = dialogueLine.Substring(0, dialogueLineIndex);
                delayBeforeLine = 0f;
            }
            if (speakerType == ConversationElement.SpeakerType.REDIRECTED)
            {
                this.wholeDialogue += dialogueLine;
                this.dialogueText.text = this.wholeDialogue;
                this.currentConv.text = this.wholeDialogue;
                this.PrintFinish(register, speakerType);
                yield break;
            }
            if (delayBeforeLine > 0f && speakerType != ConversationElement.SpeakerType.OPERATOR && this.multiPlayerTextPrint == 1f)
            {
                yield return new WaitForSeconds(delayBeforeLine);
            }
            // The index runs up to the full length inclusive, so the last pass shows the whole
            // line.
            while (dialogueLineIndex <= dialogueLine.Length)
            {
                while (SceneLoader.instance.GameStopped)
                {
                    yield return null;
                }
                if (!this.currentConv.rolling)
                {
                    yield break;
                }
                if (this.skipOption)
                {
                    dialogueLineIndex += 4;
                    if (dialogueLineIndex >= dialogueLine.Length)
                    {
                        dialogueLineIndex = dialogueLine.Length - 1;
                        this.skipOption = false;
                    }
                }
                string text = dialogueLine;
                int startIndex = 0;
                int num = dialogueLineIndex;
                dialogueLineIndex = num + 1;
                currentDialogueLineProgress = text.Substring(startIndex, num);
                string temp = currentDialogueLineProgress;
                if (speakerType == ConversationElement.SpeakerType.CALLLER)
                {
                    temp = "<color=" + this.color + ">" + currentDialogueLineProgress + "</color>";
                }
                this.dialogueText.text = this.wholeDialogue + temp;
                // Recomputed for every character, so a skip takes effect mid-line.
                timePerCharCurrent = this.timePerChar / this.multiPlayerTextPrint;
                if (timeToType != 0f && dialogueLine.Length > 0)
                {
                    timePerCharCurrent = timeToType / (float)dialogueLine.Length / this.multiPlayerTextPrint;
                }
                // Subtracts the time already spent since the previous character, so frame overhead
                // does not pile up. When a frame took longer than the budget, the next character
                // waits just one frame.
                float timeDelta = timePerCharCurrent - (Time.time - startTime);
                startTime = Time.time;
                if (timeDelta > 0f)
                {
                    float timeeee = Time.time;
                    while (Time.time - timeeee < timeDelta)
                    {
                        yield return null;
                        timePerCharCurrent = this.timePerChar / this.multiPlayerTextPrint;
                        if (timeToType != 0f && dialogueLine.Length > 0)
                        {
                            timePerCharCurrent = timeToType / (float)dialogueLine.Length / this.multiPlayerTextPrint;
                        }
                        timeDelta = timePerCharCurrent - (Time.time - startTime);
                    }
                }
                else
                {
                    yield return null;
                }
                global::UnityEngine.Canvas.ForceUpdateCanvases();
                this.callTextScroll.verticalNormalizedPosition = 0f;
            }
            // Example: 0.03 s per character gives a 0.21 s pause before the voice wait.
            yield return new WaitForSeconds(timePerCharCurrent * 7f);
            while (this.dialogueAudioSource.isPlaying && !Singleton<Config>.instance.playerConfig.quickQuotes)
            {
                yield return null;
            }
            while (SceneLoader.instance.GameStopped)
            {
                yield return null;
            }
            this.wholeDialogue = this.dialogueText.text;
            this.currentConv.text = this.wholeDialogue;
            this.PrintFinish(register, speakerType);
            yield break;
        }

        /// <summary>
        /// Prepares call pacing for a new duty: the level's calls plus the extra count are spread
        /// out from time 0.
        /// </summary>
        public void SetUpNextDuty(LevelData levelData, int anyCallsCount)
        {
            this.callsToRun = levelData.GetCallCount() + anyCallsCount;
            this.lastCallStart = 0f;
            this.UpdateCallSchedulingData();
        }

        /// <summary>
        /// Relies on SetBackgroundSound having already chosen a background source.
        /// </summary>
        public void PauseAudioSources()
        {
            this.dialogueAudioSource.Pause();
            this.CurrentBcgAudioSource.Pause();
        }

        public void UnPauseAudioSources()
        {
            this.dialogueAudioSource.UnPause();
            this.CurrentBcgAudioSource.UnPause();
        }

        /// <summary>
        /// Closes a printed line. Its text is appended to callProgress for the error logs, and for
        /// registered lines the end action runs. A hang-up action stops the conversation here,
        /// firing onHangUpNoWay once when its id is noway. An end element that is still rolling
        /// without hangUpInNextElement ends the call. Otherwise, while rolling or while the game is
        /// stopped, the next element is chosen.
        /// </summary>
        private void PrintFinish(bool register, ConversationElement.SpeakerType speakerType)
        {
            this.callProgress = this.callProgress + this.currentConvEle.text + " ";
            if (register)
            {
                if (this.currentConvEle.actionOnEnd.raw != null)
                {
                    this.currentConv.incidentScene.incident.Exec(this.currentConv.incidentScene.incident, this.currentConvEle.actionOnEnd);
                }
                // An element with no end action skips the hang-up check.
                if (this.currentConvEle.actionOnEnd.raw != null && this.currentConvEle.actionOnEnd.raw.Contains("hangup", StringComparison.OrdinalIgnoreCase))
                {
                    Debug.Log("ActionOnEnd contains Action(HangUp) current conversation will not process further");
                    try
                    {
                        if (this.currentConvEle.actionOnEnd.id == "noway")
                        {
                            if (this.onHangUpNoWay != null)
                            {
                                this.onHangUpNoWay();
                            }
                            this.onHangUpNoWay = null;
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.LogError("try catch onHangUpNoWay");
                        return;
                    }
                }
                if (this.currentConvEle.id == "end" && this.currentConv != null && this.currentConv.rolling && !this.currentConvEle.hangUpInNextElement)
                {
                    Debug.LogError("Conversation should have been ended by 'end' element - ending NOW!");
                    this.EndConversation();
                    return;
                }
                if (this.currentConv == null)
                {
                    return;
                }
                if (this.currentConv.rolling || SceneLoader.instance.GameStopped)
                {
                    this.GetNextConversationElement();
                }
                // Once a caller or redirected line has finished, the reminder timer counts from
                // that moment rather than from when the options appeared.
                if (speakerType != ConversationElement.SpeakerType.OPERATOR)
                {
                    this.timeWaited = 0f;
                }
            }
        }

        /// <summary>
        /// After an operator element that has answers, picks the caller's reply by weighted chance
        /// among the answers not yet clicked; otherwise it hands off to
        /// GetNextConversationElementPart. A planned answer for this element wins by zeroing every
        /// other answer's chanceToPlay, which stays zero on those elements. Example: chances 1 and
        /// 3 sum to 4, and a draw of 2.5 passes 1, then reaches 4 and picks the second answer.
        /// </summary>
        private void GetNextConversationElement()
        {
            bool playNow = false;
            if (this.currentConvEle.speakerType == ConversationElement.SpeakerType.OPERATOR && this.currentConvEle.answers.Count > 0)
            {
                List<ConversationElement> availableAnswers = new List<ConversationElement>(this.currentConvEle.answers);
                if (this.planedAnswered != null && this.planedAnswered.ContainsKey(this.currentConvEle.id))
                {
                    string idOfAnswer = this.planedAnswered[this.currentConvEle.id];
                    ConversationElement element = availableAnswers.FirstOrDefault((ConversationElement a) => a.id.Equals(idOfAnswer, StringComparison.OrdinalIgnoreCase));
                    if (element != null)
                    {
                        playNow = true;
                        foreach (ConversationElement answer in this.currentConvEle.answers)
                        {
                            if (!answer.Equals(element))
                            {
                                answer.chanceToPlay = 0f;
                            }
                        }
                    }
                }
                float chanceSum = 0f;
                foreach (ConversationElement answer in this.currentConvEle.answers)
                {
                    if (answer.wasClicked)
                    {
                        availableAnswers.Remove(answer);
                    }
                    else
                    {
                        chanceSum += answer.chanceToPlay;
                    }
                }
                // If every answer was already clicked, it falls back to the option-building path.
                if (availableAnswers.Count == 0)
                {
                    Debug.LogError("Never end call pls fix xml");
                    this.GetNextConversationElementPart();
                    return;
                }
                float randomChance = UnityEngine.Random.Range(0f, chanceSum);
                chanceSum = 0f;
                bool playedOneOfOption = false;
                foreach (ConversationElement answer in availableAnswers)
                {
                    // The check for several active answers is skipped for 911 calls and for
                    // planned answers.
                    if (!ScenarioConversations.IsCallFrom911(answer.conversation.id) && !playNow)
                    {
                        if (availableAnswers.Count((ConversationElement pa) => pa.isActive) > 1)
                        {
                            Debug.LogErrorFormat("More than one active option [{0}] after operator conversation element <color=red>{1}</color>", new object[]
                            {
                                string.Join(", ", availableAnswers.Where((ConversationElement pa) => pa.isActive).Select((ConversationElement pa) => pa.id).ToArray<string>()),
                                this.currentConvEle.id
                            });
                        }
                    }
                    chanceSum += answer.chanceToPlay;
                    if (chanceSum > randomChance)
                    {
                        this.PrintConversationElement(answer, ref playedOneOfOption);
                        break;
                    }
                }
                // Reached when all chances are 0, since a draw of 0 never exceeds a sum of 0, or
                // when the picked answer is an operator line. The first available answer is then
                // used.
                if (!playedOneOfOption)
                {
                    Debug.LogError("From all possibleAnswers none was chosen, selecting fist option");
                    this.PrintConversationElement(availableAnswers[0], ref playedOneOfOption);
                }
            }
            else
            {
                this.GetNextConversationElementPart();
            }
        }

        /// <summary>
        /// Only caller and redirected answers are printed and count as played. Operator answers are
        /// not printed, and any of them other than back is logged.
        /// </summary>
        private void PrintConversationElement(ConversationElement ce, ref bool playedOneOfOption)
        {
            if (ce.speakerType == ConversationElement.SpeakerType.CALLLER)
            {
                playedOneOfOption = true;
                this.PrintCaller(ce, true);
            }
            if (ce.speakerType == ConversationElement.SpeakerType.REDIRECTED)
            {
                playedOneOfOption = true;
                this.PrintRedirected(ce, true);
            }
            if (ce.speakerType == ConversationElement.SpeakerType.OPERATOR && ce.id != "back")
            {
                Debug.LogErrorFormat("After \"{0}\", the next conversation element, \"{1}\" should not come from the Operator!", new object[]
                {
                    this.currentConvEle.text,
                    ce.text
                });
            }
        }

        /// <summary>
        /// Rebuilds the option buttons from the current element and acts on how many there are. A
        /// back element stops here, leaving its options shown without setting waitingForAnswer.
        /// With no options, it falls back to the conversation's end element. One option is chosen
        /// automatically, and two or more set waitingForAnswer for the player and for Update's
        /// reminders.
        /// </summary>
        private void GetNextConversationElementPart()
        {
            // The recursion guard counts from zero for each rebuild.
            this.saftyCount = 0;
            this.SetDialogueOptions(this.currentConvEle);
            if (this.currentConvEle.id == "back")
            {
                return;
            }
            int optionCount = this.dialogueOptions.childCount;
            if (optionCount == 0)
            {
                if (this.currentConv.conversationElements.ContainsKey("end"))
                {
                    if (ScenarioConversations.IsCallFrom911(this.currentConv.id))
                    {
                        Debug.LogWarning(string.Format("No options to use, using default END - this indicates improper call structure. Last conversation element was \"{0}\". Call progress: {1}", this.currentConvEle.id, this.callProgress));
                    }
                    else
                    {
                        Debug.LogError(string.Format("No options to use, using default END - this indicates improper call structure. Last conversation element was \"{0}\". Call progress: {1}", this.currentConvEle.id, this.callProgress));
                    }
                    ConversationElement endOfCall = this.currentConv.conversationElements["end"];
                    if (!this.test)
                    {
                        this.PrintOperator(endOfCall);
                    }
                    else
                    {
                        this.currentConvEle = endOfCall;
                        this.PrintFinish(true, ConversationElement.SpeakerType.OPERATOR);
                    }
                    // A 911 call prints the end element but is left rolling here; every other call
                    // ends.
                    if (!ScenarioConversations.IsCallFrom911(this.currentConv.id))
                    {
                        this.EndConversation();
                        return;
                    }
                }
                else
                {
                    Debug.LogError(string.Format("No options to use, but still no end in conversation!Last conversation element was \"{0}\". Call progress: {1}", this.currentConvEle.id, this.callProgress));
                    return;
                }
            }
            else if (optionCount == 1)
            {
                ConversationElement nextElement = this.dialogueOptions.GetChild(0).GetComponent<DialogueOption>().GetConversationElement();
                this.ChooseDialogueOption(nextElement);
                return;
            }
            else
            {
                this.waitingForAnswer = true;
            }
        }

        /// <summary>
        /// Adds a button for each unclicked answer that is not already shown. A back answer instead
        /// adds the options of the element two steps back along cameHereFrom, so going back offers
        /// the earlier choices again. Existing buttons are kept, and more than 1000 nested calls in
        /// one rebuild are logged and stopped.
        /// </summary>
        private void SetDialogueOptions(ConversationElement ce)
        {
            this.saftyCount++;
            if (this.saftyCount > 1000)
            {
                Debug.LogError("CallWindw.cs SetDialogueOptions infinity loop");
                if (this.currentConv != null)
                {
                    Debug.LogError("SetDialogueOptions infinity loop currentConv.id=" + this.currentConv.id);
                    if (this.currentConvEle != null)
                    {
                        Debug.LogError("SetDialogueOptions infinity loop currentConvEle.id=" + this.currentConvEle.id);
                    }
                }
                return;
            }
            foreach (ConversationElement answer in ce.answers)
            {
                if (!answer.wasClicked)
                {
                    if (answer.id.Equals("back"))
                    {
                        this.SetDialogueOptions(ce.cameHereFrom.cameHereFrom);
                    }
                    else
                    {
                        bool alreadyOffered = false;
                        foreach (Transform option in this.dialogueOptions.transform)
                        {
                            if (option.GetComponent<DialogueOption>().GetConversationElement() == answer)
                            {
                                alreadyOffered = true;
                            }
                        }
                        if (!alreadyOffered)
                        {
                            GameObject theDialogueOption = UnityEngine.Object.Instantiate<GameObject>(this.dialogueOptionPrefab, this.dialogueOptions);
                            theDialogueOption.transform.localScale = Vector3.one;
                            theDialogueOption.GetComponent<DialogueOption>().SetDialogueOption(answer, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prints the chosen element according to its speaker. Outside test mode it then ends the
        /// wait and restarts reminders from the plain reminder element. In every mode the option
        /// buttons are cleared and the wait timer is reset.
        /// </summary>
        public void ChooseDialogueOption(ConversationElement ce)
        {
            Debug.Log("Chosen option " + ce.id + " in " + this.currentConv.id);
            // Logs the element being left and where it came from; these are read before printing
            // replaces currentConvEle.
            GameStateManager.instance.GaV4.LogEvent("DIALOGUE_" + this.currentConv.id, this.currentConvEle.id, "CAME FROM " + this.currentConvEle.cameHereFrom.id, 0L);
            switch (ce.speakerType)
            {
                case ConversationElement.SpeakerType.OPERATOR:
                    this.PrintOperator(ce);
                    break;
                case ConversationElement.SpeakerType.CALLLER:
                    this.PrintCaller(ce, true);
                    break;
                case ConversationElement.SpeakerType.REDIRECTED:
                    this.PrintRedirected(ce, true);
                    break;
            }
            if (!this.test)
            {
                this.waitingForAnswer = false;
                this.reminderID = 1;
            }
            this.timeWaited = 0f;
            this.ClearDialogueOptions();
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so these children still count until then.
        /// </summary>
        private void ClearDialogueOptions()
        {
            foreach (Transform transform in this.dialogueOptions.transform)
            {
                UnityEngine.Object.Destroy(transform.gameObject);
            }
        }

        /// <summary>
        /// Picks the voice: a direct clip first, then one from audioResponse. With neither, the
        /// clip is cleared and nothing plays. Pitch returns to 1 in case a skip raised it. A
        /// non-zero delay, as used for caller and redirected lines, starts playback later.
        /// </summary>
        private void SetDialogueAudio(ConversationElement ce, float delay)
        {
            if (ce.voice != null)
            {
                this.dialogueAudioSource.clip = ce.voice;
            }
            else if (ce.audioResponse != null)
            {
                this.dialogueAudioSource.clip = ce.audioResponse.GetAudioClip();
            }
            else
            {
                this.dialogueAudioSource.clip = ce.voice;
            }
            if (this.dialogueAudioSource.pitch != 1f)
            {
                this.dialogueAudioSource.pitch = 1f;
            }
            if (this.dialogueAudioSource.clip != null)
            {
                if (delay != 0f)
                {
                    this.dialogueAudioSource.PlayDelayed(delay);
                }
                else
                {
                    this.dialogueAudioSource.Play();
                }
            }
            // An element with a background sound cross-fades to it.
            if (ce.bgsound != string.Empty)
            {
                this.SetBackgroundSound(ce.bgsound, 0f);
            }
        }

        /// <summary>
        /// Alternates between the two background sources, so the new clip fades in on one while
        /// Update fades out the other. On the first call the current source is unset, so
        /// BcgAudioSource is chosen. The clip is loaded relative to the current conversation's
        /// loadedFromPath, so currentConv has to be set.
        /// </summary>
        internal void SetBackgroundSound(string filename, float startvol = 0f)
        {
            if (this.CurrentBcgAudioSource != this.BcgAudioSource)
            {
                this.CurrentBcgAudioSource = this.BcgAudioSource;
            }
            else
            {
                this.CurrentBcgAudioSource = this.BcgAudioSource2;
            }
            // A start volume of 0 lets Update fade the new clip in; 1 starts it at full volume.
            this.CurrentBcgAudioSource.volume = startvol;
            AudioClip clip = ResourcesLoader.GetAudioClip(filename, this.currentConv.loadedFromPath, true, false);
            this.CurrentBcgAudioSource.clip = clip;
            this.CurrentBcgAudioSource.loop = true;
            this.CurrentBcgAudioSource.Play();
            this.CurrentBcgAudioSource.playOnAwake = false;
        }

        /// <summary>
        /// These static events outlive any single window, so each one is passed by name to
        /// VerifyEventHandlers.VerifyUnhooked.
        /// </summary>
        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(CallWindow.CallStarting, "CallStarting");
            VerifyEventHandlers.VerifyUnhooked(CallWindow.CallStarted, "CallStarted");
            VerifyEventHandlers.VerifyUnhooked(CallWindow.CallPickedUp, "CallPickedUp");
            VerifyEventHandlers.VerifyUnhooked(CallWindow.CallEnded, "CallEnded");
            VerifyEventHandlers.VerifyUnhooked(CallWindow.OnCallPickUpDeadline, "OnCallPickUpDeadline");
            VerifyEventHandlers.VerifyUnhooked(CallWindow.OnCallForced, "OnCallForced");
        }

        /// <summary>
        /// Maps an operator element id to the answer id that GetNextConversationElement should
        /// play. StartCall(string) replaces the dictionary with its argument, so entries added
        /// before it are lost.
        /// </summary>
        public void AddPlanedAnswerForTest(string opt, string ans)
        {
            if (this.planedAnswered == null)
            {
                this.planedAnswered = new NiceDictionary<string, string>();
            }
            this.planedAnswered[opt] = ans;
        }

        /// <summary>
        /// Drops every setLocation subscriber at once.
        /// </summary>
        internal void RemoveSetLocationEvent()
        {
            this.setLocation = null;
        }

        public GameObject dialogueOptionPrefab;

        public Transform dialogueOptions;

        public TextMeshProUGUI dialogueText;

        public TextMeshProUGUI dialogTitle;

        public AudioSource dialogueAudioSource;

        public Button endCallBtn;

        public ScrollRect callTextScroll;

        /// <summary>
        /// Rich-text color wrapped around caller lines; the newline checks look for the closing tag
        /// it produces.
        /// </summary>
        private string color = "#00C7A6";

        /// <summary>
        /// Seconds per character for a line without a voice clip, before the skip factor is
        /// applied.
        /// </summary>
        private float timePerChar = 0.03f;

        /// <summary>
        /// Seconds of waiting before a reminder; replaced from config in Awake.
        /// </summary>
        private float timeToReminder = 6f;

        public Conversation displayedConversation;

        public IncidentInfo incidentInfo;

        /// <summary>
        /// Map scene spawned by SetLocation for the current call; read by OpenReportForm and
        /// cleared when the call ends.
        /// </summary>
        public Scene currentConversationScene;

        /// <summary>
        /// The conversation ringing or in progress; null between calls, and most methods expect it
        /// to be set.
        /// </summary>
        public Conversation currentConv;

        /// <summary>
        /// The last registered element; the print methods store it as cameHereFrom of the next one.
        /// </summary>
        public ConversationElement currentConvEle;

        /// <summary>
        /// Space-separated text of every element printed this call, used in error logs and cleared
        /// when the call ends.
        /// </summary>
        private string callProgress = string.Empty;

        /// <summary>
        /// Maps an operator element id to an answer id, from StartCall or AddPlanedAnswerForTest;
        /// null leaves replies to chance.
        /// </summary>
        private NiceDictionary<string, string> planedAnswered;

        public AudioSource BcgAudioSource;

        public AudioSource BcgAudioSource2;

        /// <summary>
        /// The source the next background clip fades in on; it alternates between the two public
        /// sources.
        /// </summary>
        private AudioSource CurrentBcgAudioSource;

        private bool skipOption;

        /// <summary>
        /// Handle to the line being typed, so PrintText can stop it when a new line arrives.
        /// </summary>
        private Coroutine typingCoroutine;

        /// <summary>
        /// Transcript up to the line being typed; typing rebuilds the displayed text from it.
        /// </summary>
        private string wholeDialogue;

        private bool callPickedUp;

        private bool waitingForAnswer;

        /// <summary>
        /// Seconds spent waiting for the player's answer, compared against timeToReminder.
        /// </summary>
        private float timeWaited;

        /// <summary>
        /// Next reminder index; 1 maps to the plain reminder element.
        /// </summary>
        private int reminderID;

        /// <summary>
        /// Incident spawned for the current call; null before pick-up, after the call ends, or when
        /// the spawn failed.
        /// </summary>
        public Incident callIncident;

        private readonly List<string> tryingToStartCalls = new List<string>();

        /// <summary>
        /// Opinion change for a caller hanging up after the reminders run out, or for a missed
        /// pick-up; read from config in Awake.
        /// </summary>
        private int callTimeoutPenalty;

        public bool callActive;

        /// <summary>
        /// Typing speed factor: 1 normally, and the configured skip speed after SkipPrintingText.
        /// </summary>
        private float multiPlayerTextPrint = 1f;

        private CallWindow.StartCallEventArgs args = new CallWindow.StartCallEventArgs();

        /// <summary>
        /// In test mode, typing, camera moves and the pick-up deadline are skipped.
        /// </summary>
        public bool test;

        /// <summary>
        /// Planned calls still to come this duty, never below 0; used by UpdateCallSchedulingData.
        /// </summary>
        private int callsToRun;

        /// <summary>
        /// Duty time of the latest call start; TryStartCall measures the next start from it.
        /// </summary>
        private float lastCallStart;

        /// <summary>
        /// Seconds after lastCallStart before the next queued call may start.
        /// </summary>
        private float preferredTime;

        /// <summary>
        /// The most recently ended call, kept for ignoring and solving; cleared when a new call is
        /// answered or this one is ignored.
        /// </summary>
        public Conversation lastConversation;

        private bool anyCallIsPlaying;

        /// <summary>
        /// Counts SetDialogueOptions calls within one rebuild, so a back chain cannot recurse
        /// without end.
        /// </summary>
        private int saftyCount;

        /// <summary>
        /// Handlers set canStart to false to cancel the call.
        /// </summary>
        public class StartCallEventArgs
        {
            public bool canStart = true;
        }

        private enum LatLong
        {
            Latitude,
            Longtitude
        }

        /// <summary>
        /// How the caller's location was found; CALL and BTS_SEARCH each add their own AddAarFormat
        /// entry in SetLocation.
        /// </summary>
        public enum SetLocationType
        {
            CALL,
            BTS_SEARCH,
            UNKNOWN
        }

        /// <summary>
        /// Signature for CallStarting: the call id and the shared veto args.
        /// </summary>
        public delegate void StartCallEvent(string id, CallWindow.StartCallEventArgs args);
    }
}
