/*
 * Panel variant for adding districts to an existing area: districts chosen when the view spawns
 * become a locked initial set that cannot be unmarked and is left out of the career-point cost.
 * Activate sets headers, the cancel button and point texts for campaign or free play, and each
 * SetStartButton call recomputes the cost from newly chosen districts only and decides whether
 * starting is allowed. Districts start Disabled unless they are in the current list.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.geo;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.districtsView {
  public class DistrictsViewAddPanel : DistrictsViewPanel {
    private static readonly Vector2 CAMERA_OFFSET = new Vector2(0f, 0.1f);

    [SerializeField] private Button cancelBtn;
    [SerializeField] private TextMeshProUGUI addPanelTitle;
    [SerializeField] private GameObject header1;
    [SerializeField] private GameObject header2;
    [SerializeField] private TextMeshProUGUI addPanelTitle2;
    [SerializeField] private CampaignProgressSlider campaignProgressBar;
    [SerializeField] private GameObject careerPointsBackground;

    private List<DistrictDataTag> initialDistricts = new List<DistrictDataTag>();

    public int InitialDistrictsCount {
      get { return initialDistricts == null ? 0 : initialDistricts.Count; }
    }

    public void AssignCancelBtn(UnityEngine.Events.UnityAction onCancel) {
      ButtonAssignment.Assign(cancelBtn, onCancel);
    }

    public override void Activate(bool isCampaing, DistrictsData districtData, int stage, long[] currentDistricts) {
      bool backwardCompability = true;
      Debug.Log("DistrictsViewAddPanel Activate");

      base.Activate(isCampaing, districtData, stage, currentDistricts);

      addPanelTitle.text = LEManager.Get("text.descriptions.Add new area");
      addPanelTitle2.text = LEManager.Get("text.descriptions.NewDistrictAdded");

      if (isCampaing) {
        header1.gameObject.SetActive(false);
        header2.gameObject.SetActive(true);

        careerPointsBackground.SetActive(false);
        campaignProgressBar.gameObject.SetActive(true);
        campaignProgressBar.SetProgress();
      } else {
        header1.gameObject.SetActive(true);
        header2.gameObject.SetActive(false);

        careerPointsBackground.SetActive(true);
        campaignProgressBar.gameObject.SetActive(false);
      }

      // The cancel button shows only outside campaign mode.
      cancelBtn.gameObject.SetActive(!(isCampaing == backwardCompability));

      var levelData = LevelDataHelper.GetLevelData();
      // Nothing new is chosen yet, so the cost starts at 0 and the available points equal the
      // player's total.
      costInCareerPoints = 0;
      var playerCareerPoints = levelData.CareerPoints;
      string pkty1s = string.Format(LEManager.Get("text.descriptions.CareerPoints"), playerCareerPoints);
      string pkty2s = string.Format(LEManager.Get("text.descriptions.CareerPointsAvailableSpecial"), playerCareerPoints - costInCareerPoints);
      string pkty3s = string.Format(LEManager.Get("text.descriptions.CareerPointsUsedSpecial"), costInCareerPoints);

      carrerPointsText.gameObject.SetActive(!isCampaing);
      carrerPointsText.text = pkty1s;
      carrerPointsAvailableText.text = pkty2s;
      carrerPointsUsedText.text = pkty3s;
    }

    protected override void AfterSpawnDistrict() {
      base.AfterSpawnDistrict();
      // The snapshot is taken after spawning, so the districts chosen at that point form the
      // locked initial set.
      this.initialDistricts = new List<DistrictDataTag>(this.ChosenDistricts);
    }

    protected override void SetStartButton() {
      var playerLevel = LevelDataHelper.GetLevelData();

      var playerCarreerPoints = playerLevel.CareerPoints;
      var diff = ChosenDistricts.Sum(v => initialDistricts.Contains(v) ? 0 : v.DistrictsData.sqrKm);
      var diffList = new List<DistrictBounds>();
      foreach (var district in ChosenDistricts) {
        if (!initialDistricts.Contains(district)) {
          diffList.Add(district.DistrictsData);
        }
      }

      // Only districts outside the initial set are charged.
      costInCareerPoints = CareerPoints.CalculateCost(diffList);

      string pkty1s = string.Format(LEManager.Get("text.descriptions.CareerPoints"), playerCarreerPoints);
      string pkty2s = string.Format(LEManager.Get("text.descriptions.CareerPointsAvailableSpecial"), playerCarreerPoints - costInCareerPoints);
      string pkty3s = string.Format(LEManager.Get("text.descriptions.CareerPointsUsedSpecial"), costInCareerPoints);

      carrerPointsText.gameObject.SetActive(!isCampaing);
      carrerPointsText.text = pkty1s;
      carrerPointsAvailableText.text = pkty2s;
      carrerPointsUsedText.text = pkty3s;

      var playerCareerPointsAllowForSelection = costInCareerPoints <= playerCarreerPoints;
      var vePointsADd = true;

      // When the level forces expansion, keeping at least obligationNewDistrictLimit points after
      // the cost blocks starting. Example with 10 points and a limit of 5: a cost of 4 leaves 6
      // and is blocked, a cost of 6 leaves 4 and is allowed.
      if (playerLevel.forceAreaExpand
          && playerCarreerPoints - costInCareerPoints >= Config.instance.devConfig.game.careerPointsConfig.obligationNewDistrictLimit) {
        playerCareerPointsAllowForSelection = false;
        vePointsADd = false;
      }

      // Choosing as many districts as the level lists neighbour areas always allows starting,
      // overriding both checks above.
      if (playerLevel.neighboursData.areas.Length == ChosenDistricts.Count) {
        playerCareerPointsAllowForSelection = true;
        vePointsADd = true;
      }

      // In campaign mode the button is never disabled here.
      if (!playerCareerPointsAllowForSelection && !isCampaing) {
        startBtn.interactable = false;
        var toolTipInfo = string.Empty;
        // vePointsADd is false only after the forced-expansion block, so the tooltip asks for more
        // spending; otherwise the points are too low.
        if (vePointsADd) {
          toolTipInfo = LEManager.Get("text.descriptions.ToLowCareerPoints");
          SetStartInfo(string.Format(toolTipInfo));
        } else {
          toolTipInfo = LEManager.Get("text.descriptions.SpendMoreCareerPoints");
          SetStartInfo(string.Format(toolTipInfo));
        }

        startBtnTooltipTriger.enabled = true;
        startBtnTooltipTriger.SetTooltip(new UI.common.TooltipText(toolTipInfo, "#FFFFFF", 12f, TMPro.TextAlignmentOptions.Left), "hide");
      } else {
        startBtnTooltipTriger.enabled = false;
        startBtn.interactable = true;
        SetStartInfo(string.Empty);
      }
    }

    public override void UnmarkDistrict(DistrictDataTag district) {
      // Initial districts are ignored; others are re-enabled, removed from the selection, passed
      // through the panel's neighbour checks and the lists refreshed.
      if (initialDistricts.Contains(district)) return;
      district.SetState(DistrictTagState.Enabled);
      ChosenDistricts.Remove(district);
      CheckNeighboursRootConnection(district);
      DisableNeighbours(district);
      SetChosenDistrictsInfo();
      areaLeftList.UpdateList(availableDistricts);
    }

    protected override void DistrictsStartingState() {
      // Clears the selection and resets every available district; no current flag is passed, so
      // each becomes Disabled.
      ChosenDistricts.Clear();
      foreach (var region in availableDistricts) {
        region.SetState(DistrictStartState(region));
      }
    }

    public override DistrictTagState DistrictStartState(DistrictDataTag tag, bool isInCurrentDistricts = false) {
      if (isInCurrentDistricts) {
        return DistrictTagState.Chosen;
      }

      return DistrictTagState.Disabled;
    }

    public override Vector2 GetCameraOffset() {
      return CAMERA_OFFSET;
    }
  }
}
