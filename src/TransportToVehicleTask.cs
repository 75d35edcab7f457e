/*
 * Moves an onsite team member to a suspect in chains or an injured person, parents that item to
 * the member so it travels with them, walks it back to the squad vehicle and registers it there as
 * transported. Execute runs two Vector3MoveTask coroutines in turn and forwards their yields;
 * between them it switches the member's status and makes the item's collider a trigger. After the
 * drop-off the item gets its in-transport type and is marked done, and the squad then goes back to
 * work, stays or leaves depending on remaining items and free seats. TakeToVehicleTask polls
 * CheckExecutionConditions between steps, and a failed check calls Abort, which restores the
 * item's parent and solid collider.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using UnityEngine;

public class TransportToVehicleTask : BaseOnsiteTask
{
	private SquadObject squadObject;

	private OnsiteItemObject transportedOnsiteItemObject;

	private IncidentScene incidentScene;

	private OnsiteScene onsiteScene;

	private PathMoveTask<Vector3> move;

	/// <summary>
	/// Added to the item's local position right after it is parented to the member, so the carried
	/// item sits 0.5 along the member's local x axis.
	/// </summary>
	private Vector3 transportingOffset = new Vector3(0.5f, 0f, 0f);

	/// <summary>
	/// World-space shift applied to the item at the vehicle, 20 units along negative x; being
	/// static, it is one value shared by every instance.
	/// </summary>
	public static Vector3 inCarOffset = new Vector3(-20f, 0f, 0f);

	/// <summary>
	/// Becomes true only after the item has been added to the squad's transported list;
	/// TakeToVehicleTask exposes it through its own AlmostEndTask.
	/// </summary>
	private bool almostEndTask;

	/// <summary>
	/// Set by Abort; Execute reads it only to write error log lines.
	/// </summary>
	private bool abort;

	public bool AlmostEndTask => almostEndTask;

	public TransportToVehicleTask(TeamMemberObject teamMemberObject, SquadObject squadObject, OnsiteItemObject transportedOnsiteItemObject, IncidentScene incidentScene, float computedPriority)
	{
		this.teamMemberObject = teamMemberObject;
		this.squadObject = squadObject;
		this.transportedOnsiteItemObject = transportedOnsiteItemObject;
		this.incidentScene = incidentScene;
		ComputedPriority = computedPriority;
		onsiteScene = squadObject.onsiteScene;
		almostEndTask = false;
	}

	/// <summary>
	/// Stops the running move and, if the item is still a child of the member, hands it back to the
	/// onsite scene transform and makes its collider solid again, undoing what Execute does on
	/// pickup.
	/// </summary>
	public override void Abort()
	{
		abort = true;
		if (move != null)
		{
			move.Abort();
			move = null;
		}
		if (transportedOnsiteItemObject != null && transportedOnsiteItemObject.GO.transform.parent == teamMemberObject.GO.transform)
		{
			transportedOnsiteItemObject.GO.transform.SetParent(teamMemberObject.onsiteScene.transform);
			if (transportedOnsiteItemObject.Collider != null)
			{
				transportedOnsiteItemObject.Collider.isTrigger = false;
			}
		}
	}

	public override bool CheckExecutionConditions()
	{
		// Only suspects in chains and injured-to-hospital items qualify, and only while active,
		// unblocked and not done, so once Execute switches the type to an in-transport value this
		// returns false.
		bool isTransportable = (transportedOnsiteItemObject.onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_CHAINS || transportedOnsiteItemObject.onsiteItem.onsiteItemType == OnsiteItemType.INJURED_TO_HOSPITAL) && transportedOnsiteItemObject.Active && !transportedOnsiteItemObject.IsBlocked && !transportedOnsiteItemObject.Done;
		if (!isTransportable)
		{
			return false;
		}
		bool isCarried = transportedOnsiteItemObject.GO.transform.parent == teamMemberObject.GO.transform;
		bool isOnScene = transportedOnsiteItemObject.GO.transform.parent == teamMemberObject.onsiteScene.transform;
		bool hasFreeSeats = squadObject.squad.HasFreeSeats;
		// Continuing needs the item to be carried by this member or lying directly under the scene
		// root, plus a free seat in the squad; an item parented to anything else, or a full squad,
		// ends the task.
		bool canContinue = (!isCarried && !isOnScene) ? false : hasFreeSeats;
		if (!canContinue)
		{
			// A failed poll aborts as a side effect, so a carried item is dropped back onto the
			// scene here.
			Abort();
		}
		// Abort above has already run, whatever the base check returns.
		if (!base.CheckExecutionConditions())
		{
			return false;
		}
		return canContinue;
	}

	public override IEnumerator Execute()
	{
		if (abort)
		{
			Debug.LogError("1Execute task witch is abort");
		}
		if (!CheckExecutionConditions())
		{
			Debug.LogError("Excecute task not CheckExecutionConditions() == false");
		}
		// First leg: a path from the member's current position to the item.
		move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(), teamMemberObject.onsiteScene.GetPathTo(teamMemberObject.Position, transportedOnsiteItemObject.Position), teamMemberObject, false);
		IEnumerator moving = move.Execute();
		teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.MOVING);
		move.TaskStarted();
		// Each step of the inner move is yielded onward so the outer coroutine advances with it
		// frame by frame.
		while (moving.MoveNext())
		{
			yield return moving.Current;
		}
		if (abort)
		{
			Debug.LogError("2Execute task witch is abort");
		}
		move.TaskEnded();
		// As a child of the member, the item follows every later move without extra code.
		transportedOnsiteItemObject.GO.transform.SetParent(teamMemberObject.GO.transform);
		transportedOnsiteItemObject.GO.transform.localPosition += transportingOffset;
		if (transportedOnsiteItemObject.Collider != null)
		{
			// A trigger collider keeps the carried item from physically blocking the member.
			transportedOnsiteItemObject.Collider.isTrigger = true;
		}
		if (OnsiteLogic.IsSuspect(transportedOnsiteItemObject.onsiteItem.onsiteItemType))
		{
			teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.TRANSPORTING_SUSPECT);
		}
		if (OnsiteLogic.IsInjured(transportedOnsiteItemObject.onsiteItem.onsiteItemType))
		{
			teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.TRANSPORTING_INJURED);
		}
		// Second leg: a path from where the item was picked up to the squad vehicle.
		move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(), teamMemberObject.onsiteScene.GetPathTo(teamMemberObject.Position, squadObject.Position), teamMemberObject, false);
		moving = move.Execute();
		move.TaskStarted();
		while (moving.MoveNext())
		{
			yield return moving.Current;
		}
		if (abort)
		{
			Debug.LogError("3Execute task witch is abort");
		}
		move.TaskEnded();
		squadObject.squad.AddTransportedOnsiteItemObject(transportedOnsiteItemObject);
		// The shift is applied while still parented to the member; SetParent on the next line
		// keeps world position by default, so the item stays shifted after reparenting.
		transportedOnsiteItemObject.GO.transform.position += inCarOffset;
		almostEndTask = true;
		transportedOnsiteItemObject.GO.transform.SetParent(teamMemberObject.onsiteScene.transform);
		// Captured here for the radio callbacks below.
		Unit squadUnit = squadObject.squad.unit;
		if (OnsiteLogic.IsSuspect(transportedOnsiteItemObject.onsiteItem.onsiteItemType))
		{
			transportedOnsiteItemObject.onsiteItem.onsiteItemType = OnsiteItemType.SUSPECT_IN_TRANSPORT;
		}
		// This check sees the type as already updated by the suspect branch.
		if (OnsiteLogic.IsInjured(transportedOnsiteItemObject.onsiteItem.onsiteItemType))
		{
			transportedOnsiteItemObject.onsiteItem.onsiteItemType = OnsiteItemType.INJURED_IN_TRANSPORT;
		}
		// else-if means a squad that passes both checks is handled only as medical.
		if (SquadInfo.IsMedical(squadObject.squad))
		{
			TakeCareOfTransport(OnsiteLogic.CountItemsForMedics(onsiteScene), OnsiteLogic.GetInjuredToTransportCount(onsiteScene), squadObject.squad.HasFreeInjuredSeats, onsiteScene.LeaveWithInjured);
		}
		else if (SquadInfo.CanArrest(squadObject.squad))
		{
			TakeCareOfTransport(OnsiteLogic.CountItemsForPolice(onsiteScene), OnsiteLogic.GetSuspectsToTransportCount(onsiteScene), squadObject.squad.HasFreeSuspectSeats, onsiteScene.LeaveWithSuspects);
		}
		// The medical check passes the injured count as the needing-transport figure, the police
		// one the count of suspects waiting for transport.
		NotifyTransportNeeded(medic: true, OnsiteLogic.CountItemsForMedics(onsiteScene), OnsiteLogic.GetInjuredCount(onsiteScene), onsiteScene.squads.Any((SquadObject s) => s.squad.HasFreeInjuredSeats), delegate
		{
			// Runs only when NotifyTransportNeeded decides a radio notice is due.
			onsiteScene.NotifiedMedTransportNeededOnce(squadUnit.Squad);
		});
		// Both notices are evaluated whatever this squad's type is, because the seat checks look
		// at every squad on the scene.
		NotifyTransportNeeded(medic: false, OnsiteLogic.CountSuspectInChains(onsiteScene), OnsiteLogic.GetSuspectsToTransportCount(onsiteScene), onsiteScene.squads.Any((SquadObject s) => s.squad.HasFreeSuspectSeats), delegate
		{
			onsiteScene.NotifiedPolTransportNeededOnce(squadUnit.Squad);
		});
		// SetDone is keyed on the new in-transport type, so it runs only when the switch above
		// changed it.
		if (transportedOnsiteItemObject.onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_TRANSPORT)
		{
			transportedOnsiteItemObject.SetDone(done: true, "police vehicle");
		}
		if (transportedOnsiteItemObject.onsiteItem.onsiteItemType == OnsiteItemType.INJURED_IN_TRANSPORT)
		{
			transportedOnsiteItemObject.SetDone(done: true, "medical vehicle");
		}
		onsiteScene.UpdateOnsiteItems();
		// One frame passes after the item refresh before the task finishes.
		yield return null;
		if (abort)
		{
			Debug.LogError("4Execute task witch is abort");
		}
	}

	/// <summary>
	/// Decides the member's next step after a drop-off. If the scene cannot be interrupted, or
	/// items remain and either seats are free or some items need no transport, the member goes back
	/// to finding work; otherwise the member boards and leaveAction runs for the squad once
	/// LeaveOnsite completes. Example: 3 items, 3 needing transport and no free seats gives 3 - 3 =
	/// 0, so the squad leaves; with 4 items it stays.
	/// </summary>
	private void TakeCareOfTransport(int onsiteItemCount, int itemsThatNeedTransport, bool hasFreeSeats, System.Action<SquadObject> leaveAction)
	{
		if (!onsiteScene.CanInterruptScene(squadObject.squad, false))
		{
			teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene));
		}
		else if (onsiteItemCount > 0)
		{
			if (hasFreeSeats || onsiteItemCount - itemsThatNeedTransport > 0)
			{
				teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene));
				return;
			}
			// The member boards before LeaveOnsite is called.
			squadObject.SquadMemberEnterCar(teamMemberObject);
			teamMemberObject.LeaveOnsite(squadObject, delegate
			{
				leaveAction(squadObject);
			});
		}
		else
		{
			squadObject.SquadMemberEnterCar(teamMemberObject);
			teamMemberObject.LeaveOnsite(squadObject, delegate
			{
				leaveAction(squadObject);
			});
		}
	}

	/// <summary>
	/// The callback fires only when items are counted, no squad has a matching free seat and the
	/// needing-transport figure is nonzero. Example: 2 items, all squads full and 1 needing
	/// transport fires it; 0 needing transport does not.
	/// </summary>
	private void NotifyTransportNeeded(bool medic, int onsiteItemCount, int itemsThatNeedTransport, bool anySquadHasFreeSeats, System.Action tellOnRadioAction)
	{
		if (onsiteItemCount > 0 && !anySquadHasFreeSeats && itemsThatNeedTransport != 0)
		{
			tellOnRadioAction();
		}
	}
}
