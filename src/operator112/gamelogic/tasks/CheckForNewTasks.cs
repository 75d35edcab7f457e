/*
 * Runs an endless loop for a squad at an onsite scene. Every 10 seconds of gameplay time it
 * decides which members leave the vehicle and what to request by radio. A member threatened by an
 * unfinished suspect item stays in the car and triggers a police request; other members spawn only
 * if a highest-priority item exists for them. If no member is spawned, the squad tries to leave
 * with the suspects or injured it carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class CheckForNewTasks : ITask
	{
		private readonly static float POLICE_NOTIFY_DELAY = Singleton<Config>.instance.devConfig.game.POLICE_NEED_NOTIFY_DELAY;
		private readonly static float MED_NOTIFY_DELAY = Singleton<Config>.instance.devConfig.game.POLICE_NEED_NOTIFY_DELAY;

		/// <summary>
		/// Starting at minus the delay lets the first timed request go out just after duty start;
		/// with a delay of 30, time 0.1 gives 30.1, which is over 30.
		/// </summary>
		public float policeNotifiedTime = -POLICE_NOTIFY_DELAY;
		public float medNotifiedTime = -MED_NOTIFY_DELAY;
		
		private SquadObject squadObj;
		public OnsiteScene onsiteScene;

		public bool DoingNothing
		{
			get;
			private set;
		}
		
		public CheckForNewTasks(SquadObject squadObj, OnsiteScene onsiteScene)
		{
			this.squadObj = squadObj;
			this.onsiteScene = onsiteScene;
		}

		public void Abort()
		{
		}

		public bool CheckExecutionConditions()
		{
			return true;
		}

		public IEnumerator Execute()
		{
			while (true)
			{
				if (squadObj.listTeamMember.Count > 0)
				{
					DoCheckForNewTasks();
				}

				DoingNothing = squadObj.spawnedTeamMembers.Count == 0;
				yield return Utils.WaitByGameplayTime(10f);
			}
		}

		private void DoCheckForNewTasks()
		{
			for (var i = squadObj.listTeamMember.Count - 1; i >= 0; i--)
			{
				OnsiteItemObject obj;
				if (squadObj.listTeamMember[i].ThreatenBy != null)
				{
					obj = squadObj.listTeamMember[i].ThreatenBy;

					// The threat still holds if the item is in this scene and not done, and it is
					// either a plain suspect with no police member on scene or a fighting suspect.
					// Otherwise the threat is cleared and normal priority selection follows.
					if (onsiteScene.onsiteItems.Contains(obj) &&
					    !obj.Done &&
					    (((obj.OnsiteType == OnsiteItemType.SUSPECT && !onsiteScene.teamMembers.ContainsBy(m => m.member.type == ManagementObject.ObjectType.POLICE))
					     || obj.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING)))
					{
						NotifyPolUnitNeededOnce();
						continue;
					}

					else
						squadObj.listTeamMember[i].ThreatenBy = null;
				}

				obj = Priorities.GetMaxPriorityObject(squadObj.listTeamMember[i], null, null, squadObj.squad,
					onsiteScene.GetOnsiteItems());

				if (obj != null)
				{
					SpawnMember(squadObj.listTeamMember[i], i);
				}
				else
				{
					// When there is nothing for this member to do, the squad radios for whichever
					// unit type the scene lacks.
					TellOnRadioUnitNeeded();
				}
			}

			if (squadObj.spawnedTeamMembers.Count == 0)
			{
				TryToLeaveWithSuspectsOrInjured();
			}
		}

		private void TellOnRadioUnitNeeded()
		{
			if (onsiteScene.sceneMarker.sceneType == Scene.SceneType.SEARCH || onsiteScene.IncidentScene.incident.IsScenario)
				return;

			// True when the scene has no medical squad at all.
			var medUnitInSceneAlive = squadObj.onsiteScene.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL) == 0;

			if (medUnitInSceneAlive && OnsiteLogic.RequiresMedical(squadObj.onsiteScene))
			{
				NotifyMedUnitNeededOnce();
				isNothingToDoSoundUsed = true;
				return;
			}
			else if (!medUnitInSceneAlive)
			{
				// When medical squads exist, this is true only if none of them has a free seat,
				// which leads to a medical transport request instead.
				medUnitInSceneAlive = squadObj.onsiteScene.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL && s.squad.HasFreeSeats) == 0;
			}

			if (medUnitInSceneAlive && OnsiteLogic.RequiresMedical(squadObj.onsiteScene))
			{
				isNothingToDoSoundUsed = true;
				squadObj.onsiteScene.NotifiedMedTransportNeededOnce(squadObj.squad);
			}
			else
			{
				// True when the scene has no police squad.
				var polUnitInSceneAlive = squadObj.onsiteScene.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.POLICE) == 0;

				if (polUnitInSceneAlive && OnsiteLogic.RequiresPolice(squadObj.onsiteScene))
				{
					isNothingToDoSoundUsed = true;
					NotifyPolUnitNeededOnce();
				}

				else if (!isNothingToDoSoundUsed && squadObj.spawnedTeamMembers.Count == 0)
				{
					isNothingToDoSoundUsed = true;
				}
			}
		}

		/// <summary>
		/// Once set, it is never reset within this task.
		/// </summary>
		private bool isNothingToDoSoundUsed;

		private void SpawnMember(TeamMember member, int seat)
		{
			squadObj.SquadMemberLeaveCar(onsiteScene.MakeTeamMember(member, squadObj));
		}

		private void TryToLeaveWithSuspectsOrInjured()
		{
			if (onsiteScene.sceneMarker.sceneType == Scene.SceneType.SEARCH)
				return;
			// Suspects come first: with suspects aboard, the injured branch is not tried, even if
			// the scene cannot be interrupted.
			if (squadObj.squad.SuspectsInVehicle != null && squadObj.squad.SuspectsInVehicle.FirstOrDefault() != null)
			{
				if (onsiteScene.CanInterruptScene(squadObj.squad, false))
				{
					onsiteScene.SquadLeave(squadObj, () =>
					{
						onsiteScene.LeaveWithSuspects(squadObj);
					}, null);
				}
			}

			else if (squadObj.squad.InjuredInVehicle != null && squadObj.squad.InjuredInVehicle.FirstOrDefault() != null
			    && onsiteScene.CanInterruptScene(squadObj.squad, false))
			{
				onsiteScene.SquadLeave(squadObj, () =>
				{
					onsiteScene.LeaveWithInjured(squadObj);
				}, null);
			}
		}
		
		public void NotifyPolUnitNeededOnce()
		{
			if (onsiteScene.notifiedPolRequiredList.Contains(squadObj))
			{
				return;
			}
			// Only the first squad added to the scene's list speaks on the radio; later squads are
			// just recorded, and a squad already in the list is ignored.
			if (onsiteScene.notifiedPolRequiredList.Count == 0)
			{
				squadObj.squad.unit.TellOnRadioPoliceReq();
			}
			onsiteScene.notifiedPolRequiredList.Add(squadObj);
		}
		
		public void NotifyMedUnitNeededOnce()
		{
			if (onsiteScene.notifiedMedRequiredList.Contains(squadObj))
			{
				return;
			}
			if (onsiteScene.notifiedMedRequiredList.Count == 0)
			{
				squadObj.squad.unit.TellOnRadioMedReq();
			}
			onsiteScene.notifiedMedRequiredList.Add(squadObj);
		}

		public void NotifyPolUnitNeeded()
		{
			// Uses a strict comparison, so a request made exactly one delay after the previous one
			// is skipped.
			if (TimeController.TimeSinceDutyStart - policeNotifiedTime >  POLICE_NOTIFY_DELAY)
			{
				squadObj.squad.unit.TellOnRadioPoliceReq();
				policeNotifiedTime = TimeController.TimeSinceDutyStart;
			}
		}

		public void NotifyMedUnitNeeded()
		{
			if (TimeController.TimeSinceDutyStart - medNotifiedTime > MED_NOTIFY_DELAY)
			{
				squadObj.squad.unit.TellOnRadioMedReq();
				medNotifiedTime = TimeController.TimeSinceDutyStart;
			}
		}

		public void TaskEnded()
		{
		}
		
		public void TaskStarted()
		{
		}
	}
}
