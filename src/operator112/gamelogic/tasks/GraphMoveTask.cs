/*
 * Graph path follower that gives PathMoveTask a static selector mapping each MaybeGraphNode to its
 * Position, which is either a graph node's position or a stored point.
 */
using System.Collections.Generic;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class GraphMoveTask : PathMoveTask<MapMoveTask.MaybeGraphNode>
    {
        public GraphMoveTask(IHasTaskExecuter taskExecuter, IEnumerable<MapMoveTask.MaybeGraphNode> pathMarkers, System.Func<float> speedFunc, bool drawLine = true, IPathListener<MapMoveTask.MaybeGraphNode> pathListener = null) : base(taskExecuter, pathMarkers, position, speedFunc, drawLine, pathListener)
        {
        }

        static System.Func<MapMoveTask.MaybeGraphNode, UnityEngine.Vector3> position = node => node.Position;
    }
}
