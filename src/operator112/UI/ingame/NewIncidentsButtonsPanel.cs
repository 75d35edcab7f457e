/*
 * Drives the in-game alert buttons for new incidents and incoming calls. Scenes passed to
 * NotifyNewScene queue in unclickedScenes, and the scene at the front of that queue sets the label
 * count, the hologram sprite and the scene icon. The incident button and its alert bar animate in
 * when the queue goes from empty to one entry, and animate out when RemoveScene empties it.
 * Pressing the call button, or a forced call raised by CallWindow, hides the button and starts a
 * conversation through the GameManager's incidentInfo. Event subscriptions made in Awake and Start
 * are removed again in OnDestroy.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
	public class NewIncidentsButtonsPanel : MonoBehaviour
	{
		public Animator newIncidentAnimator;

		public Animator newCallAnimator;

		public Animator callAlertBarAnimator;

		public Animator incidentAlertBar;

		public Button newCallButton;

		public Button newIncidentButton;

		public Button viewOnlnyModeButton;

		public Toggle bossToggle;

		[SerializeField]
		private RectTransformWidthBaseOnChildrenCount _rectTransformWidthBaseOnChildrenCount;

		[SerializeField]
		private Image callAlertBarImage;

		[SerializeField]
		private TextMeshProUGUI unclickedIncidentsLabel;

		[SerializeField]
		private AudioSource NotifySound;

		[SerializeField]
		private Image incidentHologramImage;

		[SerializeField]
		private Sprite[] incidentHologramColor;

		[SerializeField]
		private UISceneIcon uiSceneIcon;

		/// <summary>
		/// Hash of the "IsShown" parameter, computed once and used by both button animators; the
		/// alert bar animators use the string parameter "show" instead.
		/// </summary>
		private static readonly int SHOWN_ANIM = Animator.StringToHash("IsShown");

		/// <summary>
		/// Scenes that were notified and not yet removed. Index 0 is the scene the incident button
		/// opens and the scene the label, hologram and icon describe.
		/// </summary>
		private List<Scene> unclickedScenes = new List<Scene>();

		private bool isConversationButtonActive;

		/// <summary>
		/// Scene whose sceneUpdateSceneIcon event is currently subscribed, so the handler can be
		/// moved when the front of the queue changes.
		/// </summary>
		private Scene lastlastScene;

		public bool IsConversationButtonActive => isConversationButtonActive;

		private void Awake()
		{
			ButtonAssignment.Assign(newIncidentButton, ShowLastUnseenScene);
			ButtonAssignment.Assign(newCallButton, StartNewConversationButton);
			ButtonAssignment.Assign(viewOnlnyModeButton, ViewOnlnyModeButtonOnClick);
			// Clears listeners added at runtime, so BossModeToggle is the only code-added handler
			// even if Awake runs on a toggle that already has one.
			bossToggle.onValueChanged.RemoveAllListeners();
			bossToggle.onValueChanged.AddListener(BossModeToggle);
			AudioMixer.MainVolumeChanged += AudioVolumeChanged;
			AudioMixer.BackgroundVolumeChanged += AudioVolumeChanged;
			CallWindow.OnCallForced += StartNewConversationButton;
			ProgressData.UnlockedFeatures += UnlockBossButton;
			// Applies the current volumes once at startup, because the mixer events only report
			// later changes.
			AudioVolumeChanged();
		}

		private void OnDestroy()
		{
			AudioMixer.MainVolumeChanged -= AudioVolumeChanged;
			AudioMixer.BackgroundVolumeChanged -= AudioVolumeChanged;
			CallWindow.OnCallForced -= StartNewConversationButton;
			ProgressData.UnlockedFeatures -= UnlockBossButton;
			// Guards teardown when the GameManager singleton is already gone.
			if (MonoBehaviourSingleton<GameManager>.instance != null)
			{
				MonoBehaviourSingleton<GameManager>.instance.ManagementStarted -= ActivateManagementButton;
			}
		}

		private void Start()
		{
			MonoBehaviourSingleton<GameManager>.instance.ManagementStarted += ActivateManagementButton;
			// Applies the unlock state of the loaded level at startup; later changes arrive
			// through ProgressData.UnlockedFeatures.
			if (LevelDataHelper.GetLevelData() != null)
			{
				UnlockBossButton(LevelDataHelper.GetLevelData().progressData);
			}
		}

		public void AudioVolumeChanged()
		{
			// Notification volume is the product of both levels, e.g. main 0.8 and background 0.5
			// give 0.4.
			NotifySound.volume = AudioMixer.Main * AudioMixer.Background;
		}

		private void ActivateManagementButton(int dutyNumber)
		{
			// Disabled only in campaign play on duty 0. A campaign at duty 0 gives false, a
			// campaign at duty 1 gives true, and outside a campaign the button is always
			// interactable.
			viewOnlnyModeButton.interactable = !(MonoBehaviourSingleton<GameManager>.instance.levelData.campaignData.isCampaignPlay && dutyNumber < 1);
		}

		private void UnlockBossButton(ProgressData progressData)
		{
			bossToggle.gameObject.SetActive(progressData.dispatchersUnlocked);
			// Showing or hiding the toggle changes the child count, so the width-by-children
			// layout is recalculated.
			_rectTransformWidthBaseOnChildrenCount.UpdateSize();
		}

		private void ShowLastUnseenScene()
		{
			// Does nothing when no scene is queued.
			if (unclickedScenes.Count > 0)
			{
				Scene scene = unclickedScenes[0];
				scene.OnClick();
			}
		}

		public void NotifyNewScene(Scene scene)
		{
			// Scenes flagged dontNotify skip the queue, the sound and the animation entirely.
			if (!scene.IncidentScene.dontNotify)
			{
				unclickedScenes.Add(scene);
				UpdateIncidentsLabel();
				NotifySound.Play();
				// The sound plays for every notification, but the button animates in only on the
				// empty-to-one transition.
				if (unclickedScenes.Count == 1)
				{
					newIncidentAnimator.SetBool(SHOWN_ANIM, value: true);
					incidentAlertBar.SetBool("show", value: true);
				}
			}
		}

		public void RemoveScene(Scene scene)
		{
			// Remove returns false for a scene that is not queued, so the label and animations
			// stay as they are; Spoted is still set either way.
			if (unclickedScenes.Remove(scene))
			{
				UpdateIncidentsLabel();
				if (unclickedScenes.Count == 0)
				{
					newIncidentAnimator.SetBool(SHOWN_ANIM, value: false);
					incidentAlertBar.SetBool("show", value: false);
				}
			}
			scene.Spoted = true;
		}

		private void UpdateIncidentsLabel()
		{
			// When this dev config flag is off, the label, hologram sprite and icon are not
			// refreshed at all.
			if (Singleton<Config>.instance.devConfig.optimizationConfig.UpdateText2)
			{
				string text = LEManager.Get("text.descriptions.INCIDENT");
				// The localized text receives the queue count as format argument 0.
				unclickedIncidentsLabel.text = string.Format(text, unclickedScenes.Count);
				if (unclickedScenes.Count > 0)
				{
					Scene scene = unclickedScenes[0];
					UpdateIncidentsLabel2(scene);
				}
			}
		}

		/// <summary>
		/// Moves the icon-change subscription from the previous front scene to this one, so updates
		/// from only one scene reach the panel, then refreshes immediately.
		/// </summary>
		private void UpdateIncidentsLabel2(Scene lastScene)
		{
			if (lastlastScene != null)
			{
				lastlastScene.sceneUpdateSceneIcon -= UpdateIncidentsLabel3;
			}
			lastlastScene = lastScene;
			lastlastScene.sceneUpdateSceneIcon += UpdateIncidentsLabel3;
			UpdateIncidentsLabel3(lastScene);
		}

		private void UpdateIncidentsLabel3(Scene scene)
		{
			Scene.SceneType sceneTypeView = scene.SceneTypeView;
			SetIncidentAlertBarColor(sceneTypeView);
			uiSceneIcon.UpdateIcon(scene);
		}

		/// <summary>
		/// The order of the tests matters. Exact SEARCH or SCENARIO_EVENT gives sprite 3 and exact
		/// BIGFIRE gives sprite 1. Otherwise the bits are tested for police, then fire, then
		/// medical, so POLICE|MEDICAL gives sprite 0. The array needs at least four entries.
		/// </summary>
		private void SetIncidentAlertBarColor(Scene.SceneType sceneType)
		{
			if (sceneType == Scene.SceneType.SEARCH || sceneType == Scene.SceneType.SCENARIO_EVENT)
			{
				incidentHologramImage.sprite = incidentHologramColor[3];
			}
			else if (sceneType == Scene.SceneType.BIGFIRE)
			{
				incidentHologramImage.sprite = incidentHologramColor[1];
			}
			else if ((sceneType & Scene.SceneType.POLICE) == Scene.SceneType.POLICE)
			{
				incidentHologramImage.sprite = incidentHologramColor[0];
			}
			else if ((sceneType & Scene.SceneType.FIRE) == Scene.SceneType.FIRE)
			{
				incidentHologramImage.sprite = incidentHologramColor[1];
			}
			else if ((sceneType & Scene.SceneType.MEDICAL) == Scene.SceneType.MEDICAL)
			{
				incidentHologramImage.sprite = incidentHologramColor[2];
			}
			else
			{
				incidentHologramImage.sprite = incidentHologramColor[0];
			}
		}

		public void ViewOnlnyModeButtonOnClick()
		{
			MonoBehaviourSingleton<ManagementController>.instance.ChangeViewOnlny(true);
		}

		private void BossModeToggle(bool state)
		{
			if (state)
			{
				// Boss mode on: shows the merged-scenes layer, changes the camera clamp, and
				// re-reports zoom at the current camera height so zoom listeners refresh.
				ViewData.ChangeLayerVisibility(MapLayer.MERGED_SCENES, isVisible: true);
				MonoBehaviourSingleton<CameraManager>.instance.GameCamera.SetDutyClamp(false, false);
				MonoBehaviourSingleton<CameraManager>.instance.GameCamera.TriggerOnZoomChanged(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
				// Pausing is skipped with no level data or on EXPERT difficulty; the off branch
				// uses the same test, so pause and unpause pair up while the difficulty is
				// unchanged.
				if (LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().dificulty != LevelData.Dificulty.EXPERT)
				{
					TimeController.PauseGame();
				}
			}
			else
			{
				ViewData.ChangeLayerVisibility(MapLayer.MERGED_SCENES, isVisible: false);
				MonoBehaviourSingleton<CameraManager>.instance.GameCamera.SetDutyClamp(false, true);
				MonoBehaviourSingleton<CameraManager>.instance.GameCamera.TriggerOnZoomChanged(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
				if (LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().dificulty != LevelData.Dificulty.EXPERT)
				{
					TimeController.UnPauseGame();
				}
			}
		}

		public void StartNewConversationButton()
		{
			// The button and alert bar are hidden before the incident info scrolls in and the
			// conversation starts.
			HideNewConversationButton();
			IncidentInfo incidentInfo = MonoBehaviourSingleton<GameManager>.instance.incidentInfo;
			incidentInfo.ScrollIn(true);
			incidentInfo.CallWindow.StartConversation();
		}

		public void HideNewConversationButton()
		{
			isConversationButtonActive = false;
			newCallAnimator.SetBool(SHOWN_ANIM, value: false);
			callAlertBarAnimator.SetBool("show", value: false);
		}

		/// <summary>
		/// The timeout is handed to the call alert bar animator as the float "timeout"; it defaults
		/// to 0.
		/// </summary>
		public void ShowNewConversationButton(float timeout = 0f)
		{
			isConversationButtonActive = true;
			newCallAnimator.SetBool(SHOWN_ANIM, value: true);
			callAlertBarAnimator.SetBool("show", value: true);
			callAlertBarAnimator.SetFloat("timeout", timeout);
		}

		public void SetCallAlertProgressBar(float progressValue)
		{
			// Lerp starts at the target 1 - progress and moves toward the current fill by
			// deltaTime. For example, progress 0.25, fill 1 and deltaTime 0.02 give 0.75 + 0.25 *
			// 0.02 = 0.755.
			callAlertBarImage.fillAmount = Mathf.Lerp(1f - progressValue, callAlertBarImage.fillAmount, Time.deltaTime);
		}
	}
}
