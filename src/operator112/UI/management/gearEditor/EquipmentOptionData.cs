/*
 * A dropdown option that carries an equipment type, using the type's id as its text and its icon
 * as its image.
 */
using TMPro;
using com.drarezo.operator112.gamelogic.equipment;

namespace com.drarezo.operator112.UI.management.gearEditor
{
	public class EquipmentOptionData : TMP_Dropdown.OptionData
	{
		public EquipmentType EquipmentType { get; private set; }

		public EquipmentOptionData(EquipmentType equipmentType) : base(equipmentType.Id, equipmentType.Icon)
		{
			EquipmentType = equipmentType;
		}
	}
}
