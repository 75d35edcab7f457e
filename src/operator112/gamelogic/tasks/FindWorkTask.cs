/*
 * Picks the next job for one on-site team member and queues the tasks that carry it out. Execute
 * marks the member as thinking and asks Priorities for the best item among current items. When one
 * is found, HandleOnsiteItemObject first checks the per-type work limit through
 * SwapWithWorkingTeamMember, which may bump a weaker worker back into a fresh FindWorkTask. It
 * then enqueues the task that matches the item type. If no current item is found, a second search
 * over all items marks the best one as blocking and waits. Otherwise GoBackToVehicle queues the
 * walk to the car and the checks for leaving.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using System;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class FindWorkTask : GenericTask
	{
		
		/// <summary>
		/// Static and shared by every instance; when set, each run ends with a 0.1 wait instead of
		/// a single frame yield.
		/// </summary>
		public static bool tryRepairNotWorkingTeamMembers = false;

		private TeamMemberObject teamMemberObject;
		private SquadObject squadObject;
		private IncidentScene incidentScene;
		/// <summary>
		/// Copy of the scene's items taken once at construction, so items added later are not seen
		/// by this task; it stays null when the squad has no onsite scene.
		/// </summary>
		private List<OnsiteItemObject> onsiteItems;

		public FindWorkTask(TeamMemberObject teamMemberObject, SquadObject squadObject, IncidentScene incidentScene)
		{
			this.teamMemberObject = teamMemberObject;
			this.squadObject = squadObject;
			this.incidentScene = incidentScene;
			if (this.squadObject.onsiteScene != null)
			{
				this.onsiteItems = new List<OnsiteItemObject>(squadObject.onsiteScene.GetOnsiteItems());
			}
		}

		public override void Abort()
		{
		}

		public override IEnumerator Execute()
		{
			if (teamMemberObject.member == null)
			{
				Debug.LogWarningFormat("TeamMemberObject.member is null in FindWorkTask");
				Abort();
				yield break;
			}
			// A squad that is already waiting to leave sends its members back to the car instead
			// of giving them new work.
			if (squadObject.GetTaskExecuter().CurrentTask is WaitToLeaveTask)
			{
				GoBackToVehicle();
				yield break;
			}
			teamMemberObject.StatusChanged.Invoke(OnsiteUnit.OnsiteStatusType.THINKING);
			var currentItem = GetMaxPriorityObject(true);
			if (currentItem != null)
			{
				HandleOnsiteItemObject(currentItem);
			}
			else
			{
				// Second pass with onlyCurrentItems false: the item found is flagged as blocking
				// and the member waits 5 before this task ends, rather than walking to it.
				currentItem = GetMaxPriorityObject(false);
				if (currentItem != null) {
					{
						currentItem.SetBlockingObject();
						yield return new WaitTask(5F).Execute();
					}	
				} else {
					GoBackToVehicle();
				}
			}
			if (tryRepairNotWorkingTeamMembers)
			{
				yield return new WaitTask(0.1f).Execute();
			}
			else
			{
				yield return null;
			}
		}

		/// <summary>
		/// Dispatches on item type. Most branches record the member's position, register the member
		/// on the item, clear its queue and enqueue one task. The help-injured branch records no
		/// position, and the work branch clears no tasks.
		/// </summary>
		private void HandleOnsiteItemObject(OnsiteItemObject onsiteItemObject)
		{
			// Stops here when the item already has its full crew and no swap freed a place.
			if (!this.SwapWithWorkingTeamMember(onsiteItemObject))
				return;
			if (OnsiteLogic.IsSuspect(onsiteItemObject))
			{
				SuspectObject suspectObject = (SuspectObject) onsiteItemObject;
				// A suspect still free gets DealWithSuspectTask; a chained one is carried to the
				// vehicle only while a suspect seat is free; a done suspect sends the member back.
				if (!suspectObject.Done && !suspectObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS))
				{
					this.teamMemberObject.lastPositionBeforeGoingToWork = new Vector3?(this.teamMemberObject.GO.transform.position);
					suspectObject.AddToWorkingMembers(this.teamMemberObject);
					this.teamMemberObject.AbortAllTasks();
					this.teamMemberObject.EnqueueTask(new DealWithSuspectTask(this.teamMemberObject, this.squadObject, suspectObject, this.incidentScene, onsiteItemObject.tempPriority));
				}
				else if (!suspectObject.Done && suspectObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS))
				{
					if (this.squadObject.squad.HasFreeSuspectSeats)
					{
						this.teamMemberObject.lastPositionBeforeGoingToWork = new Vector3?(this.teamMemberObject.GO.transform.position);
						onsiteItemObject.AddToWorkingMembers(this.teamMemberObject);
						this.teamMemberObject.AbortAllTasks();
						this.teamMemberObject.EnqueueTask(new TakeToVehicleTask(this.teamMemberObject, this.squadObject, suspectObject, this.incidentScene, suspectObject.tempPriority));
					}
					else
						this.GoBackToVehicle();
				}
				else
					this.GoBackToVehicle();
			}
			else if (onsiteItemObject.OnsiteType == OnsiteItemType.INJURED_TO_HOSPITAL)
			{
				if (this.squadObject.squad.HasFreeInjuredSeats)
				{
					this.teamMemberObject.lastPositionBeforeGoingToWork = new Vector3?(this.teamMemberObject.GO.transform.position);
					onsiteItemObject.AddToWorkingMembers(this.teamMemberObject);
					this.teamMemberObject.AbortAllTasks();
					this.teamMemberObject.EnqueueTask(new TakeToVehicleTask(this.teamMemberObject, this.squadObject, (InjuredObject) onsiteItemObject, this.incidentScene, onsiteItemObject.tempPriority));
				}
				else
					this.GoBackToVehicle();
			}
			else if (OnsiteLogic.IsInjured(onsiteItemObject) && !onsiteItemObject.Done)
			{
				onsiteItemObject.AddToWorkingMembers(this.teamMemberObject);
				this.teamMemberObject.AbortAllTasks();
				this.teamMemberObject.EnqueueTask(new HelpInjuredTask(this.teamMemberObject, this.squadObject, (InjuredObject) onsiteItemObject, this.incidentScene, onsiteItemObject.tempPriority));
			}
			else if (OnsiteLogic.IsWork(onsiteItemObject) || OnsiteLogic.IsDead(onsiteItemObject))
				this.PartOfHandleOnsiteItemObject(onsiteItemObject);
		}

		/// <summary>
		/// Returns true when the item has room under Priorities.WorkLimit. When it is full, the
		/// current worker with the lowest work reduction is the swap candidate, and
		/// ShouldChangeMember compares it with this member. On a swap, that worker's tasks are
		/// aborted, it is removed and gets its own new FindWorkTask. Example: limit 2 and workers
		/// at 0.5 and 0.8; the 0.5 worker is the candidate. If it is replaced, the count drops to
		/// 1, which is below 2, so true is returned.
		/// </summary>
		private bool SwapWithWorkingTeamMember(OnsiteItemObject onsiteItemObject)
		{
			OnsiteItemType onsiteType = onsiteItemObject.onsiteItem.onsiteItemType;
			int num = Priorities.WorkLimit[onsiteType];
			if (num > onsiteItemObject.CountToWorkingMembers())
				return true;
			float reduceStat = OnsiteLogic.GetWorkReduction(this.teamMemberObject.member, onsiteType);
			TeamMemberObject toSwap = onsiteItemObject.onsiteItem.workingMembers.OrderBy(m => OnsiteLogic.GetWorkReduction(m.member, onsiteType)).First();
			if (!Priorities.ShouldChangeMember(OnsiteLogic.GetWorkReduction(this.teamMemberObject.member, onsiteType), OnsiteLogic.GetWorkReduction(toSwap.member, onsiteType)))
				return false;
			toSwap.GetTaskExecuter().AbortAllTasks();
			onsiteItemObject.RemoveFromWorkingMembers(toSwap);
			toSwap.GetTaskExecuter().debugWorkLimit = true;
			toSwap.EnqueueTask(new FindWorkTask(toSwap, toSwap.squadObject, this.incidentScene));
			return num > onsiteItemObject.CountToWorkingMembers();
		}

		private void PartOfHandleOnsiteItemObject(OnsiteItemObject onsiteItemObject)
		{
			// Policemen and soldiers take no Barque work; they return with nothing queued from
			// this pass.
			if (onsiteItemObject.Barque)
			{
				{
					if (this.teamMemberObject.member is Policeman || this.teamMemberObject.member is Soldier)
						return;
				}
			}

			this.teamMemberObject.lastPositionBeforeGoingToWork = new Vector3?(this.teamMemberObject.GO.transform.position);
			onsiteItemObject.AddToWorkingMembers(this.teamMemberObject);
			// Fire work gets the extinguishing task and every other work or dead item gets the
			// generic WorkTask; neither path aborts the member's queued tasks first.
			if (OnsiteLogic.IsFireWork(onsiteItemObject.OnsiteType))
				this.teamMemberObject.EnqueueTask(new ExtinguishFireTask(this.teamMemberObject, this.squadObject, onsiteItemObject, this.incidentScene, onsiteItemObject.tempPriority));
			else
				this.teamMemberObject.EnqueueTask(new WorkTask(this.teamMemberObject, this.squadObject, onsiteItemObject, this.incidentScene, onsiteItemObject.tempPriority));
		}

		/// <summary>
		/// Queues the path to this member's own seat position at the car, then three function steps
		/// that run only after the walk, in order: enter the car, check for a full vehicle, then
		/// CanLeaveScene. If the squad's intervention was interrupted, the member is also sent to
		/// leave for that target.
		/// </summary>
		private void GoBackToVehicle()
		{
			this.teamMemberObject.StatusChanged.Invoke(OnsiteUnit.OnsiteStatusType.RETURNING);
			this.teamMemberObject.EnqueueTask(new Vector3MoveTask(this.teamMemberObject.GetTaskExecuter(), this.teamMemberObject.onsiteScene.GetPathTo(this.teamMemberObject.Position, this.squadObject.car.TeamMemberCarPos(this.teamMemberObject.member)), this.teamMemberObject, false));
			if (this.squadObject.interventionInterruptedFor != null)
				this.teamMemberObject.LeaveOnsite(this.squadObject, this.squadObject.interventionInterruptedFor);
			this.teamMemberObject.EnqueueTask(new CallFunctionTask(() => this.squadObject.SquadMemberEnterCar(this.teamMemberObject)));
			this.teamMemberObject.EnqueueTask(new CallFunctionTask(() =>
			{
				// Only the last member to enter, when no spawned members remain, decides whether
				// to leave. Example: with 2 transport seats and 2 suspects aboard, the squad
				// leaves with the suspects. Injured are checked only when suspects do not fill the
				// seats.
				if (this.squadObject.spawnedTeamMembers.Count != 0)
					return;
				if (this.squadObject.squad.SuspectsInVehicle != null && this.squadObject.squad.SuspectsInVehicle.FirstOrDefault() != null && this.squadObject.squad.SuspectsInVehicle.Count() >= this.squadObject.squad.VehicleType.TransportSeats)
					this.teamMemberObject.LeaveOnsite(this.squadObject, () => this.teamMemberObject.onsiteScene.LeaveWithSuspects(this.squadObject));
				else if (this.squadObject.squad.InjuredInVehicle != null && this.squadObject.squad.InjuredInVehicle.FirstOrDefault() != null && this.squadObject.squad.InjuredInVehicle.Count() >= this.squadObject.squad.VehicleType.TransportSeats)
					this.teamMemberObject.LeaveOnsite(this.squadObject, () => this.teamMemberObject.onsiteScene.LeaveWithInjured(this.squadObject));
			}));
			this.teamMemberObject.EnqueueTask(new CallFunctionTask(() => this.squadObject.onsiteScene.CanLeaveScene(this.squadObject.squad)));
		}

		/// <summary>
		/// Passes the member, its current position, the squad and the item snapshot to Priorities;
		/// onlyCurrentItems selects between the two searches in Execute.
		/// </summary>
		public OnsiteItemObject GetMaxPriorityObject(bool onlyCurrentItems)
		{
			var result = Priorities.GetMaxPriorityObject(this.teamMemberObject.member, this.teamMemberObject, new Vector3?(this.teamMemberObject.Position), this.squadObject.squad, this.onsiteItems, onlyCurrentItems);
			return result;
		}
	}
}
