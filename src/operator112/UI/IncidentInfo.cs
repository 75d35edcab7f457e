/*
 * Drives the side panel that shows details for a selected spawned scene, an unspawned call, or a
 * district, and switches it between its dialogue, info, on-site and district sub-panels.
 * ShowSceneInfo and ShowUnspawnedCallInfo fill the text fields, bind the panel to a Scene or
 * IncidentScene, and then call ScrollIn, which raises the Animator's "IsShown" bool and picks a
 * sub-panel. ScrollOut detaches the scene's handlers and clears scene, incidentScene and
 * displayedConv. The bound scene is shared state: its OnPlayerReacted and OnInCameraRangeChange
 * handlers must be detached before another scene is bound. Most entry points do nothing while the
 * call window's current conversation is rolling, and view-only mode forces a scroll out and blocks
 * the toggle buttons.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite.SimpleOnSite;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.SceneLoader;
/// <summary>
/// EN: This class is responsible for showing info about selected incident.
/// TR: Bu sınıf ögeye tıklanınca incidentin gösterilmesinden sorumludur.
/// </summary>
namespace com.drarezo.operator112.UI
{
    public class IncidentInfo : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private TextMeshProUGUI lastAar;
        [SerializeField] private TextMeshProUGUI dialogue;
        [SerializeField] private Vector3 scrollInPosition;
        [SerializeField] private Vector3 scrollOutPosition;
        [SerializeField] private CallWindow callWindow;
        [SerializeField] private UiToggler dialoguePanelToggler;
        [SerializeField] private UiToggler infoPanelToggler;
        [SerializeField] private UiToggler onsitePanelToggler;
        [SerializeField] private UiToggler districtPanelToggler;
        [SerializeField] private Button ignoreButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button activatorButton;
        [SerializeField] private Button arrowButton;
        /// <summary>
        /// Each SetBlocking call passes a reason: ReasonOnlyView when view-only mode changes, and
        /// Reason3 from the scroll and toggle methods.
        /// </summary>
        [SerializeField] private GameObjectSetActivetveChange arrowButtonGameObjectSetActivetveChange;
        [SerializeField] private ButtonInteractableChange arrowButtonInteractableChange;
        [SerializeField] private GameObjectSetActivetveChange activatorButtonGameObjectSetActivetveChange;
        [SerializeField] private DistrictInfo districtInfo;
        [SerializeField] private GameObject dialogueOptionsPanel;
        [SerializeField] private GameObject dialogueEnabled;
        [SerializeField] private GameObject dialogueDisabled;
        [SerializeField] private GameObject onSiteEnabled;
        [SerializeField] private GameObject onSiteDisabled;
        [SerializeField] private GameObject ignoreButtonContainer;
        [SerializeField] private GameObject infoEnabled;
        [SerializeField] private GameObject infoDisabled;
        [SerializeField] public CallLocationPanel callLocationPanel;
        [SerializeField] private SimpleOnSite simpleOnSite;
        [SerializeField] private SceneHintsList sceneHintsList;
        [SerializeField] private UISceneIcon uiSceneIcon;
        
        
        /// <summary>
        /// The spawned scene the panel is bound to. It is null when nothing is shown or when an
        /// unspawned call is shown, because both ScrollOut and ShowUnspawnedCallInfo clear it.
        /// </summary>
        public Scene scene;
        /// <summary>
        /// The bound scene's IncidentScene, kept so the next SetScene can detach SetLastAar from
        /// its OnAar event.
        /// </summary>
        public IncidentScene SceneLogic { get; private set; }
        /// <summary>
        /// True from ScrollIn until ScrollOut; ToggleShown does not change it. OnPanelOpened fires
        /// only when ScrollIn runs while this is false, and view-only mode scrolls out only when
        /// this is true.
        /// </summary>
        public bool scrolledIn = false;
        /// <summary>
        /// Set only through SetIncidentScene, for unspawned calls; SetScene and ScrollOut reset it
        /// to null.
        /// </summary>
        public IncidentScene incidentScene = null;

        private Animator animator;

        /// <summary>
        /// Raised only when ScrollIn runs while the panel is not already scrolled in; Awake hooks
        /// the menu audio's PanelShowed to it.
        /// </summary>
        public Action OnPanelOpened;

        [HeaderAttribute("Incident Overview Objects")]
        public CallReport callReport;
        public GameObject MainInfoPanel;
        public GameObject HintList;

        public Action OnPanelClosed;

        /// <summary>
        /// Raised with the scene whenever the on-site sub-panel is switched to.
        /// </summary>
        public Action<Scene> OnToggleOnsite;
        public Action<Scene> OnIncidentSceneInfoShown;

        /// <summary>
        /// Wires the four buttons, with the show and hide click types on the activator and arrow.
        /// It subscribes to view-only changes, initialises the hint list and hooks menu audio;
        /// OnDestroy undoes each of these.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
            ButtonAssignment.Assign(ignoreButton, Ignore, ClickType.NONE);
            ButtonAssignment.Assign(closeButton, ScrollOut, ClickType.NONE);
            ButtonAssignment.Assign(activatorButton, ToggleShown, ClickType.SHOW);
            ButtonAssignment.Assign(arrowButton, ToggleShown, ClickType.HIDE);

            ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;
            sceneHintsList.Init();
            
            OnPanelOpened += MonoBehaviourSingleton<MenuAudio>.instance.PanelShowed;
            OnPanelClosed += MonoBehaviourSingleton<MenuAudio>.instance.PanelHide;
        }

        /// <summary>
        /// Entering view-only mode blocks both toggle buttons under ReasonOnlyView and closes the
        /// panel if it is scrolled in; leaving view-only mode only lifts those blocks.
        /// </summary>
        private void ManagementController_viewOnlyChange(bool viewOnly)
        {
            arrowButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            arrowButtonInteractableChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            activatorButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);

            if (viewOnly && scrolledIn)
            {
                ScrollOut();
            }
        }

        private void OnDestroy()
        {
            ignoreButton.onClick.RemoveListener(Ignore);
            closeButton.onClick.RemoveListener(ScrollOut);
            activatorButton.onClick.RemoveListener(ToggleShown);
            arrowButton.onClick.RemoveListener(ToggleShown);
            
            ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;

            // The MenuAudio singleton may already be gone during teardown, so the audio handlers
            // are detached only while it still exists.
            if (MonoBehaviourSingleton<MenuAudio>.instance != null)
            {
                OnPanelOpened -= MonoBehaviourSingleton<MenuAudio>.instance.PanelShowed;
                OnPanelClosed -= MonoBehaviourSingleton<MenuAudio>.instance.PanelHide;
            }
        }

        public CallWindow CallWindow => callWindow;

        public void SetLastAar(string text) => lastAar.text = text;
        public void SetTitle(string text) => title.text = text;
        public void SetDescription(string text) => description.text = text;

        /// <summary>
        /// The conversation currently displayed. ScrollIn sets it when dialogue options are active,
        /// and ShowUnspawnedCallInfo sets it as well; Ignore falls back to it when no scene is
        /// bound.
        /// </summary>
        public Conversation displayedConv = null;

        /// <summary>
        /// Null text disables the dialogue button and leaves the previous dialogue text in place;
        /// any other text enables the button and replaces it.
        /// </summary>
        public void SetDialogue(string text)
        {
            if (text != null)
            {
                EnableDialogueButton();
                dialogue.text = text;
            }
            else
            {
                DisableDialogueButton();
            }
        }

        /// <summary>
        /// Shows the panel, hides the activator, and shows the arrow at scale x = 1 (ScrollOut
        /// mirrors it to -1). With dialogue options active, it displays the call window's current
        /// conversation. Otherwise it returns early while a conversation is rolling or no scene is
        /// bound, which skips ShowDialogueOptions and leaves that panel as it was. When neither
        /// applies, it opens the on-site view if the player reacted or is watching, and the info
        /// view if not.
        /// </summary>
        public void ScrollIn(bool dialogueOptionsActive)
        {
            animator.SetBool("IsShown", true);

            activatorButtonGameObjectSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
            arrowButtonGameObjectSetActivetveChange.SetBlocking(false, EButtonInteractableReson.Reason3);
            arrowButton.transform.localScale = new Vector3(1, 1, 1);
            arrowButtonInteractableChange.SetBlocking(false, EButtonInteractableReson.Reason3);

            if (!scrolledIn)
            {
                if (OnPanelOpened != null)
                {
                    OnPanelOpened();
                }
            }

            scrolledIn = true;

            displayedConv = null;
            if (dialogueOptionsActive)
            {
                displayedConv = CallWindow.currentConv;
                ShowDialogue();
            }
            else
            {
                if ((callWindow.currentConv != null && callWindow.currentConv.rolling) || scene == null)
                {
                    return;
                }

                if (scene.playerReacted || scene.IsWatched)
                {
                    ShowOnsite();
                }
                else
                {
                    ShowInfo(scene);
                }
            }

            ShowDialogueOptions(dialogueOptionsActive);
        }

        /// <summary>
        /// Does nothing while a conversation is rolling or the SceneLoader reports the game
        /// stopped. Otherwise it deselects the bound scene, detaches this panel's handlers from it,
        /// and hides the on-site tooltip. It then clears every binding, closes the report and hides
        /// the panel. Both the activator and the arrow get blocking true under Reason3, and the
        /// arrow is mirrored to x = -1.
        /// </summary>
        public void ScrollOut()
        {
            if ((callWindow.currentConv != null && callWindow.currentConv.rolling) ||
                MonoBehaviourSingleton<SceneLoader>.instance.GameStopped)
            {
                return;
            }

            scrolledIn = false;

            ShowDialogueOptions(false);

            if (scene != null)
            {
                scene.SetActivitySelection(false);
                if (scene.OnPlayerReacted != null)
                {
                    scene.OnPlayerReacted -= EnableOnSiteButton;
                }
                scene.OnInCameraRangeChange -= ToggleOnSite;

                MonoBehaviourSingleton<CameraManager>.instance.OnsiteCamera.HideTooltipOnScrollOut();
            }

            incidentScene = null;
            displayedConv = null;
            scene = null;

            callReport.CloseReport();
            animator.SetBool("IsShown", false);

            activatorButtonGameObjectSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
            arrowButton.transform.localScale = new Vector3(-1, 1, 1);
            arrowButtonGameObjectSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
            if (OnPanelClosed != null)
            {
                OnPanelClosed();
            }
        }

        /// <summary>
        /// Flips "IsShown" without touching scrolledIn or the bound scene, and mirrors the arrow by
        /// negating its x scale. For example, when shown is true, the panel hides, the activator's
        /// Reason3 block is lifted, and the arrow is made non-interactable.
        /// </summary>
        private void ToggleShown()
        {
            bool isShown = animator.GetBool("IsShown");

            animator.SetBool("IsShown", !isShown);

            arrowButton.transform.localScale = new Vector3(-arrowButton.transform.localScale.x,
                arrowButton.transform.localScale.y, arrowButton.transform.localScale.z);

            activatorButtonGameObjectSetActivetveChange.SetBlocking(!isShown, EButtonInteractableReson.Reason3);
            arrowButtonInteractableChange.SetBlocking(isShown, EButtonInteractableReson.Reason3);
        }

        /// <summary>
        /// The order matters. First the old scene's handlers come off and ToggleOnSite is attached
        /// to the new scene. Then the OnAar subscription moves from the old SceneLogic to the new
        /// one, and activity selection moves from the old scene to the new one. Only after that
        /// does scene point at the new scene.
        /// </summary>
        public void SetScene(Scene newScene)
        {
            if (scene != null)
            {
                if (scene.OnPlayerReacted != null)
                {
                    scene.OnPlayerReacted -= EnableOnSiteButton;
                }

                scene.OnInCameraRangeChange -= ToggleOnSite;
            }

            newScene.OnInCameraRangeChange += ToggleOnSite;


            if (SceneLogic != null)
            {
                SceneLogic.OnAar -= SetLastAar;
            }
            if (scene != null)
            {
                scene.SetActivitySelection(false);
            }
            if (newScene != null)
            {
                newScene.SetActivitySelection(true);
            }

            SceneLogic = newScene.IncidentScene;
            SceneLogic.OnAar += SetLastAar;

            scene = newScene;

            // A searchArea of 0 or less lets ToggleOnSite decide on the on-site button. A positive
            // value, for example 3, disables that button and shows only the info view.
            if (newScene.IncidentScene.searchArea <= 0)
            {
                ToggleOnSite(newScene);   
            }
            else
            {
                DisableOnSiteButton();
                ShowInfo(newScene);
            }

            // A bound spawned scene replaces any unspawned call that was shown before.
            incidentScene = null;
        }

        /// <summary>
        /// Called from SetScene and as the scene's OnInCameraRangeChange handler. If the player has
        /// not reacted and is not watching, the on-site button stays disabled until OnPlayerReacted
        /// fires EnableOnSiteButton; SetScene and ScrollOut detach that handler.
        /// </summary>
        public void ToggleOnSite(Scene scene)
        {
            if (scene.playerReacted || scene.IsWatched)
            {
                ShowInfo(scene);
                EnableOnSiteButton(scene);
            }
            else
            {
                DisableOnSiteButton();
                ShowInfo(scene);
                scene.OnPlayerReacted += EnableOnSiteButton;
            }
        }

        public void SetIncidentScene(IncidentScene incidentScene)
        {
            this.incidentScene = incidentScene;
        }

        void ShowDialogue()
        {
            EnableDialogueButton();
            HideIgnoreButton();

            dialoguePanelToggler.ToggleTarget();
            callLocationPanel.ShowLocationPanel();
        }

        /// <summary>
        /// Switches to the on-site sub-panel only when the scene has no search area; the location
        /// panel is shown either way.
        /// </summary>
        void ShowOnsite()
        {
            if (scene.IncidentScene.searchArea <= 0)
            {
                onsitePanelToggler.ToggleTarget();
                if (OnToggleOnsite != null)
                {
                    OnToggleOnsite(scene);
                }
            }
            callLocationPanel.ShowLocationPanel();
        }

        /// <summary>
        /// Uses activeInHierarchy, so the result is false when either the target or one of its
        /// parents is inactive.
        /// </summary>
        public bool IsOnSiteViewEnable()
        {
            return onsitePanelToggler.Target.activeInHierarchy;
        }

        /// <summary>
        /// Caller scenes show the dispatcher report in place of the hint list and main info. Other
        /// scenes close the report and show those two objects under the info sub-panel.
        /// </summary>
        void ShowInfo(Scene scene)
        {
            callLocationPanel.ShowLocationPanel();
            ShowIgnoreButton(scene.IncidentScene.ignorable);
            if (scene.IncidentScene.isCallerScene)
            {
                callReport.CloseReport();
                ShowDispatcherReport(scene);
            }
            else
            {
                infoPanelToggler.ToggleTarget();
                callReport.CloseReport();
                HintList.SetActive(true);
                MainInfoPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Accepts any IDispatcherReport: ShowInfo passes a Scene, and ShowUnspawnedCallInfo passes
        /// an IncidentScene.
        /// </summary>
        void ShowDispatcherReport(IDispatcherReport report)
        {
            infoPanelToggler.ToggleTarget();
            callReport.OpenReport(report);
            HintList.SetActive(false);
            MainInfoPanel.SetActive(false);
        }

        private void EnableDialogueButton(Scene scene = null)
        {
            if (!dialogueEnabled.activeSelf)
            {
                dialogueEnabled.SetActive(true);
                dialogueDisabled.SetActive(false);
            }
        }

        /// <summary>
        /// If the dialogue sub-panel is currently toggled, this switches to the info sub-panel so
        /// the panel is not left on a dialogue whose button is disabled.
        /// </summary>
        private void DisableDialogueButton()
        {
            if (!dialogueDisabled.activeSelf)
            {
                dialogueEnabled.SetActive(false);
                dialogueDisabled.SetActive(true);
            }

            if (dialoguePanelToggler.IsToggled())
            {
                infoPanelToggler.ToggleTarget();
            }
        }

        /// <summary>
        /// Events for any scene other than the bound one are ignored. For the bound scene, this
        /// enables the on-site button, switches to the on-site sub-panel and raises OnToggleOnsite.
        /// </summary>
        private void EnableOnSiteButton(Scene scene)
        {
            if (scene != this.scene)
            {
                return;
            }

            onSiteEnabled.SetActive(true);
            onSiteDisabled.SetActive(false);
            onsitePanelToggler.ToggleTarget();
            if (OnToggleOnsite != null)
            {
                OnToggleOnsite(scene);
            }
        }

        public void DisableOnSiteButton()
        {
            onSiteEnabled.SetActive(false);
            onSiteDisabled.SetActive(true);
        }

        public void DisableInfoButton()
        {
            infoEnabled.SetActive(false);
            infoDisabled.SetActive(true);
        }

        public void EnableInfoButton()
        {
            infoEnabled.SetActive(true);
            infoDisabled.SetActive(false);
        }


        public void ShowDialogueOptions(bool active)
        {
            dialogueOptionsPanel.SetActive(active);
        }

        public void ConnectToSimpleOnSite(OnsiteScene onsiteScene)
        {
            simpleOnSite.Connect(onsiteScene);
        }
        /// <summary>
        /// Raised by Ignore before a bound scene is ignored. Exceptions thrown by subscribers are
        /// logged so that the ignore still completes.
        /// </summary>
        public static event Action OnIgnore;

        /// <summary>
        /// Does nothing when neither a scene nor a displayed conversation is set.
        /// </summary>
        public void Ignore()
        {
            if (scene != null)//warning this is for ignore incidents without Call
            {
                try
                {
                    OnIgnore?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError("try catch IncidentInfo Ignore");
                    Debug.LogException(e);
                }

                scene.IncidentScene.Ignore(false);
                ScrollOut();
            }
            else if(displayedConv != null) //warning this is for ignore cals
            {
                callWindow.IgnoreCallIncidentPopUp(displayedConv);
            }
        }

        public void HideIgnoreButton()
        {
            ignoreButtonContainer.SetActive(false);
        }

        /// <summary>
        /// Checks the call window reached through GameManager's incidentInfo. While that
        /// conversation is rolling, the container keeps its current state. Otherwise the container
        /// is shown and the button itself appears only for ignorable incidents.
        /// </summary>
        public void ShowIgnoreButton(bool ignorable)
        {
            if (MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.IsRollingConversation)
            {
                return;
            }
            ignoreButtonContainer.SetActive(true);
            ignoreButton.gameObject.SetActive(ignorable);
        }

        /// <summary>
        /// Reuses the panel for a district. ScrollIn(false) may return early when no scene is
        /// bound, but the district sub-panel is still opened afterwards. The ignore, location,
        /// dialogue, info and on-site controls are all hidden or disabled.
        /// </summary>
        public void ShowDistrictInfo(District district)
        {

            if (IsCallAndRolling())
            {
                return;
            }

            ScrollIn(false);
            ignoreButtonContainer.SetActive(false);
            callLocationPanel.HideLocationPanel();
            districtPanelToggler.ToggleTarget();
            districtInfo.SetDistrict(district);
            DisableDialogueButton();
            DisableInfoButton();
            DisableOnSiteButton();
        }

        public void ShowDispatchers()
        {
            if (IsCallAndRolling())
            {
                return;
            }

            districtInfo.ShowDispatchers();
        }

        public void HideDispatchers()
        {
            if (IsCallAndRolling())
            {
                return;
            }

            districtInfo.HideDispatchers();
        }

        /// <summary>
        /// Rebuilds the whole scene view, not only the ignore button, and only when the given scene
        /// is the bound one.
        /// </summary>
        public void UpdateIgnorableButtonIfNeed(Scene _scene)
        {
            if (scene == _scene)
            {
                ShowSceneInfo(false, _scene);
            }
        }

        /// <summary>
        /// Returns without changes while a picked-up call belongs to a different incident than this
        /// scene, so the call's view is not replaced. Otherwise it fills title, description,
        /// location, last Aar and icon, and updates the dialogue text unless a conversation is
        /// rolling. It then binds the scene and scrolls in.
        /// </summary>
        public void ShowSceneInfo(bool call, Scene scene)
        {
            if (callWindow.IsCurrentCallPickedUp && IsCall() && callWindow.currentConv.incidentScene != null && callWindow.currentConv.incidentScene.incident != scene.IncidentInstance)
            {
                return;
            }

            if (scene == null)
            {
                Debug.LogError("You want, to show scene info from empty scene !");
                return;
            }

            EnableInfoButton();
            SetTitle(scene.ShowedTitle);
            SetDescription(scene.Description);
            callLocationPanel.SetIncident(scene);

            SetLastAar(scene.IncidentScene.LastAar);
            uiSceneIcon.UpdateIcon(scene);

            if (CallWindow.currentConv == null || !callWindow.currentConv.rolling)
            {
                if (scene.incident.incidentInstance.conversation != null)
                {
                    SetDialogue(scene.incident.incidentInstance.conversation.text);    
                }
                else
                {
                    SetDialogue(null);
                }
            }

            callWindow.lastConversation = null;
            SetScene(scene);
            // For example, if the incident has a conversation and it is rolling, ScrollIn(true)
            // shows the dialogue. If there is no conversation, ScrollIn(false) picks the on-site
            // or info view.
            ScrollIn(scene.incident.incidentInstance.conversation != null && (scene.incident.incidentInstance.conversation.rolling || MonoBehaviourSingleton<SceneLoader>.instance.GameStopped));

            // Scenes created by or for a call hide the hint tags; other scenes refresh the horde
            // zone check and list their hints.
            if (scene.IncidentScene.spawnedByCall || scene.IncidentScene.isCallerScene)
            {
                sceneHintsList.HideTags();
            }
            else
            {
                if (scene.Onsite!=null)
                {
                    scene.Onsite.UpdateCheckHordeEventZone();
                }

                sceneHintsList.SetHints(scene.IncidentScene.sceneHints);
            }

            ignoreButton.gameObject.SetActive(scene.IncidentScene.ignorable);

            if (OnIncidentSceneInfoShown != null)
            {
                OnIncidentSceneInfoShown(scene);
            }
        }

        /// <summary>
        /// Shows an incident that only exists as a call. It returns if a conversation is rolling,
        /// or if a bound scene belongs to a different incident than the current conversation. It
        /// scrolls out first, via GameManager's incidentInfo, and then scrolls back in with this
        /// incident's conversation and dispatcher report.
        /// </summary>
        public void ShowUnspawnedCallInfo(IncidentScene incidentScene)
        {
            if (callWindow.currentConv != null && callWindow.currentConv.rolling)
            {
                return;
            }

            if (scene != null && callWindow.currentConv != null && callWindow.currentConv.incidentScene.incident != scene.IncidentInstance)
            {
                return;
            }

            MonoBehaviourSingleton<GameManager>.instance.incidentInfo.ScrollOut();
            ScrollIn(incidentScene.incident.conversation != null && (incidentScene.incident.conversation.rolling ||
                                                                     MonoBehaviourSingleton<SceneLoader>.instance.GameStopped));

            EnableInfoButton();
            DisableOnSiteButton();
            SetDialogue(incidentScene.incident.conversation.text);

            displayedConv = incidentScene.incident.conversation;

            ShowDispatcherReport(incidentScene);

            callWindow.lastConversation = incidentScene.incident.conversation;

            ShowIgnoreButton(incidentScene.ignorable);
            callLocationPanel.ShowLocationPanel();
            callLocationPanel.SetConversationLocation(incidentScene.incident.conversation);

            // With scene cleared, Ignore takes the displayedConv path and opens the call window's
            // ignore popup.
            scene = null;

            SetIncidentScene(incidentScene);
        }

        internal bool IsCallAndRolling()
        {
            return callWindow.currentConv != null && callWindow.currentConv.rolling;
        }

        /// <summary>
        /// Unlike IsCallAndRolling, this is true for any current conversation, rolling or not, or
        /// whenever any call is playing.
        /// </summary>
        internal bool IsCall()
        {
            return callWindow.currentConv != null || callWindow.AnyCallIsPlaying;
        }
    }
}
