/*
 * Tracks a player's unlocked features, maximum career stage, vehicles and gears in one
 * serializable object. The unlock and lock methods change this state and then raise static events,
 * which are shared by every instance. Newly added vehicles and gears are also passed to
 * LevelDataHelper to send mails. UnlockBasedOnDutyNumber works out the current duty and unlocks
 * every vehicle and gear whose duty threshold has been reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.managers;
using UnityEngine.Serialization;

namespace com.drarezo.operator112.gamelogic
{
	[Serializable]
	public class ProgressData
	{
		#region C'tors, Destructor 
		/// <summary>
		/// Leaves every flag false, the stage at its field default MIDDLE, and both lists empty.
		/// </summary>
		public ProgressData() { }
		public ProgressData(bool teamMemberSwapUnlocked, bool gearSwapUnlocked,
			bool vehicleSwapUnlocked, bool newSquadUnlocked, 
			bool predefinedSquadsUnlocked, bool dispatchersUnlocked,
			bool reinforcementsUnlocked, bool areaFireUnlocked,
			bool advancedMembersUnlock, bool dogUnlock, bool defuseRobotUnlock, 
			LevelData.CareerStage maxUnlockedCareerStage)
		{
			this.teamMemberSwapUnlocked = teamMemberSwapUnlocked;
			this.gearSwapUnlocked = gearSwapUnlocked;
			this.vehicleSwapUnlocked = vehicleSwapUnlocked;
			this.newSquadUnlocked = newSquadUnlocked;

			this.predefinedSquadsUnlocked = predefinedSquadsUnlocked;
			this.dispatchersUnlocked = dispatchersUnlocked;
            this.reinforcementsUnlocked = reinforcementsUnlocked;
            this.areaFireUnlocked = areaFireUnlocked;
			this.advancedMembersUnlock = advancedMembersUnlock;
			this.dogUnlock = dogUnlock;
			this.defuseRobotUnlock = defuseRobotUnlock;

			this.maxUnlockedCareerStage = maxUnlockedCareerStage;
		}
		#endregion

		#region Events
		public delegate void UnlockedVehiclesEvent(List<VehicleInstance> availableVehicles);
		/// <summary>
		/// These events are static, so their handlers are not tied to any one ProgressData and must
		/// be removed explicitly; VerifyHandlers checks this.
		/// </summary>
		public static event UnlockedVehiclesEvent UnlockedVehicles;

		public delegate void UnlockedGearsEvent(List<GearType> availableGears, List<GearType> newGears);
		public static event UnlockedGearsEvent UnlockedGears;

		public delegate void UnlockedFeaturesEvent(ProgressData progressData);
		public static event UnlockedFeaturesEvent UnlockedFeatures;
		#endregion

		#region Methods
		/// <summary>
		/// Rebuilds unlockList first so the count matches the current flags. Only the eight flags
		/// in that list count, so advanced members, dog and robot do not. The stage's integer value
		/// is then added: three true flags and a stage of value 2 give 5.
		/// </summary>
		public int GetUnlockCount()
		{
			UpdateUnlockList();
			var result = 0;
            foreach (var unlock in unlockList)
            {
                if(unlock)
                    result += 1;
            }
			result += ((int)maxUnlockedCareerStage);

			return result;
		}

		public void UnlockVehicles(IEnumerable<string> vehicles)
		{
			var unlockedVehiclesNow = new List<VehicleInstance>();

			foreach (var vId in vehicles)
			{
				// Vehicles are matched by type id, so an id repeated in the input is added only
				// once.
				if (!string.IsNullOrEmpty(vId) && !unlockedVehicles.Any(v => v.ofTypeId == vId))
				{
					var vI = new VehicleInstance(vId);
					// A water-road vehicle in a city without water is not stored, so a later call
					// will try it again.
					if(vI.VehicleType.IsWaterRoadVehicle() && (!GameManager.instance.CityArea.HasWater))
						continue;
					
					unlockedVehicles.Add(vI);
					unlockedVehiclesNow.Add(vI);
				}
			}

			// Only vehicles unlocked by this call are mailed and passed to the event, even when
			// that list is empty.
			LevelDataHelper.SendVehicleMails(unlockedVehiclesNow);

			if (UnlockedVehicles != null)
				UnlockedVehicles(unlockedVehiclesNow);
		}

		public void UnlockGears(IEnumerable<string> gears)
		{
			var gearsToUnlock = new List<GearType>();
			// Null entries are removed first because the Any lambda below reads g.Id and would
			// throw on them.
			for(var i = unlockedGears.Count - 1; i >= 0; i--)
				if (unlockedGears[i] == null)
					unlockedGears.RemoveAt(i);
				
			foreach (var gear in gears)
			{
				// An unknown id gives no gear type from GetGearTypeById and is skipped.
				if (!unlockedGears.Any(g => g.Id == gear))
				{
					// The as cast also gives null if the returned object is not a GearType.
					var gearType = GameContent.instance.GetGearTypeById(gear) as GearType;
					if (gearType != null)
						gearsToUnlock.Add(gearType);
				}
			}

			// The overload is called only when there is something new, so no mail or event follows
			// an all-known input.
			if (gearsToUnlock.Count > 0)
				UnlockGears(gearsToUnlock);
		}

		/// <summary>
		/// Duplicates are checked by reference here, unlike the string overload, which compares Id.
		/// </summary>
		public void UnlockGears(IEnumerable<GearType> gears)
		{
			var unlockedGearsNow = new List<GearType>();
			foreach (var gear in gears)
			{
				if (!unlockedGears.Contains(gear))
				{
					unlockedGears.Add(gear);
					unlockedGearsNow.Add(gear);
				}
			}

			if(unlockedGearsNow != null)
			{
				for(var i = unlockedGearsNow.Count - 1; i >= 0; i--)
				{
					// The ge_empty gear stays in unlockedGears and is only left out of the mail
					// and the event's new-gears list.
					if(unlockedGearsNow[i].Id == "ge_empty")
					{
						UnityEngine.Debug.Log("RemoveEmtyGearFromMail");
						unlockedGearsNow.RemoveAt(i);
					}
				}
			}

            LevelDataHelper.SendGearMails(unlockedGearsNow);

			// Handlers get the full unlocked list and the new ones from this call.
			if (UnlockedGears != null)
				UnlockedGears(unlockedGears, unlockedGearsNow);
		}

		//manual for debugging and modding
		public void AddCustomGear(GearType gearType)
		{
			// The event is raised even when the gear was already present, and no mail is sent.
			if (!unlockedGears.Contains(gearType))
			{
				unlockedGears.Add(gearType);
			}

			if (UnlockedGears != null)
				UnlockedGears(unlockedGears, new List<GearType>(){gearType});
		}

		/// <summary>
		/// For use in store if the player has bought all items
		/// </summary>
		/// <param name="gearType"></param>
		public void HideCustomGear(GearType gearType)
		{
			gearType.HiddenInShop = true;
			// newGears is null here, so handlers must accept null for that argument.
			if (UnlockedGears != null)
				UnlockedGears(unlockedGears, null);
		}

		public void Unlock(LevelData.CareerStage stage)
		{
			// The stage can only rise: with an equal or lower stage, nothing changes and no event
			// is raised.
			if ((int) maxUnlockedCareerStage < (int) stage)
			{
				maxUnlockedCareerStage = stage;

				if (UnlockedFeatures != null)
					UnlockedFeatures(this);
			}
		}

		public void Unlock(ProgressUnlocks featureToUnlock)
		{
			// A value matching no case changes no flag, but the list is still rebuilt and the
			// event still raised.
			switch (featureToUnlock)
			{
				case ProgressUnlocks.TeamMemberSwap:
					teamMemberSwapUnlocked = true;
					break;
				case ProgressUnlocks.GearSwap:
					gearSwapUnlocked = true;
					break;
				case ProgressUnlocks.VehicleSwap:
					vehicleSwapUnlocked = true;
					break;
				case ProgressUnlocks.NewSquad:
					newSquadUnlocked = true;
					break;
				case ProgressUnlocks.PredefinedSquad:
					predefinedSquadsUnlocked = true;
					break;
				case ProgressUnlocks.Dispatchers:
					dispatchersUnlocked = true;
					break;
                case ProgressUnlocks.Reinforcements:
					reinforcementsUnlocked = true;
					break;
				case ProgressUnlocks.AreaFire:
					areaFireUnlocked = true;
					break;
				case ProgressUnlocks.AdvancedMembers:
					advancedMembersUnlock = true;
					break;
				case ProgressUnlocks.Dog:
					dogUnlock = true;
					break;
				case ProgressUnlocks.Robot:
					defuseRobotUnlock = true;
					break;
			}
			UpdateUnlockList();

			if (UnlockedFeatures != null)
				UnlockedFeatures(this);
		}

		public void Lock(ProgressUnlocks featureToUnlock)
		{
			// Mirrors Unlock, but sets flags false; it still raises UnlockedFeatures.
			switch (featureToUnlock)
			{
				case ProgressUnlocks.TeamMemberSwap:
					teamMemberSwapUnlocked = false;
					break;
				case ProgressUnlocks.GearSwap:
					gearSwapUnlocked = false;
					break;
				case ProgressUnlocks.VehicleSwap:
					vehicleSwapUnlocked = false;
					break;
				case ProgressUnlocks.NewSquad:
					newSquadUnlocked = false;
					break;
				case ProgressUnlocks.PredefinedSquad:
					predefinedSquadsUnlocked = false;
					break;
				case ProgressUnlocks.Dispatchers:
					dispatchersUnlocked = false;
					break;
                case ProgressUnlocks.Reinforcements:
                    reinforcementsUnlocked = false;
                    break;
                case ProgressUnlocks.AreaFire:
                    areaFireUnlocked = false;
                    break;
				case ProgressUnlocks.AdvancedMembers:
					advancedMembersUnlock = false;
					break;
				case ProgressUnlocks.Dog:
					dogUnlock = false;
					break;
				case ProgressUnlocks.Robot:
					defuseRobotUnlock = false;
					break;
			}
			UpdateUnlockList();

			if (UnlockedFeatures != null)
				UnlockedFeatures(this);
        }

		public void UnlockBasedOnDutyNumber()
		{
			// For example, dutyNumber 4 and dutiesFromStartingStage 10 give duty 15.
			var currentDuty = LevelDataHelper.GetLevelData().dutyNumber + 1 + LevelDataHelper.GetLevelData().dutiesFromStartingStage;
			UnlockVehiclesBasedOnDuty(currentDuty);
			UnlockGearsBasedOnDuty(currentDuty);
		}

		void UnlockVehiclesBasedOnDuty(int dutyNumber)
		{
			var vehicleTypes = GameContent.instance.GetAllVehiclesCanBeUnlockToBuy() as List<VehicleType>;
			var vehiclesToUnlock = new List<string>();
			foreach (var item in vehicleTypes)
			{
				// A negative UnlockOnDuty means the vehicle is never unlocked by duty. A threshold
				// of 15 unlocks at duty 15. Vehicles already owned are filtered out in
				// UnlockVehicles.
				if (item.UnlockOnDuty >= 0 && item.UnlockOnDuty <= dutyNumber)
					vehiclesToUnlock.Add(item.Id);
			}
			if (vehiclesToUnlock.Count > 0)
				UnlockVehicles (vehiclesToUnlock);
		}

		void UnlockGearsBasedOnDuty(int dutyNumber)
		{
			var gearTypes = GameContent.instance.GetAllGears() as List<GearType>;
			var gearsToUnlock = new List<string>();
			foreach (var item in gearTypes)
			{
				// Same rule as for vehicles. Gears already unlocked are filtered out in the string
				// overload of UnlockGears.
				if (item.UnlockOnDuty >= 0 && item.UnlockOnDuty <= dutyNumber)
					gearsToUnlock.Add(item.Id);
			}
			if (gearsToUnlock.Count > 0)
				UnlockGears(gearsToUnlock);
		}

		void UpdateUnlockList()
		{
			// The order and the eight members here decide what GetUnlockCount counts.
			unlockList = new List<bool>() { teamMemberSwapUnlocked,
				gearSwapUnlocked,
				vehicleSwapUnlocked,
				newSquadUnlocked,
				predefinedSquadsUnlocked,
				dispatchersUnlocked,
				reinforcementsUnlocked,
				areaFireUnlocked
			};
		}
		#endregion

		#region  Variables
		/// <summary>
		/// Makes data stored under the field name careerStage load into this field.
		/// </summary>
		[FormerlySerializedAs("careerStage")]
		public LevelData.CareerStage maxUnlockedCareerStage = LevelData.CareerStage.MIDDLE;

		public bool teamMemberSwapUnlocked;
		public bool gearSwapUnlocked;
		public bool vehicleSwapUnlocked;
		public bool newSquadUnlocked;

		public bool predefinedSquadsUnlocked;
		public bool dispatchersUnlocked;
		public bool reinforcementsUnlocked;
		public bool areaFireUnlocked;
		public bool advancedMembersUnlock;
		public bool dogUnlock;
		public bool defuseRobotUnlock;

		/// <summary>
		/// Derived from the flags and rebuilt before each read; it is null until UpdateUnlockList
		/// first runs.
		/// </summary>
		List<bool> unlockList;

		public List<VehicleInstance> unlockedVehicles = new List<VehicleInstance>();
		public List<GearType> unlockedGears = new List<GearType>();
		#endregion

		/// <summary>
		/// IMPORTANT! use this in all places where event handlers are hooked up AND torn down
		/// </summary>
		public static void VerifyHandlers()
		{
			// Each of the three static events is checked under its own name.
			VerifyEventHandlers.VerifyUnhooked(UnlockedVehicles, "UnlockedVehicles");
			VerifyEventHandlers.VerifyUnhooked(UnlockedGears, "UnlockedGears");
			VerifyEventHandlers.VerifyUnhooked(UnlockedFeatures, "UnlockedFeatures");
		}
	}
}
