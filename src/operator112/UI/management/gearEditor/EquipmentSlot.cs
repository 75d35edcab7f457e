/*
 * Drives one gear slot's dropdown. It fills the dropdown with a "None" entry plus the equipment
 * the gear editor offers for this slot and duty, tracks the chosen type, refreshes the tooltip and
 * raises OnEquipmentTypeChange on every change, including clears. Initialize must run first,
 * because it stores the editor and default sprite and subscribes to selection changes.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.UI.common;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management.gearEditor
{
	public class EquipmentSlot : MonoBehaviour
	{
		[SerializeField]
		private TMP_Dropdown slotDropdown;
		[SerializeField]
		private TextMeshProUGUI noOptionText;
		[SerializeField]
		private Image image;
		[SerializeField]
		private GameObject warningHolder;
		[SerializeField]
		private TooltipTrigger tooltipTrigger;
		[SerializeField]
		private EquipmentSlotType equipmentSlot;

		private GearEditor gearEditor;
		private Sprite defaultSprite;
		private bool onExpandedInvoked;

		public event Action OnEquipmentTypeChange;

		public GameObject WarningHolder
		{
			get
			{
				return warningHolder;
			}
		}

		public EquipmentType EquipmentType { get; private set; }
		public EquipmentSlotType Slot => this.equipmentSlot;

		public void Initialize(GearEditor editor)
		{
			tooltipTrigger.blockMouseInput = true;
			gearEditor = editor;
			defaultSprite = image.sprite;
			slotDropdown.onValueChanged.AddListener(InvokeOnEquipmentTypeChange);
		}

		public void SetEquipmentType(EquipmentType eqType)
		{
			EquipmentType = eqType;

			LoadDropdownOptions();

			for(int i = 0; i < slotDropdown.options.Count; i++)
			{
				var data = slotDropdown.options[i] as EquipmentOptionData;
				if (data != null && data.EquipmentType == eqType)
				{
					// The loop has no break, so the last matching option is selected. Selection
					// goes through the dropdown's change notification rather than a direct handler
					// call.
					slotDropdown.value = i;
				}
            }
        }

		public void ClearEquipmentType()
        {
			// Index 0 is the "None" entry. Notification is suppressed, so the handler is called
			// directly to update the type, the tooltip and the listeners.
			slotDropdown.SetValueWithoutNotify(0);
			EquipmentType = null;
			InvokeOnEquipmentTypeChange(0);
        }

		private void InvokeOnEquipmentTypeChange(int option)
		{
			EquipmentOptionData data = null;
			// Guards against an index past the options, such as after the options were cleared. In
			// that case the type becomes null.
			if(slotDropdown.options.Count > option)
            {
				data = slotDropdown.options[option] as EquipmentOptionData;
            }
			EquipmentType = data == null ? null : data.EquipmentType;
			SetTooltip();
			this.image.SetNativeSize();

			if(OnEquipmentTypeChange != null)
            {
				OnEquipmentTypeChange();
            }
		}

		public void LoadDropdownOptions()
		{
			// The duty value given to the editor. For example, dutyNumber 2 and
			// dutiesFromStartingStage 3 give 2 + 1 + 3 = 6.
			int currentTrain = LevelDataHelper.GetLevelData().dutyNumber + 1 + LevelDataHelper.GetLevelData().dutiesFromStartingStage;
			slotDropdown.ClearOptions();

			slotDropdown.options.Add(new TMP_Dropdown.OptionData(LocalizationEditor.LEManager.Get("text.descriptions.None"), defaultSprite));
			slotDropdown.options.AddRange(gearEditor.LoadEquipmentLabel(equipmentSlot, currentTrain));

			// When only the "None" entry exists, nothing is offered, so the dropdown is emptied
			// and the not-available notice is shown.
			if (slotDropdown.options.Count <= 1)
			{
				slotDropdown.ClearOptions();
				noOptionText.text = LocalizationEditor.LEManager.Get("text.descriptions.NOT AVAILABLE YET");
				noOptionText.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				noOptionText.transform.parent.gameObject.SetActive(false);
			}
		}

		private void LateUpdate()
		{
			// The tooltip is blocked while the list is open or while nothing is chosen.
			tooltipTrigger.blockMouseInput = slotDropdown.IsExpanded || EquipmentType == null;

			if (slotDropdown.IsExpanded)
			{
				if (onExpandedInvoked)
				{
					return;
				}

				// The expanded list's Canvas may not exist yet. The flag is set only once the
				// Canvas is found, so the disabling below runs once per opening.
				Canvas c = slotDropdown.GetComponentInChildren<Canvas>();
				if (!c)
				{
					return;
				}

				onExpandedInvoked = true;

				Toggle[] toggles = c.GetComponentsInChildren<Toggle>(true);

				for(int i = 0; i < slotDropdown.options.Count; ++i)
                {
					var option = slotDropdown.options[i] as EquipmentOptionData;
					if(option != null)
                    {
						if (gearEditor.IsEquipmentEquipped(option.EquipmentType))
						{
							// Toggle indices are one ahead of option indices. Equipment that is
							// already equipped is made unselectable.
							toggles[i + 1].interactable = false;
						}
                    }
                }
			}
			else
			{
				onExpandedInvoked = false;
			}
		}

		public void SetTooltip()
		{
			string title = EquipmentType != null ? LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", EquipmentType.Id))
				: LocalizationEditor.LEManager.Get("text.descriptions.None");
			string description = EquipmentType != null ? LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", EquipmentType.Id))
				: string.Empty;

			if (EquipmentType != null)
			{
				tooltipTrigger.blockMouseInput = false;
				tooltipTrigger.SetEquipmentTooltip(
					title,
					new TooltipText(description, "#FFFFFF", 14, TextAlignmentOptions.Left),
					EquipmentType.GetBonuses(),
					EquipmentType.Price);
			}
			else
			{
				tooltipTrigger.blockMouseInput = true;
			}
		}
	}
}
