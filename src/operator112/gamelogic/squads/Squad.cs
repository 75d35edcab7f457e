/*
 * Holds the state of one squad: its vehicle, team members, assigned map place and road, water load
 * and the people it carries, and raises events when seats, water or membership change. Most checks
 * read VehicleType, which comes from the vehicle, so terrain, seat and water members need a
 * vehicle to be set. Carried people enter through AddTransportedOnsiteItemObject only when
 * SquadInfo says the squad may carry that kind. They leave together through DropOffTransported,
 * which reports per-scene counts and radios the arrival through unit. Setting AssignedToPlace also
 * refreshes AssignedToRoad for non-water units, and static helpers search the squads in
 * GameManager level data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using FullSerializer;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.squads
{
    public class Squad
    {
        public bool isPatrollingOn;

        public bool autoPatrollingSet;

        [fsIgnore]
        public bool isLeavingOnSite;

        [fsIgnore]
        public bool isEnteringOnSite;

        public bool wasAddedToList;

        /// <summary>
        /// Marked fsIgnore, so FullSerializer does not save it; a squad built again from data
        /// starts from the initializer value true.
        /// </summary>
        [fsIgnore]
        public bool isInBase = true;

        public readonly string squadId;
        /// <summary>
        /// Stored in world space as a Vector2 and marked fsProperty so the private value is saved;
        /// the public AssignedToPlace converts it to and from Unity space.
        /// </summary>
        [fsProperty] private Vector2? assignedToPlace;

        /// <summary>
        /// Not saved; while null, DispatcherAssignedToPlace falls back to AssignedToPlace.
        /// </summary>
        [fsIgnore] private Vector3? dispatcherAssignedToPlace;

        public List<int> groupIds = new List<int>();

        public event Action SquadKilled;

        public bool IsKilled { get; private set; }

        [fsIgnore]
        public Vector3 AssignedToPlace
        {
            get
            {
                // When no place was ever set, Vector2.zero converts to the Unity origin.
                if (assignedToPlace != null)
                    return MonoBehaviourSingleton<GameManager>
                        .instance.cityGameObject.posMapper.toUnitySpace(assignedToPlace.Value).ToVector3WithoutY();
                return Vector2.zero;
            }
            set
            {
                // Setting the place also picks the nearest road again, except for water units,
                // which keep their last AssignedToRoad; IsWaterUnit reads the vehicle's terrain.
                assignedToPlace = MonoBehaviourSingleton<GameManager>.instance.cityGameObject.posMapper.ToWorldSpace(value);
                if (!IsWaterUnit())
                    AssignedToRoad = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestRoad(value);
            }
        }

        [fsIgnore]
        public Vector3 DispatcherAssignedToPlace
        {
            get
            {
                if (dispatcherAssignedToPlace != null)
                    return dispatcherAssignedToPlace.Value;
                return AssignedToPlace;
            }
            set { dispatcherAssignedToPlace = value; }
        }

        [fsIgnore]
        public com.drarezo.worldmaker.data.NavConnection AssignedToRoad { get; private set; }

        /// <summary>
        /// Same road lookup as the AssignedToPlace setter but without changing the place; water
        /// units are left as they are.
        /// </summary>
        public void RecalculateAssignedRoad()
        {
            if (IsWaterUnit()) return;
            AssignedToRoad = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestRoad(AssignedToPlace);
        }

        public float WaterAmount { get; private set; }

        public event Action OnTransportSeatChanged;
        public event Action OnWaterAmountChanged;
        public event Action OnTeamMemberRemoved;

        public VehicleInstance vehicle;
        private readonly int voiceId;
        public long districtId;
        public string Name;

        [fsIgnore]
        internal bool reinforcements;

        public readonly List<TeamMember> members = new List<TeamMember>();

        [fsIgnore]
        public Unit unit;

        private readonly List<LogicObject> transportInVehicle = new List<LogicObject>();

        public List<TeamMember> injuredMembers = new List<TeamMember>();

        public Dictionary<TeamMember, OnsiteScene> deadMembers = new Dictionary<TeamMember, OnsiteScene>();

        /// <summary>
        /// The squad built here has no id, and voiceId and the sorting number stay at their default
        /// of zero.
        /// </summary>
        public Squad()
        {
        }

        public Squad(string squadId, bool reinforcement = false)
        {
            // Each constructed squad takes the next value of the shared static counter; once the
            // counter passes 10000 it restarts, so a squad made when it is 10000 gets 10000 and
            // the next gets 0.
            fakeIDToSorting = fakeCountIDToSorting;
            fakeCountIDToSorting++;
            if (fakeCountIDToSorting > 10000)
                fakeCountIDToSorting = 0;
            this.squadId = squadId;
            // Unity's integer Random.Range excludes the upper bound, so the voice is 1 or 2.
            voiceId = UnityEngine.Random.Range(1, 3);
            // Reinforcements use the id itself as their name; other squads get the id inserted
            // into the localized SquadSpecial text, as SetName does.
            Name = reinforcement ? squadId : string.Format(LEManager.Get("text.descriptions.SquadSpecial"), squadId);
        }

        public void SetName()
        {
            Name = string.Format(LEManager.Get("text.descriptions.SquadSpecial"), squadId);
        }

        public void InvokeSquadKilled()
        {
            // The flag is set before subscribers run, so handlers already see IsKilled as true.
            IsKilled = true;
            if (SquadKilled != null)
                SquadKilled();
        }

        public void RemoveTeamMember(TeamMember teamMember)
        {
            // The event fires only when the member was actually in the list.
            if (members.Remove(teamMember))
            {
                if (OnTeamMemberRemoved != null)
                    OnTeamMemberRemoved();
            }
        }

        public void SetStartingWater()
        {
            WaterAmount = VehicleType.WaterCapacity;
            OnWaterAmountChanged.IvokeWithCatch();
        }

        public void AddWater(float amount)
        {
            WaterAmount += amount;
            // Clamped to capacity: with capacity 100, holding 90 and adding 20 gives 100.
            WaterAmount = Mathf.Min(WaterAmount, VehicleType.WaterCapacity);
            OnWaterAmountChanged.IvokeWithCatch();
        }

        public void SubstractWater(float amount)
        {
            WaterAmount -= amount;
            // There is no lower bound: holding 5 and subtracting 8 leaves -3, and the out-of-water
            // radio call is made on this and on each later subtraction while the amount stays at
            // or below zero.
            if (WaterAmount <= 0.0f)
            {
                unit.TellOnRadioOutOfWater();
            }
            OnWaterAmountChanged.IvokeWithCatch();
        }

        int fakeIDToSorting;

        public int FakeIDToSorting { get { return fakeIDToSorting; } }

        /// <summary>
        /// Shared by all squads; the constructor hands out and wraps its values.
        /// </summary>
        static int fakeCountIDToSorting = 0;

        internal int GetVoiceId()
        {
            return voiceId;
        }

        public void FakeAddTransportedOnsiteItemObject()
        {
            Debug.Log("FakeAddTransportedOnsiteItemObject");
            // Adds an empty entry that takes a transport seat in TransportCount;
            // DropOffTransported passes over it and RemoveAllTransportedOnsiteItemObject clears
            // it.
            transportInVehicle.Add(null);
            if (OnTransportSeatChanged != null)
                OnTransportSeatChanged();
        }

        public void AddTransportedOnsiteItemObject(OnsiteItemObject onsiteItemObject)
        {
            // A suspect is accepted only by a squad that can arrest (police or army), and an
            // injured person only by a medical squad; anything else is logged as an error and not
            // added.
            if (OnsiteLogic.IsSuspect(onsiteItemObject.OnsiteType) && SquadInfo.CanArrest(this))
            {
                transportInVehicle.Add(onsiteItemObject);
                if (OnTransportSeatChanged != null)
                    OnTransportSeatChanged();
            }else if (OnsiteLogic.IsInjured(onsiteItemObject.OnsiteType) && SquadInfo.IsMedical(this))
            {
                transportInVehicle.Add(onsiteItemObject);
                if (OnTransportSeatChanged != null)
                    OnTransportSeatChanged();
            }else
            {
                Debug.LogError("Something went wrong in AddTransportedOnsiteItemObject");
            }
        }

        public void ClearInjuredDead()
        {
            deadMembers.Clear();
            injuredMembers.Clear();
        }

        public void RemoveAllTransportedOnsiteItemObject()
        {
            transportInVehicle.Clear();
            if (OnTransportSeatChanged != null)
                OnTransportSeatChanged();
        }

        public void DropOffTransported()
        {
            // Each carried object is marked done and hidden first; null entries are passed over.
            foreach (OnsiteItemObject onsiteItemObject in transportInVehicle)
            {
                if (onsiteItemObject != null)
                {
                    onsiteItemObject.SetDone(true, "transported to POI");
                    onsiteItemObject.SetActive(false);
                }
            }
            // The count includes null entries, so a list holding only null entries still sends the
            // radio message while reporting to no scene.
            if (transportInVehicle.Count > 0)
            {
                // Police and army squads deliver to prison, medical squads to hospital; other
                // types send no report and no message.
                if (SquadInfo.CanArrest(this))
                {
                    DropOffTransported(true);
                    unit.TellOnRadioInPrison();
                }else if (SquadInfo.IsMedical(this))
                {
                    DropOffTransported(false);
                    unit.TellOnRadioInHospital();
                }
            }
            // The list is emptied only after the per-scene counts have been taken from it.
            RemoveAllTransportedOnsiteItemObject();
        }

        /// <summary>
        /// Groups the non-null passengers by onsite scene and tells each scene once how many went:
        /// two suspects from scene A and one from B give TransportedToPoliceStation(2) on A and
        /// TransportedToPoliceStation(1) on B.
        /// </summary>
        void DropOffTransported(bool policeTransport)
        {
            Dictionary<OnsiteScene, int> scenes = new Dictionary<OnsiteScene, int>();
            foreach (var transport in transportInVehicle.Where(t => t != null))
            {
                if (scenes.ContainsKey(transport.onsiteScene))
                    scenes[transport.onsiteScene]++;
                else
                {
                    scenes.Add(transport.onsiteScene, 1);
                }
            }

            foreach (var scene in scenes)
            {
                if (policeTransport)
                {
                    scene.Key.TransportedToPoliceStation(scene.Value);
                }
                else
                {
                    scene.Key.TransportedToHospital(scene.Value);
                }
            } 
        }

        /// <summary>
        /// Puts the unit in its dead state and drops it from the selection; MakeAlive revives it
        /// when GameManager raises DutyEnded.
        /// </summary>
        public void MakeDead()
        {
            unit.SetDeadStateAndRemove();
            // Each call adds another subscription, and MakeAlive removes one per revival.
            MonoBehaviourSingleton<GameManager>.instance.DutyEnded += MakeAlive;
            if (MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Contains(unit))
            {
                MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Remove(unit);
            }
            
        }

        void MakeAlive()
        {
            // Unsubscribes only after reviving a dead unit; if the unit is not dead when duty
            // ends, the handler stays subscribed for the next DutyEnded.
            if (unit.IsDead)
            {
                unit.SetNormalState();
                MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= MakeAlive;
            }
        }

        public ManagementObject.ObjectType Type
        {
            // Squads without a vehicle report NONE, so every SquadInfo squad check is false for
            // them.
            get { return VehicleType == null ? ManagementObject.ObjectType.NONE : VehicleType.Type; }
        }

        public string TranslatedType
        {
            get { return ManagementObject.TranslatedType(Type); }
        }

        public VehicleType VehicleType
        {
            get { return vehicle == null ? null : vehicle.VehicleType; }
        }

        public bool HasVehicle
        {
            get { return vehicle != null; }
        }

        public Sprite VehicleIcon
        {
            get
            {
                if (vehicle == null) return null;
                return vehicle.VehicleIcon == null ? null : vehicle.VehicleIcon;
            }
        }

        [SerializeField]
        private bool usableByDispatcher = true;

        public bool UsableByDispatcher
        {
            get { return usableByDispatcher; }
            // Setting the flag also hands the unit to or from the dispatcher; with no unit yet,
            // only the flag is stored.
            set
            {
                usableByDispatcher = value;
                if (unit == null) return;
                if (!usableByDispatcher)
                {
                    unit.TakeFromDispatcher();
                }
                else
                {
                    unit.ReturnToDispatcher();
                }
            }
        }

        public int MaxMemberCount
        {
            get { return vehicle == null ? 0 : vehicle.VehicleType.TeammembersSeats; }
        }

        /// <summary>
        /// Returns null when there is no vehicle type. When VehicleType.AllDrive is set the member
        /// comes from AnyMinBy over drivingSkill, otherwise from AnyMaxBy, and the first match is
        /// taken.
        /// </summary>
        public TeamMember GetDriver()
        {
            TeamMember driver = null;
            if (VehicleType != null)
                if (VehicleType.AllDrive)
                {
                    driver = members.AnyMinBy((m) => m.drivingSkill).FirstOrDefault();
                }
                else
                {
                    driver = members.AnyMaxBy((m) => m.drivingSkill).FirstOrDefault();
                }
            return driver;
        }

        public bool HasFreeSeats
        {
            // Compares carried entries, null ones included, with the vehicle's transport seats: 4
            // seats with 3 carried leaves a free seat, with 4 carried it does not.
            get { return TransportCount < VehicleType.TransportSeats;}
        }

        public int FreeSeats
        {
            // With 4 seats and 1 carried this gives 3.
            get { return VehicleType.TransportSeats - TransportCount; }
        }

        public IEnumerable<InjuredObject> InjuredInVehicle
        {
            // Null rather than empty for non-medical squads; entries are cast only as the sequence
            // is enumerated.
            get { return SquadInfo.IsMedical(this) ? transportInVehicle.Select(t => (InjuredObject) t) : null; }
            
        }

        public IEnumerable<SuspectObject> SuspectsInVehicle
        {
            get { return SquadInfo.CanArrest(this) ? transportInVehicle.Select(t => (SuspectObject) t) : null; }
        }

        public bool HasFreeInjuredSeats
        {
            get { return SquadInfo.IsMedical(this) && HasFreeSeats; }
        }

        public bool HasFreeSuspectSeats
        {
            get { return SquadInfo.CanArrest(this) && HasFreeSeats; }
        }

        public bool IsFlyingUnit()
        {
            // Only the exact terrain "air" counts as flying.
            return VehicleType.Terrain == "air";
        }

        public bool IsWaterUnit()
        {
            // Substring match, so a "water_road" terrain counts as a water unit as well as a
            // water-road unit.
            return VehicleType.Terrain.Contains("water");
        }

        public bool IsWaterRoadUnit()
        {
            return VehicleType.Terrain.Contains("water_road");
        }

        public int TransportCount
        {
            get { return transportInVehicle.Count; }
        }

        public bool IsAbleToPatrol
        {
            get
            {
                // Only vehicles with no DeployInto target can patrol; a squad without a vehicle
                // cannot.
                return VehicleType != null && VehicleType.DeployInto == worldmaker.data.PoiType.NONE;
            }
        }

        // Search the List of all squads in the game for the one with this squad ID
        public static Squad FindSquadById(string squadId)
        {
            // Null when no squad in the level data has the id.
            return MonoBehaviourSingleton<GameManager>.instance
                .levelData.squads.FirstOrDefault(s => s.squadId == squadId);
        }

        public static int GetSquadOfTypeCount(ManagementObject.ObjectType type, List<Squad> squadList = null)
        {
            var result = 0;
            // A null list falls back to every squad in the current level data; squads without a
            // vehicle are counted under NONE.
            foreach (Squad squad in squadList ?? MonoBehaviourSingleton<GameManager>.instance.levelData.squads)
            {
                if (squad.Type == type)
                {
                    result++;
                }
            }
            return result;
        }
    }
}
