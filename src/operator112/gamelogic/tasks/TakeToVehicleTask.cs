/*
 * Wraps a TransportToVehicleTask for one onsite item. TaskStarted disables the item's onsite
 * collider, Execute runs the subtask while polling its CheckExecutionConditions before every step,
 * then clears WorkingOn and queues a FindWorkTask. Abort re-enables the collider and aborts the
 * subtask.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class TakeToVehicleTask : BaseOnsiteTask
	{
		private SquadObject squadObject;

		private OnsiteItemObject objectToTake;

		private IncidentScene incidentScene;

		private TransportToVehicleTask subtask;

		private bool abort;

		/// <summary>
		/// False until Execute has created the subtask.
		/// </summary>
		public bool AlmostEndTask
		{
			get
			{
				if (subtask == null)
				{
					return false;
				}
				return subtask.AlmostEndTask;
			}
		}

		public TakeToVehicleTask(TeamMemberObject teamMemberObject, SquadObject squadObject, OnsiteItemObject objectToTake, IncidentScene incidentScene, float computedPriority)
		{
			this.teamMemberObject = teamMemberObject;
			this.squadObject = squadObject;
			this.objectToTake = objectToTake;
			this.incidentScene = incidentScene;
			ComputedPriority = computedPriority;
		}

		public override void TaskStarted()
		{
			objectToTake.onSiteItemCollider.enabled = false;
		}

		public override void TaskEnded()
		{
			teamMemberObject.WorkingOn = null;
		}

		public override void Abort()
		{
			abort = true;
			objectToTake.onSiteItemCollider.enabled = true;
			teamMemberObject.WorkingOn = null;
			if (subtask != null)
			{
				subtask.Abort();
			}
		}

		public override IEnumerator Execute()
		{
			if (abort)
			{
				Debug.LogError("1TakeToVehicleTask Execute task witch is abort");
			}
			subtask = new TransportToVehicleTask(teamMemberObject, squadObject, objectToTake, incidentScene, ComputedPriority);

			IEnumerator exec = subtask.Execute();
			// The check runs before each MoveNext, so the subtask can stop mid-walk, and a failing
			// check has already aborted it.
			while (subtask.CheckExecutionConditions() && exec.MoveNext())
			{
				yield return exec.Current;
			}
			if (abort)
			{
				Debug.LogError("2TakeToVehicleTask Execute task witch is abort");
			}
			teamMemberObject.WorkingOn = null;
			// Queued either way, so the member looks for new work whether the transport finished
			// or stopped early.
			teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene));
			yield return null;
			if (abort)
			{
				Debug.LogError("3TakeToVehicleTask Execute task witch is abort");
			}
		}
	}
}
