/*
 * Marks the suspect as SUSPECT and polls until GetTargets finds anyone for its faction. It then
 * asks FightDecision. If the answer is yes, it switches to SUSPECT_FIGHTING and queues a
 * FindTargetTask on the suspect's own executer. Otherwise it ends with the suspect left as
 * SUSPECT.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class WaitForPoliceTask : GenericTask {
		private SuspectObject suspectObject;
		private IncidentScene incidentScene;
		private TaskExecuter taskExecuter;

		public WaitForPoliceTask(SuspectObject suspectObject, IncidentScene incidentScene) {
			this.suspectObject = suspectObject;
			this.incidentScene = incidentScene;
			taskExecuter = suspectObject.GO.GetComponent<TaskExecuter>();
		}

		public override void Abort() {
		}

		public override IEnumerator Execute() {
			suspectObject.suspect.onsiteItemType = OnsiteItemType.SUSPECT;
			// Each poll waits 1 + waitUntilCustomCount frames. For example, a count of 4 means the
			// targets are rechecked every 5 frames.
			while(OnsiteLogic.GetTargets(suspectObject.onsiteScene, suspectObject.Faction).Count == 0) {
				yield return null;
				for(int i=0; i < Singleton<Config>.instance.devConfig.optimizationConfig.waitUntilCustomCount; i++) {
					yield return null;
				}
			}

			if(OnsiteLogic.FightDecision(suspectObject)) {
				suspectObject.suspect.onsiteItemType = OnsiteItemType.SUSPECT_FIGHTING;
				taskExecuter.EnqueueTask(new FindTargetTask(suspectObject, incidentScene));
			}

			yield return null;
		}
	}
}
