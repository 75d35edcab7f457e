/*
 * Represents one district on the districts map view: it keeps the district's data and outline
 * polygon, recolours its interior and border materials each frame from InteriorColor and
 * BoarderColor, and maps its selection state onto an Animator. The owning panel calls it in order:
 * Init supplies data and panel, SetPolygon needs that panel's material, SetBoundary needs the list
 * Init creates, and InitAnimation must precede SetLoadedBool and ResetAnimation, which use the
 * animator unchecked. GetInfoText builds the rich-text description shown for the district.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using EPPZ.Geometry.Model;
using LocalizationEditor;
using UnityEngine;
using Vectrosity;

namespace com.drarezo.operator112.UI.menu.districtsView {
  public class DistrictDataTag : MonoBehaviour {
    public EPPZ.Geometry.Model.Polygon Polygon { get; private set; }

    private bool stop = false;

    public DistrictTagState TagState { get; private set; }

    private int indexIsland = 0;
    private List<DistrictDataTag> neighbours;

    /// <summary>
    /// Fetched from the panel on first read and cached afterwards.
    /// </summary>
    public List<DistrictDataTag> Neighbours {
      get {
        if (neighbours == null) {
          neighbours = viewPanel.GetNeighbours(this);
        }

        return neighbours;
      }
    }

    /// <summary>
    /// Appends to the cached list, so Neighbours must have been read first or the list is still
    /// null.
    /// </summary>
    public void AddNeighborsIlansCase(DistrictDataTag neighborsIland) {
      neighbours.Add(neighborsIland);
    }

    public bool Stop { get { return stop; } set { stop = value; } }
    public int IndexIsland { get { return indexIsland; } set { indexIsland = value; } }
    public com.drarezo.operator112.webservices.DistrictBounds DistrictsData { get; private set; }
    private DistrictsViewPanel viewPanel;
    public Color BoarderColor;
    public Color InteriorColor;
    private List<Material> borderMaterials;
    private Material interiorMaterial;

    private Animator animator;
    private GameObject area;

    private float sqrkmAll;
    private float roadsAll;

    public static bool forCheatShowIDDistrict;

    public void Init(com.drarezo.operator112.webservices.DistrictBounds districtsData, DistrictsViewPanel viewPanel, float _sqrkmAll, float _roadsAll) {
      borderMaterials = new List<Material>();
      this.DistrictsData = districtsData;
      this.viewPanel = viewPanel;
      sqrkmAll = _sqrkmAll;
      roadsAll = _roadsAll;
    }

    public void SetPolygon(MeshRenderer meshRenderer, EPPZ.Geometry.Model.Polygon polygon) {
      Polygon = polygon;
      // A copy of the panel's material is assigned so colouring this district leaves the others
      // unchanged.
      meshRenderer.material = Instantiate(viewPanel.DistrictTagMaterial);
      interiorMaterial = meshRenderer.material;
      area = meshRenderer.gameObject;
      area.gameObject.SetActive(false);
      // With no animator yet, SetState only records Disabled here.
      SetState(DistrictTagState.Disabled);
    }

    private void OnDestroy() {
      Polygon = null;
      if (neighbours != null) {
        neighbours.Clear();
      }

      neighbours = null;

      DistrictsData = null;
    }

    public void SetBoundary(VectorLine lines) {
      // Each outline adds its material, so a district split into several lines keeps them all
      // recoloured in Update.
      borderMaterials.Add(lines.rectTransform.gameObject.GetComponent<MeshRenderer>().material);
    }

    public void SetState(DistrictTagState newState) {
      TagState = newState;
      if (animator == null) {
        return;
      }

      SetAnimatorState(newState);
    }

    /// <summary>
    /// The animator's integer state is 1 for Chosen, 0 for Enabled and 2 for Disabled or any other
    /// value; only Enabled moves the area onto the panel's bloom layer.
    /// </summary>
    public void SetAnimatorState(DistrictTagState newState) {
      switch (newState) {
      case DistrictTagState.Chosen:
        animator.SetInteger("state", 1);
        area.gameObject.layer = viewPanel.ViewportLayer;
        break;
      case DistrictTagState.Disabled:
        animator.SetInteger("state", 2);
        area.gameObject.layer = viewPanel.ViewportLayer;
        break;
      case DistrictTagState.Enabled:
        animator.SetInteger("state", 0);
        area.gameObject.layer = viewPanel.BloomLayer;
        break;
      default:
        animator.SetInteger("state", 2);
        area.gameObject.layer = viewPanel.ViewportLayer;
        break;
      }
    }

    public void ShowAddedAnimation() {
      if (animator == null) {
        return;
      }

      animator.SetBool("added", true);
      StartCoroutine(EndAddedAnimation());
    }

    public IEnumerator EndAddedAnimation() {
      yield return new WaitForSeconds(5f);
      animator.SetBool("added", false);
    }

    public void SetLoadedBool(long[] currentDistricts) {
      animator.SetBool("loaded", true);
      // The district counts as current only when the array is non-empty and holds its id; the
      // panel then picks the state.
      SetAnimatorState(viewPanel.DistrictStartState(this, currentDistricts.IsNullOrEmpty() ? false : currentDistricts.Contains(DistrictsData.id)));
    }

    public string GetNameText() {
      string nameString = DistrictsData.Name;
      return nameString;
    }

    public string GetInfoText() {
      string kraj = LEManager.Get("text.descriptions.Country") + ": " + DistrictsData.country;
      string region = LEManager.Get("text.descriptions.Region") + ": " + DistrictsData.region;

      // Rounded to two decimals and printed with the invariant culture so the separator is always
      // a point, e.g. 12.3456 shows as 12.35, followed by km with a superscript 2.
      double powierzchnia = Math.Round(DistrictsData.sqrKm, 2);
      string powierzchniaL = powierzchnia.ToString(CultureInfo.InvariantCulture);
      string subIndex = new TmpRichTextBuilder("2").SupText().GetResult();
      string powierzchniaLSI = string.Format("{0}{1}", powierzchniaL, string.Format("{0}{1}", "km", subIndex));
      string pow = new TmpRichTextBuilder(LEManager.Get("text.descriptions.Area") + ": ")
                   .ChangePosition(10)
                   .GetResult()
                   + new TmpRichTextBuilder(powierzchniaLSI)
                                   .ChangePosition(50)
                                   .GetResult();

      string typD = new TmpRichTextBuilder(LEManager.Get("text.descriptions.DistrictType") + ": ")
                    .ChangePosition(10)
                    .GetResult()
                    + new TmpRichTextBuilder(DistrictsData.DistrictType)
                                     .ChangePosition(50)
                                     .GetResult();

      string info = "";
      // The debug flag appends the district id on a new line after the type line.
      if (forCheatShowIDDistrict) {
        info = typD;
        typD = info + System.Environment.NewLine + "DistrictsData.id=" + this.DistrictsData.id;
      }

      float doub = 0.0f;
      string pktyS = string.Empty;
      doub = DistrictsData.CareerPoints;

      int ddd;
      try {
        // The cast truncates toward zero, e.g. 7.9 points show as 7; if the localized format
        // fails, the error is logged and pktyS stays empty.
        ddd = (int)doub;
        pktyS = LEManager.GetFormat("text.descriptions.CareerPointsSpecial", ddd.ToString());
      } catch {
        Debug.LogError("LEManager.Get string.Format");
      }

      pktyS = new TmpRichTextBuilder(pktyS)
        .ChangeSize(110)
          .ChangeColor("00ffdb")
          .GetResult()
        ;

      string info1 = new TmpRichTextBuilder(pow + System.Environment.NewLine + typD)
                     .ChangeLineAlignment("left")
                     .GetResult()
                + System.Environment.NewLine
                + new TmpRichTextBuilder(System.Environment.NewLine)
                  .ChangeSize(30)
                  .GetResult();

      // The career points line is added only outside campaign mode.
      if (!viewPanel.IsCampaing) {
        info1 += pktyS;
      }

      info1 = new TmpRichTextBuilder(info1)
              .ChangeLineAlignment("center")
              .GetResult();
      return info1;
    }

    private void Update() {
      // Runs every frame, so any change to the two public colours shows at once.
      if (interiorMaterial != null) interiorMaterial.color = InteriorColor;
      if (borderMaterials != null)
        for (int i = 0; i < borderMaterials.Count; i++)
          borderMaterials[i].color = BoarderColor;
    }

    public void InitAnimation(RuntimeAnimatorController districtAnimationController, float delay) {
      animator = gameObject.AddComponent<Animator>();
      animator.runtimeAnimatorController = districtAnimationController;
      // The speed is the inverse of the delay, e.g. 0.5 s gives 2; the 0.001 floor keeps a zero or
      // negative delay from dividing by zero and yields 1000.
      animator.SetFloat("waitSpeed", 1 / Math.Max(delay, 0.001f));
      animator.SetBool("loaded", false);
    }

    public void ResetAnimation() {
      // Rewinds the animator and clears loaded, so SetLoadedBool has to run again to show the
      // district.
      animator.SetTrigger("resetAnimation");
      animator.SetBool("loaded", false);
    }
  }
}
