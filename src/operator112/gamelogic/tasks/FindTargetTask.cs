/*
 * Picks a suspect's next action and only queues tasks on it. If a random target from the list
 * built at construction is active, a suspect FightTask is queued. Otherwise a zombie suspect with
 * a barque target queues DestroyBarqua on the first one. In the remaining cases it queues a fresh
 * FindTargetTask when targets exist or a WaitForTargetTask when none do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.util;

using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class FindTargetTask : GenericTask {
		public static bool tryRepairNotWorking;

		private SuspectObject suspectObject;
		private IncidentScene incidentScene;
		private List<IFightable> targets;
		private List<OnsiteItemObject> targetsBarque;
		private FightTask fight;
		private bool onlyPolice;

		public FindTargetTask(SuspectObject suspectObject, IncidentScene incidentScene, bool onlyPolice = false) {
			this.suspectObject = suspectObject;
			this.incidentScene = incidentScene;
			this.onlyPolice = onlyPolice;

			targets = OnsiteLogic.GetTargets(suspectObject.onsiteScene, suspectObject.Faction, onlyPolice);

			var secondarySceneIncidendId =
				Config.instance.devConfig.eventConfig.eventZoneEventConfig.secondarySceneIncidentId;
			// In the configured secondary incident scene, a zombie incident suspect keeps only
			// team members who are Policeman or Soldier.
			if (suspectObject.onsiteItem is IncidentSuspect &&
			    (suspectObject.onsiteItem as IncidentSuspect).zombie &&
			    incidentScene.id == secondarySceneIncidendId) {
				var list = new List<IFightable>();
				foreach (var target in targets) {
					if (target is TeamMemberObject) {
						var tmo = target as TeamMemberObject;
						if (tmo.member is Policeman || tmo.member is Soldier) {
							list.Add((IFightable) tmo);
						}
					}
				}

				targets = list;
			}

			targetsBarque = OnsiteLogic.GetTargetsBarque(suspectObject.onsiteScene);
		}

		public override void Abort() { }

		public override IEnumerator Execute() {
			// Only one random pick is tried; if it is inactive, no other target is checked before
			// falling through.
			var randomTarget = targets.Count > 0 ? targets[Random.Range(0, targets.Count)] : null;
			if (randomTarget != null && randomTarget.Active) {
				suspectObject.EnqueueTask(new FightTask(suspectObject, randomTarget, suspectObject.onsiteScene,
					incidentScene, true));
				yield break;
			}

			// Zombie means either the "ZOMBIE" faction or the suspect's zombie flag.
			if (suspectObject.Faction == "ZOMBIE" || (suspectObject.onsiteItem is IncidentSuspect &&
			                                          (suspectObject.onsiteItem as IncidentSuspect).zombie)) {
				if (targetsBarque.Count > 0) {
					suspectObject.EnqueueTask(new DestroyBarqua(suspectObject, targetsBarque[0],
						suspectObject.onsiteScene));
					yield break;
				}
			}

			// Recheck skips the zombie scene filter, so a zombie whose filtered list is empty
			// can keep re-queuing this task while other targets exist.
			if (OnsiteLogic.GetTargets(suspectObject.onsiteScene, suspectObject.Faction, onlyPolice).Count > 0) {
				suspectObject.EnqueueTask(new FindTargetTask(suspectObject, incidentScene, onlyPolice));
			} else {
				suspectObject.EnqueueTask(new WaitForTargetTask(suspectObject, incidentScene));
			}

			yield return null;
		}
	}
}
