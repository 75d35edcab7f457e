/*
 * Checks two world-builder geometry paths on hand-made shapes whose areas are easy to work out.
 * The first test passes a roof outline and one hole to Roofs.FlatByDtSweep, then checks each
 * emitted triangle's height, facing, footprint and position. The second builds a water Polygon
 * from several pieces and unions it with a simplifying callback. It then runs WaterArea's hole
 * test and small-polygon removal on the merged result. Neither test touches the shared host state,
 * so the class sits outside the "Host" collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using com.drarezo.utilities.math;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data;
using EPPZ.Geometry.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GeometryTests
    {
        // A flat roof with a courtyard: 10x10 outline, 2x2 hole. The sweep triangulation must cover
        // exactly 96 square units, stay out of the hole, keep the roof height and face upwards.
        [Fact]
        public void FlatRoofWithCourtyardIsTriangulatedAroundTheHole()
        {
            var outer = new List<Vector3> { new Vector3(0, 3, 0), new Vector3(10, 3, 0), new Vector3(10, 3, 10), new Vector3(0, 3, 10) };
            var hole = new List<Vector3> { new Vector3(4, 3, 4), new Vector3(4, 3, 6), new Vector3(6, 3, 6), new Vector3(6, 3, 4) };
            var indices = new List<int>();
            var vertices = new List<Vector3>();

            // Only the length of holes is set, which matches the one hole list passed beside it;
            // its entries stay null.
            Assert.True(Roofs.FlatByDtSweep(new OsmPolygon { holes = new OsmShape[1] }, outer, new List<List<Vector3>> { hole }, indices, vertices));

            // The 24 indices make 8 triangles. The check below requires each triangle's first
            // index to be at least 8, so no triangle starts at one of the first eight vertices.
            Assert.Equal(16, vertices.Count);
            Assert.Equal(24, indices.Count);
            float area = 0f;
            for (int i = 0; i < indices.Count; i += 3)
            {
                Vector3 a = vertices[indices[i]], b = vertices[indices[i + 1]], c = vertices[indices[i + 2]];
                Assert.True(indices[i] >= 8 && a.y == 3f && b.y == 3f && c.y == 3f);
                // With points in the xz plane, the cross product's y is twice the triangle's
                // footprint area, and it is positive when the face points up. Halving it and
                // summing must give 10*10 minus 2*2 = 96.
                Vector3 normal = Vector3.Cross(b - a, c - a);
                Assert.True(normal.y > 0f, "triangle faces down");
                area += normal.y / 2f;
                Vector3 centre = (a + b + c) / 3f;
                // A triangle laid over the courtyard would have its centroid strictly inside 4..6
                // on both axes. Triangles that only touch the hole's edges pass.
                Assert.False(centre.x > 4f && centre.x < 6f && centre.z > 4f && centre.z < 6f, "triangle in the courtyard");
            }
            Assert.Equal(96f, area, 3);
        }

        // Water read from two overlapping tiles, with an island and a tiny pond cut out: the union
        // merges the tiles, the island stays a hole, and RemoveSmallPolygons drops the pond.
        [Fact]
        public void WaterFromOverlappingTilesIsMergedMeasuredAndCleaned()
        {
            // Two 10x10 tiles overlap on the strip x 8..10, so their union is the 20x10 rectangle
            // with area 200.
            var water = Polygon.PolygonWithPoints(new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10));
            water.AddPolygon(Polygon.PolygonWithPoints(new Vector2(8, 0), new Vector2(20, 0), new Vector2(20, 10), new Vector2(8, 10)));
            var island = Polygon.PolygonWithPoints(new Vector2(4, 4), new Vector2(4, 6), new Vector2(6, 6), new Vector2(6, 4));
            water.AddPolygon(island);
            // The pond is 0.05 by 0.05, which gives an area of 0.0025.
            water.AddPolygon(Polygon.PolygonWithPoints(new Vector2(15, 5), new Vector2(15, 5.05f), new Vector2(15.05f, 5.05f), new Vector2(15.05f, 5)));

            // The callback gets a point sequence and returns it simplified at tolerance 0.001.
            Polygon merged = water.UnionPolygon(v => Math2d.SimplifyCurvePoints(v.ToList(), 0.001f).ToArray());

            Assert.Equal(2, merged.Polygons.Count);
            // 200 - 4 (island) - 0.0025 (pond) = 195.9975, compared to 2 decimal places.
            Assert.Equal(200f - 4f - 0.0025f, merged.absArea, 2);
            // (9, 5) lies in the strip both tiles covered, and (21, 5) lies past the union's edge
            // at x = 20.
            Assert.True(merged.ContainsPoint(new Vector2(9, 5)));
            Assert.False(merged.ContainsPoint(new Vector2(5, 5)));
            Assert.False(merged.ContainsPoint(new Vector2(21, 5)));

            // The WaterArea is created without running any constructor; only its two methods are
            // then called on the given polygons.
            var waterArea = (WaterArea)RuntimeHelpers.GetUninitializedObject(typeof(WaterArea));
            Assert.False(waterArea.IsInnerPolygon(merged, island));
            // A polygon rebuilt from merged's own outer points counts as inner, while the island
            // does not.
            Assert.True(waterArea.IsInnerPolygon(merged, Polygon.PolygonWithPoints(merged.points)));

            // The 0.01 threshold lies between the pond's 0.0025 and the island's 4. Only the pond
            // goes, so the area becomes 196 and the pond's spot counts as water again.
            waterArea.RemoveSmallPolygons(merged, 0.01f);
            Assert.Single(merged.Polygons);
            Assert.Equal(196f, merged.absArea, 2);
            Assert.True(merged.ContainsPoint(new Vector2(15.02f, 5.02f)));
        }
    }
}
