/*
 * Marks the suspect as SUSPECT and polls until its faction has targets. While waiting, a zombie
 * suspect that has drifted away walks back near its parent, and it drains hp from every injured
 * person on the scene. A zombie also stops waiting once GetTargetsBarque finds anything. The task
 * ends by recalculating the fight chance.
 */
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class WaitForTargetTask : GenericTask {
		private SuspectObject suspectObject;
		private IncidentScene incidentScene;
		private TaskExecuter taskExecuter;
		/// <summary>
		/// Is kept in a field so Abort can stop a walk that is still in progress.
		/// </summary>
		private Vector3MoveTask move;

		public WaitForTargetTask(SuspectObject suspectObject, IncidentScene incidentScene) {
			this.suspectObject = suspectObject;
			this.incidentScene = incidentScene;
			taskExecuter = suspectObject.GO.GetComponent<TaskExecuter>();
		}

		public override void Abort() {
			if(move != null) {
				move.Abort();
			}
		}

		public override IEnumerator Execute() {
			suspectObject.suspect.onsiteItemType = OnsiteItemType.SUSPECT;
			while(OnsiteLogic.GetTargets(suspectObject.onsiteScene, suspectObject.Faction).Count == 0) {
				yield return null;
				for(int i=0; i < Singleton<Config>.instance.devConfig.optimizationConfig.waitUntilCustomCount; i++) {
					yield return null;
				}

				if(suspectObject.suspect.zombie) { //dzombie ma powrócić na start jeżeli nikogo nie atakuje
					// sqrMagnitude above 30 means the local offset is more than about 5.48 units.
					// The destination is the parent's position shifted by a random amount of up to
					// ±2 on x and z.
					if(suspectObject.GO.transform.localPosition.sqrMagnitude > 30f) {
						move = new Vector3MoveTask(taskExecuter, suspectObject.onsiteScene.GetPathTo(suspectObject.Position, suspectObject.GO.transform.parent.position+new UnityEngine.Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f))), suspectObject);
						move.TaskStarted();
						// Steps the walk coroutine by hand and forwards each value it yields, so
						// waiting resumes only after the walk ends. TaskStarted and TaskEnded are
						// called here because this move is not queued on the executer.
						IEnumerator following = move.Execute();
						while( following.MoveNext() ) {
							yield return following.Current;
						}
						move.TaskEnded();
					}
				}

				if(suspectObject.suspect.zombie) {
					// Damage is damageToInjuredGTS × GameTimeDelta, applied once per poll. For
					// example, a rate of 2 with a delta of 0.5 takes 1 hp from each injured
					// person.
					float dmg = TimeController.GameTimeDelta*Singleton<Config>.instance.devConfig.eventConfig.hordeEventConfig.defaultHorde.fightScene.damageToInjuredGTS;
					foreach(InjuredObject io in OnsiteLogic.GetInjured(suspectObject.onsiteScene)) {
						io.injured.hp -= dmg;
					}

					if(OnsiteLogic.GetTargetsBarque(suspectObject.onsiteScene).Count > 0) {
						break;
					}
				}
			}

			suspectObject.CalculateFightChance(null);

			yield return null;
		}
	}
}
