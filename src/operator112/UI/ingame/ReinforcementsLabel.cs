/*
 * Drives one purchasable reinforcement squad button in the in-game panel, from pricing and tooltip
 * through placement to spawning. Clicking the button enters a placement mode, and Update then
 * reads mouse clicks until the player either picks a scene or map point or cancels. A confirmed
 * pick starts SpawnReinforcement on the shared coroutine runner. That coroutine finds a starting
 * position, buys the squad, waits out a fixed delay and then asks GameManager to spawn it. Money
 * and weather events keep the button's enabled state in step through a set of block-reason flags.
 */
namespace com.drarezo.operator112.UI.ingame
{
	using Assets.Scripts.General;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.UI.management;
	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.gamelogic.content;
	using com.drarezo.operator112.gamelogic.incidents;
	using com.drarezo.operator112.gamelogic.squads;
	using com.drarezo.operator112.gamelogic.teammembers;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.managers_;
	using com.drarezo.operator112.notifications;
	using com.drarezo.operator112.utils;
	using com.drarezo.utilities;
	using com.drarezo.utilities.dlc;
	using com.drarezo.utilities.templates;
	using com.drarezo.worldmaker.data;
	using com.drarezo.worldmaker.data.weather;
	using LocalizationEditor;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using Debug = UnityEngine.Debug;

public class ReinforcementsLabel : NewVehicleLabelBase<PredefinedSquad>
	{
		/// <summary>
		/// Crew rolled in advance for the next purchase. The tooltip shows these same members, and
		/// they are then passed to CreateReinforcement, so the squad that arrives matches what was
		/// previewed.
		/// </summary>
		private readonly List<TeamMember> nextSquadMembers;

		/// <summary>
		/// Flags for every reason currently blocking a purchase. The money and weather handlers
		/// each set or clear only their own flag.
		/// </summary>
		private ReinforcementBlockReason blockedBy;

		/// <summary>
		/// Shared by every label, since it is static.
		/// </summary>
		public static readonly SquadFactory SquadFactory = new SquadFactory();

		public TextMeshProUGUI priceField;

		/// <summary>
		/// True while the reinforcement cursor is waiting for a placement click. Update does
		/// nothing while this is false.
		/// </summary>
		private bool selected;

		[SerializeField]
		private GameObject disabledImage;

		[SerializeField]
		private Sprite vehicleBackground;

		[SerializeField]
		private UnitColors unitColors;

		private SwapGradientOnHover buttonSwapGradient;

		[SerializeField]
		private Material disabledGradient;

		[SerializeField]
		private Material enabledGradient;

		[SerializeField]
		private Image buttonImage;

		/// <summary>
		/// Taken from the vehicle type at selection time. It makes Update check water spawn points
		/// under the cursor and makes SpawnReinforcement use the closest water spawn point.
		/// </summary>
		private bool isWaterUnit;

		private RaycastHit hit;

		public ReinforcementsLabel()
		{
            
            nextSquadMembers = new List<TeamMember>();
		}

		/// <summary>
		/// Enters placement mode: other unit selections are cleared and the reinforcement cursor
		/// shows this vehicle's icon. The actual spawn happens later in Update.
		/// </summary>
		protected override void ButtonAction()
		{
			selected = true;
			MonoBehaviourSingleton<GameManager>.instance.DeselectAllUnits();
			MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.Show(vehicleIcon.Icon.sprite);
			Debug.Log("Select scene for reinforcements");
			isWaterUnit = GameContent.instance.GetVehicleTypeById(Element.vehicleType).IsWaterVehicle();
		}

		/// <summary>
		/// ARMY squads pass even when LevelDataHelper.CanBuy rejects them. Every other type needs
		/// CanBuy to succeed.
		/// </summary>
		protected override bool CanBuyVehicle()
		{
			return Element != null && (LevelDataHelper.CanBuy(Element) || Element.type == ManagementObject.ObjectType.ARMY);
		}

		/// <summary>
		/// ARMY squads are paid with reputation or public order, depending on the level's
		/// publicOrder setting, so their price is shown as a deduction: a price of 50 reads "-50 "
		/// followed by the localized word. Other types show a localized prefix and a formatted
		/// currency amount. If localization throws, the error is only logged and the tooltip is
		/// still built.
		/// </summary>
		protected override void UpdateElementData(PredefinedSquad element)
		{
			base.UpdateElementData(element);
			try
			{
				if (element.type == ManagementObject.ObjectType.ARMY)
				{
					string str = !LevelDataHelper.GetLevelData().publicOrder ? LEManager.Get("text.descriptions.Reputation") : LEManager.Get("text.descriptions.PublicOrder");
					priceField.text = "-" + element.Price + " " + str;
				}
				else
				{
					priceField.text = LEManager.Get("text.descriptions.CALLSpecial") + CurrencyCharacters.GetFormattedAmountWithSpace(element.Price);
				}
			}
			catch
			{
				Debug.LogError("LEManager.Get string.Format");
			}
			SetupTooltip(element);
		}

		/// <summary>
		/// Fills the tooltip with the vehicle icon, a color for the unit type, the name and stat
		/// rows, then rolls a fresh crew into nextSquadMembers. Any type other than POLICE,
		/// MEDICAL, FIRE or ARMY throws ArgumentOutOfRangeException.
		/// </summary>
		private void SetupTooltip(PredefinedSquad element)
		{
			VehicleInstance vehicle = new VehicleInstance(element.vehicleType);
			tooltipTrigger.icon = vehicleBackground;
			tooltipTrigger.icon2 = vehicle.VehicleIcon;
			ManagementObject.ObjectType type = element.type;
			switch (type)
			{
			case ManagementObject.ObjectType.POLICE:
				tooltipTrigger.color = unitColors.policeColor;
				break;
			case ManagementObject.ObjectType.MEDICAL:
				tooltipTrigger.color = unitColors.medicalColor;
				break;
			case ManagementObject.ObjectType.FIRE:
				tooltipTrigger.color = unitColors.fireColor;
				break;
			case ManagementObject.ObjectType.ARMY:
				tooltipTrigger.color = unitColors.armyColor;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
			tooltipTrigger.nameText = GetName(element);
			List<Skill> skills;
			// skills and skills2 point to the same list, so the rows added below do end up in the
			// tooltip.
			List<Skill> skills2 = skills = new List<Skill>
			{
				new Skill(LEManager.Get("text.descriptions.Top speed"), vehicle.VehicleType.MaxSpeed, 300f)
			};
			// The transport seats and water capacity rows appear only when the vehicle has a
			// positive value for them. Top speed is always listed.
			if (vehicle.VehicleType.TransportSeats > 0)
			{
				skills.Add(new Skill(LEManager.Get("text.descriptions.Transport seats"), vehicle.VehicleType.TransportSeats, 6f));
			}
			if ((double)vehicle.VehicleType.WaterCapacity > 0.0)
			{
				skills.Add(new Skill(LEManager.Get("text.descriptions.Water capacity"), vehicle.VehicleType.WaterCapacity, 40f));
			}
			tooltipTrigger.skills = skills2;
			tooltipTrigger.status = "hide";
			// The list is cleared before refilling because the tooltip holds the same list
			// instance, which changes in place whenever it is rerolled.
			nextSquadMembers.Clear();
			using (IEnumerator<PredefinedSquadMember> enumerator = ((IEnumerable<PredefinedSquadMember>)element.members).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PredefinedSquadMember current = enumerator.Current;
					TeamMember item = SquadFactory.RandomizeTeamMember(current.memberType, current.gearType);
					nextSquadMembers.Add(item);
				}
			}
			tooltipTrigger.teamMembers = nextSquadMembers;
		}

		protected override string GetName(PredefinedSquad obj)
		{
			return LEManager.Get($"text.names.{obj.id}");
		}

		protected override string GetTooltipText(PredefinedSquad obj)
		{
			return LEManager.Get($"text.descriptions.{obj.id}");
		}

		protected override VehicleType GetVehicleType(PredefinedSquad obj)
		{
			return Singleton<GameContent>.instance.GetVehicleTypeById(obj.vehicleType);
		}

		/// <summary>
		/// Evaluates the money and weather state once, then subscribes so the state is re-evaluated
		/// each time the panel opens and each time money or weather time changes. OnDestroy removes
		/// these same handlers.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			buttonSwapGradient = button.GetComponent<SwapGradientOnHover>();
			UpdateState();
			UnitsReinforcementsPanel.OnReinforcementsPanelOpen += UpdateState;
			LevelDataHelper.MoneyUpdated += UpdateMoneyAmount;
			LevelDataHelper.WeatherTimeChanged += UpdateWeatherCondition;
		}

		private void Update()
		{
			if (selected)
			{
				if (isWaterUnit)
				{
					// A water unit may only be placed where the ray under the mouse hits something
					// that has a water spawn point. A miss disables the cursor as well.
					if (Physics.Raycast(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Cam.ScreenPointToRay(Input.mousePosition), out hit, float.PositiveInfinity))
					{
						MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.IsDisabled = !MonoBehaviourSingleton<GameManager>.instance.CityArea.HasTargetWaterSpawnPoint(hit.point);
					}
					else
					{
						MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.IsDisabled = true;
					}
				}
				if (Input.GetMouseButtonDown(0) && !MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.IsDisabled)
				{
					MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.Hide();
					// Hovering an incident's scene tag targets that scene, passing its location
					// and the scene itself. Otherwise the world point under the mouse is used. If
					// that raycast also misses, nothing spawns, but placement mode still ends.
					if (MonoBehaviourSingleton<GameManager>.instance.userInput.objectOnCursor is SceneTag)
					{
						SceneTag sceneTag = (SceneTag)MonoBehaviourSingleton<GameManager>.instance.userInput.objectOnCursor;
						// Runs on the shared CoroutineRunner rather than on this label, so the
						// coroutine's lifetime is tied to the runner.
						MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(SpawnReinforcement(sceneTag.scene.IncidentScene.Location.position, sceneTag.scene));
					}
					else if (Physics.Raycast(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hitInfo, float.PositiveInfinity))
					{
						MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(SpawnReinforcement(hitInfo.point));
					}
					selected = false;
				}
				else if (Input.GetMouseButtonDown(1) || InputManager.GetKeyDown(KeyCode.Escape))
				{
					MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.Hide();
					selected = false;
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the static events so they stop holding and calling a destroyed label.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			LevelDataHelper.MoneyUpdated -= UpdateMoneyAmount;
			LevelDataHelper.WeatherTimeChanged -= UpdateWeatherCondition;
			UnitsReinforcementsPanel.OnReinforcementsPanelOpen -= UpdateState;
		}

		/// <summary>
		/// Rechecks affordability and DUTY mode at the moment of the click. The start time is taken
		/// before the position search, so the search counts toward the fixed arrival delay.
		/// </summary>
		private IEnumerator SpawnReinforcement(Vector3 target, com.drarezo.operator112.gamelogic.incidents.Scene targetScene = null)
		{
			if (!LevelDataHelper.CanBuy(Element) || MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.DUTY)
			{
				yield break;
			}
			float startTime = TimeController.TimeSinceDutyStart;
			GameObject reinforcementCursor = MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.SpawnCursor(target);
			CoroutineResponse<Vector3?> response = new CoroutineResponse<Vector3?>();
			if (isWaterUnit)
			{
				// Water units take the closest water spawn point directly. Other units search for
				// their home point of interest near the target scene, or near the clicked point.
				response.responseObject = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestWaterSpawnPoint(target);
			}
			else if (targetScene != null)
			{
				if (targetScene.sceneMovement != null)
				{
					yield return GetStartingPosition(targetScene.sceneMovement.AttachedToNode, response);
				}
				else
				{
					yield return GetStartingPosition(targetScene.IncidentScene.Location.position, response);
				}
			}
			else
			{
				yield return GetStartingPosition(target, response);
			}
			// When no starting position is found, nothing is bought. The player gets a 4-second
			// notice and the placeholder cursor is removed.
			if (!response.responseObject.HasValue)
			{
				MonoBehaviourSingleton<Notifications>.instance.Show(LEManager.Get("text.descriptions.notif_cant_send_reinforcements"), NotificationType.INFO, 4f);
				MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.DespawnCursor(reinforcementCursor);
			}
			else
			{
				// Buys the squad, then rerolls the tooltip only after CreateReinforcement has used
				// nextSquadMembers. The next purchase therefore shows a new crew.
				MonoBehaviourSingleton<ManagementController>.instance.Buy(Element);
				Vector3 reinforcementPosition = response.responseObject.Value;
				Squad squad = SquadFactory.CreateReinforcement(Element, nextSquadMembers);
				squad.AssignedToPlace = reinforcementPosition;
				SetupTooltip(Element);
				// Waits until 6 seconds of duty time have passed since the click. For example, a
				// start at 100 with a 1.5-second search leaves the squad waiting until the time
				// reaches 106.
				while (TimeController.TimeSinceDutyStart - startTime < 6f)
				{
					yield return null;
				}
				MonoBehaviourSingleton<GameManager>.instance.InGameUI.reinforcementsCursor.DespawnCursor(reinforcementCursor);
				MonoBehaviourSingleton<GameManager>.instance.SpawnReinforcement(squad, target, targetScene, GetName(Element));
				if (squad.unit != null)
				{
					// The unit's normal-state position is the clicked target, not the starting
					// position it spawned from.
					squad.unit.SetNormalStatePosition(target);
				}
				else
				{
					Debug.LogError("278 squad.unit==null");
				}
			}
		}

		/// <summary>
		/// Maps the squad type to the point of interest it leaves from: fire station, hospital or
		/// police station. ARMY and any other type start from a border road. The result is written
		/// into response.
		/// </summary>
		private IEnumerator GetStartingPosition(Vector3 target, CoroutineResponse<Vector3?> response)
		{
			ManagementObject.ObjectType elementType = Element.type;
			PoiType poiType;
			switch (elementType)
			{
			case ManagementObject.ObjectType.FIRE:
				poiType = PoiType.FIRE_STATION;
				break;
			case ManagementObject.ObjectType.MEDICAL:
				poiType = PoiType.HOSPITAL;
				break;
			case ManagementObject.ObjectType.POLICE:
				poiType = PoiType.POLICE_STATION;
				break;
			default:
				poiType = PoiType.BORDER_ROAD;
				break;
			}
			yield return MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestSpawnPointOfType(poiType, target, response);
		}

		/// <summary>
		/// Sets the weather flag when this vehicle type will be immobilized at the given time. The
		/// button is re-enabled only once no other block reason remains; for example, if money is
		/// still short, clearing the weather flag leaves the button disabled.
		/// </summary>
		private void UpdateWeatherCondition(int time)
		{
			if (Element == null)
			{
				return;
			}
			if (UnitsWeatherPenalty.WillBeImmobilized(time, Singleton<GameContent>.instance.GetVehicleTypeById(Element.vehicleType)))
			{
				blockedBy |= ReinforcementBlockReason.Weather;
				DisableBuyButton();
			}
			else
			{
				blockedBy &= ~ReinforcementBlockReason.Weather;
				if (blockedBy.Equals(ReinforcementBlockReason.None))
				{
					EnableBuyButton();
				}
			}
		}

		/// <summary>
		/// Works like the weather handler, but for the price. Money exactly equal to the price
		/// counts as enough.
		/// </summary>
		private void UpdateMoneyAmount(int money)
		{
			if (Element == null)
			{
				return;
			}
			if (money < Element.Price)
			{
				blockedBy |= ReinforcementBlockReason.Money;
				DisableBuyButton();
			}
			else
			{
				blockedBy &= ~ReinforcementBlockReason.Money;
				if (blockedBy.Equals(ReinforcementBlockReason.None))
				{
					EnableBuyButton();
				}
			}
		}

		private void EnableBuyButton()
		{
			button.interactable = true;
			// The hover gradient component is optional; it is looked up from the button in Start.
			if ((bool)buttonSwapGradient)
			{
				buttonSwapGradient.enabled = true;
			}
			buttonImage.material = enabledGradient;
		}

		private void DisableBuyButton()
		{
			button.interactable = false;
			if ((bool)buttonSwapGradient)
			{
				buttonSwapGradient.enabled = false;
			}
			buttonImage.material = disabledGradient;
		}

		/// <summary>
		/// Re-evaluates both block reasons from the current weather time and the level's money.
		/// </summary>
		private void UpdateState()
		{
			UpdateWeatherCondition(MonoBehaviourSingleton<GameManager>.instance.currentWeatherTime);
			UpdateMoneyAmount(LevelDataHelper.GetLevelData().money);
		}
	}
}
