/*
 * Keeps a collapsible scroll list of area labels in step with a list of district tags, leaving out
 * any tag in the Chosen state. FillList rebuilds the whole list, while UpdateList adds labels for
 * names not yet shown and removes labels whose tag has become Chosen, matching labels to tags by
 * name. Labels are spawned from the prefab database under the scroll view's content, and
 * areaLabels is the only record of what is on screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using AreaDataTag =
	com.drarezo.operator112.UI.menu.districtsView.DistrictDataTag;

namespace com.drarezo.operator112.UI {
	public class AreaLeftList : MonoBehaviour
	{
	    [Header("References")] [SerializeField]
	    private Button activeToggle;
	    [SerializeField] private ScrollRect districtLeftScrollRect;
	    [SerializeField] private Image arrow;


	    /// <summary>
	    /// Null until the first FillList; UpdateList checks for that and falls back to a full fill.
	    /// </summary>
	    private List<AreaLabel> areaLabels;

	    private void Start()
	    {
		    // Toggled once at start, so the view's state from the scene is inverted and the arrow
		    // turned to match; each click then flips both again.
		    ToggleDistrictLeftScrollView();
	        utils.ButtonAssignment.Assign(activeToggle, ToggleDistrictLeftScrollView);
	    }

	    private void ToggleDistrictLeftScrollView()
	    {
	        districtLeftScrollRect.gameObject.SetActive(!districtLeftScrollRect.gameObject.activeSelf);
	        arrow.transform.Rotate(Vector3.forward, 180);
	    }

		public void FillList(List<AreaDataTag> availableDistricts)
		{
			ClearAreaLabel();
			foreach (var availableDistrict in availableDistricts)
			{
				CreateAreaLabel(availableDistrict);
			}
		}

		public void UpdateList(List<AreaDataTag> availableDistricts) {
			if (areaLabels == null) {
				FillList(availableDistricts);
			}

			foreach (var availableDistrict in availableDistricts) {
				var disArea = 
					areaLabels.FirstOrDefault(l => {
						return l.AreaName.Equals(
							availableDistrict.GetNameText()
						);
					});
				if (disArea != null) {
					if (availableDistrict.TagState
						== menu.districtsView.DistrictTagState.Chosen
					) {
						utilities.PrefabsDatabase.Despawn(disArea.gameObject);
						areaLabels.Remove(disArea);
					}
				} else {
					CreateAreaLabel(availableDistrict);
				}
			}
		}

		private void CreateAreaLabel(AreaDataTag districtDataTag)
		{
			if (districtDataTag.TagState == menu.districtsView.DistrictTagState.Chosen)
			{
				return;
			}

			var newAreaLabel = utilities.PrefabsDatabase.instance.Spawn("AreaLabel").GetComponent<AreaLabel>();
			newAreaLabel.transform.SetParent(districtLeftScrollRect.content); 
			newAreaLabel.transform.localScale = new Vector3(1, 1, 1);
			newAreaLabel.Initialize(districtDataTag);

			areaLabels.Add(newAreaLabel);
		}

		private void ClearAreaLabel()
		{
			if (areaLabels != null)
			{
				foreach (var areaLabel in areaLabels)
				{
					Destroy(areaLabel.gameObject);
				}
			}

			areaLabels = new List<AreaLabel>(); 
		}
	}
}
