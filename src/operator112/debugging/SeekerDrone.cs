/*
 * Debug singleton for stress-testing pathfinding on the first graph of the active A* setup, cast
 * to RoadGraph. Each search queues a SeekPathTask on the task executer, followed by a
 * CallFunctionTask that counts the search and checks its result. In random mode the callback
 * queues the next search, so searches chain until a result reports an error whose log contains
 * "OOM". Specific mode runs a single search between nodes looked up by id. Both entry points first
 * abort the executer's tasks.
 */
using Pathfinding;
using UnityEngine;
using com.drarezo.operator112.gamelogic.tasks;
using System;
using System.Linq;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.managers;


namespace com.drarezo.operator112.debugging
{
    public class SeekerDrone : MonoBehaviourSingleton<SeekerDrone>
    {
        public TaskExecuter taskExecuter;
        public Pathfinding.Seeker seeker;
        /// <summary>
        /// Incremented in each callback, including for failed searches.
        /// </summary>
        public long searchesDone = 0;


        public void StartSearching()
        {
            // Aborting first keeps a new chain from mixing with tasks already queued.
            taskExecuter.AbortAllTasks();
            GenerateNextSearch();
        }

        public void StartSearchSpecificNodes(long fromId, long toId)
        {
            taskExecuter.AbortAllTasks();
            GenerateNextSearchSpecific(fromId, toId);
        }

        private void GenerateNextSearchSpecific(long fromId, long toId)
        {
            var g = AstarPath.active;
            // Throws InvalidCastException if graph 0 is not a RoadGraph.
            RoadGraph rg = (RoadGraph)g.graphs[0];
            var nns = rg.GetNavNodes();
            var from = nns.Where(x => x.id == fromId).FirstOrDefault();
            var to = nns.Where(x => x.id == toId).FirstOrDefault();
            var task = new SeekPathTask(seeker, from.position, to.position, 0);

            taskExecuter.EnqueueTask(task);
            // Queued after the seek task, so it reads task.Result once that search has run.
            taskExecuter.EnqueueTask(new CallFunctionTask(() =>
            {
                searchesDone++;
                if (task.Result.error &&
                 task.Result.errorLog.Contains("OOM"))
                {
                    Debug.LogErrorFormat("OOM - {0} -- {1}", from.id, to.id);
                }
            }));
        }

        private void GenerateNextSearch()
        {
            var g = AstarPath.active;
            RoadGraph rg = (RoadGraph)g.graphs[0];
            var nns = rg.GetNavNodes();
            // Picked independently, so the start and end can be the same node.
            var from = nns.RandomElement();
            var to = nns.RandomElement();
            var task = new SeekPathTask(seeker, from.position, to.position, 0);

            taskExecuter.EnqueueTask(task);
            taskExecuter.EnqueueTask(new CallFunctionTask(() =>
            {
                searchesDone++;
                if (task.Result.error &&
                task.Result.errorLog.Contains("OOM"))
                {
                    Debug.LogErrorFormat("OOM - {0} -- {1}", from.id, to.id);
                    // Only the OOM case ends the chain; other errors fall through and start the
                    // next search.
                    return;
                }

                // This call only enqueues two tasks and returns, so the chain does not deepen the
                // call stack.
                GenerateNextSearch();
            }));
        }

    }

}
