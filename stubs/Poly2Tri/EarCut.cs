// Ear clipping with hole bridging (the earcut method, z-order hashed for big rings), shared by the Poly2Tri and eppz stand-ins.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
	internal static class EarCut
	{
		sealed class Node
		{
			public int i, z;
			public double x, y;
			public Node prev, next, prevZ, nextZ;
			public bool steiner;
			public Node(int i, double x, double y) { this.i = i; this.x = x; this.y = y; }
		}

		// xy holds x,y pairs; the outer ring runs up to holeStarts[0], each hole from its start to the next.
		// Returns vertex indices, three per triangle, each counter-clockwise.
		public static List<int> Triangulate(double[] xy, IList<int> holeStarts)
		{
			var tris = new List<int>();
			bool hasHoles = holeStarts != null && holeStarts.Count > 0;
			int outerLen = hasHoles ? holeStarts[0] * 2 : xy.Length;
			Node outer = LinkedList(xy, 0, outerLen, true);
			if (outer == null || outer.next == outer.prev) return tris;
			if (hasHoles) outer = EliminateHoles(xy, holeStarts, outer);
			double minX = 0, minY = 0, invSize = 0;
			if (xy.Length > 160)
			{
				double maxX = minX = xy[0], maxY = minY = xy[1];
				for (int k = 2; k < outerLen; k += 2)
				{
					minX = Math.Min(minX, xy[k]); minY = Math.Min(minY, xy[k + 1]);
					maxX = Math.Max(maxX, xy[k]); maxY = Math.Max(maxY, xy[k + 1]);
				}
				invSize = Math.Max(maxX - minX, maxY - minY);
				invSize = invSize != 0 ? 32767 / invSize : 0;
			}
			// Triangles come from ear clipping, which gives a valid triangulation of the ring and
			// its holes but, unlike Poly2Tri's sweep, not a constrained Delaunay one, so long thin
			// triangles can appear where the library would give well-shaped ones.
			EarcutLinked(outer, tris, minX, minY, invSize, 0);
			for (int k = 0; k + 2 < tris.Count; k += 3)
			{
				int a = tris[k], b = tris[k + 1], c = tris[k + 2];
				if ((xy[2 * b] - xy[2 * a]) * (xy[2 * c + 1] - xy[2 * a + 1]) - (xy[2 * b + 1] - xy[2 * a + 1]) * (xy[2 * c] - xy[2 * a]) < 0)
				{ tris[k + 1] = c; tris[k + 2] = b; }
			}
			return tris;
		}

		static Node LinkedList(double[] d, int start, int end, bool clockwise)
		{
			double sum = 0;
			for (int a = start, b = end - 2; a < end; b = a, a += 2) sum += (d[b] - d[a]) * (d[a + 1] + d[b + 1]);
			Node last = null;
			if (clockwise == (sum > 0)) for (int a = start; a < end; a += 2) last = Insert(a / 2, d[a], d[a + 1], last);
			else for (int a = end - 2; a >= start; a -= 2) last = Insert(a / 2, d[a], d[a + 1], last);
			if (last != null && Equal(last, last.next)) { Remove(last); last = last.next; }
			return last;
		}

		static Node Filter(Node start, Node end = null)
		{
			if (start == null) return null;
			end ??= start;
			Node p = start;
			bool again;
			do
			{
				again = false;
				if (!p.steiner && (Equal(p, p.next) || Area(p.prev, p, p.next) == 0))
				{
					Remove(p);
					p = end = p.prev;
					if (p == p.next) break;
					again = true;
				}
				else p = p.next;
			} while (again || p != end);
			return end;
		}

		static void EarcutLinked(Node ear, List<int> tris, double minX, double minY, double invSize, int pass)
		{
			if (ear == null) return;
			if (pass == 0 && invSize != 0) IndexCurve(ear, minX, minY, invSize);
			Node stop = ear;
			while (ear.prev != ear.next)
			{
				Node prev = ear.prev, next = ear.next;
				if (invSize != 0 ? IsEarHashed(ear, minX, minY, invSize) : IsEar(ear))
				{
					tris.Add(prev.i); tris.Add(ear.i); tris.Add(next.i);
					Remove(ear);
					ear = next.next;
					stop = next.next;
					continue;
				}
				ear = next;
				if (ear == stop)
				{
					if (pass == 0) EarcutLinked(Filter(ear), tris, minX, minY, invSize, 1);
					else if (pass == 1) EarcutLinked(CureLocalIntersections(Filter(ear), tris), tris, minX, minY, invSize, 2);
					else SplitEarcut(ear, tris, minX, minY, invSize);
					break;
				}
			}
		}

		static bool Blocks(Node p, Node a, Node b, Node c, double x0, double y0, double x1, double y1) =>
			p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1 && p != a && p != c &&
			InTriangle(a.x, a.y, b.x, b.y, c.x, c.y, p.x, p.y) && Area(p.prev, p, p.next) >= 0;

		static bool IsEar(Node ear)
		{
			Node a = ear.prev, b = ear, c = ear.next;
			if (Area(a, b, c) >= 0) return false;
			double x0 = Math.Min(a.x, Math.Min(b.x, c.x)), y0 = Math.Min(a.y, Math.Min(b.y, c.y));
			double x1 = Math.Max(a.x, Math.Max(b.x, c.x)), y1 = Math.Max(a.y, Math.Max(b.y, c.y));
			for (Node p = c.next; p != a; p = p.next)
				if (Blocks(p, a, b, c, x0, y0, x1, y1)) return false;
			return true;
		}

		static bool IsEarHashed(Node ear, double minX, double minY, double invSize)
		{
			Node a = ear.prev, b = ear, c = ear.next;
			if (Area(a, b, c) >= 0) return false;
			double x0 = Math.Min(a.x, Math.Min(b.x, c.x)), y0 = Math.Min(a.y, Math.Min(b.y, c.y));
			double x1 = Math.Max(a.x, Math.Max(b.x, c.x)), y1 = Math.Max(a.y, Math.Max(b.y, c.y));
			int minZ = ZOrder(x0, y0, minX, minY, invSize), maxZ = ZOrder(x1, y1, minX, minY, invSize);
			Node p = ear.prevZ, n = ear.nextZ;
			while (p != null && p.z >= minZ && n != null && n.z <= maxZ)
			{
				if (Blocks(p, a, b, c, x0, y0, x1, y1)) return false;
				p = p.prevZ;
				if (Blocks(n, a, b, c, x0, y0, x1, y1)) return false;
				n = n.nextZ;
			}
			for (; p != null && p.z >= minZ; p = p.prevZ) if (Blocks(p, a, b, c, x0, y0, x1, y1)) return false;
			for (; n != null && n.z <= maxZ; n = n.nextZ) if (Blocks(n, a, b, c, x0, y0, x1, y1)) return false;
			return true;
		}

		static Node CureLocalIntersections(Node start, List<int> tris)
		{
			Node p = start;
			do
			{
				Node a = p.prev, b = p.next.next;
				if (!Equal(a, b) && Intersects(a, p, p.next, b) && LocallyInside(a, b) && LocallyInside(b, a))
				{
					tris.Add(a.i); tris.Add(p.i); tris.Add(b.i);
					Remove(p);
					Remove(p.next);
					p = start = b;
				}
				p = p.next;
			} while (p != start);
			return Filter(p);
		}

		static void SplitEarcut(Node start, List<int> tris, double minX, double minY, double invSize)
		{
			Node a = start;
			do
			{
				for (Node b = a.next.next; b != a.prev; b = b.next)
				{
					if (a.i != b.i && IsValidDiagonal(a, b))
					{
						Node c = Split(a, b);
						a = Filter(a, a.next);
						c = Filter(c, c.next);
						EarcutLinked(a, tris, minX, minY, invSize, 0);
						EarcutLinked(c, tris, minX, minY, invSize, 0);
						return;
					}
				}
				a = a.next;
			} while (a != start);
		}

		static Node EliminateHoles(double[] d, IList<int> holeStarts, Node outer)
		{
			var queue = new List<Node>();
			for (int k = 0; k < holeStarts.Count; k++)
			{
				int start = holeStarts[k] * 2, end = k < holeStarts.Count - 1 ? holeStarts[k + 1] * 2 : d.Length;
				Node list = LinkedList(d, start, end, false);
				if (list == null) continue;
				if (list == list.next) list.steiner = true;
				queue.Add(Leftmost(list));
			}
			queue.Sort((p, q) => p.x.CompareTo(q.x));
			foreach (Node hole in queue)
			{
				Node bridge = FindHoleBridge(hole, outer);
				if (bridge == null) continue;
				Node bridgeReverse = Split(bridge, hole);
				Filter(bridgeReverse, bridgeReverse.next);
				outer = Filter(bridge, bridge.next);
			}
			return outer;
		}

		static Node FindHoleBridge(Node hole, Node outer)
		{
			Node p = outer, m = null;
			double hx = hole.x, hy = hole.y, qx = double.NegativeInfinity;
			do
			{
				if (hy <= p.y && hy >= p.next.y && p.next.y != p.y)
				{
					double x = p.x + (hy - p.y) * (p.next.x - p.x) / (p.next.y - p.y);
					if (x <= hx && x > qx)
					{
						qx = x;
						m = p.x < p.next.x ? p : p.next;
						if (x == hx) return m;
					}
				}
				p = p.next;
			} while (p != outer);
			if (m == null) return null;
			Node stop = m;
			double mx = m.x, my = m.y, tanMin = double.PositiveInfinity;
			p = m;
			do
			{
				if (hx >= p.x && p.x >= mx && hx != p.x &&
					InTriangle(hy < my ? hx : qx, hy, mx, my, hy < my ? qx : hx, hy, p.x, p.y))
				{
					double tan = Math.Abs(hy - p.y) / (hx - p.x);
					if (LocallyInside(p, hole) && (tan < tanMin || (tan == tanMin && (p.x > m.x || (p.x == m.x && SectorContainsSector(m, p))))))
					{
						m = p;
						tanMin = tan;
					}
				}
				p = p.next;
			} while (p != stop);
			return m;
		}

		static bool SectorContainsSector(Node m, Node p) => Area(m.prev, m, p.prev) < 0 && Area(p.next, m, m.next) < 0;

		static void IndexCurve(Node start, double minX, double minY, double invSize)
		{
			Node p = start;
			do
			{
				if (p.z == 0) p.z = ZOrder(p.x, p.y, minX, minY, invSize);
				p.prevZ = p.prev;
				p.nextZ = p.next;
				p = p.next;
			} while (p != start);
			p.prevZ.nextZ = null;
			p.prevZ = null;
			SortLinked(p);
		}

		// Merge sort of the z-order list.
		static void SortLinked(Node list)
		{
			int inSize = 1, numMerges;
			do
			{
				Node p = list, tail = null;
				list = null;
				numMerges = 0;
				while (p != null)
				{
					numMerges++;
					Node q = p;
					int pSize = 0;
					for (int k = 0; k < inSize; k++) { pSize++; q = q.nextZ; if (q == null) break; }
					int qSize = inSize;
					while (pSize > 0 || (qSize > 0 && q != null))
					{
						Node e;
						if (pSize != 0 && (qSize == 0 || q == null || p.z <= q.z)) { e = p; p = p.nextZ; pSize--; }
						else { e = q; q = q.nextZ; qSize--; }
						if (tail != null) tail.nextZ = e; else list = e;
						e.prevZ = tail;
						tail = e;
					}
					p = q;
				}
				tail.nextZ = null;
				inSize *= 2;
			} while (numMerges > 1);
		}

		static int ZOrder(double px, double py, double minX, double minY, double invSize)
		{
			int x = (int)((px - minX) * invSize), y = (int)((py - minY) * invSize);
			x = (x | (x << 8)) & 0x00FF00FF; x = (x | (x << 4)) & 0x0F0F0F0F; x = (x | (x << 2)) & 0x33333333; x = (x | (x << 1)) & 0x55555555;
			y = (y | (y << 8)) & 0x00FF00FF; y = (y | (y << 4)) & 0x0F0F0F0F; y = (y | (y << 2)) & 0x33333333; y = (y | (y << 1)) & 0x55555555;
			return x | (y << 1);
		}

		static Node Leftmost(Node start)
		{
			Node p = start, left = start;
			do
			{
				if (p.x < left.x || (p.x == left.x && p.y < left.y)) left = p;
				p = p.next;
			} while (p != start);
			return left;
		}

		static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py) =>
			(cx - px) * (ay - py) >= (ax - px) * (cy - py) &&
			(ax - px) * (by - py) >= (bx - px) * (ay - py) &&
			(bx - px) * (cy - py) >= (cx - px) * (by - py);

		static bool IsValidDiagonal(Node a, Node b) =>
			a.next.i != b.i && a.prev.i != b.i && !IntersectsPolygon(a, b) &&
			((LocallyInside(a, b) && LocallyInside(b, a) && MiddleInside(a, b) && (Area(a.prev, a, b.prev) != 0 || Area(a, b.prev, b) != 0)) ||
			 (Equal(a, b) && Area(a.prev, a, a.next) > 0 && Area(b.prev, b, b.next) > 0));

		static double Area(Node p, Node q, Node r) => (q.y - p.y) * (r.x - q.x) - (q.x - p.x) * (r.y - q.y);

		static bool Equal(Node a, Node b) => a.x == b.x && a.y == b.y;

		static bool Intersects(Node p1, Node q1, Node p2, Node q2)
		{
			int o1 = Math.Sign(Area(p1, q1, p2)), o2 = Math.Sign(Area(p1, q1, q2)), o3 = Math.Sign(Area(p2, q2, p1)), o4 = Math.Sign(Area(p2, q2, q1));
			return (o1 != o2 && o3 != o4) ||
				(o1 == 0 && OnSegment(p1, p2, q1)) || (o2 == 0 && OnSegment(p1, q2, q1)) ||
				(o3 == 0 && OnSegment(p2, p1, q2)) || (o4 == 0 && OnSegment(p2, q1, q2));
		}

		static bool OnSegment(Node p, Node q, Node r) =>
			q.x <= Math.Max(p.x, r.x) && q.x >= Math.Min(p.x, r.x) && q.y <= Math.Max(p.y, r.y) && q.y >= Math.Min(p.y, r.y);

		static bool IntersectsPolygon(Node a, Node b)
		{
			Node p = a;
			do
			{
				if (p.i != a.i && p.next.i != a.i && p.i != b.i && p.next.i != b.i && Intersects(p, p.next, a, b)) return true;
				p = p.next;
			} while (p != a);
			return false;
		}

		static bool LocallyInside(Node a, Node b) =>
			Area(a.prev, a, a.next) < 0 ? Area(a, b, a.next) >= 0 && Area(a, a.prev, b) >= 0 : Area(a, b, a.prev) < 0 || Area(a, a.next, b) < 0;

		static bool MiddleInside(Node a, Node b)
		{
			Node p = a;
			bool inside = false;
			double px = (a.x + b.x) / 2, py = (a.y + b.y) / 2;
			do
			{
				if (((p.y > py) != (p.next.y > py)) && p.next.y != p.y && (px < (p.next.x - p.x) * (py - p.y) / (p.next.y - p.y) + p.x))
					inside = !inside;
				p = p.next;
			} while (p != a);
			return inside;
		}

		static Node Split(Node a, Node b)
		{
			Node a2 = new Node(a.i, a.x, a.y), b2 = new Node(b.i, b.x, b.y), an = a.next, bp = b.prev;
			a.next = b; b.prev = a;
			a2.next = an; an.prev = a2;
			b2.next = a2; a2.prev = b2;
			bp.next = b2; b2.prev = bp;
			return b2;
		}

		static Node Insert(int i, double x, double y, Node last)
		{
			var p = new Node(i, x, y);
			if (last == null) { p.prev = p; p.next = p; }
			else { p.next = last.next; p.prev = last; last.next.prev = p; last.next = p; }
			return p;
		}

		static void Remove(Node p)
		{
			p.next.prev = p.prev;
			p.prev.next = p.next;
			if (p.prevZ != null) p.prevZ.nextZ = p.nextZ;
			if (p.nextZ != null) p.nextZ.prevZ = p.prevZ;
		}
	}
}
