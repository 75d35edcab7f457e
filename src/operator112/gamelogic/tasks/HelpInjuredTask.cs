/*
 * Sends a team member to an injured person and applies first aid over game time. Execute first
 * steps a nested Vector3MoveTask inside its own coroutine, calling that move's TaskStarted and
 * TaskEnded around the loop. It then lowers the injured's remaining work each frame until it
 * reaches zero. Afterwards it grants experience and counts the heal on the incident scene. Heavy
 * or unstable injured are then marked for hospital transport, and any other injured is set done.
 * CheckExecutionConditions stops the task once the injured is inactive, done or already bound for
 * hospital.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;
using Component = UnityEngine.Component;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class HelpInjuredTask : BaseOnsiteTask
    {
        private SquadObject squadObject;
        private readonly InjuredObject injuredObject;
        private readonly IncidentScene incidentScene;
        private readonly TeamMember teamMember;
        private readonly IncidentInjured injured;

        private PathMoveTask<Vector3> move;

        public HelpInjuredTask(TeamMemberObject teamMemberObject, SquadObject squadObject, InjuredObject injuredObject,
            IncidentScene incidentScene, float computedPriority)
        {
            ComputedPriority = computedPriority;
            this.teamMemberObject = teamMemberObject;
            this.squadObject = squadObject;
            this.injuredObject = injuredObject;
            this.incidentScene = incidentScene;
            // The cast requires the injured object's onsite item to be an IncidentInjured;
            // otherwise the constructor throws InvalidCastException.
            injured = (IncidentInjured) injuredObject.onsiteItem;
            teamMember = teamMemberObject.member;
        }

        /// <summary>
        /// move stays null until Execute creates it, hence the check; work already subtracted from
        /// the injured is kept.
        /// </summary>
        public override void Abort()
        {
            teamMemberObject.WorkingOn = null;
            if (move != null)
                move.Abort();
        }

        public override void TaskEnded()
        {
            teamMemberObject.WorkingOn = null;
        }

        public override bool CheckExecutionConditions()
        {
            return base.CheckExecutionConditions() && injuredObject.Active && !injured.done &&
                   injured.onsiteItemType != OnsiteItemType.INJURED_TO_HOSPITAL;
        }

        public override IEnumerator Execute()
        {
            onsiteItemObject = injuredObject;

            // Passes drawLine as false, so no path line is drawn; the path ends at the spot the
            // injured object assigns to this member.
            move = new Vector3MoveTask(
                teamMemberObject.GetTaskExecuter(),
                teamMemberObject.onsiteScene
                    .GetPathTo(teamMemberObject.Position, onsiteItemObject.GetSpotForTeamMember(teamMemberObject)),
                teamMemberObject,
                false);
            var moving = move.Execute();
            teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.MOVING);
            move.TaskStarted();
            // Stepping the move inline lets this task's own enumerator yield each step, and the
            // task's run check is applied to every step of the approach.
            while (moving.MoveNext())
                yield return moving.Current;
            move.TaskEnded();

            teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.AIDING);

            var isInjuredUnstable = OnsiteLogic.IsInjuredUnstable(onsiteItemObject.OnsiteType);

            // An existing work record is kept; only when none exists is one created, typed
            // unstable or normal and sized from the current remaining work.
            if (onsiteItemObject.onsiteItem.onsiteWork == null)
                onsiteItemObject.onsiteItem.onsiteWork = BaseOnsiteTaskHelper.CreateOnsiteWork(
                    onsiteItemObject,
                    isInjuredUnstable ? WorkType.FIRST_AID_UNSTABLE : WorkType.FIRST_AID,
                    injured.injuryWorkAmount
                );

            // Each frame removes the member's rate times GameTimeDelta. For example, a rate of 2
            // and a delta of 0.5 take off 1 unit, so 3 units finish after three frames. The last
            // step can take the amount below zero.
            while (injured.injuryWorkAmount > 0)
            {
                var workReductionAmount = OnsiteLogic.GetWorkReduction(teamMember, injured.onsiteItemType);
                var workReduction = workReductionAmount * TimeController.GameTimeDelta;
                injured.injuryWorkAmount -= workReduction;
                if (onsiteItemObject.onsiteItem.onsiteWork != null)
                    onsiteItemObject.onsiteItem.onsiteWork.UpdateProgress(injured.injuryWorkAmount);
                yield return null;
            }

            teamMemberObject.member.AddExperience(injured.GetExperienceGain());
            injured.hpchange = 0;

            incidentScene.injuredHealed++;
            // Switching the type to INJURED_TO_HOSPITAL makes CheckExecutionConditions fail for
            // any helper of this injured, and all working members are released instead of the
            // injured being set done.
            if (injured.onsiteItemType == OnsiteItemType.INJURED_HEAVY ||
                injured.onsiteItemType == OnsiteItemType.INJURED_UNSTABLE)
            {
                injured.onsiteItemType = OnsiteItemType.INJURED_TO_HOSPITAL;
                injuredObject.RemoveAllWorkingMember();
            }
            else
            {
                incidentScene.AddAarFormat("aar_first_aid", injured.personDetails.FullName);
                injuredObject.SetDone(true, "healed");
            }
        }
    }
}
