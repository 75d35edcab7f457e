using com.drarezo.operator112.gamelogic;
using LocalizationEditor;

namespace com.drarezo.operator112.UI.management
{
	/// <summary>
	/// A vehicle held in reserve (one label per vehicle type, with its count); a click assigns it
	/// to the selected squad.
	/// </summary>
	public class NewVehicleLabel : NewVehicleLabelBase<VehicleInstanceCount>
	{
		protected override void ButtonAction()
		{
			MonoBehaviourSingleton<ManagementController>.instance.Assign(Element.vehicleInstance, false);
		}

		protected override bool CanBuyVehicle()
		{
			return Element != null && Element.count > 0;
		}

		protected override string GetName(VehicleInstanceCount obj)
		{
			return string.Format("{0} x{1}", LEManager.Get(string.Format("text.names.{0}", obj.vehicleInstance.ofTypeId)), obj.count);
		}

		protected override string GetTooltipText(VehicleInstanceCount obj)
		{
			return LEManager.Get(string.Format("text.descriptions.{0}", obj.vehicleInstance.ofTypeId));
		}

		protected override VehicleType GetVehicleType(VehicleInstanceCount obj)
		{
			return obj.vehicleInstance.VehicleType;
		}
	}
}
