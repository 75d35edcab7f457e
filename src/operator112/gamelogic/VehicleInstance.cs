/*
 * Represents an owned vehicle that refers to a VehicleType by id; the type is resolved lazily from
 * GameContent. It keeps a two-way link with a Squad, derives maintenance from price, and acts as a
 * comparer ordered by the global VehiclePanel.VehicleSortOrder. VehicleInstanceCount pairs an
 * instance with a count and sorts with the same rules.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.util;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic
{
public class VehicleInstance : Resource<VehicleType>, IAssignableToSquad, IComparer<VehicleInstance>, IRuntimeChangingSortingOrder
{
	public Squad assignedSquad;

	public int boughtOnDutyNumber = 0;

	/// <summary>
	/// Not serialized: after loading, the VehicleType getter restores it from ofTypeId.
	/// </summary>
	[FullSerializer.fsIgnore]
	private VehicleType vehicleType;

	public event Action SetSortingOrderChange;

	/// <summary>
	/// Leaves vehicleType null, so the first VehicleType read resolves it.
	/// </summary>
	public VehicleInstance() { }

	public VehicleInstance(string id)
	{
		vehicleType = GameContent.instance.GetVehicleTypeById(id);
		// An unknown id falls back to "ve_medvan", and ofTypeId stores the id of the type actually
		// resolved.
		if (vehicleType == null)
		{
			Debug.LogWarningFormat("VehicleType {0} does not exist, using default ve_medvan", id);
			vehicleType = GameContent.instance.GetVehicleTypeById("ve_medvan");
		}
		ofTypeId = vehicleType.Id;
	}

	public ManagementObject.ObjectType Type { get { return VehicleType.Type; } }
	public VehicleType VehicleType 
	{
		get 
		{
			if(vehicleType == null)
            {
				vehicleType = GameContent.instance.GetVehicleTypeById(ofTypeId);
            }

			return vehicleType;
		}
	}
	public Sprite VehicleIcon { get { return VehicleType.VehicleIcon; } }

    #region IAssignableToSquad

    /// <summary>
    /// Clears the previous squad's back-reference before linking the new one both ways; passing
    /// null only unassigns.
    /// </summary>
    public void AssignSquad(Squad squad)
	{
		if (assignedSquad != null)
		{
			assignedSquad.vehicle = null;
		}

		assignedSquad = squad;
		if (squad != null)
		{
			squad.vehicle = this;
			TryActivatingAutoPatrolling(squad);
		}
	}

	/// <summary>
	/// Applies only to police squads and only once per squad, after which the squad keeps its
	/// current patrol setting.
	/// </summary>
	public static void TryActivatingAutoPatrolling(Squad squad)
	{
		if (squad.Type == ManagementObject.ObjectType.POLICE && !squad.autoPatrollingSet)
		{
			squad.autoPatrollingSet = true;
			squad.isPatrollingOn = Config.instance.playerConfig.options.gameplay.autoPatrolling;
		}
	}
    #endregion

    /// <summary>
    /// Integer division: a price of 2550 gives 25, and any price under 100 gives 0.
    /// </summary>
    internal int GetMaintenance()
	{
		return VehicleType.Price / 100;
	}

	#region Sorting

	/// <summary>
	/// Compares only x and y and ignores this, reading the sort order globally on each call. Price,
	/// speed, seats and terrain sort descending, while type and the price tie-break sort ascending.
	/// Speed is truncated, so 80.5 and 80.2 compare as equal.
	/// </summary>
	public int Compare(VehicleInstance x, VehicleInstance y)
	{
		VehiclePanel.SortOrder order = VehiclePanel.VehicleSortOrder;
		switch (order)
		{
			case VehiclePanel.SortOrder.Price:
				return y.VehicleType.Price - x.VehicleType.Price;
			case VehiclePanel.SortOrder.Type:
				return x.VehicleType.Type - y.VehicleType.Type == 0 ? x.VehicleType.Price - y.VehicleType.Price : x.VehicleType.Type - y.VehicleType.Type;
			case VehiclePanel.SortOrder.Speed:
				return (int)(y.VehicleType.MaxSpeed - x.VehicleType.MaxSpeed);
			case VehiclePanel.SortOrder.TeamMemberSeats:
				return y.VehicleType.TeammembersSeats - x.VehicleType.TeammembersSeats;
			case VehiclePanel.SortOrder.Terrain:
				int tTarain = TerrainToInt(y.VehicleType.Terrain) - TerrainToInt(x.VehicleType.Terrain);
				if (tTarain != 0) return tTarain;
				return x.VehicleType.Type - y.VehicleType.Type == 0 ? x.VehicleType.Price - y.VehicleType.Price : x.VehicleType.Type - y.VehicleType.Type; //additionally sorted by Type and Price
			default://default sorting = Type, Price
				return x.VehicleType.Type - y.VehicleType.Type == 0 ? x.VehicleType.Price - y.VehicleType.Price : x.VehicleType.Type - y.VehicleType.Type;
		}
	}

	public int GetTerrainInt()
	{
		return TerrainToInt(VehicleType.Terrain);
	}

	/// <summary>
	/// Unknown values map to 0, and road and offroad share 2. In a descending terrain sort the
	/// order is water, water_road, road or offroad, air, then unknown.
	/// </summary>
	public static int TerrainToInt(string terrain)
	{
		switch (terrain)
		{
			case "road":
			case "offroad":
				return 2;
			case "water":
				return 4;
			case "water_road":
				return 3;
			case "air":
				return 1;
			default:
				return 0;
		}
	}

	#endregion
}
/// <summary>
/// Sorts by the wrapped vehicleInstance with the same ordering as VehicleInstance.Compare; count
/// plays no part in the comparison.
/// </summary>
public class VehicleInstanceCount : IComparer<VehicleInstanceCount>, IRuntimeChangingSortingOrder
{
    public event Action SetSortingOrderChange;
    public VehicleInstance vehicleInstance;
	public int count;

    /// <summary>
    /// These cases mirror VehicleInstance.Compare case by case, so a change to one changes list
    /// order only where that comparer is used.
    /// </summary>
    public int Compare(VehicleInstanceCount x, VehicleInstanceCount y)
    {
        VehiclePanel.SortOrder order = VehiclePanel.VehicleSortOrder;
        switch (order)
        {
            case VehiclePanel.SortOrder.Price:
                return y.vehicleInstance.VehicleType.Price - x.vehicleInstance.VehicleType.Price;
            case VehiclePanel.SortOrder.Type:
                return x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type == 0 ? x.vehicleInstance.VehicleType.Price - y.vehicleInstance.VehicleType.Price : x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type;
            case VehiclePanel.SortOrder.Speed:
                return (int)(y.vehicleInstance.VehicleType.MaxSpeed - x.vehicleInstance.VehicleType.MaxSpeed);
            case VehiclePanel.SortOrder.TeamMemberSeats:
                return y.vehicleInstance.VehicleType.TeammembersSeats - x.vehicleInstance.VehicleType.TeammembersSeats;
            case VehiclePanel.SortOrder.Terrain:
                int tTarain = VehicleInstance.TerrainToInt(y.vehicleInstance.VehicleType.Terrain) - VehicleInstance.TerrainToInt(x.vehicleInstance.VehicleType.Terrain);
                if (tTarain != 0) return tTarain;
                return x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type == 0 ? x.vehicleInstance.VehicleType.Price - y.vehicleInstance.VehicleType.Price : x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type; //additionally sorted by Type and Price
			default://default sorting = Type, Price
                return x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type == 0 ? x.vehicleInstance.VehicleType.Price - y.vehicleInstance.VehicleType.Price : x.vehicleInstance.VehicleType.Type - y.vehicleInstance.VehicleType.Type;
        }

    }
}
}
