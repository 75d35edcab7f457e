/*
 * Fills the menu background with 15 slow vehicles that patrol a demo city until the game state
 * changes. Start subscribes to state changes, and once any change arrives it stops all demo
 * coroutines, aborts every unit's tasks and halts path-line drawing. Otherwise WaitAndInit waits
 * for the road graph, its nav nodes and the city area before it spawns the units and staggers the
 * start of their patrols.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class DemoUnits : MonoBehaviour
    {
        public CityTileMap cityTileMap;
        private CityArea cityArea;
        private List<TaskExecuter> taskExecuters = new List<TaskExecuter>();
        /// <summary>
        /// Each spawned unit gets a vehicle id picked at random from this list.
        /// </summary>
        private string[] demoUnitsIds = new string[]
            { "ve_polbike", "ve_polcar", "ve_polvan", "ve_firetruck", "ve_ladder", "ve_techtruck", "ve_medcar", "ve_medtrans", "ve_medvan" };

        private bool gameStarted = false;

        private SquadMarkerCreator SquadMarkerCreator;

        private void Start()
        {
            // The new state is ignored: the first change of any kind ends the demo for good.
            MonoBehaviourSingleton<GameStateManager>.instance.onStateChange += (state) =>
            {
                gameStarted = true;
                StopAllCoroutines();

                foreach (var taskExecuter in taskExecuters)
                {
                    taskExecuter.AbortAllTasks();
                }

                MonoBehaviourSingleton<PathLineHolder>.instance.StopAllCoroutines();
            };

            SquadMarkerCreator = new SquadMarkerCreator();

            if (!gameStarted)
            {
                StartCoroutine(WaitAndInit());
            }
        }

        /// <summary>
        /// The first graph must be a RoadGraph, otherwise the cast throws. Each wait keeps the
        /// spawn from reading graphs, nodes or districts that are not there yet.
        /// </summary>
        IEnumerator WaitAndInit()
        {
            yield return new WaitWhile(() => AstarPath.active.graphs.Length == 0);
            RoadGraph graph = (RoadGraph) AstarPath.active.graphs[0];
            yield return new WaitWhile(() => graph.GetNavNodes() == null || graph.GetNavNodes().Length == 0);

            float quadSize = Config.instance.devConfig.cityGeometry.quadSize;

            Transform unitRoot = new GameObject("units").transform;
            unitRoot.parent = transform;

            yield return new WaitUntil(() => cityTileMap.cityArea != null);

            // Every unit belongs to the first district, starts on a random nav node with low
            // acceleration and speed, and is kept in taskExecuters so the state handler can abort
            // it.
            for (int n = 0; n < 15; n++)
            {
                GameObject gameObject = PrefabsDatabase.instance.Spawn("DemoUnit");
                gameObject.SetActive(true);
                DemoUnit scriptComp = gameObject.GetComponent<DemoUnit>();
                var taskExecuter = gameObject.GetComponent<TaskExecuter>();
                taskExecuters.Add(taskExecuter);
                gameObject.transform.SetParent(unitRoot, false);

                scriptComp.SetVehicle(demoUnitsIds.RandomElement());
                District district = cityTileMap.cityArea.Districts[0];
                scriptComp.SetDistrict(district);


                taskExecuter.acceleration = 0.1f;
                taskExecuter.maxSpeed = 0.5f;

                var point = graph.GetNavNodes().RandomElement();
                // The executer's node and the object's position are both set, so the unit starts
                // on the graph where it stands.
                taskExecuter.AttachedToNode = point.position;
                scriptComp.gameObject.transform.position = point.position;

                StartCoroutine(EnqueuePatrol(scriptComp));
            }

            TimeController.SetTimeSpeed1();
        }

        /// <summary>
        /// With a chance of about 0.7 a unit waits 1 to 6 seconds before patrolling, so the units
        /// do not all set off at once.
        /// </summary>
        IEnumerator EnqueuePatrol(DemoUnit demoUnit)
        {
            if (UnityEngine.Random.value > 0.3f)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 6f));
            }
            demoUnit.EnqueuePatrol();
        }
    }
}
