/*
 * Describes an XML-serialised squad template: a vehicle type id, an object type, a price that can
 * be raised or set, and a list of members with optional gear. Availability requires the vehicle
 * type among unlocked vehicles and every member passing both its gear and its unlock check against
 * progress data. Comparison reads the sort order chosen in VehiclePanel at call time, so the same
 * pair can order differently after that setting changes.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.management;
using com.drarezo.utilities;
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.squads
{
    public class PredefinedSquad : IBuyable, IComparer<PredefinedSquad>, IRuntimeChangingSortingOrder
    {
        [XmlAttribute] public string id;
        [XmlAttribute] public ManagementObject.ObjectType type;
        [XmlAttribute] public string vehicleType;
        [XmlAttribute] public int Price { get; set; }

        [XmlElement("member")] public PredefinedSquadMember[] members;

        public void IncreasePrice(int amount)
        {
            Price += amount;
        }
        
        public void SetPrice(int price)
        {
            Price = price;
        }

        public event Action SetSortingOrderChange;

        /// <summary>
        /// Positive means x sorts after y. Price, speed, seats and terrain sort descending; type
        /// sorts ascending with ties broken by ascending price, which is also the fallback. With
        /// Price order, x at 300 and y at 500 gives 200, putting the dearer y first.
        /// </summary>
        public int Compare(PredefinedSquad x, PredefinedSquad y)
        {
            var order = VehiclePanel.VehicleSortOrder;

            // Terrain compares by TerrainToInt descending only when the values differ; equal
            // terrain falls through to the type-then-price default. Speed differences are
            // truncated to int, so top speeds under 1 apart tie.
            return order switch
            {
                VehiclePanel.SortOrder.Price => y.Price - x.Price,
                VehiclePanel.SortOrder.Type when x.type - y.type == 0 => x.Price - y.Price,
                VehiclePanel.SortOrder.Type => x.type - y.type,
                VehiclePanel.SortOrder.Speed => (int) (GameContent.instance.GetVehicleTypeById(y.vehicleType)
                                                           .MaxSpeed -
                                                       GameContent.instance.GetVehicleTypeById(x.vehicleType)
                                                           .MaxSpeed),
                VehiclePanel.SortOrder.TeamMemberSeats => GameContent.instance
                                                              .GetVehicleTypeById(y.vehicleType)
                                                              .TeammembersSeats
                                                          - GameContent.instance.GetVehicleTypeById(x.vehicleType)
                                                              .TeammembersSeats,
                VehiclePanel.SortOrder.Terrain when VehicleInstance.TerrainToInt(GameContent.instance
                                                        .GetVehicleTypeById(y.vehicleType).Terrain)
                                                    - VehicleInstance.TerrainToInt(GameContent.instance
                                                        .GetVehicleTypeById(x.vehicleType).Terrain) != 0 =>
                    VehicleInstance.TerrainToInt(GameContent.instance.GetVehicleTypeById(y.vehicleType).Terrain)
                    - VehicleInstance.TerrainToInt(GameContent.instance.GetVehicleTypeById(x.vehicleType).Terrain),
                _ => x.type - y.type == 0 ? x.Price - y.Price : x.type - y.type
            };
        }

        /// <summary>
        /// Checks the vehicle first and skips the member checks when it is missing.
        /// </summary>
        public bool IsAvailable(ProgressData progressData)
        {
            if (!IsVehicleAvailable(progressData.unlockedVehicles)) return false;
            if (!AreTeamMembersAvailable(progressData)) return false;
            return true;
        }

        public bool IsVehicleAvailable(List<VehicleInstance> unlockedVehicles)
        {
            foreach (var vehicle in unlockedVehicles)
            {
                if (vehicle != null && vehicle.ofTypeId == vehicleType)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A template with an empty member array passes; any member failing either check makes the
        /// whole squad unavailable.
        /// </summary>
        public bool AreTeamMembersAvailable(ProgressData progressData)
        {
            foreach (var member in members)
                if (!member.IsGearAvailable(progressData.unlockedGears) ||
                    !member.IsTeamMemberAvailable(progressData))
                    return false;
            return true;
        }
    }

    /// <summary>
    /// One crew slot of a template, read from a member XML element.
    /// </summary>
    public class PredefinedSquadMember
    {
        [XmlAttribute] public string gearType; // is optional. 
        [XmlAttribute] public MemberType memberType;

        /// <summary>
        /// Sergeants and doctors share the advanced-members unlock, dogs and robots have their own
        /// flags, and every other member type is always available.
        /// </summary>
        public bool IsTeamMemberAvailable(ProgressData progressData)
        {
            switch (memberType)
            {
                case MemberType.POLICE_SERGEANT:
                case MemberType.FIRE_SERGEANT:
                case MemberType.DOCTOR:
                    return progressData.advancedMembersUnlock;
                case MemberType.DOG:
                    return progressData.dogUnlock;
                case MemberType.ROBOT:
                    return progressData.defuseRobotUnlock;
            }

            return true;
        }

        /// <summary>
        /// No gear id means no requirement. Otherwise the id must match an unlocked gear type; a
        /// null list is logged as an error and treated as unavailable.
        /// </summary>
        public bool IsGearAvailable(List<equipment.GearType> unlockedGears)
        {
            if (string.IsNullOrEmpty(gearType)) return true;
            if (unlockedGears != null)
            {
                foreach (var gear in unlockedGears)
                    if (gear != null && gear.Id == gearType)
                        return true;
            }
            else
            {
                UnityEngine.Debug.LogError("unlockedGears is null it is old save ?");
            }

            return false;
        }
    }
}
