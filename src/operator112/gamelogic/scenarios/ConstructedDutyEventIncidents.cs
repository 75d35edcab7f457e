/*
 * Queues one incident spawn for each specification, in list order. Specifications with a
 * timeToStart of 0 use a shared delay equal to duty time divided by the count plus one. The others
 * wait their own timeToStart. Each spawn may get a position from "cell" parameters, resolved to
 * the centre of a fire-grid cell.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios {
    public class ConstructedDutyEventIncidents : ScenarioEvent {
        public ConstructedDutyEventIncidents(List<StoryModule.ObjectSpecification> incidentIDs):base(null, null) {
            // With DutyTime 600 and 3 incidents the delay is 150, and every zero-timeToStart
            // incident waits that same 150; an empty list queues nothing.
            var delay = TimeController.DutyTime / (incidentIDs.Count + 1);
            for (int i = 0; i < incidentIDs.Count; i++) {
                string id;
                id = incidentIDs[i].id;
                if (incidentIDs[i].timeToStart == 0f) {
                    EnqueueEvent(new SpawnSingleIncidentEventAction(id, position: GetIncidentPosition(incidentIDs[i].parameters), delayBeforeExecution:Utils.WaitByGameplayTime(delay)));
                } else {
                    EnqueueEvent(new SpawnSingleIncidentEventAction(id, position: GetIncidentPosition(incidentIDs[i].parameters), delayBeforeExecution:Utils.WaitByGameplayTime(incidentIDs[i].timeToStart)));
                }
            }
        }
        /// <summary>
        /// Returns null when there are no parameters or no "cell" entries, or when any step throws.
        /// For example, First on an empty result throws, and the exception is caught and logged.
        /// </summary>
        public Vector3? GetIncidentPosition(EventParams eventParams) {
            try {
                if (eventParams != null && eventParams.data != null) {
                    var parameters = eventParams.data;
                    var positionParams = parameters.Where(e => e.name == "cell");
                    if(positionParams != null && positionParams.Count() > 0) {
                        // The x and y values are cast to int, dropping fractions, and only the
                        // first cell returned is used.
                        var fireCell = GridLocationProvider.FireCellsInMapRange(positionParams.Select(c => new Vector2Int((int)c.x, (int)c.y))).First();
                        var position = GridFunctions.GetCellCenter(fireCell.x, fireCell.y, GameManager.instance.GridsParent.FireGrid.CellSize);
                        return position;
                    }
                }
            } catch(System.Exception  e) {
                Debug.LogError("Failed to set incident position: " + e.Message);
            }
            return null;
        }

        public override void StartEvent() {
            
        }
    }
    

}
