/*
 * Holds the navigation nodes, graph nodes and navigation connections produced together by one
 * operation, so all three can be returned as a single value.
 */
using com.drarezo.worldmaker.data.traffic;

namespace com.drarezo.worldmaker.data
{
    public class LinkResult
    {
        public readonly NavNode[] navNodes;
        public readonly CityPointNode[] graphNodes;
        public readonly NavConnection[] navConnections;
        /// <summary>
        /// The arrays are stored as given, not copied, so later changes to their elements show
        /// through here.
        /// </summary>
        public LinkResult(NavNode[] navNodes_, CityPointNode[] graphNodes_, NavConnection[] navConnections_)
        {
            navNodes = navNodes_;
            graphNodes = graphNodes_;
            navConnections = navConnections_;
        }
    }
}
