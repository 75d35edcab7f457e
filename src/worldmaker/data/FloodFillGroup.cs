/*
 * Groups districts whose roads belong to the same connected road network. The constructor builds
 * union-find nodes for all routes, indexed like the routes list. Init then takes each district's
 * first road and looks up its node. It either attaches the district to an existing FloodFill whose
 * root node is unioned with it, or starts a new FloodFill. GetAllRoads merges the connected road
 * sets of all fills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;

namespace com.drarezo.worldmaker.data
{
    //if districts are in one city they have roads for
    //connecting with each other.
    //FloodFillGroup connect districts with the same city
    public class FloodFillGroup
    {
        /// <summary>
        /// Aligned with routes: unionNodes[i] belongs to routes[i], which every IndexOf lookup
        /// relies on.
        /// </summary>
        private List<UnionFindNode> unionNodes;
        private List<OsmRoute> routes;

        public FloodFillGroup(List<OsmRoute> routes,
                              DistrictFactory<District> rootDistrict)
        {
            this.routes = routes;
            FloodFills = new List<FloodFill>();
            unionNodes = Navigation.GetUnionSet(routes);
        }

        public List<FloodFill> FloodFills { get; private set; }

        /// <summary>
        /// Needs at least one district. If a district's first road is not in routes, IndexOf
        /// returns -1 and the indexer throws. For later districts this is logged and the district
        /// is skipped; for the first district the exception propagates.
        /// </summary>
        public void Init(List<DistrictFactory<District>> districts)
        {
            // The first district seeds a fill only if it has roads; otherwise the loop seeds one.
            if (!districts[0].Highways.IsNullOrEmpty())
                FloodFills.Add(new FloodFill(unionNodes[routes.IndexOf(districts[0].Highways[0])],
                                             districts[0], unionNodes, routes));
            for (int i = 1; i < districts.Count; i++)
            {
                try
                {
                    if (districts[i].Highways.IsNullOrEmpty()) continue;
                    // Any stops at the first matching fill, and IsConnectedWith adds the district
                    // to that fill as a side effect.
                    if (FloodFills.Any(f => f.IsConnectedWith(districts[i],
                           unionNodes[routes.IndexOf(districts[i].Highways[0])]))) continue;
                    FloodFills.Add(new FloodFill(unionNodes[routes.IndexOf(districts[i].Highways[0])],
                                             districts[i], unionNodes, routes));
                }
                catch (System.Exception e)
                {
                    Debug.LogError("try catch floodFillGroup");
                    Debug.LogException(e);
                }

            }
        }

        /// <summary>
        /// The set drops roads shared between fills, and the order of the returned array is not
        /// defined.
        /// </summary>
        public OsmRoute[] GetAllRoads()
        {
            HashSet<OsmRoute> routes = new HashSet<OsmRoute>();
            foreach (FloodFill fill in FloodFills)
            {
                routes.UnionWith(fill.MaxConnectedGraph);
            }

            return routes.ToArray();
        }

        public class FloodFill
        {
            private UnionFindNode rootNode;
            /// <summary>
            /// Stores the part of the road graph connected to rootNode, as found by
            /// Navigation.FindMaxConnectedSubgraphWithNode; the second item of that result is
            /// discarded.
            /// </summary>
            public FloodFill(UnionFindNode rootNode,
                             DistrictFactory<District> rootDistrict,
                             List<UnionFindNode> set,
                             List<OsmRoute> routes)
            {
                this.rootNode = rootNode;
                Districts = new List<DistrictFactory<District>>();
                Districts.Add(rootDistrict);
                var pair = Navigation.FindMaxConnectedSubgraphWithNode(routes, set, rootNode);
                MaxConnectedGraph = pair.Item1;
            }

            public List<OsmRoute> MaxConnectedGraph { get; private set; }

            public List<DistrictFactory<District>> Districts { get; private set; }

            /// <summary>
            /// Not a pure test: on success it also adds the district to Districts.
            /// </summary>
            public bool IsConnectedWith(DistrictFactory<District> district, UnionFindNode districtNode)
            {
                if (rootNode.IsUnionedWith(districtNode))
                {
                    Districts.Add(district);
                    return true;
                }
                return false;
            }
        }
    }
}
