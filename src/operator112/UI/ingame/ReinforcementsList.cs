/*
 * Fills the reinforcement panel with the predefined squads that can be called on the current map.
 * Init takes the full reinforcement list from the game content, drops entries that cannot be used,
 * and hands the rest to the base list view, which builds a label for each from the prefab named in
 * Awake.
 */
namespace com.drarezo.operator112.UI.ingame
{
    using System.Collections.Generic;
    using com.drarezo.operator112.UI.common;
    using com.drarezo.operator112.gamelogic.content;
    using com.drarezo.operator112.gamelogic;
    using com.drarezo.operator112.UI;
    using com.drarezo.operator112.UI.ingame;
    using com.drarezo.operator112.gamelogic.squads;
    using com.drarezo.operator112.managers;
    using com.drarezo.utilities;
    using com.drarezo.utilities.dlc;

    public class ReinforcementsList : ListView<PredefinedSquad, ReinforcementsLabel>
	{
        public ReinforcementsList()
        {


        }
       
        private void Awake()
		{
			PrefabName = "ReinforcementsLabel";
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		/// The continue skips the ARMY check for an entry that has already been removed. On maps
		/// without water, squads whose vehicle type is unknown or is a water-road vehicle are
		/// dropped. ARMY squads are kept only when DLCInfo.ZOMBIE is set.
		/// </summary>
		public void Init()
		{
			List<PredefinedSquad> reinforcements = GameContent.instance.GetReinforcements();
			bool hasWater = MonoBehaviourSingleton<GameManager>.instance.CityArea.HasWater;
			for (int i = reinforcements.Count - 1; i >= 0; i--)
			{
				if (!hasWater)
				{
					VehicleType vehicleTypeById = GameContent.instance.GetVehicleTypeById(reinforcements[i].vehicleType);
					if (vehicleTypeById == null || vehicleTypeById.IsWaterRoadVehicle())
					{
						reinforcements.RemoveAt(i);
						continue;
					}
				}
				if (reinforcements[i].type == ManagementObject.ObjectType.ARMY && !DLCInfo.ZOMBIE)
				{
					reinforcements.RemoveAt(i);
				}
			}
			UpdateList(reinforcements);
		}
	}
}
