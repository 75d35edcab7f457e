/*
 * Turns highway routes that share a positive bridge id into hanging-bridge models. The static
 * entry point groups the routes, loads the prefab once, and creates one named or unnamed
 * GameObject per bridge under the given parent. It then adds a BridgeBuilder component to that
 * object and calls buildBridge on it, so each instantiated prefab ends up under its own bridge
 * object. buildBridge takes the route nearest the point center as the bridge axis and measures
 * point extents in a frame aligned with that axis. It uses those extents to place, rotate and
 * scale the prefab, and drops two debug cubes at the measured ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities;
using com.drarezo.utilities.geo;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.builder
{
    public class BridgeBuilder : MonoBehaviour
    {
        public static void buildBridges( CityData cityData, Transform parent )
        {
            // Routes with bridgeId 0 or below are left out; each remaining id becomes one group,
            // and so one bridge.
            IEnumerable<IGrouping<long, OsmRoute>> bridges =
                from way in cityData.highways where way.bridgeId > 0
                group way by way.bridgeId;

            IEnumerable<List<OsmRoute>> bridgeWays = bridges.Select( w => w.ToList() );
            GameObject prefab = getBridgePrefab();

            foreach( var bridge in bridgeWays )
            {
                GameObject go = null;
                // Naming is controlled by the dev config flag; otherwise the object gets an empty
                // name.
                if( Singleton<Config>.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity )
                {
                    go = new GameObject("bridge" + bridge[0].bridgeId);
                }
                else
                {
                    go = new GameObject(String.Empty);
                }

                go.transform.SetParent( parent );
                // The component instance does the building, so `transform` inside buildBridge
                // refers to this new bridge object.
                BridgeBuilder builder = go.AddComponent<BridgeBuilder>();
                builder.buildBridge( prefab, bridge, parent);
            }

        }

        private static GameObject getBridgePrefab()
        {
            return Resources.Load<GameObject>("Models/Bridge_Hanging");
        }

        void buildBridge( GameObject bridgePrefab, List<OsmRoute> bridgeWays, Transform parent )
        {
            Vector3 center = Utils.GetCenter(allCoordinates(bridgeWays));
            // Ranking by negated distance puts the route whose endpoint midpoint lies nearest the
            // center on top; First takes one route if several tie.
            OsmRoute mostImpactfulPoint = bridgeWays.AnyMaxBy(way => -distanceTo(way, center)).First();

            Vector3 direction = ( mostImpactfulPoint.worldCoordinates.Last() - mostImpactfulPoint.worldCoordinates.First() );
            // This rotation turns the chosen route's first-to-last direction onto +X, so offsets
            // along the bridge land in x and offsets across it land in z.
            Quaternion QtoBridgeSpace = Quaternion.FromToRotation(direction, Vector3.right);

            // figure out max dimensions
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minZ = float.MaxValue;
            float maxZ = float.MinValue;

            foreach( Vector3 point in allCoordinates( bridgeWays ) )
            {
                // The offset runs from point to center, so its sign is the reverse of the point's
                // position relative to the center.
                Vector3 dirFromCenter = center - point;
                Vector3 newDir = QtoBridgeSpace * dirFromCenter;
                Vector3 norm = newDir.normalized;
                // Only points lying almost on the bridge axis update the bounds. For example, an
                // offset of (10,0,0.5) normalizes to z≈0.05 and counts, while (3,0,3) gives z≈0.71
                // and is skipped. If no point passes, the bounds keep their MaxValue and MinValue
                // starting values.
                if( Math.Abs( norm.z ) < 0.1f )
                {
                    minX = Math.Min( newDir.x, minX );
                    maxX = Math.Max( newDir.x, maxX );
                    minZ = Math.Min( newDir.z, minZ );
                    maxZ = Math.Max( newDir.z, maxZ );
                }
            }

            // The markers are parented to the shared parent, not to this bridge object.
            debugMarkers(bridgeWays, parent, center, direction, minX, maxX);
            
            GameObject newBridge = Instantiate( bridgePrefab );
            // The true flag keeps the world position while reparenting under the bridge object.
            newBridge.transform.SetParent( transform, true );
            newBridge.transform.position = center;
            newBridge.transform.localRotation = Quaternion.FromToRotation( Vector3.forward, direction );
            // The prefab's local z follows the bridge, so the along-axis extent (bridge-space x)
            // scales z and the cross extent scales x. For example, maxX-minX = 0.232 gives a z
            // scale of 2.
            newBridge.transform.localScale = new Vector3((maxZ - minZ) / 0.016f, 1, (maxX - minX) / 0.116f );
            // Translate uses local space, so this shifts the prefab along its own forward axis by
            // -maxX.
            newBridge.transform.Translate(new Vector3( 0, 0, -maxX ));
        }

        void debugMarkers( List<OsmRoute> bridgeWays, Transform parent, Vector3 center, Vector3 refDirection, float minX, float maxX)
        {
            GameObject start = GameObject.CreatePrimitive( PrimitiveType.Cube );
            start.name = "bridge-" + bridgeWays[0].bridgeId + "-start";
            start.transform.SetParent( parent, false);
            start.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            // SetParent keeps local values, so the world position set here overrides wherever the
            // cube landed; the end cube gets the same treatment with minX.
            start.transform.position = center + refDirection.normalized * maxX;

            GameObject end = GameObject.CreatePrimitive( PrimitiveType.Cube );
            end.name = "bridge-" + bridgeWays[0].bridgeId + "-end";
            end.transform.SetParent( parent, false);
            end.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            end.transform.position = center + refDirection.normalized * minX;
        }

        static bool inRotationRange(OsmRoute way, Quaternion q, float threshold)
        {
            Vector3 wayDirLoc = way.worldCoordinates.Last() - way.worldCoordinates.First();
            Vector3 wayDir = q * wayDirLoc;
            // True when the route, rotated by q, has little x component, meaning it runs mostly
            // across the rotated x axis.
            return Math.Abs( wayDir.normalized.x ) < threshold;
        }

        float distanceTo( OsmRoute way, Vector3 center )
        {
            // Only the endpoints are used, so a curved route is measured from the midpoint of its
            // chord.
            Vector3 mid = (way.worldCoordinates.First() + way.worldCoordinates.Last()) * 0.5f;
            return (mid - center).magnitude;
        }

        static IEnumerable<Vector3> allCoordinates( IEnumerable<OsmRoute> geom )
        {
            // The enumeration is lazy, and buildBridge walks it twice: once for the center and
            // once for the bounds.
            foreach( var route in geom )
                foreach( var p in route.worldCoordinates )
                    yield return p;
        }
    }
}
