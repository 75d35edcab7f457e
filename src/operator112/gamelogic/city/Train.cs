/*
 * Animates a train along the rail graph by chaining tasks. Start places it at the first rail node,
 * queues a move toward a far node and creates Cars cube visuals. Each move is followed by a
 * CallFunctionTask that queues the next move. CustomUpdate records the train's recent positions
 * and places the cars along that trail.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.util;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic.tasks;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.city {
    [RequireComponent(typeof(TaskExecuter))]
    public class Train : Updatable, IHasTaskExecuter {
        public int Cars = 5;

        private List<Vector3> nodeTrail = new List<Vector3>();
        private GameObject[] carsObjs;
        private UpdateCategory updateCategory = UpdateCategory.MAP_UNITS;
        private TaskExecuter taskExecuter;

        /// <summary>
        /// The trail keeps LIMIT + 1 positions, so the car spacing counts updates, not distance.
        /// </summary>
        private static int LIMIT = 10;

        public override UpdateCategory GetUpdateCategory() {
            return updateCategory;
        }

        public void Start() {
            taskExecuter = GetComponent<TaskExecuter>();

            RoadGraph graph = (RoadGraph)AstarPath.active.graphs[RoadGraph.RAIL];
            NavNode[] nodes = graph.GetNavNodes();

            // Assumes the rail graph has at least one node.
            transform.position = nodes[0].position;

            NewMoveTarget();

            carsObjs = new GameObject[Cars];
            for (int i = 0; i < Cars; i++) {
                GameObject visual = GameObject.CreatePrimitive(PrimitiveType.Cube);
                visual.transform.localScale = new Vector3(0.02f, 0.02f, 0.1f);
                visual.transform.SetParent(transform);
                carsObjs[i] = visual;
            }
        }

        public override void CustomUpdate() {
            nodeTrail.Add(transform.position);
            if (nodeTrail.Count > LIMIT + 1) {
                nodeTrail.RemoveAt(0);
            }

            for (int i = 0; i < Cars; i++) {
                // Spreads the cars over the trail. With Cars 5 and LIMIT 10, the offsets are 0, 2,
                // 4, 6 and 9.
                int tailIndex = (int)(((float)i / (Cars - 1)) * (LIMIT - 1));
                // Both trail indices are valid only when the trail is long enough. Until then the
                // car stays where it was created.
                if (nodeTrail.Count > tailIndex + 1) {
                    Vector3 next = nodeTrail[nodeTrail.Count - 2 - tailIndex];
                    Vector3 current = nodeTrail[nodeTrail.Count - 1 - tailIndex];

                    carsObjs[i].transform.position = current;
                    // The car is turned to look from its point toward the older trail entry next.
                    carsObjs[i].transform.rotation = Quaternion.LookRotation(next - current, Vector3.up);
                }
            }
        }

        public void NewMoveTarget() {
            RoadGraph graph = (RoadGraph)AstarPath.active.graphs[RoadGraph.RAIL];
            NavNode[] nodes = graph.GetNavNodes();
            // Picks the node with the largest distance plus up to 3 units of random jitter, so the
            // target is far but not always the farthest node.
            NavNode target = nodes.AnyMaxBy(n => (n.position - transform.position).magnitude + UnityEngine.Random.value * 3).First();

            taskExecuter.EnqueueTask(new MapMoveTask(this, target.position, false, RoadGraph.RAIL, false, null, false));
            // Queuing the next call after the move makes the train pick a new target each time it
            // arrives.
            taskExecuter.EnqueueTask(new CallFunctionTask(() => { NewMoveTarget(); }));
        }

        public TaskExecuter GetTaskExecuter() {
            return taskExecuter;
        }
    }
}
