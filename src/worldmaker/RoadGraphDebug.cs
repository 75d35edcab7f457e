/*
 * Draws a small cube gizmo at every node of one road graph in the active A* pathfinding setup, red
 * for walkable nodes and black otherwise.
 */
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    public class RoadGraphDebug : MonoBehaviour
    {

        public int GraphIndex;

        private NavNode[] navNodes;
        private Vector3 size = new Vector3(0.02f, 0.02f, 0.02f);


        private void OnDrawGizmos()
        {
            if(AstarPath.active.graphs.Length == 0)
            {
                return;
            }
            // Nodes are fetched once and cached, so graph changes after the first draw are not
            // picked up.
            if(navNodes == null)
            {
                // The graph at GraphIndex must be a RoadGraph; any other graph type makes this
                // cast throw.
                worldmaker.data.RoadGraph graph = (worldmaker.data.RoadGraph)AstarPath.active.graphs[GraphIndex];
                navNodes = graph.GetNavNodes();
            }

            if(navNodes != null && navNodes.Length > 0)
            {
                foreach (NavNode node in navNodes)
                {
                    if (node.graphNode.Walkable)
                    {
                        Gizmos.color = Color.red;
                    }
                    else
                    {
                        Gizmos.color = Color.black;
                    }
                    Vector3 position = node.position;
                    Gizmos.DrawCube(new Vector3(position.x, node.position.y, position.z), size);
                }
            }
        }
    }
}
