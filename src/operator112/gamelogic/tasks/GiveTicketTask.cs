/*
 * Walks a team member to a plain suspect and writes a ticket for them. Execute creates the ticket
 * work if the item has none, moves the member to its spot and works the amount down frame by
 * frame. It stops early if the suspect starts fighting or is chained. When the work ends with the
 * suspect still plain and not done, the ticket is paid, experience and the after-action entry are
 * recorded, and the item is marked done.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class GiveTicketTask : BaseOnsiteTask
	{
		private IncidentScene incidentScene;
		private IncidentSuspect suspect;
		/// <summary>
		/// Read from the suspect's bill once at construction, so the amount paid does not follow
		/// later changes to the bill.
		/// </summary>
		private int ticketValue;
		private PathMoveTask<Vector3> move;

		public GiveTicketTask(IncidentScene incidentScene, TeamMemberObject teamMemberObject, OnsiteItemObject onsiteItemObject, float computedPriority)
		{
			this.ComputedPriority = computedPriority;
			this.incidentScene = incidentScene;
			this.teamMemberObject = teamMemberObject;
			this.onsiteItemObject = onsiteItemObject;
			// Expects the item to be a SuspectObject; the suspect is read here and used throughout
			// Execute.
			this.suspect = (onsiteItemObject as SuspectObject).suspect;
			this.ticketValue = this.suspect.bill;
		}

		public override void Abort()
		{
			if (this.move == null)
				return;
			this.move.Abort();
		}

		public override bool CheckExecutionConditions()
		{
			SuspectObject suspectObject = this.onsiteItemObject as SuspectObject;
			// Valid only while the item is not done and the suspect is still a plain SUSPECT, not
			// chained or fighting.
			return base.CheckExecutionConditions() && !this.onsiteItemObject.Done && suspectObject.suspect.onsiteItemType.Equals(OnsiteItemType.SUSPECT);
		}

		public override IEnumerator Execute()
		{
			if (!this.onsiteItemObject.Done && !this.suspect.onsiteItemType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS))
			{
				// The work amount is set from config only when no onsite work exists yet, so a
				// member taking over an interrupted ticket keeps its progress.
				if (this.onsiteItemObject.onsiteItem.onsiteWork == null)
				{
					this.onsiteItemObject.work.workAmount = Singleton<Config>.instance.devConfig.game.ticketWorkAmount;
					this.onsiteItemObject.onsiteItem.onsiteWork = BaseOnsiteTaskHelper.CreateOnsiteWork(this.onsiteItemObject, WorkType.TICKET, this.onsiteItemObject.work.workAmount);
				}
				this.move = new Vector3MoveTask(this.teamMemberObject.GetTaskExecuter(), this.teamMemberObject.onsiteScene.GetPathTo(this.teamMemberObject.Position, this.onsiteItemObject.GetSpotForTeamMember(this.teamMemberObject)), this.teamMemberObject, false);
				IEnumerator moving = this.move.Execute();
				this.teamMemberObject.StatusChanged.Invoke(OnsiteUnit.OnsiteStatusType.MOVING);
				this.move.TaskStarted();
				// The move is stepped here by hand and stops early if the item becomes inactive;
				// TaskStarted and TaskEnded bracket it.
				while (moving.MoveNext() && this.onsiteItemObject.Active)
					yield return moving.Current;
				this.move.TaskEnded();
				(this.onsiteItemObject as SuspectObject).CalculateFightChance(this.teamMemberObject);
				this.teamMemberObject.StatusChanged.Invoke(OnsiteUnit.OnsiteStatusType.WRITING_TICKET);
				while (this.onsiteItemObject.work.workAmount > 0f && !this.onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS) && !this.onsiteItemObject.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING))
				{
					// Each frame removes GameTimeDelta times the member's reduction rate. Example:
					// amount 10, rate 2 and delta 0.5 remove 1 per frame, so about 10 frames.
					this.onsiteItemObject.work.workAmount -= TimeController.GameTimeDelta * this.workReductionAmount;
					if (this.onsiteItemObject.onsiteItem.onsiteWork != null)
						this.onsiteItemObject.onsiteItem.onsiteWork.UpdateProgress(this.onsiteItemObject.work.workAmount);
					yield return null;
				}
				// The loop can also end because the suspect changed state, so done and type are
				// checked again before the ticket is paid.
				if (!this.onsiteItemObject.Done)
				{
					OnsiteItemType onsiteType = this.onsiteItemObject.OnsiteType;
					if (!onsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING) && !onsiteType.Equals(OnsiteItemType.SUSPECT_IN_CHAINS))
					{
						this.teamMemberObject.member.assignedSquad.unit.TellOnRadioBillGiven();
						this.teamMemberObject.member.AddExperience(this.suspect.GetExperienceGain());
						this.suspect.resolvedBy = this.teamMemberObject.member;
						LevelDataHelper.GiveTicket(this.ticketValue);
						++this.onsiteItemObject.onsiteScene.IncidentScene.suspectsBilled;
						this.incidentScene.AddAarFormat("aar_suspect_bill", this.suspect.personDetails.fullName, CurrencyCharacters.GetFormattedAmount(this.ticketValue));
						this.onsiteItemObject.SetDone(true, "bill given");
						LevelDataHelper.AddMail(Mails.CitizenMad(this.suspect.personDetails));
					}
				}
			}
			yield return null;
		}
	}
}
