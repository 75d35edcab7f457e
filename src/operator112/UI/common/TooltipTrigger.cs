/*
 * Holds what one object's tooltip should show: title, body text, icons, status line, skills and
 * people lists. On hover it pushes all of these into one shared Tooltip. UI elements use the
 * EventSystem pointer handlers, while collider objects use OnMouseEnter and OnMouseExit.
 * InitializeTooltipTrigger finds the shared instance lazily, preferring
 * Tooltip.CurentInstanceTooltip over a lookup by name, and can be run more than once. The
 * SetTooltip methods update the stored fields at any time. While displayed is true they also
 * rewrite the visible tooltip, so changes show without hovering again. With delayed set, a
 * coroutine waits out a configured delay before showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using JetBrains.Annotations;
using LocalizationEditor;
using TMPro;
using Unitycoding.UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.UI.common
{
	public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Shared by every trigger: while true, OnMouseEnter and OnMouseExit return at once, so
		/// collider-based tooltips neither open nor close.
		/// </summary>
		public static bool IsSceneTagTooltipOn;

		[SerializeField]
		private string instanceName = "Tooltip";

		/// <summary>
		/// True from a show until a hide; the setters check it to decide whether to also rewrite
		/// the live tooltip.
		/// </summary>
		public bool displayed;

		private float timeToHide;

		[SerializeField]
		public float width = 200f;

		/// <summary>
		/// Only the hover handlers honour this flag; ShowTooltip and HideToolTip ignore it.
		/// </summary>
		public bool blockMouseInput;

		private bool isTooltipTriggerInitialized;

		[SerializeField]
		private bool showBackground;

		public string nameText;

		public TooltipText tooltip;

		public string blockedBy = null;
		/// <summary>
		/// Passed to Tooltip.Show as the status text; most setters reset it to "hide".
		/// </summary>
		public string status;

		public Sprite icon;

		public Sprite icon2;

		public Sprite icon3;

		public Sprite secondaryIcon;

		public Color color = Color.white;

		public Sprite rankIcon;

		private Tooltip instance;

		public List<Skill> skills;

		public List<TeamMember> teamMembers;

		public List<PersonDetails> transportedDetails;
		/// <summary>
		/// When set, every initialization, including each Show and ShowTooltip, replaces nameText
		/// with the localized string, overriding any earlier SetTooltipName.
		/// </summary>
		public string translateKey;
		public string translateKeyDescription;
		public bool delayed;
		/// <summary>
		/// Kept so that a second pointer enter or a pointer exit can stop a pending delayed show.
		/// </summary>
		private Coroutine showRoutine;
		/// <summary>
		/// Body-only update; the status argument is stored but not pushed to the live tooltip.
		/// </summary>
		public void SetTooltip(TooltipText tooltipText, string status = "hide")
		{
			tooltip = tooltipText;
			this.status = status;
			if (displayed)
			{
				instance.text.text = tooltipText.text;
				// Prefixes a colour tag that colours all of the following text, for example
				// HexTextColor "#FF0000" and text "Hi" give "<color=#FF0000>Hi".
				instance.text.text = string.Format("<color={0}>{1}", tooltipText.HexTextColor, instance.text.text);
				instance.text.alignment = tooltipText.TextAlignmentOptions;
				instance.text.fontSize = tooltipText.textSize;
			}
		}

		/// <summary>
		/// Also resets status to "hide", but only the live title is refreshed.
		/// </summary>
		public void SetTooltipName(string nameText)
		{
			this.nameText = nameText;
			status = "hide";
			if (displayed)
			{
				instance.title.text = nameText;
			}
		}

		/// <summary>
		/// Full update; on a live tooltip it also refreshes the icons, status label and rank image,
		/// but not the skill list.
		/// </summary>
		public void SetTooltip(string nameText, TooltipText tooltipText, Sprite icon, Sprite icon2, Sprite icon3, Sprite secondaryIcon, Sprite rankIcon, string status = "hide", string blockedBy = null)
		{
			this.nameText = nameText;
			tooltip = tooltipText;
			this.icon = icon;
			this.icon2 = icon2;
			this.icon3 = icon3;
			this.secondaryIcon = secondaryIcon;
			this.rankIcon = rankIcon;
			this.status = status;
			this.blockedBy = blockedBy;
			if (displayed)
			{
				instance.title.text = nameText;
				instance.text.text = tooltipText.text;
				instance.text.text = string.Format("<color={0}>{1}", tooltipText.HexTextColor, instance.text.text);
				instance.text.alignment = tooltipText.TextAlignmentOptions;
				instance.text.fontSize = tooltipText.textSize;
				instance.primaryIconPartOne.sprite = icon;
				instance.primaryIconPartTwo.sprite = icon2;
				instance.primaryIconPartThree.sprite = icon3;
				instance.secondaryIconPartOne.sprite = secondaryIcon;
				instance.status.text = status;
				instance.rankImage.sprite = rankIcon;
			}
		}

		/// <summary>
		/// Like the full overload, but it sets skills and refreshes the live skill list, leaving
		/// status and blockedBy as they were.
		/// </summary>
		public void SetTooltip(string nameText, TooltipText tooltipText, Sprite icon, Sprite icon2, Sprite icon3, Sprite secondaryIcon, List<Skill> skills, Sprite rankIcon)
		{
			this.nameText = nameText;
			tooltip = tooltipText;
			this.icon = icon;
			this.secondaryIcon = secondaryIcon;
			this.rankIcon = rankIcon;
			this.icon2 = icon2;
			this.icon3 = icon3;
			this.skills = skills;
			if (displayed)
			{
				instance.title.text = nameText;
				instance.text.text = tooltipText.text;
				instance.text.text = string.Format("<color={0}>{1}", tooltipText.HexTextColor, instance.text.text);
				instance.text.alignment = tooltipText.TextAlignmentOptions;
				instance.text.fontSize = tooltipText.textSize;
				instance.primaryIconPartOne.sprite = icon;
				instance.primaryIconPartTwo.sprite = icon2;
				instance.primaryIconPartThree.sprite = icon3;
				instance.secondaryIconPartOne.sprite = secondaryIcon;
				instance.rankImage.sprite = rankIcon;
				instance.skillList.UpdateList(skills);
			}
		}

		/// <summary>
		/// The formatted price becomes the status string.
		/// </summary>
		public void SetEquipmentTooltip(string name, TooltipText description, List<Skill> skills, int price)
		{
			nameText = name;
			tooltip = description;
			this.skills = skills;
			status = CurrencyCharacters.GetFormattedAmount(price);
			if (!displayed)
			{
				return;
			}
			instance.title.text = name;
			instance.text.text = string.Format("<color={0}>{1}", description.HexTextColor, description.text);
			// TMP margins are (left, top, right, bottom); this keeps the first three and sets the
			// bottom margin to 10.
			instance.text.margin = new Vector4(instance.text.margin.x, instance.text.margin.y, instance.text.margin.z, 10);
			instance.skillList.UpdateList(skills);
		}

		/// <summary>
		/// Only stores the localized label; UpdateTooltip or the next show pushes it to the
		/// tooltip. WORKING and THINKING share one label, and any unlisted value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void SetStatus(OnsiteUnit.OnsiteStatusType statusType)
		{
			switch (statusType)
			{
			case OnsiteUnit.OnsiteStatusType.RETURNING:
				status = LEManager.Get("text.descriptions.Returning");
				break;
			case OnsiteUnit.OnsiteStatusType.FIGHTING:
				status = LEManager.Get("text.descriptions.Fighting");
				break;
			case OnsiteUnit.OnsiteStatusType.AIDING:
				status = LEManager.Get("text.descriptions.Aiding");
				break;
			case OnsiteUnit.OnsiteStatusType.WORKING:
			case OnsiteUnit.OnsiteStatusType.THINKING:
				status = LEManager.Get("text.descriptions.Resolving");
				break;
			case OnsiteUnit.OnsiteStatusType.MOVING:
				status = LEManager.Get("text.descriptions.Moving");
				break;
			case OnsiteUnit.OnsiteStatusType.REPRIMAND:
				status = LEManager.Get("text.descriptions.Testifying witness");
				break;
			case OnsiteUnit.OnsiteStatusType.WRITING_TICKET:
				status = LEManager.Get("text.descriptions.Writing ticket");
				break;
			case OnsiteUnit.OnsiteStatusType.EXTINGUISHING_FIRE:
				status = LEManager.Get("text.descriptions.Extinguishing fire");
				break;
			case OnsiteUnit.OnsiteStatusType.TRANSPORTING_INJURED:
				status = LEManager.Get("text.descriptions.Transporting injured");
				break;
			case OnsiteUnit.OnsiteStatusType.HANDCUFFING:
				status = LEManager.Get("text.descriptions.Handcuffing suspect");
				break;
			case OnsiteUnit.OnsiteStatusType.TRANSPORTING_SUSPECT:
				status = LEManager.Get("text.descriptions.Transporting suspect");
				break;
			default:
				throw new ArgumentOutOfRangeException("statusType", statusType, null);
			}
		}

		private void Start()
		{
			this.InitializeTooltipTrigger();
		}

		/// <summary>
		/// Instance lookup runs only while instance is null; the translation steps run on every
		/// call.
		/// </summary>
		private void InitializeTooltipTrigger()
		{
			if (this.instance == null)
			{
				if (Tooltip.CurentInstanceTooltip != null)
				{
					this.instance = Tooltip.CurentInstanceTooltip;
				}
				else
				{
					this.instance = UIUtility.Find<Tooltip>(this.instanceName);
					// This error is logged whenever the name lookup path is taken, even if the
					// lookup succeeds.
					Debug.LogError("TooltipTriger Tooltip not exists shoud not hapend");
				}
				// Once the component is disabled, this check and those in the mouse handlers keep
				// later calls from logging again.
				if (this.enabled && this.instance == null)
				{
					Debug.LogWarningFormat("Couldn't find instance of type Tooltip with name: {0}. Tooltips will be disable", new object[]
					{
						this.instanceName
					});
					this.enabled = false;
				}
			}
			if (!string.IsNullOrEmpty(translateKey))
			{
				nameText = LEManager.Get(translateKey);
				status = "hide";
			}

			if (!string.IsNullOrEmpty(translateKeyDescription))
			{
				// Replaces any body set through SetTooltip with white, 12-point, left-aligned
				// localized text.
				tooltip = new TooltipText (LEManager.Get(translateKeyDescription), "#FFFFFF", 12f, TextAlignmentOptions.Left);
				status = "hide";
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (blockMouseInput)
			{
				return;
			}
			// A new enter restarts the countdown instead of stacking a second coroutine.
			if (delayed)
			{
				if (showRoutine != null)
				{
					StopCoroutine(showRoutine);
				}
				showRoutine = StartCoroutine(DelayedShow());
			}
			else
			{
				this.Show();
			}
		}

		/// <summary>
		/// Initialization runs on each show so that translated name and description are re-read;
		/// wasShow lets OnDisable close the tooltip later.
		/// </summary>
		private void Show()
		{
		    this.displayed = true;
		    this.timeToHide = 0f;
			InitializeTooltipTrigger();	
			wasShow = true;
			instance.Show(nameText, tooltip, icon, icon2, icon3, null, width, status, Tooltip.StatusType.GREEN, skills, secondaryIcon, color, teamMembers, transportedDetails, blockedBy, rankIcon);	
		}
		
		/// <summary>
		/// Counts the delay down by frame time, so a 0.5 s delay at 60 fps shows after about 30
		/// frames.
		/// </summary>
		public IEnumerator DelayedShow()
		{
			float time = Singleton<Config>.instance.devConfig.game.tooltipDelayUI;
			while (time > 0)
			{
				time -= Time.deltaTime;
				yield return null;
			}
			Show();
			showRoutine = null;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// The pending show is stopped before the blockMouseInput check, so it is cancelled
			// even while input is blocked.
			if (showRoutine != null)
			{
				StopCoroutine(showRoutine);
			}
			if (blockMouseInput)
			{
				return;
			}
			this.displayed = false;
			if (instance != null)
			{
				// Closes the shared tooltip, whichever trigger last filled it.
				instance.Close();
			}
		}
		/// <summary>
		/// Set by every show path and cleared only in OnDisable.
		/// </summary>
		private bool wasShow;

		/// <summary>
		/// Closes the shared tooltip if this trigger has shown it since it was last disabled.
		/// </summary>
		private void OnDisable()
		{
			if (wasShow && instance != null)
			{
				wasShow = false;
				instance.Close();
			}
		}

		/// <summary>
		/// Collider path: it skips showing during a running cutscene, when the pointer is over UI,
		/// or while IsSceneTagTooltipOn is set. It relies on Start having run, because it does not
		/// initialize.
		/// </summary>
		private void OnMouseEnter()
		{
			if (Cutscenes.instance != null && Cutscenes.instance.IsCutsceneRunning())
			{
				return;
			}
			if (blockMouseInput)
			{
				return;
			}
			if (this.instance == null)
			{
				if (this.enabled)
				{
					Debug.LogError("Tooltip was no initialized");
				}
				return;
			}
			if (EventSystem.current.IsPointerOverGameObject() == true || IsSceneTagTooltipOn == true)
			{
				return;
			}
			this.displayed = true;
			this.timeToHide = 0f;
			wasShow = true;
			this.instance.Show(this.nameText, this.tooltip, this.icon, this.icon2, this.icon3, null, this.width, this.status, Tooltip.StatusType.GREEN, this.skills, this.secondaryIcon, this.color, this.teamMembers, this.transportedDetails, blockedBy, rankIcon);
		}

		/// <summary>
		/// Unlike OnMouseEnter, this does not check whether the pointer is over UI, so it still
		/// closes the tooltip after an enter that was skipped.
		/// </summary>
		private void OnMouseExit()
		{
			if (IsSceneTagTooltipOn == true)
			{
				return;
			}
			if (blockMouseInput)
			{
				return;
			}
			displayed = false;
			if (this.instance != null)
			{
				this.instance.Close();
			}
			else if (this.enabled)
			{
				Debug.LogError("OnMouseExit TooltipTriger this.instance");
			}
		}
		
		/// <summary>
		/// Shows at once from code, with no delay and no blockMouseInput check.
		/// </summary>
		public void ShowTooltip()
		{
			this.InitializeTooltipTrigger();
			this.displayed = true;
			this.timeToHide = 0f;
			wasShow= true;
			this.instance.Show(this.nameText, this.tooltip, this.icon, this.icon2, this.icon3, null, this.width, this.status, Tooltip.StatusType.GREEN, this.skills, this.secondaryIcon, this.color, this.teamMembers, this.transportedDetails, blockedBy, rankIcon);
		}

		/// <summary>
		/// Pushes status and skills without checking displayed; instance must already be resolved.
		/// </summary>
		public void UpdateTooltip()
		{
			this.instance.SetStatus(this.status);
			this.instance.UpdateSkillList(this.skills);
		}

		public void HideToolTip()
		{
			this.displayed = false;
			// The Unity object bool conversion also treats a destroyed Tooltip as missing.
			if ((bool)this.instance)
			{
				this.instance.Close();
			}
		}
	}
}
