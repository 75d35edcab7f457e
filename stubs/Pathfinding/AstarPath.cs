// Stand-in for A* Pathfinding's AstarPath: the scene's pathfinder (graphs, scans, nearest-node queries), with the project's local static debug members.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public float maxNearestNodeDistance = 100f;

	AstarData dataValue;

	public AstarData data => dataValue ??= new AstarData { owner = this };

	public NavGraph[] graphs => data.graphs;

	public float maxNearestNodeDistanceSqr => maxNearestNodeDistance * maxNearestNodeDistance;

	void Awake()
	{
		active = this;
		data.owner = this;
	}

	void OnDestroy()
	{
		if ((object)active == this) active = null;
	}

	public IEnumerable<Progress> ScanAsync(NavGraph graphToScan)
	{
		foreach (var p in graphToScan.ScanInternal())
			yield return p.MapTo(0f, 0.95f, "Scanning graph " + (graphToScan.graphIndex + 1) + " - ");
		yield return new Progress(1f, "Done");
	}

	public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.None);

	// Asks every graph the constraint allows, keeps the closest answer, and if its node does not suit
	// the constraint asks that graph again with the full search; nothing beyond maxNearestNodeDistance
	// when the constraint limits the distance.
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		constraint ??= NNConstraint.None;
		float minDist = float.PositiveInfinity;
		int minGraph = -1;
		var nearest = new NNInfoInternal();
		var all = graphs;
		for (int i = 0; i < all.Length; i++)
		{
			if (all[i] == null || !constraint.SuitableGraph(i, all[i])) continue;
			var info = all[i].GetNearest(position, constraint, null);
			if (info.node == null) continue;
			float dist = (info.clampedPosition - position).magnitude;
			if (dist < minDist) { minDist = dist; minGraph = i; nearest = info; }
		}
		if (minGraph == -1) return new NNInfo();
		if (nearest.constrainedNode != null)
		{
			nearest.node = nearest.constrainedNode;
			nearest.clampedPosition = nearest.constClampedPosition;
		}
		if (!constraint.Suitable(nearest.node))
		{
			var info = all[minGraph].GetNearestForce(position, constraint);
			if (info.constrainedNode != null) { info.node = info.constrainedNode; info.clampedPosition = info.constClampedPosition; }
			if (info.node != null) nearest = info;
		}
		if (!constraint.Suitable(nearest.node) || constraint.constrainDistance && (nearest.clampedPosition - position).sqrMagnitude > maxNearestNodeDistanceSqr)
			return new NNInfo();
		return new NNInfo(nearest);
	}

	// ---- local additions: static cleanup, and reuse of a finished path whose ends lie within
	// epsilonOnePointWas of the new one's (off while it is 0), with its debug counters.

	public static int countAlredySearchOptymalization;
	public static float distanceAlredySearchOptymalization;
	public static float epsilonOnePointWas;
	public static float debugHowNearonePointWas3 = 1f;
	public static int debugHowNearonePointWas4Precent = 10;

	static List<Path> listAllPath = new List<Path>();

	internal static void Completed(Path p)
	{
		if (!p.error) listAllPath.Add(p);
	}

	internal static bool TryReuse(Path p)
	{
		if (epsilonOnePointWas <= 0f) return false;
		float eps = epsilonOnePointWas * epsilonOnePointWas;
		foreach (var old in listAllPath)
		{
			if ((old.startPoint - p.startPoint).sqrMagnitude > eps || (old.endPoint - p.endPoint).sqrMagnitude > eps) continue;
			if (old.graphMask.value != p.graphMask.value || old.enabledTags != p.enabledTags || !old.tagPenalties.SequenceEqual(p.tagPenalties)) continue;
			if (!old.path.All(p.CanTraverse)) continue;
			p.path.AddRange(old.path);
			p.vectorPath.AddRange(old.vectorPath);
			countAlredySearchOptymalization++;
			distanceAlredySearchOptymalization += Vector3.Distance(p.startPoint, p.endPoint);
			return true;
		}
		return false;
	}

	public static void ClearListAllPath()
	{
		listAllPath.Clear();
	}

	// Breaks the links of every point node made so far (a node whose own cleanup fails is counted and
	// skipped), and forgets pending and finished paths.
	public static void CleanStatic()
	{
		int failed = 0;
		foreach (var node in PointNode.all)
		{
			try { node.CleanStaticLocal(); }
			catch (System.Exception) { failed++; }
		}
		Debug.Log("AstarPath.CleanStatic: " + PointNode.all.Count + " point nodes cleaned, " + failed + " failed");
		PointNode.all = new List<PointNode>();
		PathProcessor.Clear();
		ClearListAllPath();
	}

	public static void BaseDebugLog()
	{
		Debug.Log("AstarPath: finished paths=" + listAllPath.Count + " reused=" + countAlredySearchOptymalization
			+ " reusedDistance=" + distanceAlredySearchOptymalization + " epsilonOnePointWas=" + epsilonOnePointWas);
	}

	// How many finished paths start and end within debugHowNearonePointWas3 of an earlier one's; an
	// error when their share passes debugHowNearonePointWas4Precent.
	public static void CalculateOnePointWas3()
	{
		float near = debugHowNearonePointWas3 * debugHowNearonePointWas3;
		int count = 0;
		for (int i = 1; i < listAllPath.Count; i++)
			for (int j = 0; j < i; j++)
				if ((listAllPath[i].startPoint - listAllPath[j].startPoint).sqrMagnitude <= near && (listAllPath[i].endPoint - listAllPath[j].endPoint).sqrMagnitude <= near)
				{
					count++;
					break;
				}
		int percent = listAllPath.Count == 0 ? 0 : count * 100 / listAllPath.Count;
		string message = "AstarPath: " + count + " of " + listAllPath.Count + " paths (" + percent + "%) were within " + debugHowNearonePointWas3 + " of an earlier one";
		if (percent > debugHowNearonePointWas4Precent) Debug.LogError(message); else Debug.Log(message);
	}
}
