/*
 * Drives RoadMoveTask by hand through a stub mover on three nodes, a, b and c, joined by roads ab
 * and bc. Instead of running a search, the test calls OnNewPathNode with each node in turn. It
 * then watches the mover's current node and road, and the queued tasks on the mover's
 * TaskExecuter. The stub returns that executer, which is how a stopped move reaches the mover's
 * queue.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class RoadMoveTaskTests
    {
        /// <summary>
        /// Stub mover with a fixed speed of 1. It hands out the TaskExecuter on its own object.
        /// </summary>
        class RoadMover : MonoBehaviour, IRoadMover, IHasTaskExecuter
        {
            public NavNode currentNode { get; set; }
            public NavConnection currentRoad { get; set; }
            public float EffectiveSpeed => 1f;
            public TaskExecuter GetTaskExecuter() => GetComponent<TaskExecuter>();
        }

        // A road move built as GroundFollower builds it keeps the mover's node and road in step
        // with the path; one built stoppable (as for an ignorable fleeing scene) meets a node made
        // unwalkable by a fire and drops every order of the mover; one not stoppable drives on.
        [Fact]
        public void RoadMoveTracksTheRoadAndStopsAtAClosedNodeOnlyWhenStoppable()
        {
            System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH",
                System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sigs-tests"));
            Host.Reset();
            var go = new GameObject("unit");
            var executer = go.AddComponent<TaskExecuter>();
            var mover = go.AddComponent<RoadMover>();
            var a = new NavNode(1, Vector3.zero, new CityPointNode(null), false);
            var b = new NavNode(2, Vector3.right, new CityPointNode(null), false);
            var c = new NavNode(3, Vector3.right * 2, new CityPointNode(null), false);
            var ab = new NavConnection(4, false, 0, a, b, new List<CityPointNode>(), 1, 1f, 1, false, null, "Main St");
            var bc = new NavConnection(5, false, 1, b, c, new List<CityPointNode>(), 1, 1f, 1, false, null, "Main St");
            // Only a and b get egress roads. After reaching b, the road stored is the one in a's
            // egress.
            a.egress.Add(ab);
            b.egress.Add(bc);

            var move = new RoadMoveTask(mover, c.position, drawLine: false, 0, false, null, canBeStopped: true, false);
            move.OnNewPathNode(new MapMoveTask.MaybeGraphNode(a.graphNode));
            move.OnNewPathNode(new MapMoveTask.MaybeGraphNode(b.graphNode));
            Assert.Same(b, mover.currentNode);
            Assert.Same(ab, mover.currentRoad);

            // Two long waits are queued so that dropping the mover's orders leaves a visible
            // change.
            executer.EnqueueTask(new WaitTask(100f));
            executer.EnqueueTask(new WaitTask(100f));
            c.graphNode.Walkable = false;
            // A second, non-stoppable move on the same mover reaches the closed c. It still
            // records bc as the road and leaves the queued waits in place.
            new RoadMoveTask(mover, c.position, false, canBeStopped: false).OnNewPathNode(new MapMoveTask.MaybeGraphNode(c.graphNode));
            Assert.Same(bc, mover.currentRoad);
            Assert.True(executer.HasAnyTask);
            // The stoppable move reaching the closed c empties the executer.
            move.OnNewPathNode(new MapMoveTask.MaybeGraphNode(c.graphNode));
            Assert.False(executer.HasAnyTask);
            Host.Reset();
        }
    }
}
