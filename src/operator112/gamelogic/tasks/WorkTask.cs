/*
 * Sends a team member to an onsite item and works it down. Execute walks the member to their spot
 * with a Vector3MoveTask, then reduces the item's work every frame while updating the OnsiteWork
 * progress. On completion it marks the item done, writes after-action entries, pays positive bills
 * and counts tech work. Whatever happened, a FindWorkTask is queued afterwards while the member
 * still exists, so the member looks for the next item. Abort and TaskEnded both clear the member's
 * WorkingOn link.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class WorkTask : BaseOnsiteTask
	{
		SquadObject squadObject;
		IncidentScene incidentScene;
		IWork? work;
		Vector3MoveTask? move;

		public WorkTask(TeamMemberObject teamMemberObject, SquadObject squadObject, OnsiteItemObject onsiteItemObject, IncidentScene incidentScene, float computedPriority)
		{
			ComputedPriority = computedPriority;
			this.teamMemberObject = teamMemberObject;
			this.squadObject = squadObject;
			this.onsiteItemObject = onsiteItemObject;
			this.incidentScene = incidentScene;
			// The cast assumes every onsite item given to this task implements IWork.
			work = (IWork)onsiteItemObject.onsiteItem;
		}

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
		public override IEnumerator Execute()
		{
			if (onsiteItemObject.GO != null && onsiteItemObject.Active)
			{
				float startingWork = work.GetWorkAmount();
				teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.WORKING);
				OnsiteWork? onsiteWork;

				// Dead items keep one OnsiteWork on the onsite item itself, created on first use
				// and reused afterwards. Other items use the component on their GameObject, which
				// is initialized only once.
				if (OnsiteLogic.IsDead(onsiteItemObject.OnsiteType))
				{
                    if ((onsiteItemObject.onsiteItem.onsiteWork == null))
                    {
						onsiteWork = onsiteItemObject.onsiteItem.onsiteWork = BaseOnsiteTaskHelper.CreateOnsiteWork(onsiteItemObject, WorkType.DEAD, startingWork);
                    }
					else 
                    {
						onsiteWork = onsiteItemObject.onsiteItem.onsiteWork;
					}
                }
                else
                {
					onsiteWork = onsiteItemObject.GO.GetComponent<OnsiteWork>();

					if (!onsiteWork!.initialized)
						onsiteWork.Initialize(OnsiteLogic.GetWorkType(onsiteItemObject.OnsiteType), startingWork, onsiteItemObject, onsiteItemObject.GO.transform.localPosition);
                }

				move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(),
					teamMemberObject.onsiteScene!.GetPathTo(teamMemberObject.Position,
					onsiteItemObject.GetSpotForTeamMember(teamMemberObject)), teamMemberObject, false);

				IEnumerator moving = move.Execute();
				move.TaskStarted();

				// Walking stops early if the item becomes inactive on the way.
				while (moving.MoveNext() && onsiteItemObject.Active)
				{
					yield return moving.Current;
				}

				move.TaskEnded();

				// Experience equals the work left on arrival, taken before any reduction. It is
				// granted below even when work is cut short.
				var workExperience = work.GetWorkAmount();

				var abort = false;
				while (work.GetWorkAmount() > 0)
				{
					// An inactive bomb ends the work at once and refreshes the scene's item list.
					// This also skips the completion steps below.
					if (OnsiteLogic.IsBomb(onsiteItemObject.OnsiteType) && !onsiteItemObject.onsiteItem.isActive)
					{
						abort = true;
						onsiteItemObject.onsiteScene!.UpdateOnsiteItems();
						break;
					}
					// Work drops by workReductionAmount times game time each frame. For example, 2
					// times 0.5 removes 1 per frame.
					work.ReduceWork(workReductionAmount * TimeController.GameTimeDelta);
					if (onsiteWork != null)
					{
						onsiteWork.UpdateProgress(work.GetWorkAmount());
					}
					yield return null;
				}

				teamMemberObject.member.AddExperience(workExperience);
				// Completion is skipped for items already done, for aborted work and for Barque
				// items.
				if (!onsiteItemObject.Done && !abort && !onsiteItemObject.Barque)
				{
					if (OnsiteLogic.IsOnsiteSearch(onsiteItemObject.OnsiteType)) 
                    {
						var searchWork = onsiteItemObject.onsiteItem as IncidentSearchWork;
						if (searchWork != null && !string.IsNullOrEmpty(searchWork.searchingObjectId))
						{
							// The localization key is the scene's key part joined by a dot to the
							// searched object's id.
							var aarString = string.Format("{0}.{1}", incidentScene.GetLocKeyPart(), searchWork.searchingObjectId);
							var searchLocParameter = LocalizationEditor.LEManager.Get(aarString);
							incidentScene.AddAarFormat("aar_search_onsite", searchLocParameter);
						}
					}
					onsiteItemObject.SetDone(true, "work done");
					if (work is IncidentWork)
                    {
						var incidentWork = (IncidentWork)work;
						// The bill is truncated to an int, and only a positive result gives a
						// ticket.
						var intBill = (int)incidentWork.bill;
						if(intBill > 0)
						{
							LevelDataHelper.GiveTicket(intBill);
						}
                    }
					if (OnsiteLogic.IsTechWork(onsiteItemObject.OnsiteType))
					{
						// The placeholders are out of order on purpose: the scene part sits in the
						// middle. For example, type "fire", a generated scene and work "pump" give
						// "incident.fire.scene.pump".
						var locKey = string.Format("incident.{0}.{2}.{1}", 
							onsiteItemObject.onsiteScene.sceneMarker.IncidentInstance.Type.id, 
							onsiteItemObject.work.id,
							onsiteItemObject.onsiteScene.IncidentScene.isIdGenerated ? "scene": onsiteItemObject.onsiteScene.IncidentScene.id);

						var techWorkName = LocalizationEditor.LEManager.Get(locKey);
						// An empty lookup falls back to a default tech work name.
						if (string.IsNullOrEmpty(techWorkName))
						{
							techWorkName = LocalizationEditor.LEManager.Get("text.arr.defaultNameTechWork");
						}

						incidentScene.AddAarFormat("aar_tech_fixed", techWorkName);
						var levelData = LevelDataHelper.GetLevelData();
						if (levelData != null)
						{
							levelData.activeStatistics.SumTechworksSolved(1);
						}
						AchievementsGranter.IncreaseFireCounter();
					}
				}
				teamMemberObject.WorkingOn = null;
			}
			if (teamMemberObject.member != null)
				teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene));
			yield return null;
		}
	}
}
