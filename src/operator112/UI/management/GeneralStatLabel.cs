/*
 * Shows one statistic as a title and a value. The title is the localized text for the stat id, or
 * the raw id when there is no translation. The value is shown as a plain number, or as a currency
 * amount when the stat is marked as a finance.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class GeneralStatLabel : ListElement<StatsInfo>
    {
        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private TextMeshProUGUI value;

        protected override void UpdateElementData(StatsInfo element)
        {
            string locString = LEManager.Get($"text.descriptions.{element.id}");

            title.text = !string.IsNullOrEmpty(locString) ? locString : element.id;
            value.text = !element.Finances ? element.Value.ToString() : CurrencyCharacters.GetFormattedAmount(element.Value);
        }
    }
}
