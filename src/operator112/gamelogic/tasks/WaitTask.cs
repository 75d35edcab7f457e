/*
 * Waits waitTime as measured by Utils.WaitByGameplayTime, then ends.
 */
using System.Collections;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class WaitTask : GenericTask {
		private float waitTime;

		public WaitTask(float waitTime) {
			this.waitTime = waitTime;
		}

		public override void Abort() {
		}

		public override IEnumerator Execute() {
			yield return Utils.WaitByGameplayTime(waitTime);
		}
	}
}
