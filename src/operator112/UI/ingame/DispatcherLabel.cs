/*
 * A list row showing a dispatcher's portrait, name, localized occupation, district count, actions
 * per minute and salary. After SetDistrictInfo, its button assigns the dispatcher to the selected
 * district and refreshes the district views.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.UI.ingame
{
    public class DispatcherLabel : ListElement<Dispatcher>
    {
        [SerializeField] private PersonImageProxy proxy;
        [SerializeField] private TextMeshProUGUI name;
        [SerializeField] private TextMeshProUGUI occupation;
        [SerializeField] private TextMeshProUGUI skill;
        [SerializeField] private TextMeshProUGUI districtsCount;
        [SerializeField] private TextMeshProUGUI salary;
        [SerializeField] private Button button;

        private DistrictInfo districtInfo;

        /// <summary>
        /// The occupation stays empty when there is no occupation name. Actions per minute are
        /// shown with one decimal, so 2.46 becomes "2.5".
        /// </summary>
        protected override void UpdateElementData(Dispatcher element)
        {
            proxy.Init(element.appearance);
            name.text = element.appearance.fullName;
            var occupation = string.Empty;
            if (!string.IsNullOrEmpty(element.OccupationName))
            {
                occupation = LocalizationEditor.LEManager.Get("text.descriptions." + element.OccupationName);
            }

            this.occupation.text = occupation;
            this.districtsCount.text = element.Districts.Count.ToString();
            this.skill.text = element.ActionsPerMinute.ToString("F1");

            this.salary.text = CurrencyCharacters.GetFormattedAmount(element.Salary);
        }

        /// <summary>
        /// Does nothing when no district is selected. Otherwise it assigns, refreshes both district
        /// lists, and closes the dispatcher list.
        /// </summary>
        private void AssignDispatcherToDistrict()
        {
            if (districtInfo.district == null)
            {
                return;
            }

            Element.AssignToArea(districtInfo.district);
            UpdateInfo();
            districtInfo.HideDispatchers();
        }

        /// <summary>
        /// The button has no handler until this is called.
        /// </summary>
        public void SetDistrictInfo(DistrictInfo districtInfo)
        {
            this.districtInfo = districtInfo;

            ButtonAssignment.Assign(button, AssignDispatcherToDistrict, ClickType.NORMAL);
        }

        private void UpdateInfo()
        {
            districtInfo.UpdateDispatcherList();
            districtInfo.UpdateDistrictDispatcher();
        }
    }
}
