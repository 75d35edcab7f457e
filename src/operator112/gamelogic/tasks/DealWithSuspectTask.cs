/*
 * Lets an onsite team member deal with one suspect by choosing a single sub-task from the
 * suspect's state. A fighting or zombie suspect gets a FightTask, a suspect with prison set gets
 * cuffed, a positive bill gets a ticket, and anyone else gets a reprimand. Execute drives the
 * chosen sub-task's enumerator by hand and yields each step while its own stop conditions hold.
 * The fight, cuffing and ticket sub-tasks are kept in fields so Abort can cancel them. On every
 * path WorkingOn is cleared at the end, and a FindWorkTask is queued when the member still exists.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class DealWithSuspectTask : BaseOnsiteTask
    {
        private SquadObject squadObject;
        private IncidentScene incidentScene;
        private IncidentSuspect suspect;
        private new Vector3MoveTask move;
        private FightTask fight;
        private GiveTicketTask giveTicket;
        private PutInCuffsTask putInCuffs;
        private ReprimandTask reprimandTask;

        public DealWithSuspectTask(TeamMemberObject teamMemberObject, SquadObject squadObject,
        OnsiteItemObject onsiteItemObject, IncidentScene incidentScene, float computedPriority)
        {
            this.ComputedPriority = computedPriority;
            this.teamMemberObject = teamMemberObject;
            this.squadObject = squadObject;
            this.onsiteItemObject = onsiteItemObject;
            this.incidentScene = incidentScene;
            // The cast requires the onsite item to hold an IncidentSuspect; any other item type
            // throws here, before the task can run.
            suspect = (IncidentSuspect)onsiteItemObject.onsiteItem;
        }

        public override void TaskEnded()
        {
            teamMemberObject.WorkingOn = null;
        }

        public override void Abort()
        {
            if (move != null)
            {
                move.Abort();
            }

            if (fight != null)
            {
                fight.Abort();
            }

            if (giveTicket != null)
            {
                giveTicket.Abort();
            }

            if (putInCuffs != null)
            {
                putInCuffs.Abort();
            }

            teamMemberObject.WorkingOn = null;
        }

        public override IEnumerator Execute()
        {
            // An inactive or already done suspect skips every branch and falls straight through to
            // clearing WorkingOn and queuing new work.
            if (onsiteItemObject.Active && (!onsiteItemObject.Done))
            {
                if (suspect.onsiteItemType == OnsiteItemType.SUSPECT_FIGHTING || suspect.zombie)
                {
                    // Any pending onsite work shown on the suspect is deleted, with a reason
                    // string, before the fight starts.
                    if (onsiteItemObject.onsiteItem.onsiteWork != null)
                    {
                        onsiteItemObject.onsiteItem.onsiteWork.Delete("Suspect started fighting with police");
                    }

                    fight = new FightTask(teamMemberObject, (SuspectObject)onsiteItemObject, teamMemberObject.onsiteScene, incidentScene);
                    var fighting = fight.Execute();
                    teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.FIGHTING);
                    // The fight stops as soon as a non-zombie suspect's type leaves SUSPECT_FIGHTING,
                    // even if the fight enumerator has more steps.
                    while (fighting.MoveNext() && (suspect.onsiteItemType == OnsiteItemType.SUSPECT_FIGHTING || suspect.zombie))
                    {
                        yield return fighting.Current;
                    }

                    // The fight is aborted whether its enumerator finished or the loop was cut
                    // short, and the field is nulled so a later Abort does not touch it again.
                    fight.Abort();
                    fight = null;
                }
                else if (suspect.prison)
                {
                    // The branch order sets precedence: a suspect with prison set is cuffed even
                    // if its bill is also positive. The cuffing work amount comes from the dev
                    // config. The loop stops when the cuff task's conditions fail, its enumerator
                    // ends, the member has no onsite scene, or a fight is detected on the scene.
                    putInCuffs = new PutInCuffsTask(incidentScene, teamMemberObject, onsiteItemObject, ComputedPriority, Singleton<Config>.instance.devConfig.game.cuffsWorkAmount);
                    var puttingInCuffs = putInCuffs.Execute();
                    while (putInCuffs.CheckExecutionConditions() && puttingInCuffs.MoveNext() &&
                           teamMemberObject.onsiteScene != null &&
                           !teamMemberObject.onsiteScene.OnSceneFightCheck())
                    {
                        yield return puttingInCuffs.Current;
                    }
                }
                else if (suspect.bill > 0)
                {
                    // Ticketing has no CheckExecutionConditions gate, so it runs until its
                    // enumerator ends, the member leaves the scene, or a fight breaks out.
                    giveTicket = new GiveTicketTask(incidentScene, teamMemberObject, onsiteItemObject, ComputedPriority);
                    var givingTicket = giveTicket.Execute();
                    while (givingTicket.MoveNext() &&
                           teamMemberObject.onsiteScene != null &&
                           !teamMemberObject.onsiteScene.OnSceneFightCheck())
                    {
                        yield return givingTicket.Current;
                    }
                }
                else
                {
                    // The reprimand work amount is read from the SuspectObject, so the onsite item
                    // must also be castable to SuspectObject here.
                    reprimandTask = new ReprimandTask(incidentScene, teamMemberObject, onsiteItemObject, ComputedPriority, ((SuspectObject)onsiteItemObject).suspect.reprimandWork);
                    var reprimanding = reprimandTask.Execute();
                    while (reprimandTask.CheckExecutionConditions() && reprimanding.MoveNext()
                    && teamMemberObject.onsiteScene != null && !teamMemberObject.onsiteScene.OnSceneFightCheck())
                    {
                        yield return reprimanding.Current;
                    }

                    // Only the reprimand branch reports on the radio. A missing squad logs a
                    // warning instead of throwing.
                    if (squadObject.squad == null)
                    {
                        Debug.LogWarningFormat("Squad object.squad is null in DealWithSuspectTask: {0}", teamMemberObject.GO.name);
                    }
                    else
                    {
                        squadObject.squad.unit.TellOnRadioChecked();
                    }
                }
            }

            teamMemberObject.WorkingOn = null;
            if (teamMemberObject.member != null)
            {
                // A member that no longer exists gets no follow-up task.
                teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene)); //daj mu robote
            }

            yield return null;
        }
    }
}
