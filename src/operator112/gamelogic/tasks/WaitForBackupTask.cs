/*
 * For police squads, the task stays running while any police unit is still on its way and the
 * scene still needs backup, rechecking every 10 units of gameplay time. It ends as soon as no
 * police unit is on the way or backup stops being needed. Other squad types finish immediately.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class WaitForBackupTask : GenericTask {
		private OnsiteScene onsiteScene;
		private Squad squad;
		public WaitForBackupTask(OnsiteScene onsiteScene, Squad squad) {
			this.onsiteScene = onsiteScene;
			this.squad = squad;
		}

		public override void Abort() {
		}

		public override IEnumerator Execute() {
			if(squad.Type == ManagementObject.ObjectType.POLICE) {
				while(onsiteScene.sceneMarker.unitsOnWay.ContainsBy(u => u.Squad.Type == ManagementObject.ObjectType.POLICE)) {
					if(CheckIfBackupNeeded()) {
						yield return Utils.WaitByGameplayTime(10);
					} else {
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds up weaponPower for every member of every unit on site. Backup is needed only when
		/// WeaponStatSum(scene, true) is strictly greater, so equal totals count as enough.
		/// </summary>
		private bool CheckIfBackupNeeded() {
			float squadsAttackPoints = 0;
			foreach(var u in onsiteScene.GetUnitsList()) {
				foreach(var m in u.Squad.members) {
					squadsAttackPoints += m.weaponPower;
				}
			}

			if(OnsiteLogic.WeaponStatSum(onsiteScene, true) > squadsAttackPoints) {
				return true;
			}

			return false;
		}
	}
}
