/*
 * Checks each frame whether the scene lets this squad leave. It yields one more frame after
 * CanLeaveScene first returns true, then ends.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class WaitToLeaveTask : GenericTask {
		private SquadObject squadObject;
		private OnsiteScene onsiteScene;

		public WaitToLeaveTask(SquadObject squadObject, OnsiteScene onsiteScene) {
			this.squadObject = squadObject;
			this.onsiteScene = onsiteScene;
		}

		public override void Abort() {
		}

		public override IEnumerator Execute() {
			while(!CanLeave()) {
				yield return null;
			}
			yield return null;
		}

		private bool CanLeave() {
			return onsiteScene.CanLeaveScene(squadObject.squad);
		}
	}
}
