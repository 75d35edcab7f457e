/*
 * Plans where a tsunami starts and where it reaches land inside a water district.
 * TsunamiSetupFactory groups sea edges on the map border into chains (TsunamiEdge). It tries each
 * chain's middle point, longest chain first, and accepts the first one whose straight line to the
 * target passes the land/water test in IsStartPointValid. The resulting TsunamiSetup keeps those
 * chains and can derive extra waves in left/right pairs. For each pair it offsets the original
 * impact and reuses the original start-to-impact vector, then validates each candidate against the
 * same water polygon. Lengths are compared as squared magnitudes throughout, so the config
 * thresholds are squared values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using EPPZ.Geometry.Model;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class TsunamiSetup
    {
        private readonly Vector2 target;

        public readonly Vector3                       startingPoint;
        public readonly Vector3                       impactPoint;
        /// <summary>
        /// Border chains, longest first; kept so a parallel wave whose start falls on land can be
        /// moved onto the border by FindBorderEdgePoint. The sequence is deferred, so each
        /// enumeration re-sorts the same list.
        /// </summary>
        private readonly IOrderedEnumerable<TsunamiEdge> borderEdges;
        public readonly string                        incidentId;
        private readonly WaterDistrict                      water;


        public TsunamiSetup(Vector3 startingPoint, Vector3 impactPoint, Vector2 target, IOrderedEnumerable<TsunamiEdge> borderEdges, WaterDistrict water, string incidentId)
        {
            this.startingPoint = startingPoint;
            this.impactPoint   = impactPoint;
            this.target        = target;
            this.borderEdges   = borderEdges;
            this.water         = water;
            this.incidentId    = incidentId;
        }

        /// <summary>
        /// Builds at most width pairs, so at most 2 * width setups; counter i + 1 puts the n-th
        /// pair n * parallelWaveDistance from the impact. Stops at the first pair that cannot be
        /// fully placed, so farther pairs are never tried.
        /// </summary>
        public List<TsunamiSetup> GetParallelTsunamiSetups(TsunamiEventConfig config, int width)
        {
            var setups = new List<TsunamiSetup>();
            for (int i = 0; i < width; i++)
            {
                if (!AddPair(setups,config, i + 1))
                {
                    break;
                }
            }
            return setups;
        }

        /// <summary>
        /// Adds both waves or neither, keeping the list symmetric; the sign -1 wave is only
        /// computed after the sign 1 wave succeeded.
        /// </summary>
        public bool AddPair(List<TsunamiSetup> list,TsunamiEventConfig config, int counter)
        {
            var pairLeft = GetParallelTsunami(config, 1, counter);
            if (pairLeft != null)
            {
                var pairRight = GetParallelTsunami(config, -1, counter);
                if (pairRight != null)
                {
                    list.Add(pairLeft);
                    list.Add(pairRight);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Offsets the impact along the travel direction rotated by sign * parallelWaveAngle, then
        /// searches for a start on the original wave's heading.
        /// </summary>
        public TsunamiSetup GetParallelTsunami(TsunamiEventConfig config, short sign, int counter)
        {
            var target = this.GetTargetWithOffset(impactPoint, this.startingPoint, sign * config.parallelWaveAngle, counter * config.parallelWaveDistance);
            return FindStartingPoint(target, this.startingPoint - impactPoint, config);;
        }

        /// <summary>
        /// Rotates the start-to-target vector about the vertical axis by rotation degrees, scales
        /// it to distance and adds it to baseTarget, dropping Y; with rotation 90 and distance 10
        /// the result is 10 units from baseTarget at right angles to the travel direction.
        /// </summary>
        public Vector2 GetTargetWithOffset(Vector3 baseTarget, Vector3 baseStartingPoint, float rotation, float distance)
        {
            var dir = Quaternion.AngleAxis(rotation, Vector3.up) * (baseTarget - baseStartingPoint);
            Vector3 translation = dir.normalized * distance;
            return Vector3Extensions.ToVector2WithoutY(baseTarget + translation);
        }

        /// <summary>
        /// The candidate start is target plus direction, and target is pushed the same amount
        /// beyond, so the tested segment is twice the original length and centred on the offset
        /// point. In ground coordinates, start (0,10), impact (0,0) and offset target (5,0) give
        /// point (5,10) and target (5,-10). A start in water is validated directly; one on land is
        /// first moved to the nearest border crossing. Returns null otherwise.
        /// </summary>
        public TsunamiSetup FindStartingPoint(Vector2 target, Vector3 direction,TsunamiEventConfig config)
        {
            var point = Vector3Extensions.ToVector2WithoutY(Vector2Extensions.ToVector3WithoutY(target) + direction);
            target -= Vector3Extensions.ToVector2WithoutY(direction);
            Vector3 impactPoint;
            
            if (water.WaterPolygons.Water.ContainsPoint(point))
            {
                if (TsunamiSetupFactory.IsStartPointValid(point, target, water.WaterPolygons.Water, config.minParallelLandLengthToBeImpactPointSqr, config.maxWaterWidthToIgnoreAfterImpactPointSqr, out impactPoint))
                {
                    return new TsunamiSetup(point.ToVector3WithoutY(), impactPoint, target, borderEdges, water, config.tsunamiIncidentParId);
                }
            }
            else
            {
                if (FindBorderEdgePoint(point, target, out var edgeStartingPoint) &&
                    TsunamiSetupFactory.IsStartPointValid(edgeStartingPoint, target, water.WaterPolygons.Water, config.minParallelLandLengthToBeImpactPointSqr, config.maxWaterWidthToIgnoreAfterImpactPointSqr, out impactPoint))
                {
                    // The stored start is edgeStartingPoint, the same point that validation used.
                    return new TsunamiSetup(edgeStartingPoint.ToVector3WithoutY(), impactPoint, target, borderEdges, water, config.tsunamiIncidentParId);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the crossing of the startingPoint-to-target segment with any border-chain
        /// segment that lies nearest startingPoint; returns false with edgeStartingPoint at zero
        /// when nothing is crossed.
        /// </summary>
        public bool FindBorderEdgePoint(Vector2 startingPoint, Vector2 target, out Vector2 edgeStartingPoint)
        {
            Segment segment = Segment.SegmentWithPoints(startingPoint, target);
            List<Vector2> intersections = new List<Vector2>();
            edgeStartingPoint = Vector2.zero;
            foreach (var edge in borderEdges)
            {
                foreach (Segment e in edge.Edges)
                {
                    Vector2 intersection = Vector2.zero;
                    if (e.IntersectionWithSegment(segment, ref intersection))
                    {
                        intersections.Add(intersection);
                    }
                }
            }

            if (intersections.Count == 0)
            {
                return false;
            }
            edgeStartingPoint = intersections.OrderBy(v => Vector2.SqrMagnitude(startingPoint - v)).First();
            return true;
        }
    }

    public class TsunamiSetupFactory
    {
        /// <summary>
        /// The target is the known building POI closest to the map centre of the whole city; the
        /// district supplies only the water geometry and the name in error messages.
        /// </summary>
        public static TsunamiSetup GetSetupForDistrict(WaterDistrict district, TsunamiEventConfig config)
        {
            Location impactLocation =
                GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.BUILDING, GameManager.instance.CityArea.MapCenterPoint.ToVector3WithoutY());
            if (impactLocation == null || impactLocation.unknown)
            {
                throw new Exception("incorrect impact location for district: " + district.DistrictName);
            }
            return GetStartingPoint(district, impactLocation.position.ToVector2WithoutY(), config);
        }


        /// <summary>
        /// Linear scan by squared distance; returns center itself when the polygon has no points,
        /// and ties keep the earlier point.
        /// </summary>
        public static Vector3 FindSeaPointClosestToCenter(Polygon sea, Vector2 center)
        {
            float distance = float.MaxValue;
            Vector2 closestPoint = center;
            foreach (var point in sea.GetAllPoints())
            {
                if (Vector2.SqrMagnitude(point - center) < distance)
                {
                    closestPoint = point;
                    distance = Vector2.SqrMagnitude(point - center);
                }
            }
            return closestPoint.ToVector3WithoutY();
        }

        /// <summary>
        /// Returns the first chain, longest first, whose middle point passes IsStartPointValid. It
        /// throws when there are no chains or none is valid, so it never returns null.
        /// </summary>
        public static TsunamiSetup GetStartingPoint(WaterDistrict district, Vector2 target, TsunamiEventConfig config)
        {
            var borderEdges = GetBorderEdges(district.WaterPolygons.SeaPolygon, district.WaterPolygons.Width, district.WaterPolygons.Height);
            Vector3 impactPoint = Vector3.zero;

            if (borderEdges.Count() == 0)
            {
                throw new Exception("no border edges for district: " + district.DistrictName);
            }
            foreach (var edge in borderEdges)
            {
                Vector2 point = edge.GetMiddlePoint();
                
                if (IsStartPointValid(point, target, district.WaterPolygons.Water, config.minLandLengthToBeImpactPointSqr, config.maxWaterWidthToIgnoreAfterImpactPointSqr, out impactPoint))
                {
                    return new TsunamiSetup(point.ToVector3WithoutY(), impactPoint, target, borderEdges, district, config.tsunamiIncidentId);
                }
            }

            throw new Exception("no valid starting point for district: " + district.DistrictName);
        }

        /// <summary>
        /// Crossings of the point-to-target segment with the water polygon's edges are sorted
        /// nearest point first. A single crossing is the impact. With several, the first crossing
        /// is accepted when the first gap, read as land, exceeds the land threshold. Failing that,
        /// gaps alternate land, water, land, and their squared lengths are summed. The result is
        /// accepted when land exceeds water and water is under maxWaterWidthToIgnoreSqr. With no
        /// crossing it returns false and impactPoint stays at zero.
        /// </summary>
        public static bool IsStartPointValid(Vector2 point, Vector2 target, Polygon water, float minLandLengthToBeImpactPointSqr, float maxWaterWidthToIgnoreSqr, out Vector3 impactPoint)
        {
            Segment segment = Segment.SegmentWithPoints(point, target);
            List<Vector2> intersections = new List<Vector2>();
            impactPoint = Vector3.zero;

            water.EnumerateEdgesRecursive(e => 
            {
                Vector2 intersection = Vector2.zero;
                if (e.IntersectionWithSegment(segment, ref intersection))
                {
                    intersections.Add(intersection);
                }
            });

            intersections = intersections.OrderBy(v => Vector2.SqrMagnitude(point - v)).ToList();
            if (intersections.Count == 1)
            {
                impactPoint = intersections[0].ToVector3WithoutY();
                return true;
            }
            else if (intersections.Count > 1)
            {
                if (Vector2.SqrMagnitude(intersections[0] - intersections[1]) > minLandLengthToBeImpactPointSqr)
                {
                    impactPoint = intersections[0].ToVector3WithoutY();
                    return true;
                }
                float landLength = 0f;
                float waterLength = 0f;
                bool land = true;
                // Crossings at 10, 12, 13 and 20 units give squared gaps 4 (land), 1 (water), 49
                // (land): land 53, water 1, accepted when maxWaterWidthToIgnoreSqr exceeds 1.
                for (int i = 1; i < intersections.Count; i++)
                {
                    if (land)
                    {
                        landLength += Vector2.SqrMagnitude(intersections[i - 1] - intersections[i]);
                    }
                    else
                    {
                        waterLength += Vector2.SqrMagnitude(intersections[i - 1] - intersections[i]);
                    }
                    land = !land;
                }

                if (landLength > waterLength && waterLength < maxWaterWidthToIgnoreSqr)
                {
                    impactPoint = intersections[0].ToVector3WithoutY();
                    return true;
                }
            }
            return false;
        }



        private static Vector2 RandomizeStartingPoint(Edge edge)
        {
            return Vector2.Lerp(edge.vertexA.point, edge.vertexB.point, UnityEngine.Random.Range(0.3f, 0.7f));
        }

        /// <summary>
        /// Keeps sea edges whose two vertices both lie outside the inner rectangle, i.e. edges
        /// along the map border. An edge touching the last chain's last edge extends that chain;
        /// otherwise it starts a new one. Chains are ordered by summed squared length, longest
        /// first.
        /// </summary>
        private static IOrderedEnumerable<TsunamiEdge> GetBorderEdges(Polygon sea, float width, float height)
        {
            List<TsunamiEdge> result = new List<TsunamiEdge>();
            // With seaOffset 2, offset is -1.99, so for width 100 a vertex is outside when x <
            // -1.99 or x > 101.99.
            var offset = -Config.instance.devConfig.game.waterConfig.waterGeometry.seaOffset + 0.01f;
            height -= offset;
            width -= offset;
            sea.EnumerateEdgesRecursive(e =>
            {
                if (IsVertexOutsideBorder(e.vertexA, offset, width, height) &&
                    IsVertexOutsideBorder(e.vertexB, offset, width, height))
                {
                    if (result.Count > 0 && result.Last().IsConnected(e))
                    {
                        result.Last().AddEdge(e);
                    }
                    else
                    {
                        result.Add(new TsunamiEdge(e));
                    }

                }
            });
            return result.OrderByDescending(e => e.Length);
        }

        /// <summary>
        /// The map's y axis runs negative, so the inner rectangle spans x from offset to width and
        /// y from -height to -offset.
        /// </summary>
        public static bool IsVertexOutsideBorder(Vertex vertex, float offset, float width, float height)
        {
            return vertex.x < offset || vertex.x > width || vertex.y > -offset || vertex.y < -height;
        }
    }

    /// <summary>
    /// A connected run of polygon edges forming one stretch of border coastline; Length sums each
    /// edge's squared length.
    /// </summary>
    public class TsunamiEdge
    {
        public float Length { get; private set; }
        public List<Edge> Edges { get { return edges; } }

        private List<Edge> edges;

        public TsunamiEdge(Edge edge)
        {
            Length = 0f;
            edges = new List<Edge>();
            AddEdge(edge);
        }

        /// <summary>
        /// Only the last edge is checked, so an edge touching an earlier part of the chain starts a
        /// new chain.
        /// </summary>
        public bool IsConnected(Edge edge)
        {
            var currentLastEdge = edges.Last();
            return currentLastEdge.previousEdge == edge || currentLastEdge.nextEdge == edge;
        }

        public void AddEdge(Edge edge)
        {
            edges.Add(edge);
            Length += Vector2.SqrMagnitude(edge.vertexA.point - edge.vertexB.point);
        }


        /// <summary>
        /// Walks half of Length, subtracting squared edge lengths, then interpolates from the entry
        /// vertex of the edge where the remainder fits. Squared edge lengths of 4 and 16 give half
        /// 10, remainder 6 and t = 6/16 = 0.375 along the second edge.
        /// </summary>
        public Vector2 GetMiddlePoint()
        {
            if (edges.Count > 1)
            {
                float remainingLength = Length / 2f;
                for (int i = 0; i < edges.Count; i++)
                {
                    float distance = Vector2.SqrMagnitude(edges[i].vertexA.point - edges[i].vertexB.point);
                    if (distance < remainingLength)
                    {
                        remainingLength -= distance;
                    }
                    else
                    {
                        Vertex startingVertex = GetStartingVertex(i);
                        Vertex otherVertex = GetOtherVertex(edges[i], startingVertex);
                        return Vector2.Lerp(startingVertex.point, otherVertex.point, remainingLength / distance);
                    }
                }
            }
            // Plain midpoint for single-edge chains; also reached if the loop ends without
            // returning.
            return Vector2.Lerp(edges[0].vertexA.point, edges[0].vertexB.point, 0.5f);
        }

        /// <summary>
        /// Returns where the walk enters edge i. For the first edge, that is the end not shared
        /// with edge 1, so it needs two edges. For later edges, it is the end shared with edge i -
        /// 1.
        /// </summary>
        public Vertex GetStartingVertex(int i)
        {
            if (i == 0)
            {
                if (edges[1].vertexA == edges[i].vertexA ||
                    edges[1].vertexB == edges[i].vertexA)
                {
                    return edges[i].vertexB;
                }
                else
                {
                    return edges[i].vertexA;
                }
            }
            if (edges[i - 1].vertexA == edges[i].vertexA ||
                edges[i - 1].vertexB == edges[i].vertexA)
            {
                return edges[i].vertexA;
            }
            else
            {
                return edges[i].vertexB;
            }
        }

        public Vertex GetOtherVertex(Edge edge, Vertex vertex)
        {
            return vertex != edge.vertexA ? edge.vertexA : edge.vertexB;
        }
    }
}
