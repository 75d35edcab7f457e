/*
 * On hover over a dropdown item, finds the equipment option whose text appears in the item's
 * object name. It shows a tooltip with name, description, bonuses and price, or a centred "None"
 * title if no equipment matches.
 */
using com.drarezo.operator112.UI.common;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management.gearEditor
{
	public class EquipmentLabel : MonoBehaviour, IPointerEnterHandler
	{
		[SerializeField]
		private TMP_Dropdown slotDropdown;
		[SerializeField]
		private TooltipTrigger equipmentTooltip;

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The first option whose text is contained in this object's name wins. The "None"
			// entry is a plain OptionData, so the cast gives null and the "None" tooltip is shown.
			EquipmentOptionData label = slotDropdown.options.FirstOrDefault(o => name.Contains(o.text)) as EquipmentOptionData;

			string title = label != null ? LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", label.EquipmentType.Id)) 
				: LocalizationEditor.LEManager.Get("text.descriptions.None");
			string description = label != null ? LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", label.EquipmentType.Id)) 
				: string.Empty;

			if (label != null)
			{
				equipmentTooltip.SetEquipmentTooltip(
				title,
					new TooltipText(description, "#FFFFFF", 14, TextAlignmentOptions.Left),
				label.EquipmentType.GetBonuses(),
				label.EquipmentType.Price);
			}
			else
			{
				equipmentTooltip.SetTooltip(new TooltipText(title, "#FFFFFF", 18, TextAlignmentOptions.Center), "hide");
			}

			equipmentTooltip.ShowTooltip();
		}
	}
}
