/*
 * Links an incident item's data record to its scene GameObject and registers the pair for updates.
 * The constructor picks up the OnsiteWork progress component from the item's work amount. On each
 * update, CustomUpdate moves the work amount by its rate, scaled by weather and game time. For
 * fires, the same update ends burned-out fires, triggers or stops backup radio calls, and
 * escalates to an area fire. It then pushes progress to OnsiteWork. Blocking is worked out against
 * the scene's item list and shown by a spawned icon. Team members join through
 * AddToWorkingMembers, and the pandemic DLC may roll sickness there.
 */
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.math;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    /// <summary>
    /// Most of its state lives in onsiteItem: done, isActive and workingMembers. The properties
    /// below read or write that record, so changes made through them are seen by anything else
    /// holding it.
    /// </summary>
    public class OnsiteItemObject : LogicObject, IUpdatable
	{
		/// <summary>
		/// Pool key for the icon spawned over a blocked item.
		/// </summary>
		public const string BLOCK_ICON = "Blocked";
		public IncidentOnsiteItem onsiteItem;
		public Collider onSiteItemCollider;
		public float tempPriority;
		/// <summary>
		/// The blocker currently chosen from onsiteItem.blockedBy. Null means the item is
		/// unblocked, which drives both IsBlocked and the block icon.
		/// </summary>
		private OnsiteItemObject blockingObject;
		private GameObject blockIcon;
		/// <summary>
		/// Replaced by onsiteItem itself when the item is an IncidentWork; otherwise this default
		/// instance stays in place.
		/// </summary>
		public IncidentWork work = new IncidentWork();
		
		/// <summary>
		/// Spots for team members are kept apart from spots for infected fighters, so the two
		/// groups never share a position.
		/// </summary>
		private WorkingSpots workingSpots;
		private WorkingSpots workingSpotsInfected;

		private OnsiteWork onsiteWork;
		/// <summary>
		/// Starting at the lowest float means the first update of a live fire always sees it as
		/// growing, so it sends a backup radio call.
		/// </summary>
		private float workAmountLastFrame = -1 * float.MaxValue;

		/// <summary>
		/// Initialize is only called on components not yet initialized, so a component that was
		/// already set up keeps its state.
		/// </summary>
		public OnsiteItemObject(IncidentOnsiteItem onsiteItem, OnsiteScene onsiteScene, GameObject go)
			: base(onsiteScene, go)
		{
			onSiteItemCollider = go.GetComponent<Collider>();
			this.onsiteItem = onsiteItem;
			UpdateSystem.AddUpdateable(this);
			workingSpots = new WorkingSpots();
			workingSpotsInfected = new WorkingSpots();
			// Copies isActive at construction time; later SetActive calls do not change it.
			WasSpawned = onsiteItem.isActive;
			if (onsiteItem is IncidentWork)
            {
            	this.work = (IncidentWork)onsiteItem;
			}
			if (work is IncidentFireWork)
			{
				if (GetTaskExecuter())
				{
					onsiteWork = GetTaskExecuter().gameObject.GetComponent<OnsiteWork>();
					if (!onsiteWork.initialized)
					{
						// Fire components get the area-fire threshold as their amount argument,
						// while the current amount is pushed right after through UpdateProgress.
						onsiteWork.Initialize(WorkType.FIRE, Config.instance.devConfig.bigFire.startAreaFireThreshold, this, go.transform.localPosition);
						work.onsiteWork = onsiteWork;
						onsiteWork.UpdateProgress(work.workAmount);
					}
				}
			}
			else
			{
				onsiteWork = GetTaskExecuter().gameObject.GetComponent<OnsiteWork>();
				if (onsiteWork && GO != null && Active)
				{
					float workAmount = work.GetWorkAmount();
					// Items whose type counts as dead get no work component set up.
					if (!OnsiteLogic.IsDead(OnsiteType))
                    {
                        onsiteWork = GO.GetComponent<OnsiteWork>();
                        if (!onsiteWork.initialized)
                        {
                            onsiteWork.Initialize(OnsiteLogic.GetWorkType(OnsiteType), workAmount, this, go.transform.localPosition);
                            work.onsiteWork = onsiteWork;
                        }
                    }
				}
			}
		}

		public bool WasSpawned { get; set; }

		public OnsiteItemType OnsiteType
		{
			get { return onsiteItem.onsiteItemType; }
		}

		public bool IsBlocked
		{
			get { return !(blockingObject == null); }
		}

		public bool Done
		{
			get { return onsiteItem.done; }
		}

		public WillRun WillRun
		{
			get { return onsiteItem.willRun; }
		}

		public OnlyFor OnlyFor
		{
			get { return onsiteItem.onlyFor; }
		}

		public bool Barque
		{
			get { return onsiteItem.barque; }
		}

		public float HpBarque
		{
			get { return onsiteItem.hpBarque; }
			set { onsiteItem.hpBarque = value; }
		}

		public float HpBarqueMax
		{
			get { return onsiteItem.hpBarqueMax; }
			set { onsiteItem.hpBarqueMax = value; }
		}

		/// <summary>
		/// Keeps the current blocker while it stays valid. Otherwise it scans blockedBy in order
		/// and takes the first item that is present, not done, active, not chained or in transport,
		/// still in the scene list, and not this item. For example, with blockedBy ["a","b"] where
		/// a is done and b is active, b becomes the blocker. The return value comes from
		/// SetBlockIcon.
		/// </summary>
		public bool SetBlockingObject()
		{
			// An empty blockedBy list clears any blocker outright.
			if (onsiteItem.blockedBy.Count == 0)
			{
				blockingObject = null;
			}
			else if (blockingObject == null ||blockingObject.Done || !blockingObject.Active || 
				blockingObject.OnsiteType == OnsiteItemType.SUSPECT_IN_CHAINS ||
				blockingObject.OnsiteType == OnsiteItemType.SUSPECT_IN_TRANSPORT ||
				!onsiteScene.onsiteItems.Contains(blockingObject))
			{
				blockingObject = null;

				foreach (string blockingId in onsiteItem.blockedBy)
				{
					// Lookup is by id; if several items share an id, the first one wins.
					OnsiteItemObject w =
						onsiteScene.GetOnsiteItems().FirstOrDefault(
							item => item.onsiteItem.id == blockingId);
					if (w != null && !w.Done && w.Active && 
						w.OnsiteType != OnsiteItemType.SUSPECT_IN_CHAINS &&
						w.OnsiteType != OnsiteItemType.SUSPECT_IN_TRANSPORT &&
						onsiteScene.onsiteItems.Contains(w) &&
						w != this
						)
					{
						blockingObject = w;
						break;
					}
				}
			}

			return SetBlockIcon();
		}

		/// <summary>
		/// Returns an empty string when nothing blocks the item.
		/// </summary>
		public string GetBlockerName()
		{
			if (blockingObject != null)
			{
				return string.Format(LocalizationEditor.LEManager.Get("text.descriptions.blockedBy"),
					blockingObject.GetObjectName());
			}

			return String.Empty;
		}

		public string GetThreatenerName()
		{
			return string.Format(LocalizationEditor.LEManager.Get("text.descriptions.threatenBy"), GetObjectName());
		}

		/// <summary>
		/// The localization key is the scene's key part, a dot, and the item id.
		/// </summary>
		public string GetObjectName()
		{
			return LocalizationEditor.LEManager.Get(string.Format("{0}.{1}", onsiteScene.GetLocKeyPart(), onsiteItem.id));
		}

		/// <summary>
		/// Returns true only when the icon was just removed, meaning the item became unblocked.
		/// Spawning an icon, or leaving it unchanged, returns false.
		/// </summary>
		public bool SetBlockIcon()
		{
			if (blockIcon != null)
			{
				if (blockingObject == null)
				{
					DespawnBlockIcon();
					return true;
				}
			}
			else
			{
				if (blockingObject != null)
				{
					SpawnBlockIcon();
				}
			}

			return false;
		}

		/// <summary>
		/// Parenting to GO at local zero makes the icon follow the item. Nothing spawns while GO is
		/// null.
		/// </summary>
		public void SpawnBlockIcon()
		{
			if (GO != null)
			{
				blockIcon = PrefabsDatabase.instance.Spawn(BLOCK_ICON);
				blockIcon.transform.SetParent(GO.transform);
				blockIcon.transform.localPosition = Math3d.vectorZero;
				blockIcon.transform.rotation = Math3d.quaternionZero;
				blockIcon.SetActive(true);
			}
		}

		public void DespawnBlockIcon()
		{
			if (blockIcon != null)
			{
				PrefabsDatabase.Despawn(blockIcon);
				// Clearing the field lets SetBlockIcon spawn a fresh icon next time.
				blockIcon = null;
			}
		}

		/// <summary>
		/// The work component is deleted even when the done state does not change. A repeated call
		/// with the same value only refreshes the scene, so achievements and actionOnEnd run once
		/// per change.
		/// </summary>
		public void SetDone(bool done, string reason = null)
		{
			if(onsiteItem.onsiteWork != null)
			{
				onsiteItem.onsiteWork.Delete(reason);
			}

			if (reason != null)
			{
				Debug.LogFormat("{0} ({1}): DONE, {2}", onsiteItem.id, onsiteItem.onsiteItemType, reason);
			}

			if (onsiteItem.done == done)
			{
				onsiteScene.UpdateOnsiteItems();
				return;
			}

			if (OnsiteLogic.IsSuspect(onsiteItem.onsiteItemType)
                || onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_TRANSPORT)
			{
				// For an item that is not a SuspectObject, the cast passes null.
				AchievementsGranter.NotifySuspectResolved(this as SuspectObject);
			}

			onsiteItem.done = done;

			onsiteScene.IncidentInstance.Exec(onsiteItem, onsiteScene.IncidentScene, onsiteItem.actionOnEnd);

			onsiteScene.UpdateOnsiteItems();
		}

		public int CountToWorkingMembers()
		{
			return onsiteItem.workingMembers.Count;
		}

		public bool ContainsWorkingMembers(TeamMemberObject teamMemberObject)
		{
			return onsiteItem.workingMembers.Contains(teamMemberObject);
		}

		/// <summary>
		/// A duplicate add only logs a warning, but the status event and the sickness roll below
		/// still run.
		/// </summary>
		public void AddToWorkingMembers(TeamMemberObject teamMemberObject)
		{
			if (!onsiteItem.workingMembers.Contains(teamMemberObject))
			{
				onsiteItem.workingMembers.Add(teamMemberObject);
				workingSpots.AssignSpotForMember(teamMemberObject, teamMemberObject.Position - Position);
				teamMemberObject.WorkingOn = this;
			}
			else
			{
				Debug.LogWarning("Why you trying add working member second time");
			}

			onsiteScene.OnOnsiteStatusUpdated.Invoke();

			// Example: global chance 0.2, item chance 0 gives 0.2. With protection 0.5 the real
			// chance is 0.1, so a roll of 0.05 makes the member sick. Only humans not already sick
			// can fall ill.
			if (DLCInfo.PANDEMIC && CheckWorkSikness())
			{
				// DLC!

				float sicknessChance = LevelDataHelper.GetLevelData().sicknessChanceGlobal;
				// The item's own chance replaces the global one only when it is positive.
				if (onsiteItem.sicknessChance > 0)
				{
					sicknessChance = onsiteItem.sicknessChance;
				}

				float sicknessProtection = teamMemberObject.member.equippedGear.SumBonus(EquipmentBonus.ARMOR_SICKNESS);
				if (DLCInfo.MASKS)
				{
					// With the masks DLC, protection is the larger of the charity value and the
					// gear bonus.
					sicknessProtection = Mathf.Max(Config.instance.devConfig.game.pandemicConfig.dlcCharityProtection, teamMemberObject.member.equippedGear.SumBonus(EquipmentBonus.ARMOR_SICKNESS));
				}

				float realSicknessChance = sicknessChance * (1f - sicknessProtection);
				float rand = UnityEngine.Random.Range(0f, 1f);

				if (realSicknessChance > rand && teamMemberObject.member.isHuman && !teamMemberObject.member.sickness)
				{
					Debug.Log("team member have sickness");

					teamMemberObject.member.sickness = true;
					teamMemberObject.member.sickenstDutyNumber = LevelDataHelper.GetLevelData().dutyNumber;
					LevelData ld = LevelDataHelper.GetLevelData();
					ld.activeStatistics.NotifyTeamMemberEvent(teamMemberObject.member, TeamMemberEvent.TeamMemberEventType.PANDEMIC_ILL);
					onsiteScene.IncidentScene.AddAarFormat("aar_onsite_pandemic_becomeIll",
						new System.Object[] { teamMemberObject.member.appearance.fullName });
				}
			}
		}

		public void AssignSpotForMemberInfected(TeamMemberObject teamMemberObject)
		{
			workingSpotsInfected.AssignSpotForMember(teamMemberObject, teamMemberObject.Position - Position);
		}

		/// <summary>
		/// A positive item chance always allows sickness. Otherwise suspect, injured and dead types
		/// allow it, and work-like types do not. Any other type, such as DYING, logs an error and
		/// returns false.
		/// </summary>
		private bool CheckWorkSikness()
		{
			if (onsiteItem == null)
			{
				return false;
			}

			if (onsiteItem.sicknessChance > 0)
			{
				return true;
			}

			if (onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT || 
				onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_FIGHTING ||
				onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_CHAINS ||
				onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_TRANSPORT ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED_HEAVY ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED_UNSTABLE ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED_TO_HOSPITAL ||
				onsiteItem.onsiteItemType == OnsiteItemType.INJURED_IN_TRANSPORT ||
				onsiteItem.onsiteItemType == OnsiteItemType.DEAD)
			{
				return true;
			}

			if (onsiteItem.onsiteItemType == OnsiteItemType.FIRE ||
				onsiteItem.onsiteItemType == OnsiteItemType.TECH ||
				onsiteItem.onsiteItemType == OnsiteItemType.SEARCH ||
				onsiteItem.onsiteItemType == OnsiteItemType.WORK_POLICE ||
				onsiteItem.onsiteItemType == OnsiteItemType.WORK_MEDICAL ||
				onsiteItem.onsiteItemType == OnsiteItemType.WAYPOINT ||
				onsiteItem.onsiteItemType == OnsiteItemType.BOMB ||
				onsiteItem.onsiteItemType == OnsiteItemType.TALL ||
				onsiteItem.onsiteItemType == OnsiteItemType.ONSITE_SEARCH)
			{
				return false;
			}

			Debug.LogError("shoud be sikness chance no? onsiteItem.onsiteItemType=" + onsiteItem.onsiteItemType );

			return false;
		}

		public TeamMemberObject GetToWorkingMembers(int index)
		{
			return onsiteItem.workingMembers[index];
		}

		/// <summary>
		/// Does not clear the member's WorkingOn. The infected variant below also skips
		/// workingMembers and the status event.
		/// </summary>
		public void RemoveFromWorkingMembers(TeamMemberObject teamMemberObject)
		{
			if (onsiteItem == null)
			{
				Debug.LogWarning("OnSiteItemObject was already despawned no need for removing workingMembers");
				return;
			}
			onsiteItem.workingMembers.Remove(teamMemberObject);
			workingSpots.RemoveFromSpot(teamMemberObject);
			onsiteScene.OnOnsiteStatusUpdated.Invoke();
		}

		public void RemoveFromWorkingMembersInfected(TeamMemberObject teamMemberObject)
		{
			if (onsiteItem == null)
			{
				Debug.LogWarning("OnSiteItemObject was already despawned no need for removing workingMembers");
				return;
			}
			workingSpotsInfected.RemoveFromSpot(teamMemberObject);
		}

		public void RemoveAllWorkingMember()
		{
			// Iterating from the end keeps indices valid should setting WorkingOn shrink the list.
			// Both spot sets are freed afterwards.
			for (int i = onsiteItem.workingMembers.Count - 1; i >= 0; i--)
			{
				onsiteItem.workingMembers[i].WorkingOn = null;
			}

			workingSpots.FreeAllSpots();
			workingSpotsInfected.FreeAllSpots();
		}

		public Vector3 GetSpotForTeamMember(TeamMemberObject teamMemberObject)
		{
			return workingSpots.GetSpotForMember(teamMemberObject, Position);
		}

		public Vector3 GetSpotForInfected(IFightable fightable)
		{
			return workingSpotsInfected.GetSpotForMember(fightable, Position);
		}

		/// <summary>
		/// Precipitation is clamped to 0–10, and each unit takes 5% off. For example, 4 gives 0.8,
		/// while 10 or more gives 0.5.
		/// </summary>
		public float GetWeatherMultiplier()
		{
			float precip = MonoBehaviourSingleton<GameManager>.instance.Weather.precipitation[
				MonoBehaviourSingleton<GameManager>.instance.currentWeatherTime];
			return 1f - UnityEngine.Mathf.Clamp(precip, 0f, 10f) * 0.05f;
		}

		/// <summary>
		/// Unregistering does not end this update; the rest of the method still runs once.
		/// </summary>
		public virtual void CustomUpdate()
		{
			if (GO == null || !GO.activeSelf)
			{
				UpdateSystem.RemoveUpdateable(this);
			}

			if (work != null && work.workChange != 0f)
			{
				// Example: a rate of -2, weather 0.8 and a game delta of 0.5 change the amount by
				// -0.8.
				work.workAmount += work.workChange * GetWeatherMultiplier() * TimeController.GameTimeDelta;

				// Fire handling stops once the item is done.
				if (work is IncidentFireWork && !Done)
				{
					if (work.workAmount <= 0f)
					{
						if (!(work as IncidentFireWork).touchedByTeamMember)
						{
							// The key is "incident.", the incident type id, then the scene id (or
							// "scene" when the id is generated), then the work id.
							this.onsiteScene.IncidentScene.AddAarFormat("aar_fire_burned_out",
							new object[]
							{
									LocalizationEditor.LEManager.Get(
										string.Format("incident.{0}.{2}.{1}",
											this.onsiteScene.sceneMarker.IncidentInstance.Type.id, 
											work.id,
											(!this.onsiteScene.IncidentScene.isIdGenerated ? this.onsiteScene.IncidentScene.id : "scene")
											))
							});
							
						}
						SetDone(true, "fire burned out");
					}
					else
					{
						// An unchanged amount neither starts nor stops the backup call.
						if (workAmountLastFrame < work.workAmount)
						{
							this.onsiteScene.TellOnRadioFireMenNeedBackUp();
						}
						else if (workAmountLastFrame > work.workAmount)
						{
							this.onsiteScene.StopTellOnRadioFireMenNeedBackUp();
						}
						// Once the threshold is reached, an area fire starts if big fires are
						// unlocked. Otherwise the amount is capped at the threshold.
						if (work.workAmount >= Config.instance.devConfig.bigFire.startAreaFireThreshold)
						{
							if (GameManager.instance.GridsParent.FireGrid.BigFireUnlocked)
							{
								this.onsiteScene.StartAreaFire();
							}
							else
							{
								work.workAmount = Config.instance.devConfig.bigFire.startAreaFireThreshold;
							}

						}
					}
				}

				// Recorded after the fire checks, so the next update compares against this value.
				workAmountLastFrame = work.workAmount;

				if (work.onsiteWork == null)
                {
					return;
                }

				work.onsiteWork.UpdateProgress(work.workAmount);
			}
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.ONSITE_UNITS;
		}

		/// <summary>
		/// Reads and writes go to onsiteItem.isActive, not to the GameObject.
		/// </summary>
		public override bool Active
		{
			get { return onsiteItem.isActive; }
		}

		public override void SetActive(bool active)
		{
			onsiteItem.isActive = active;
		}

		/// <summary>
		/// Aborts tasks, clears task event state and removes the block icon. The working members
		/// are left as they are.
		/// </summary>
		public override void DespawnFromOnSite()
		{
			AbortAllTasks();
			ClearTaskEventsState();

			DespawnBlockIcon();
		}

		/// <summary>
		/// The base state is cleared first, then the item is despawned, then the work component is
		/// cleared.
		/// </summary>
		public override void ClearState()
		{
			base.ClearState();
			DespawnFromOnSite();
			if (onsiteWork != null)
			{
				onsiteWork.ClearState();
			}
		}

		public bool IsBeingTransported()
		{
			if (onsiteItem.onsiteItemType == OnsiteItemType.INJURED_IN_TRANSPORT || onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_TRANSPORT)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Looks up the pool name by the runtime type of onsiteItem. A type missing from the map
		/// logs an error and returns null.
		/// </summary>
		public override string GetNameForPool()
		{
			if (OnsiteLogic.onsitePrefabs.ContainsKey(this.onsiteItem.GetType()))
			{
				return OnsiteLogic.onsitePrefabs[this.onsiteItem.GetType()];
			}
			else
			{
				Debug.LogErrorFormat(
					"OnSitePrefab ScriptableObject, don't contain: {0}",
					this.onsiteItem.GetType());
				return null;
			}
		}

    }

	/// <summary>
	/// Maps item types to bonus kinds. Any type that is not listed maps to null.
	/// </summary>
	static class OnsiteItemTypeMethods
    {
		/// <summary>
		/// Types such as DEAD, WAYPOINT and INJURED_IN_TRANSPORT have no equipment bonus.
		/// </summary>
		public static EquipmentBonus? GetEquimentBonus(this OnsiteItemType itemType)
		{
			switch (itemType)
			{
				case OnsiteItemType.SUSPECT_FIGHTING: return EquipmentBonus.CRIMINAL;
				case OnsiteItemType.SUSPECT_IN_CHAINS: return EquipmentBonus.CRIMINAL;
				case OnsiteItemType.SUSPECT_IN_TRANSPORT: return EquipmentBonus.CRIMINAL;
				case OnsiteItemType.SUSPECT: return EquipmentBonus.CRIMINAL;
				case OnsiteItemType.INJURED: return EquipmentBonus.INJURED;
				case OnsiteItemType.INJURED_HEAVY: return EquipmentBonus.INJURED;
				case OnsiteItemType.INJURED_UNSTABLE: return EquipmentBonus.INJURED;
				case OnsiteItemType.INJURED_TO_HOSPITAL: return EquipmentBonus.INJURED;
				case OnsiteItemType.FIRE: return EquipmentBonus.FIRE;
				case OnsiteItemType.BOMB: return EquipmentBonus.BOMB;
				case OnsiteItemType.TECH: return EquipmentBonus.TECH;
				case OnsiteItemType.SEARCH: return EquipmentBonus.SEARCH;
				case OnsiteItemType.ONSITE_SEARCH: return EquipmentBonus.SEARCH;
				case OnsiteItemType.DYING: return EquipmentBonus.DYING;
				default: return null;
			}
		}

		/// <summary>
		/// Unlike equipment, WORK_MEDICAL and TALL get vehicle bonuses, while suspect types get
		/// none.
		/// </summary>
		public static VehicleBonus? GetVehicleBonus(this OnsiteItemType itemType)
		{
			switch (itemType)
			{
				case OnsiteItemType.INJURED: return VehicleBonus.INJURED;
				case OnsiteItemType.INJURED_HEAVY: return VehicleBonus.INJURED;
				case OnsiteItemType.INJURED_UNSTABLE: return VehicleBonus.INJURED;
				case OnsiteItemType.INJURED_TO_HOSPITAL: return VehicleBonus.INJURED;
				case OnsiteItemType.WORK_MEDICAL: return VehicleBonus.INJURED;
				case OnsiteItemType.FIRE: return VehicleBonus.FIRE;
				case OnsiteItemType.TECH: return VehicleBonus.TECH;
				case OnsiteItemType.SEARCH: return VehicleBonus.SEARCH;
				case OnsiteItemType.ONSITE_SEARCH: return VehicleBonus.SEARCH;
				case OnsiteItemType.TALL: return VehicleBonus.TALL;
				case OnsiteItemType.DYING: return VehicleBonus.DYING;
				default: return null;
			}
		}
    }
}
