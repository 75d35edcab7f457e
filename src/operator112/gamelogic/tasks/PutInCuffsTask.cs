/*
 * Moves a team member to a suspect and then drains a work counter each game frame until it reaches
 * zero. At that point the suspect is marked as in chains, shown with cuffs, and credited to the
 * member, who gains experience. The counter lives on the onsite item's work object, so several
 * members working on the same suspect share one value, and progress is pushed to the item's onsite
 * work display. The loop also ends when the suspect becomes fighting or chained, and a fighting
 * suspect gets no cuffs.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class PutInCuffsTask : BaseOnsiteTask
	{
		private IncidentScene incidentScene;

		private float cuffingWork;

		private IncidentWork work;

		private PathMoveTask<Vector3> move;

		public PutInCuffsTask(IncidentScene incidentScene, TeamMemberObject teamMemberObject, OnsiteItemObject onsiteItemObject, float computedPriority, float cuffingWork)
		{
			ComputedPriority = computedPriority;
			this.incidentScene = incidentScene;
			this.teamMemberObject = teamMemberObject;
			this.onsiteItemObject = onsiteItemObject;
			// This is the item's own work object, not a copy, so subtracting from it here changes
			// the shared progress.
			work = onsiteItemObject.work;
			this.cuffingWork = cuffingWork;
		}

		public override bool CheckExecutionConditions()
		{
			// Runnable only on an unfinished item whose suspect is still of type SUSPECT. The cast
			// expects the item to be a SuspectObject.
			return base.CheckExecutionConditions() && (!onsiteItemObject.Done && (onsiteItemObject as SuspectObject).suspect.onsiteItemType.Equals(OnsiteItemType.SUSPECT));
		}

		public override void Abort()
		{
			if (move != null)
			{
				move.Abort();
			}
		}

		public override IEnumerator Execute()
		{
			// The first worker creates the onsite work, seeded with the configured cuffs amount.
			if (onsiteItemObject.onsiteItem.onsiteWork == null)
			{
				work.workAmount = Singleton<Config>.instance.devConfig.game.cuffsWorkAmount;
				onsiteItemObject.onsiteItem.onsiteWork = BaseOnsiteTaskHelper.CreateOnsiteWork(onsiteItemObject, WorkType.HANDCUFF, work.workAmount);
			}
			SuspectObject suspectObj = onsiteItemObject as SuspectObject;
			move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(), teamMemberObject.onsiteScene.GetPathTo(teamMemberObject.Position, onsiteItemObject.GetSpotForTeamMember(teamMemberObject)), teamMemberObject, false);
			IEnumerator moving = move.Execute();
			teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.MOVING);
			// The move coroutine is stepped by hand between TaskStarted and TaskEnded, so its
			// yields pass straight through this coroutine.
			move.TaskStarted();
			while (moving.MoveNext())
			{
				yield return moving.Current;
			}
			move.TaskEnded();
			teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.HANDCUFFING);
			// The counter is reset to cuffingWork unless the first listed working member is
			// already handcuffing, so a joining member continues that member's progress instead of
			// restarting it.
			if (onsiteItemObject.onsiteItem.workingMembers.IsNullOrEmpty() || onsiteItemObject.onsiteItem.workingMembers[0].CurentStatus != OnsiteUnit.OnsiteStatusType.HANDCUFFING)
			{
				work.workAmount = cuffingWork;
			}
			while (work.workAmount > 0f && !(onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS) || onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING)))
			{
				// Work falls by game-time delta times workReductionAmount. For example, 3 units of
				// work at 0.1 per frame take 30 frames.
				work.workAmount -= TimeController.GameTimeDelta * workReductionAmount;
				if (onsiteItemObject.onsiteItem.onsiteWork != null)
				{
					onsiteItemObject.onsiteItem.onsiteWork.UpdateProgress(work.workAmount);
				}
				yield return null;
			}
			if (!onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING))
			{
				IncidentSuspect suspect = suspectObj.suspect;
				onsiteItemObject.GO.GetComponent<OnsiteSuspect>().CuffsSetActive(true);
				// The after-action entry is added only on the first chaining.
				if (suspectObj.suspect.onsiteItemType != OnsiteItemType.SUSPECT_IN_CHAINS)
				{
					incidentScene.AddAarFormat("aar_put_chains", suspectObj.suspect.personDetails.FullName);
				}
				suspectObj.suspect.onsiteItemType = OnsiteItemType.SUSPECT_IN_CHAINS;
				teamMemberObject.member.AddExperience(suspect.GetExperienceGain());
				suspect.resolvedBy = teamMemberObject.member;
				suspectObj.RemoveAllWorkingMember();
			}
			yield return null;
		}
	}
}
