/*
 * Floods the grid at each barricade incident whose first scene is not solved, visiting the
 * barricade cluster's spawned incidents one at a time on a coroutine. Execute starts that
 * coroutine on the shared runner and returns at once. Because WaitForFinish is false, the scenario
 * does not block on it. A gameplay-time pause between incidents staggers the floods in list order.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class StartFloodEventAction : IEventAction, ICallSource
    {
        private SpawnIncidentClusterEventAction barricades;
        private FloodGrid floodGrid;
        private float delayBetweenCheckingBarries;
    
        public StartFloodEventAction(SpawnIncidentClusterEventAction barricades, FloodGrid floodGrid, float delayBetweenCheckingBarries, object delayBeforeExecution = null)
        {
            this.barricades = barricades;
            this.delayBetweenCheckingBarries = delayBetweenCheckingBarries;
            this.floodGrid = floodGrid;
            DelayBeforeExecution = delayBeforeExecution;
        }
    
        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }
        
        public bool WaitForFinish => false;
        
        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(StartFloodCoroutine());
        }

        private IEnumerator StartFloodCoroutine()
        {
            // The count is read again on every pass, so incidents added to the cluster while the
            // coroutine runs are still visited.
            for (int i = 0; i < barricades.SpawnedIncidents.Count; i++)
            {
                if (barricades.SpawnedIncidents[i] != null)
                {
                    IncidentInstance incidentInstance = barricades.SpawnedIncidents[i];
                    // Stays null unless the first scene is unsolved and FloodGrid.FloodCell
                    // returns a cell for its position; while it is null, no flood starts for this
                    // incident.
                    Vector2Int? floodCell = null;
                    if (!incidentInstance.Scenes.IsNullOrEmpty())
                    {
                        if (incidentInstance.Scenes[0].solveType != IncidentScene.SolveType.SOLVED)
                        {
                            floodCell = floodGrid.FloodCell(incidentInstance.Scenes[0].Location.position);
                            // An in-progress scene is passed Ignore(false) before its cell floods;
                            // a scene in any other unsolved state is left as is.
                            if (incidentInstance.Scenes[0].solveType == IncidentScene.SolveType.IN_PROGRESS)
                            {
                                incidentInstance.Scenes[0].Ignore(false);
                            }
                        }
                    }

                    if (floodCell.HasValue)
                    {
                        floodGrid.StartFlood(floodCell.Value.x, floodCell.Value.y);
                    }
                }

                // The wait runs after every index, including null entries and the last one: 3
                // incidents with a delay of 2 keep the coroutine alive for about 6 gameplay
                // seconds.
                yield return Utils.WaitByGameplayTime(delayBetweenCheckingBarries);
            }
        }
        
        public int GetCallCount()
        {
            return 0;
        }
        
        public void UnhookStaticEvent()
        {
            
        }
    }
}
