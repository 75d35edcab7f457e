/*
 * A play-menu scenario card. Init fills the title, region, date and flag, shows the earned medal,
 * and wires the hover and click handlers. It then runs the DLC check. Hovering asks the parent
 * panel to show the scenario's coordinates on the globe, and leaving resets the globe. A click
 * opens the scenario's districts unless an inactive DLC has blocked the card. Call Init before any
 * handler fires, because every handler reads the stored data and parent.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.dlc;
using LocalizationEditor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.scenarios.Scenarios
{
  public class ScenarioTag : MonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI title = null;
    [SerializeField]
    private TextMeshProUGUI region = null;
    [SerializeField]
    private TextMeshProUGUI date = null;
    [SerializeField]
    private OnPointerHandler onPointerHandler = null;
    [SerializeField]
    private Image flag = null;
    [SerializeField]
    private Button button = null;
    [SerializeField]
    private Image workshopIndicator = null;
    [SerializeField]
    [Header("Medals")]
    private GameObject bronze = null;
    [SerializeField]
    private GameObject silver = null;
    [SerializeField]
    private GameObject gold = null;
    [SerializeField]
    [Header("DLC")]
    private GameObject dlcCorner = null;
    [SerializeField]
    private Image dlcLogo = null;
    [SerializeField]
    private GameObject dlcCover = null;
    [SerializeField]
    private TextMeshProUGUI buyDlc = null;
    private ScenarioData data = null;
    private PlayMenuPanelScenarios parent = null;
    /// <summary>
    /// Set only by CheckDlc, when the scenario's DLC exists but is not active. It makes
    /// ShowDistricts ignore clicks.
    /// </summary>
    private bool blocked = false;

    public void Init(ScenarioData data, PlayMenuPanelScenarios parent, ScenariosProgress progress)
    {
      this.data = data;
      this.parent = parent;
      this.LocalizeTag();
      this.SetMedal(progress);
      this.onPointerHandler.onPointerEnter = new Action(this.OnPointerEnter);
      this.onPointerHandler.onPointerExit = new Action(this.OnPointerExit);
      ButtonAssignment.Assign(this.button, new UnityEngine.Events.UnityAction(this.ShowDistricts), ClickType.NORMAL, null);
      // CheckDlc reads this.data, so it must run after the assignment at the top of Init.
      this.CheckDlc();
      this.workshopIndicator.enabled = data.IsFromMod;
    }

    public void CheckDlc()
    {
      // A scenario with no DLC id counts as base content: no corner, no cover, and no blocking.
      if (string.IsNullOrEmpty(this.data.dlc))
        return;
      DLCData dlc = DLCInfo.GetDlc(this.data.dlc);
      // If the id resolves to no DLCData, the card destroys its own GameObject, so the scenario
      // does not appear in the list.
      if ((UnityEngine.Object) dlc != (UnityEngine.Object) null)
      {
        this.dlcLogo.sprite = dlc.logo;
        this.dlcCorner.SetActive(true);
        // An active DLC shows only the logo corner. Any other state also shows the cover and
        // purchase text and blocks clicks.
        if (dlc.state == DLCState.ACTIVE)
          return;
        this.dlcCover.SetActive(true);
        this.buyDlc.text = "<sprite name=unsupported2>" + LEManager.GetFormat("text.descriptions.BuyDLC", (object) dlc.title);
        this.blocked = true;
      }
      else
        UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
    }

    private void LocalizeTag()
    {
      // Keys are built from the scenario id; for an id such as "abc", this reads
      // "text.descriptions.abc.title".
      this.title.text = LEManager.Get(string.Format("text.descriptions.{0}.title", this.data.id));
      this.region.text = LEManager.Get(string.Format("text.descriptions.{0}.region", this.data.id));
      this.date.text = DutyDateUtil.FormatMonthLong(this.data.month) + " " + this.data.year;
      this.flag.sprite = this.parent.playMenu.GetCountryFlagSprite(this.data.iso);
    }

    private void SetMedal(ScenariosProgress progress)
    {
      this.DeactivateMedals();
      // The first medal entry whose id matches wins, and the return ends the search. With no
      // match, all three medals stay hidden from DeactivateMedals.
      foreach (ScenarioMedal medal in progress.medals)
      {
        if (medal.id == this.data.id)
        {
          switch (medal.difficulty)
          {
            case LevelData.Dificulty.EASY:
              this.bronze.SetActive(true);
              return;
            case LevelData.Dificulty.NORMAL:
              this.silver.SetActive(true);
              return;
            // Any difficulty other than EASY or NORMAL shows gold.
            default:
              this.gold.SetActive(true);
              return;
          }
        }
      }
    }

    private void DeactivateMedals()
    {
      this.bronze.SetActive(false);
      this.silver.SetActive(false);
      this.gold.SetActive(false);
    }

    private void OnPointerEnter()
    {
      this.parent.ShowOnEarth(this.data.districtsData.lat, this.data.districtsData.lon);
    }

    private void OnPointerExit() => this.parent.ResetEarth();

    private void ShowDistricts()
    {
      if (this.blocked)
        return;
      this.parent.ShowDistricts(this.data);
    }
  }
}
