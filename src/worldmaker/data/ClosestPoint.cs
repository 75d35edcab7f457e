using Pathfinding;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// Finds which of the positions is nearest to point by road: a path is searched to each of them
	/// and the shortest one kept. SearchClosest only starts the searches; BestPath stays null until
	/// all of them have finished, so callers poll it.
	/// </summary>
	public class ClosestPoint
	{
		private readonly Vector3 point;
		private readonly Vector3[] positions;
		private Seeker seeker;
		private int pending;
		private Path shortest;
		private float shortestLength;

		/// <summary>
		/// The shortest path found, ending at the road point of the nearest position. When no
		/// search succeeded it is a path with an empty vectorPath.
		/// </summary>
		public Path BestPath { get; private set; }

		public ClosestPoint(Vector3 point, Vector3[] positions)
		{
			this.point = point;
			this.positions = positions;
		}

		public void SearchClosest()
		{
			if (positions == null || positions.Length == 0 || AstarPath.active == null)
			{
				BestPath = new Path();
				return;
			}
			seeker = new GameObject("ClosestPointSearch").AddComponent<Seeker>();
			pending = positions.Length;
			foreach (Vector3 position in positions)
			{
				seeker.StartPath(point, position, OnPathComplete);
			}
		}

		private void OnPathComplete(Path path)
		{
			if (!path.error && path.vectorPath.Count > 0)
			{
				float length = 0f;
				for (int i = 1; i < path.vectorPath.Count; i++)
				{
					length += Vector3.Distance(path.vectorPath[i - 1], path.vectorPath[i]);
				}
				if (shortest == null || length < shortestLength)
				{
					shortest = path;
					shortestLength = length;
				}
			}
			pending--;
			if (pending == 0)
			{
				BestPath = shortest ?? path;
				Object.Destroy(seeker.gameObject);
			}
		}
	}
}
