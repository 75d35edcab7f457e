/*
 * Trigger on an incident scene that reacts to entering units. A unit in normal state restores the
 * scene's time to react. On the first spotting, the unit reports the incident on radio. A
 * patrolling police unit close to its assigned position at a police scene is queued to solve it.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentTimeToReactRestorer : MonoBehaviour
    {
        [SerializeField]
        private Scene incidentScene;

        private void OnTriggerEnter(Collider other)
        {
            IncidentStopper unitStopper = other.GetComponent<IncidentStopper>();
            if (unitStopper == null) return;

            Unit unit = unitStopper.Owner;
            if (unit == null) return;

            if (unit.IsInNormalState == false) return;

            incidentScene.RestoreTimeToReact();

            if (!incidentScene.Spoted)
            {
                incidentScene.Spoted = true;
                string incidentId = incidentScene.GetIncidentId();
                if (!string.IsNullOrEmpty(incidentId)) unit.TellOnRadioSpotted(incidentId);
            }

            // The distance is doubled, so the unit qualifies only within half the patrol limit;
            // e.g. a limit of 100 allows up to 50.
            if (incidentScene.sceneType == Scene.SceneType.POLICE
                && unit.Squad.Type == ManagementObject.ObjectType.POLICE
                && unit.CurrentTask is PatrolTask
                && unit.DistanceFromDispatcherAssignedPosition() * 2f <= Config.instance.devConfig.game.units.maxDistanceFromAssignedPositionWhilePatrolling)
            {
                unit.EnqueueSolveIncidentTask(incidentScene, true, true);
            }
        }
    }
}
