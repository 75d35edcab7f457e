/*
 * Keeps a unit glued to a followable target: the constructor marks the target as having police on
 * the incident and records the duty start time, and Execute moves the unit a quarter of the
 * remaining distance each frame and copies the target's node until unit or target is gone.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.units;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class StickToTargetTask : GenericTask
	{
		private Unit unit;

		private IFollowable target;

		private float dutyTime;

		public StickToTargetTask(Unit unit, IFollowable target)
		{
			this.unit = unit;
			this.target = target;
			dutyTime = TimeController.TimeSinceDutyStart;
			target.isPoliceOnIncident = true;
		}

		public override void Abort()
		{
		}

		public override IEnumerator Execute()
		{
			while (true)
			{
				if (unit == null || unit.transform == null || target == null || target.transform == null)
				{
					break;
				}
				unit.transform.position = Vector3.Lerp(unit.transform.position, target.transform.position, 0.25f);
				unit.AttachedToNode = target.AttachedToNode;
				yield return null;
			}
		}
	}
}
