/*
 * Drives the district selection panel before a game starts. In campaign mode districts start
 * disabled and the start button is not priced. In a free game the player picks a career stage,
 * whose milestone sets the career point budget and minimum spend, and each change to the chosen
 * districts reruns SetStartButton to price the selection and either enable the button or explain
 * why not. The cost and available points are mirrored into static fields so other code can read
 * them without a panel reference. In a campaign with an autosave, the start button goes through a
 * confirmation popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.geo;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.districtsView
{
	public class DistrictsViewSelectPanel : DistrictsViewPanel
	{
		[SerializeField]
		private TextMeshProUGUI cityInfo;

		[SerializeField]
		private TextMeshProUGUI populationLabel;

		[SerializeField]
		private TextMeshProUGUI populationCount;

		[SerializeField]
		private RectTransform layoutGroup;

		[SerializeField]
		public TextMeshProUGUI textTopInfo;

		[SerializeField]
		public Animator topInfoAnimator;

		[SerializeField]
		public Image topInfoImage;

		[SerializeField]
		public Sprite topInfoCampaignSprite;

		[SerializeField]
		public Sprite topInfoFreegameSprite;

		[SerializeField]
		private LevelDificultyWindow levelDificultyWindow;

		[SerializeField]
		private List<GameObject> objectsToDeactivateWhenCampaign;

		[SerializeField]
		private CareerStageWindow careerStageWindow;

		[SerializeField]
		private PlayMenu playMenu;

		public static readonly Vector2 CAMERA_OFFSET = new Vector2(0f, 0f);

		private int minCPToSpend;

		/// <summary>
		/// Static copy of the last computed selection cost, updated wherever costInCareerPoints
		/// changes in this class.
		/// </summary>
		private static int costInCareerPointsStatic = 0;

		private static int availablePointsStatic = 0;

		private WebServiceManagerRoutines server = new WebServiceManagerRoutines();

		/// <summary>
		/// These stay at the int extremes until CalculateMinMaxCarierPointCost copies in the base
		/// class values.
		/// </summary>
		private static int distictNeighberCostMin = int.MaxValue;

		private static int distictNeighberCostMax = int.MinValue;

		public static int CostInCareerPointsStatic
		{
			get
			{
				return costInCareerPointsStatic;
			}
		}

		public static int AvailablePointsStatic
		{
			get
			{
				return availablePointsStatic;
			}
			set
			{
				availablePointsStatic = value;
			}
		}

		public static int DistictNeighberCostMin
		{
			get
			{
				return distictNeighberCostMin;
			}
		}

		public static int DistictNeighberCostMax
		{
			get
			{
				return distictNeighberCostMax;
			}
		}

		public void Awake()
		{
			server.InitializeAddresses();
		}

		protected override void CalculateMinMaxCarierPointCost()
		{
			base.CalculateMinMaxCarierPointCost();
			distictNeighberCostMin = distictNeighberCostMinBase;
			distictNeighberCostMax = distictNeighberCostMaxBase;
		}

		/// <summary>
		/// A campaign shows the campaign city text and hides every object in
		/// objectsToDeactivateWhenCampaign. A free game clears the city text and opens the career
		/// stage selector. The area list is hidden in both modes.
		/// </summary>
		public override void Activate(bool isCampaing, DistrictsData districtData, int stage, long[] currentDistricts)
		{
			base.Activate(isCampaing, districtData, stage, currentDistricts);
			if (isCampaing)
			{
				SetCampaignCityInfo();
			}
			else
			{
				SetGenericCityInfo();
				ShowCareerStageSelectorIfNecessary();
			}
			foreach (GameObject item in objectsToDeactivateWhenCampaign)
			{
				item.gameObject.SetActive(!isCampaing);
			}
			areaLeftList.gameObject.SetActive(false);
		}

		private void ShowCareerStageSelectorIfNecessary()
		{
			// Without saved progress the selector starts at JUNIOR; otherwise it starts at the
			// highest unlocked stage.
			ProgressData progress = GameSaves.LoadGlobalProgress();
			playMenu.ChosenCareerStage = ((progress != null) ? progress.maxUnlockedCareerStage : LevelData.CareerStage.JUNIOR);
			careerStageWindow.Show(playMenu.ChosenCareerStage);
		}

		/// <summary>
		/// Takes the first milestone whose Type matches the stage. Its initial points become the
		/// budget, and its minimum spend is stored for SetStartButton. The cost resets to zero, so
		/// the available text shows the whole budget until districts are priced again.
		/// </summary>
		public void SetCareerPointsForStage(LevelData.CareerStage stage)
		{
			playMenu.ChosenCareerStage = stage;
			CareerStage[] milestones = Singleton<Config>.instance.devConfig.careerConfig.milestones;
			CareerStage careerStage = milestones.Where((CareerStage s) => s.Type == stage).FirstOrDefault();
			int num2 = (initialCareerPoints = careerStage.initialCareerPoints);
			costInCareerPoints = 0;
			costInCareerPointsStatic = 0;
			UpdateTextCarrerCost(num2);
			minCPToSpend = MinToSpendCareerPoints(stage);
			CheckMinimalCost();
		}

		public void SetCampaignCityInfo()
		{
			cityInfo.text = string.Empty;
			populationCount.text = string.Empty;
			populationLabel.text = string.Empty;
			// The localized text is read as a description followed by the population in double
			// brackets, so "Port town [[45 000]]" gives "Port town" and "45 000". If "[[" or "]]"
			// is missing, the Substring call throws; the catch clears both fields and logs the
			// text. The population label is still set afterwards.
			string text = LEManager.Get(string.Format("text.descriptions.city_{0}", districtData.name.ToLower()));
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					cityInfo.text = text.Substring(0, text.IndexOf("[[")).Trim();
					populationCount.text = text.Substring(text.IndexOf("[[") + 2, text.IndexOf("]]") - text.IndexOf("[[") - 2);
				}
				catch
				{
					cityInfo.text = string.Empty;
					populationCount.text = string.Empty;
					Debug.LogError("DistrictsViewSelectPanel.cs probly ArgumentOutOfRangeException: Cannot be negative. info=" + text);
				}
				populationLabel.text = LEManager.Get("text.descriptions.city_population").Trim();
			}
			else
			{
				cityInfo.text = string.Empty;
				populationCount.text = string.Empty;
				populationLabel.text = string.Empty;
			}
		}

		public void SetGenericCityInfo()
		{
			cityInfo.text = string.Empty;
			populationCount.text = string.Empty;
			populationLabel.text = string.Empty;
		}

		private int MinToSpendCareerPoints(LevelData.CareerStage careerStageEnum)
		{
			CareerStage[] milestones = Singleton<Config>.instance.devConfig.careerConfig.milestones;
			CareerStage careerStage = milestones.Where((CareerStage s) => s.Type == careerStageEnum).FirstOrDefault();
			int minToSpendCareerPoints = careerStage.minToSpendCareerPoints;
			Debug.Log("minToSpendCareerPoints=" + minToSpendCareerPoints);
			return minToSpendCareerPoints;
		}

		/// <summary>
		/// Decides whether the selection can start. With nothing chosen, the button is off and
		/// shows a choose-an-area tooltip. With validation off, or in a campaign, the button is
		/// always on. Otherwise the chosen districts are priced, and the button is on when the cost
		/// fits the budget and meets the minimum spend, subject to the two overrides below.
		/// </summary>
		protected override void SetStartButton()
		{
			int num = initialCareerPoints;
			if (ChosenDistricts.Count < 1)
			{
				startBtn.interactable = false;
				SetStartInfo(string.Empty);
				costInCareerPoints = 0;
				costInCareerPointsStatic = costInCareerPoints;
				UpdateTextCarrerCost(num);
				string tooltipText = LEManager.Get("text.descriptions.Choose an area");
				startBtnTooltipTriger.SetTooltip(new TooltipText(tooltipText, "#FFFFFF", 12f, TextAlignmentOptions.Left), "hide");
				startBtnTooltipTriger.enabled = true;
			}
			else if (!Singleton<Config>.instance.devConfig.validation.validateDistricts || isCampaing)
			{
				carrerPointsText.gameObject.SetActive(false);
				startBtn.interactable = true;
				SetStartInfo(string.Empty);
				startBtnTooltipTriger.enabled = false;
			}
			else
			{
				List<DistrictBounds> districts = new List<DistrictBounds>();
				foreach (DistrictDataTag chosenDistrict in ChosenDistricts)
				{
					districts.Add(chosenDistrict.DistrictsData);
				}
				costInCareerPoints = CareerPoints.CalculateCost(districts);
				costInCareerPointsStatic = costInCareerPoints;
				carrerPointsText.gameObject.SetActive(!isCampaing);
				UpdateTextCarrerCost(num);
				// With a budget of 100 and a minimum of 20: a cost of 15 fails the minimum, 60
				// passes, and 120 exceeds the budget.
				bool flag = costInCareerPoints <= num;
				if (costInCareerPoints < minCPToSpend)
				{
					flag = false;
				}
				// Choosing every available district allows a start even below the minimum spend.
				if (availableDistricts.Count == ChosenDistricts.Count && costInCareerPoints < minCPToSpend)
				{
					Debug.Log("force to can start if all selected");
					flag = true;
				}
				// When existsDistrictToBuy is false, a failing selection is allowed to start
				// anyway.
				if (!flag && !existsDistrictToBuy)
				{
					flag = true;
					Debug.Log("allowing buyingDistrict because all district is to expensive");
				}
				if (!flag)
				{
					startBtn.interactable = false;
					string arg = string.Empty;
					// Falling short of the minimum takes priority in the message. Otherwise the
					// message reports that the cost exceeds the budget.
					arg = ((costInCareerPoints < minCPToSpend) ? LEManager.Get("text.descriptions.SpendMoreCareerPoints") : LEManager.Get("text.descriptions.ToLowCareerPoints"));
					SetStartInfo(string.Format(arg));
					// The rebuild is skipped when the layout optimisation flag is on or when no
					// layout group is assigned.
					if (!Singleton<Config>.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault && layoutGroup != null)
					{
						LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup);
					}
					startBtnTooltipTriger.SetTooltip(new TooltipText(arg, "#FFFFFF", 12f, TextAlignmentOptions.Left), "hide");
					startBtnTooltipTriger.enabled = true;
				}
				else
				{
					startBtn.interactable = true;
					startBtnTooltipTriger.enabled = false;
					SetStartInfo(string.Empty);
				}
			}
		}

		/// <summary>
		/// The available figure is the budget minus the cost. For example, a budget of 100 and a
		/// cost of 35 show 100 total, 65 available and 35 used.
		/// </summary>
		private void UpdateTextCarrerCost(int CareerPoints)
		{
			string text = string.Format(LEManager.Get("text.descriptions.CareerPoints"), CareerPoints);
			string text2 = string.Format(LEManager.Get("text.descriptions.CareerPointsAvailableSpecial"), CareerPoints - costInCareerPoints);
			string text3 = string.Format(LEManager.Get("text.descriptions.CareerPointsUsedSpecial"), costInCareerPoints);
			carrerPointsText.text = text;
			carrerPointsAvailableText.text = text2;
			carrerPointsUsedText.text = text3;
		}

		/// <summary>
		/// Removing the first chosen district, the selection root, resets the whole selection. Any
		/// other removal re-enables only that tag and rechecks which neighbours stay connected to
		/// the root. ChosenDistricts must hold at least one entry when this is called.
		/// </summary>
		public override void UnmarkDistrict(DistrictDataTag district)
		{
			if (district == ChosenDistricts[0])
			{
				DistrictsStartingState();
			}
			else
			{
				district.SetState(DistrictTagState.Enabled);
				ChosenDistricts.Remove(district);
				CheckNeighboursRootConnection(district);
				DisableNeighbours(district);
			}
			SetChosenDistrictsInfo();
			if (areaLeftList != null)
			{
				areaLeftList.UpdateList(availableDistricts);
			}
		}

		/// <summary>
		/// EnableContinueFunctionality runs as soon as this method is called, not when the returned
		/// base enumerator is first advanced.
		/// </summary>
		public override IEnumerator ShowControls()
		{
			EnableContinueFunctionality();
			return base.ShowControls();
		}

		private void EnableContinueFunctionality()
		{
			// This applies only to a campaign city that has an autosave and an assigned continue
			// button. The start button then asks for confirmation before starting fresh.
			if (isCampaing && GameSaves.HasCampaignAutosave(cityFileName) && continueBtn != null)
			{
				continueBtn.gameObject.SetActive(true);
				startBtnText.text = LEManager.Get("text.descriptions.START NEW");
				ButtonAssignment.Assign(startBtn, CreatePopUpWindow);
			}
		}

		private void CreatePopUpWindow()
		{
			string title = LEManager.Get("text.descriptions.Your current autosave will be deleted");
			// Yes starts the game through OnStartActionStartBtn2 and closes the popup; No has no
			// action.
			PopUpWindow.CreatePopUpWindow(rect.GetComponentInParent<Canvas>(), title, delegate
			{
				OnStartActionStartBtn2();
				PopUpWindow.Hide();
			}, null, null, "Yes", "No");
		}

		/// <summary>
		/// Clears the selection and returns every available tag to the start state for the current
		/// mode.
		/// </summary>
		protected override void DistrictsStartingState()
		{
			ChosenDistricts.Clear();
			foreach (DistrictDataTag availableDistrict in availableDistricts)
			{
				availableDistrict.SetState(DistrictStartState(availableDistrict));
			}
			carrerPointsText.text = string.Empty;
		}

		/// <summary>
		/// Free games enable only districts with at least the configured minimum road count. A
		/// campaign disables all districts.
		/// </summary>
		public override DistrictTagState DistrictStartState(DistrictDataTag districtTag, bool isInCurrentDistricts = false)
		{
			if (!isCampaing)
			{
				if (districtTag.DistrictsData.roads >= Singleton<Config>.instance.devConfig.game.careerPointsConfig.startingDistrictsMinRoads)
				{
					return DistrictTagState.Enabled;
				}
				return DistrictTagState.Disabled;
			}
			return DistrictTagState.Disabled;
		}

		public override Vector2 GetCameraOffset()
		{
			return CAMERA_OFFSET;
		}

		protected override void Start()
		{
			base.Start();
		}
	}
}
