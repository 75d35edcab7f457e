/*
 * Walks a team member to a suspect and works down a reprimand counter stored on the onsite item.
 * If the counter empties while the suspect is neither fighting nor chained and the item is not
 * done, the member gains experience and is credited, an after-action entry is added, and the item
 * is marked done. The fight chance is computed on arrival, before the work starts.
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
	public class ReprimandTask : BaseOnsiteTask
	{
		private float workAmount;

		private IncidentScene incidentScene;

		private IncidentSuspect suspect;

		private PathMoveTask<Vector3> move;

		public ReprimandTask(IncidentScene incidentScene, TeamMemberObject teamMemberObject, OnsiteItemObject onsiteItemObject, float computedPriority, float workAmount = -1f)
		{
			ComputedPriority = computedPriority;
			this.incidentScene = incidentScene;
			this.teamMemberObject = teamMemberObject;
			this.onsiteItemObject = onsiteItemObject;
			// Any negative value, including the default -1, means the configured reprimand work
			// amount is used.
			this.workAmount = ((!(workAmount < 0f)) ? workAmount : Singleton<Config>.instance.devConfig.game.reprimandWorkAmount);
			suspect = (onsiteItemObject as SuspectObject).suspect;
		}

		public override void Abort()
		{
			if (move != null)
			{
				move.Abort();
			}
		}

		public override bool CheckExecutionConditions()
		{
			return base.CheckExecutionConditions() && (!onsiteItemObject.Done && (onsiteItemObject as SuspectObject).suspect.onsiteItemType.Equals(OnsiteItemType.SUSPECT));
		}

		public override IEnumerator Execute()
		{
			// Does nothing on an item that is already done or a suspect already in chains.
			if (!onsiteItemObject.Done && !suspect.onsiteItemType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS))
			{
				// Only the first worker seeds the counter and creates the onsite work. Later
				// workers continue the existing counter.
				if (onsiteItemObject.onsiteItem.onsiteWork == null)
				{
					onsiteItemObject.work.workAmount = workAmount;
					onsiteItemObject.onsiteItem.onsiteWork = BaseOnsiteTaskHelper.CreateOnsiteWork(onsiteItemObject, WorkType.REPRIMAND, workAmount);
				}
				move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(), teamMemberObject.onsiteScene.GetPathTo(teamMemberObject.Position, onsiteItemObject.GetSpotForTeamMember(teamMemberObject)), teamMemberObject, false);
				IEnumerator moving = move.Execute();
				teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.MOVING);
				move.TaskStarted();
				// Walking also stops early once the item becomes inactive, and the reprimand phase
				// then begins where the member stands.
				while (moving.MoveNext() && onsiteItemObject.Active)
				{
					yield return moving.Current;
				}
				move.TaskEnded();
				(onsiteItemObject as SuspectObject).CalculateFightChance(teamMemberObject);
				teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.REPRIMAND);
				// The counter is shared on the item, so several members reprimanding together
				// reduce the same value.
				while (onsiteItemObject.work.workAmount > 0f && !(onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS) || onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING)))
				{
					onsiteItemObject.work.workAmount -= TimeController.GameTimeDelta * workReductionAmount;
					if (onsiteItemObject.onsiteItem.onsiteWork != null)
					{
						onsiteItemObject.onsiteItem.onsiteWork.UpdateProgress(onsiteItemObject.work.workAmount);
					}
					yield return null;
				}
				// Done is checked again so that the result is applied only once when several
				// members finish together.
				if (!onsiteItemObject.Done && !onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING))
				{
					teamMemberObject.member.AddExperience(suspect.GetExperienceGain());
					suspect.resolvedBy = teamMemberObject.member;
					incidentScene.AddAarFormat("aar_suspect_reprimend", suspect.personDetails.fullName);
					onsiteItemObject.SetDone(true, "reprimanded");
				}
			}
			yield return null;
		}
	}
}
