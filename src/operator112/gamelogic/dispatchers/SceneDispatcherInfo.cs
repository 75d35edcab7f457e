/*
 * Summarises one scene for dispatch decisions: police, medics and firefighters going or already on
 * site, the remaining work, injured and suspects, transport seats needed and available, and the
 * expected weapon power on each side. Flags derived from hints are set once in the constructor,
 * and Recalculate refreshes everything else. The counting helpers share fields and must run in
 * Recalculate's order. The going count zeroes totals that the onsite count then adds to, and the
 * suspect weapon estimate reads the suspect count produced by the item pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.units;
namespace com.drarezo.operator112.gamelogic.dispatchers
{
	public class SceneDispatcherInfo
	{
		public SceneDispatcherInfo(Scene scene)
		{
			this.scene = scene;
			// The scene is urgent if any hint is URGENT or BOMB; an ARREST hint means one police
			// transport will be needed even before any suspect is chained.
			this.IsUrgent = scene.IncidentScene.sceneHints.hints.ContainsBy((HintDetails h) => h.type == HintType.URGENT || h.type == HintType.BOMB);
			this.WillNeedPoliceTransport = (scene.IncidentScene.sceneHints.hints.ContainsBy((HintDetails h) => h.type == HintType.ARREST) ? 1 : 0);
			this.IsChase = scene.IncidentScene.sceneHints.hints.ContainsBy((HintDetails h) => h.type == HintType.CHASE);
			this.WeaponPossiblity = scene.IncidentScene.sceneHints.WeaponPossiblity;
		}

		public bool IsUrgent { get; private set; }

		public float WaitingTime { get; private set; }

		public int GoingMedics { get; private set; }

		public int OnsiteMedics { get; private set; }

		public float MedicsWorkSum { get; private set; }

		public int InjuredCount { get; private set; }

		public int NeedMedicTransport { get; private set; }

		public int HasMedicTransport { get; private set; }

		public bool NeedDoctor { get; private set; }

		public int DoctorsCount { get; private set; }

		public bool HasBlockingInjured { get; private set; }

		public int GoingFiremans { get; private set; }

		public int OnsiteFiremans { get; private set; }

		public float TechWorkSum { get; private set; }

		public float FireWorkSum { get; private set; }

		public int GoingPolicemans { get; private set; }

		public int OnsitePolicemans { get; private set; }

		public int SuspectsCount { get; private set; }

		public int FightSuspectsCount { get; private set; }

		public float PoliceWorkSum { get; private set; }

		public WeaponPossiblity WeaponPossiblity { get; private set; }

		public int NeedPoliceTransport { get; private set; }

		public int HasPoliceTransport { get; private set; }

		public int WillNeedPoliceTransport { get; private set; }

		public int BombDefusers { get; private set; }

		public bool HasBomb { get; private set; }

		public bool IsChase { get; private set; }

		public float SuspectsWeaponSum { get; private set; }

		public float PoliceWeaponSum { get; private set; }

		public bool NothingToDo { get; private set; }

		public bool HasSquadThatWantToLeave { get; private set; }

		public bool HasThreatenMembers { get; private set; }

		public void Recalculate()
		{
			// Before the player reacts, waiting time is the incident's timeToReact minus the
			// scene's timeToReact; afterwards it is 0.
			this.WaitingTime = ((!this.scene.playerReacted) ? (this.scene.IncidentScene.timeToReact - this.scene.timeToReact) : 0f);
			this.NothingToDo = (0 == this.scene.Onsite.GetOnsiteItems().Count<OnsiteItemObject>());
			// Once the player has reacted this stays false on every later call, because the old
			// value is folded back in.
			this.IsChase = (this.IsChase && !this.scene.playerReacted);
			this.CountGoingTeamMembers();
			this.CountOnsiteTeamMembers();
			this.CountOnsiteItems();
			this.CountSuspectsWeaponPower();
			this.CheckSquadsThatWantsToLeave();
			// Raises the transport need to the hint's minimum: an ARREST hint with no chained
			// suspects yet still gives 1.
			this.NeedPoliceTransport = UnityEngine.Mathf.Max(this.NeedPoliceTransport, this.WillNeedPoliceTransport);
		}

		private void CountGoingTeamMembers()
		{
			// Zeroes the going counters along with DoctorsCount, both transport seat totals,
			// BombDefusers and PoliceWeaponSum, which CountOnsiteTeamMembers then adds to without
			// resetting.
			bool flag = false;
			this.DoctorsCount = (flag ? 1 : 0);
			flag = flag;
			this.BombDefusers = (flag ? 1 : 0);
			flag = flag;
			this.HasMedicTransport = (flag ? 1 : 0);
			flag = flag;
			this.HasPoliceTransport = (flag ? 1 : 0);
			flag = flag;
			this.GoingPolicemans = (flag ? 1 : 0);
			flag = flag;
			this.GoingFiremans = (flag ? 1 : 0);
			flag = flag;
			this.GoingMedics = (flag ? 1 : 0);
			this.PoliceWeaponSum = (flag ? 1 : 0);
			// Each unit counts by its squad type; squads of any other type add nothing.
			foreach (Unit unit in this.scene.unitsOnWay)
			{
				ManagementObject.ObjectType type = unit.Squad.Type;
				if (type != ManagementObject.ObjectType.POLICE)
				{
					if (type != ManagementObject.ObjectType.MEDICAL)
					{
						if (type == ManagementObject.ObjectType.FIRE)
						{
							this.GoingFiremans += unit.Squad.members.Count;
						}
					}
					else
					{
						// Transport capacity is the squad's free seats, summed over all medical
						// squads on the way.
						this.HasMedicTransport += unit.Squad.FreeSeats;
						this.GoingMedics += unit.Squad.members.Count;
						foreach (TeamMember member in unit.Squad.members)
						{
							if (member is Doctor)
							{
								this.DoctorsCount++;
							}
						}
					}
				}
				else
				{
					this.HasPoliceTransport += unit.Squad.FreeSeats;
					foreach (TeamMember teamMember in unit.Squad.members)
					{
						if (teamMember is Policeman)
						{
							this.GoingPolicemans++;
							// A policeman counts as a bomb defuser when any item of their gear has
							// a bonus keyed 6; a DefuseRobot always counts.
							List<EquipmentInstance> equipmentList = teamMember.equippedGear.GearType.EquipmentList;
							Func<EquipmentInstance, bool> func = (EquipmentInstance e) => e.EquipmentType.bonuses.ContainsKey(6);
							if (equipmentList.ContainsBy(func))
							{
								this.BombDefusers++;
							}
						}
						else if (teamMember is DefuseRobot)
						{
							this.BombDefusers++;
						}
						// Weapon power is summed over every member of a police squad, whether or
						// not the member is a policeman.
						this.PoliceWeaponSum += teamMember.weaponPower;
					}
				}
			}
		}

		private void CountOnsiteTeamMembers()
		{
			// Only the three onsite head counts and HasThreatenMembers are reset here; the other
			// totals carry on from CountGoingTeamMembers.
			bool flag = false;
			this.OnsitePolicemans = (flag ? 1 : 0);
			flag = flag;
			this.OnsiteFiremans = (flag ? 1 : 0);
			this.OnsiteMedics = (flag ? 1 : 0);
			this.HasThreatenMembers = false;
			foreach (Unit unit in this.scene.Onsite.GetUnits())
			{
				ManagementObject.ObjectType type = unit.Squad.Type;
				if (type != ManagementObject.ObjectType.POLICE)
				{
					if (type != ManagementObject.ObjectType.MEDICAL)
					{
						if (type == ManagementObject.ObjectType.FIRE)
						{
							this.OnsiteFiremans += unit.Squad.members.Count;
						}
					}
					else
					{
						this.HasMedicTransport += unit.Squad.FreeSeats;
						this.OnsiteMedics += unit.Squad.members.Count;
						foreach (TeamMember member in unit.Squad.members)
						{
							if (member is Doctor)
							{
								this.DoctorsCount++;
							}
						}
					}
				}
				else
				{
					this.HasPoliceTransport += unit.Squad.FreeSeats;
					foreach (TeamMember teamMember in unit.Squad.members)
					{
						if (teamMember is Policeman)
						{
							this.OnsitePolicemans++;
							bool flag2 = false;
							// Uses the same bonus-key-6 test as for units on the way, written as
							// explicit loops that stop at the first match.
							foreach (EquipmentInstance equipment in teamMember.equippedGear.GearType.EquipmentList)
							{
								foreach (KeyValuePair<int, float> bonus in equipment.EquipmentType.bonuses)
								{
									if (bonus.Key == 6)
									{
										flag2 = true;
										break;
									}
								}
								if (flag2)
								{
									break;
								}
							}
							if (flag2)
							{
								this.BombDefusers++;
							}
						}
						else if (teamMember is DefuseRobot)
						{
							this.BombDefusers++;
						}
						this.PoliceWeaponSum += teamMember.weaponPower;
					}
				}
				// Squads of every type are checked for threatened members, and checking stops for
				// the remaining units once one is found.
				if (!this.HasThreatenMembers)
				{
					for (int i = 0; i < unit.Squad.members.Count; i++)
					{
						if (unit.Squad.members[i].ThreatenBy != null)
						{
							this.HasThreatenMembers = true;
							break;
						}
					}
				}
			}
		}

		private void CountOnsiteItems()
		{
			// Zeroes every item-derived count, work sum and flag before the pass.
			bool flag = false;
			this.NeedMedicTransport = (flag ? 1 : 0);
			flag = flag;
			this.NeedPoliceTransport = (flag ? 1 : 0);
			flag = flag;
			this.FightSuspectsCount = (flag ? 1 : 0);
			flag = flag;
			this.InjuredCount = (flag ? 1 : 0);
			flag = flag;
			this.SuspectsCount = (flag ? 1 : 0);
			float num = (flag ? 1 : 0);
			this.PoliceWorkSum = num;
			num = num;
			this.FireWorkSum = num;
			num = num;
			this.TechWorkSum = num;
			this.MedicsWorkSum = num;
			bool flag2 = false;
			this.HasBlockingInjured = flag2;
			flag2 = flag2;
			this.NeedDoctor = flag2;
			this.HasBomb = flag2;
			foreach (OnsiteItemObject onsiteItemObject in this.scene.Onsite.GetOnsiteItems())
			{
				// Inactive items are ignored entirely.
				if (onsiteItemObject.onsiteItem.isActive)
				{
					// Each item feeds at most one work, injured or suspect category in this chain;
					// the transport checks below test OnsiteType separately.
					if (onsiteItemObject.onsiteItem is IncidentMedicalWork)
					{
						this.MedicsWorkSum += ((IncidentMedicalWork)onsiteItemObject.onsiteItem).GetWorkAmount();
					}
					else if (onsiteItemObject.onsiteItem is IncidentInjured)
					{
						// Injured with hp of 0 or less are not counted and cannot set the blocking
						// or doctor flags.
						if (((IncidentInjured)onsiteItemObject.onsiteItem).hp > 0f)
						{
							this.InjuredCount++;
							if (OnsiteLogic.IsInjured(onsiteItemObject.onsiteItem.onsiteItemType))
							{
								this.HasBlockingInjured = true;
							}
							if (OnsiteLogic.IsInjuredUnstable(onsiteItemObject.onsiteItem.onsiteItemType))
							{
								this.NeedDoctor = true;
							}
						}
					}
					else if (onsiteItemObject.onsiteItem is IncidentFireWork)
					{
						this.FireWorkSum += ((IncidentFireWork)onsiteItemObject.onsiteItem).GetWorkAmount();
					}
					else if (onsiteItemObject.onsiteItem is IncidentTechWork)
					{
						this.TechWorkSum += ((IncidentTechWork)onsiteItemObject.onsiteItem).GetWorkAmount();
					}
					else if (onsiteItemObject.onsiteItem is IncidentSuspect)
					{
						this.SuspectsCount++;
						if (((IncidentSuspect)onsiteItemObject.onsiteItem).onsiteItemType == OnsiteItemType.SUSPECT_FIGHTING)
						{
							this.FightSuspectsCount++;
						}
					}
					else if (onsiteItemObject.onsiteItem is IncidentPoliceWork)
					{
						this.PoliceWorkSum += ((IncidentPoliceWork)onsiteItemObject.onsiteItem).GetWorkAmount();
					}
					else if (onsiteItemObject.onsiteItem is IncidentDefuseBombWork)
					{
						this.HasBomb = true;
					}
					if (onsiteItemObject.OnsiteType == OnsiteItemType.SUSPECT_IN_CHAINS)
					{
						this.NeedPoliceTransport++;
					}
					else if (onsiteItemObject.OnsiteType == OnsiteItemType.INJURED_TO_HOSPITAL)
					{
						this.NeedMedicTransport++;
					}
				}
			}
		}

		public void CountSuspectsWeaponPower()
		{
			this.SuspectsWeaponSum = 0f;
			// After the player reacts, the real weapon stats on site are summed; before that, the
			// value is an estimate from the hint.
			if (this.scene.playerReacted)
			{
				this.SuspectsWeaponSum = OnsiteLogic.WeaponStatSum(this.scene.Onsite, true, string.Empty);
				return;
			}
			// Any possibility other than POSSIBLE or ARMED leaves the sum at 0.
			if (this.WeaponPossiblity == WeaponPossiblity.POSSIBLE)
			{
				this.SuspectsWeaponSum = SceneDispatcherInfo.config.policemansConfig.weaponPossibilityPower;
				return;
			}
			// With ARMED, 1 suspect uses the single armed value, 2 to 4 use the few-armed value,
			// and 5 or more use the group value; 0 suspects falls into the few-armed branch.
			if (this.WeaponPossiblity == WeaponPossiblity.ARMED)
			{
				if (this.SuspectsCount == 1)
				{
					this.SuspectsWeaponSum = SceneDispatcherInfo.config.policemansConfig.weaponPowerArmedSuspect;
					return;
				}
				if (this.SuspectsCount < 5)
				{
					this.SuspectsWeaponSum = SceneDispatcherInfo.config.policemansConfig.weaponPowerFewArmedSuspects;
					return;
				}
				if (this.SuspectsCount >= 5)
				{
					this.SuspectsWeaponSum = SceneDispatcherInfo.config.policemansConfig.weaponPowerGroupArmedSuspects;
				}
			}
		}

		public void CheckSquadsThatWantsToLeave()
		{
			// True only when at least one squad is on site and every squad is running
			// WaitToLeaveTask with no spawned team members; the first squad that fails returns
			// with false.
			this.HasSquadThatWantToLeave = false;
			if (0 == this.scene.Onsite.GetSquads().Count<SquadObject>())
			{
				return;
			}
			foreach (SquadObject squadObject in this.scene.Onsite.GetSquads())
			{
				if (!(squadObject.CurrentTask is WaitToLeaveTask) || 0 < squadObject.spawnedTeamMembers.Count)
				{
					return;
				}
			}
			this.HasSquadThatWantToLeave = true;
		}

		/// <summary>
		/// Read once from the Config singleton when this type is initialised.
		/// </summary>
		public static readonly DispatcherConfig config = Singleton<Config>.instance.devConfig.game.dispatcherConfig;
		public readonly Scene scene;
	}
}
