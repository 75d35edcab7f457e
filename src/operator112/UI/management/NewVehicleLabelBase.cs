using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.utils;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
	/// <summary>
	/// A list label that shows one vehicle on a button. The button runs ButtonAction, the icon and
	/// tooltip show the element's vehicle, and the button is interactable while CanBuyVehicle holds.
	/// </summary>
	public abstract class NewVehicleLabelBase<T> : ListElement<T>
	{
		public TooltipTrigger tooltipTrigger;
		public Button button;
		public VehicleIcon vehicleIcon;

		protected virtual void Start()
		{
			ButtonAssignment.Assign(button, ButtonAction);
		}

		protected override void UpdateElementData(T element)
		{
			vehicleIcon.SetVehicle(GetVehicleType(element));
			tooltipTrigger.SetTooltipName(GetName(element));
			tooltipTrigger.SetTooltip(new TooltipText(GetTooltipText(element)));
			button.interactable = CanBuyVehicle();
		}

		protected abstract void ButtonAction();
		protected abstract bool CanBuyVehicle();
		protected abstract string GetName(T obj);
		protected abstract string GetTooltipText(T obj);
		protected abstract VehicleType GetVehicleType(T obj);
	}
}
