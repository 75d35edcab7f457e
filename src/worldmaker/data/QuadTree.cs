using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// Point nodes sorted by their ground position (world x and z) into quarters of bounds, so an
	/// area query looks only at the quarters it overlaps. A quarter splits once it holds more than
	/// maxObjects; nodes outside bounds stay in the root and are still found.
	/// </summary>
	public class QuadTree<T> where T : PointNode
	{
		private const int MAX_DEPTH = 16;

		private readonly int maxObjects;
		private readonly Rect bounds;
		private readonly int depth;
		private readonly List<T> objects = new List<T>();
		private QuadTree<T>[] quarters;

		public QuadTree(int maxObjects, Rect bounds) : this(maxObjects, bounds, 0)
		{
		}

		private QuadTree(int maxObjects, Rect bounds, int depth)
		{
			this.maxObjects = System.Math.Max(1, maxObjects);
			this.bounds = bounds;
			this.depth = depth;
		}

		public void Insert(T item)
		{
			if (quarters != null)
			{
				QuadTree<T> quarter = QuarterFor(item.GetPosition());
				if (quarter != null)
				{
					quarter.Insert(item);
					return;
				}
			}
			objects.Add(item);
			if (quarters == null && objects.Count > maxObjects && depth < MAX_DEPTH)
			{
				Split();
			}
		}

		/// <summary>
		/// Every node whose ground position lies inside area.
		/// </summary>
		public List<T> RetrieveObjectsInArea(Rect area)
		{
			var found = new List<T>();
			Collect(area, found);
			return found;
		}

		private void Collect(Rect area, List<T> found)
		{
			foreach (T item in objects)
			{
				if (area.Contains(item.GetPosition()))
				{
					found.Add(item);
				}
			}
			if (quarters == null)
			{
				return;
			}
			foreach (QuadTree<T> quarter in quarters)
			{
				if (area.xMin <= quarter.bounds.xMax && area.xMax >= quarter.bounds.xMin && area.yMin <= quarter.bounds.yMax && area.yMax >= quarter.bounds.yMin)
				{
					quarter.Collect(area, found);
				}
			}
		}

		private void Split()
		{
			float halfWidth = bounds.width / 2f, halfHeight = bounds.height / 2f;
			quarters = new QuadTree<T>[]
			{
				new QuadTree<T>(maxObjects, new Rect(bounds.x, bounds.y, halfWidth, halfHeight), depth + 1),
				new QuadTree<T>(maxObjects, new Rect(bounds.x + halfWidth, bounds.y, halfWidth, halfHeight), depth + 1),
				new QuadTree<T>(maxObjects, new Rect(bounds.x, bounds.y + halfHeight, halfWidth, halfHeight), depth + 1),
				new QuadTree<T>(maxObjects, new Rect(bounds.x + halfWidth, bounds.y + halfHeight, halfWidth, halfHeight), depth + 1)
			};
			List<T> old = new List<T>(objects);
			objects.Clear();
			foreach (T item in old)
			{
				Insert(item);
			}
		}

		/// <summary>
		/// The quarter containing point; points on the far edges of bounds count as inside. Null
		/// outside bounds.
		/// </summary>
		private QuadTree<T> QuarterFor(Vector2 point)
		{
			if (point.x < bounds.xMin || point.x > bounds.xMax || point.y < bounds.yMin || point.y > bounds.yMax)
			{
				return null;
			}
			int column = point.x < bounds.x + bounds.width / 2f ? 0 : 1;
			int row = point.y < bounds.y + bounds.height / 2f ? 0 : 1;
			return quarters[row * 2 + column];
		}
	}
}
