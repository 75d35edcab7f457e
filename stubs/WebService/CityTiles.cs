// Stand-in for the game servers' map tiles: the city data of a zoom-14 tile (a street grid, buildings, POIs, a rail crossing, the fire grid) and its picture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace WebService
{
    /// <summary>
    /// The world is one street grid in Web-Mercator metres, 16 blocks to a zoom-14 tile, its crossings a little
    /// shifted by a hash of their place: a tile's roads meet its neighbours' at the same node ids. Each block
    /// holds a building, a park or a public building (police, hospital, fire station, school).
    /// </summary>
    public static class CityTiles
    {
        public const int Zoom = 14;
        const int Blocks = 16, FireCells = 8;
        const double Shift = 20037508.3428;
        static readonly double Res = 2 * Shift / (1 << Zoom), D = Res / Blocks;
        static readonly string[] Names = { "Oak", "Maple", "Cedar", "Pine", "Birch", "Willow", "Chestnut", "Walnut", "Linden", "Poplar",
            "Hazel", "Alder", "Rowan", "Elm", "Ash", "Beech", "Spruce", "Juniper", "Laurel", "Magnolia", "Acacia", "Cherry", "Olive", "Plane" };
        static readonly (string Type, string Name)[] Services = { ("police", "Police Station"), ("hospital", "Hospital"), ("fire_station", "Fire Station"), ("school", "School") };

        public static (long tx, long ty) TileOf(double lat, double lon)
        {
            double r = lat * Math.PI / 180;
            return ((long)Math.Floor((lon + 180) / 360 * (1 << Zoom)), (long)Math.Floor((1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2 * (1 << Zoom)));
        }

        /// <summary>West, south, east, north edges in metres.</summary>
        public static (double x0, double y0, double x1, double y1) TileBounds(long tx, long ty) =>
            (tx * Res - Shift, Shift - (ty + 1) * Res, (tx + 1) * Res - Shift, Shift - ty * Res);

        public static double LatOf(double y) => (2 * Math.Atan(Math.Exp(y / Shift * Math.PI)) - Math.PI / 2) * 180 / Math.PI;

        public static double LonOf(double x) => x / Shift * 180;

        static double Unit(long i, long j, int salt)
        {
            ulong h = (ulong)(i * 73856093 ^ j * 19349663 ^ salt * 83492791) + 0x9E3779B97F4A7C15UL;
            h = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9UL;
            h = (h ^ (h >> 27)) * 0x94D049BB133111EBUL;
            return ((h ^ (h >> 31)) >> 11) / (double)(1UL << 53);
        }

        static long NodeId(long i, long j) => i * ((long)Blocks << Zoom) + j + 1;

        // Every fourth line is a straight avenue; the crossings of the others move up to a tenth of a block.
        static (double x, double y) Node(long i, long j) =>
            (i * D - Shift + (i % 4 == 0 ? 0 : (Unit(i, j, 1) - 0.5) * 0.2 * D), Shift - j * D + (j % 4 == 0 ? 0 : (Unit(i, j, 2) - 0.5) * 0.2 * D));

        // The service (0..3) whose block this is, -1 for none: one of each in every quarter of a tile, and a second
        // hospital in the fire station's quarter, a row south of it.
        static int Service(long i, long j)
        {
            long tx = Math.DivRem(i, Blocks, out long k), ty = Math.DivRem(j, Blocks, out long l);
            int s = (int)(l / 8 * 2 + k / 8);
            if (s == 2 && k % 8 == 2 + (int)(Unit(tx, ty, 14) * 5) && l % 8 == 3 + (int)(Unit(tx, ty, 20 + s) * 5))
                return 1;
            return k % 8 == 2 + (int)(Unit(tx, ty, 10 + s) * 5) && l % 8 == 2 + (int)(Unit(tx, ty, 20 + s) * 5) ? s : -1;
        }

        static bool IsPark(long i, long j) => Service(i, j) < 0 && Unit(i, j, 3) < 0.1;

        static double Height(long i, long j) =>
            Unit(i, j, 7) < 0.01 + 0.08 * Unit(i / Blocks, j / Blocks, 8) ? 30 + 50 * Unit(i, j, 6) : 8 + 20 * Unit(i, j, 6);

        // A building's footprint in its block, anticlockwise.
        static (double[] x, double[] y) Footprint(long i, long j, double inset = -1)
        {
            double cx = (i + 0.5) * D - Shift, cy = Shift - (j + 0.5) * D;
            double hx = inset >= 0 ? D / 2 - inset : (0.22 + 0.08 * Unit(i, j, 4)) * D, hy = inset >= 0 ? D / 2 - inset : (0.22 + 0.08 * Unit(i, j, 5)) * D;
            return (new[] { cx - hx, cx + hx, cx + hx, cx - hx }.Select(Round).ToArray(), new[] { cy - hy, cy - hy, cy + hy, cy + hy }.Select(Round).ToArray());
        }

        static double Round(double v) => Math.Round(v, 2);

        /// <summary>The roads that start at a crossing: east along its row and south along its column.</summary>
        static IEnumerable<(long id, long i2, long j2, int roadClass, string name)> RoadsFrom(long i, long j)
        {
            yield return (NodeId(i, j) * 4, i + 1, j, j % 4 == 0 ? 10 : 30, Names[(int)(j % Names.Length)] + (j % 4 == 0 ? " Avenue" : " Street"));
            yield return (NodeId(i, j) * 4 + 1, i, j + 1, i % 4 == 0 ? 10 : 30, Names[(int)((i + 7) % Names.Length)] + (i % 4 == 0 ? " Boulevard" : " Road"));
        }

        /// <summary>The CityData of tile (tx, ty), with the ids of the districts that lie on it.</summary>
        public static object Data(long tx, long ty)
        {
            var (_, y0, _, y1) = TileBounds(tx, ty);
            double metres = Math.Cos(LatOf((y0 + y1) / 2) * Math.PI / 180);
            var highways = new List<object>();
            var buildings = new List<object>();
            var poi = new List<object>();
            var fuel = new double[FireCells][];
            for (int r = 0; r < FireCells; r++)
                fuel[r] = new double[FireCells];
            int[] tri = { 0, 1, 2, 0, 2, 3 };
            for (long j = ty * Blocks; j < (ty + 1) * Blocks; j++)
                for (long i = tx * Blocks; i < (tx + 1) * Blocks; i++)
                {
                    var a = Node(i, j);
                    foreach (var road in RoadsFrom(i, j))
                    {
                        var b = Node(road.i2, road.j2);
                        double length = Round(Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)) * metres);
                        bool avenue = road.roadClass == 10;
                        highways.Add(new
                        {
                            id = road.id, x = new[] { Round(a.x), Round(b.x) }, y = new[] { Round(a.y), Round(b.y) }, lengthM = length,
                            source = NodeId(i, j), target = NodeId(road.i2, road.j2), cost = length, reverseCost = length,
                            roadClass = road.roadClass, lanesForward = avenue ? 2 : 1, lanesReverse = avenue ? 2 : 1, name = road.name,
                        });
                    }
                    int service = Service(i, j);
                    double share;
                    if (IsPark(i, j))
                    {
                        var (x, y) = Footprint(i, j, 0.1 * D);
                        poi.Add(new { id = NodeId(i, j) * 4 + 3, x, y, tri, type = "park", name = "Park", isBuilding = false });
                        share = 0.1;
                    }
                    else
                    {
                        var (x, y) = Footprint(i, j);
                        if (service >= 0)
                            poi.Add(new { id = NodeId(i, j) * 4 + 3, x, y, tri, type = Services[service].Type, name = Services[service].Name, isBuilding = true });
                        else
                            buildings.Add(new { id = NodeId(i, j) * 4 + 2, x, y, tri, height = Math.Round(Height(i, j), 1) });
                        share = (x[1] - x[0]) * (y[2] - y[0]) / (D * D);
                    }
                    // Fuel is the share of the cell that burns (buildings, less for parks), out of 100.
                    fuel[(j - ty * Blocks) * FireCells / Blocks][(i - tx * Blocks) * FireCells / Blocks] += share * 100 / 4;
                }
            // A railway crosses each tile's streets once: the crossing is a small square in the middle of one street.
            var (ra, rb) = (Node(tx * Blocks + 5, ty * Blocks + 10), Node(tx * Blocks + 6, ty * Blocks + 10));
            var (rx, ry, rh) = ((ra.x + rb.x) / 2, (ra.y + rb.y) / 2, 0.05 * D);
            poi.Add(new { id = -NodeId(tx * Blocks + 5, ty * Blocks + 10), x = new[] { rx - rh, rx + rh, rx + rh, rx - rh }.Select(Round).ToArray(),
                y = new[] { ry - rh, ry - rh, ry + rh, ry + rh }.Select(Round).ToArray(), tri, type = "rail_crossing", name = "Rail crossing", isBuilding = false });
            fuel = fuel.Select(row => row.Select(f => Math.Round(f, 1)).ToArray()).ToArray();
            return new
            {
                highways,
                buildings,
                poi,
                minigridData = new
                {
                    resolution = FireCells,
                    fireFuel = fuel,
                    fireInitEnergy = fuel.Select(row => row.Select(f => f > 0 ? 50.0 : 0).ToArray()).ToArray(),
                    hasWater = fuel.Select(row => new int[row.Length]).ToArray(),
                },
                intersectingAreas = Gazetteer.Cities.SelectMany(c =>
                {
                    var centre = TileOf(c.Lat, c.Lon);
                    return c.Districts.Select((d, n) => (d, n)).Where(p => centre.tx + p.d.Dx == tx && centre.ty + p.d.Dy == ty).Select(p => c.DistrictId(p.n));
                }).ToArray(),
            };
        }

        /// <summary>What a district's entry tells of its part of the tile: the length of the roads whose middle
        /// lies in the rectangle (metres along the map), and the shares of parks and tall buildings in per cent.</summary>
        public static (double RoadsLengthM, double PercPark, double PercTall) Summary(long tx, long ty, (double x0, double y0, double x1, double y1) area)
        {
            double length = 0;
            int blocks = 0, parks = 0, tall = 0;
            bool Inside(double x, double y) => x > area.x0 && x < area.x1 && y > area.y0 && y < area.y1;
            for (long j = ty * Blocks; j < (ty + 1) * Blocks; j++)
                for (long i = tx * Blocks; i < (tx + 1) * Blocks; i++)
                {
                    var a = Node(i, j);
                    foreach (var road in RoadsFrom(i, j))
                    {
                        var b = Node(road.i2, road.j2);
                        if (Inside((a.x + b.x) / 2, (a.y + b.y) / 2))
                            length += Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
                    }
                    blocks++;
                    if (IsPark(i, j))
                        parks++;
                    else if (Service(i, j) < 0 && Height(i, j) >= 30)
                        tall++;
                }
            return (length, Math.Round(100.0 * parks / blocks, 1), Math.Round(100.0 * tall / blocks, 1));
        }

        static byte[] picture;

        /// <summary>The tile's picture: plain land, 256 pixels square.</summary>
        public static byte[] Picture()
        {
            if (picture == null)
            {
                var pixels = new byte[256 * 256 * 3];
                for (int p = 0; p < pixels.Length; p += 3)
                {
                    pixels[p] = 232;
                    pixels[p + 1] = 228;
                    pixels[p + 2] = 216;
                }
                var stream = new MemoryStream();
                new ImageWriter().WritePng(pixels, 256, 256, ColorComponents.RedGreenBlue, stream);
                picture = stream.ToArray();
            }
            return picture;
        }
    }
}
