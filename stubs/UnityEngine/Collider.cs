// Stand-in for UnityEngine's Collider: a shape in world space (from the transform's position, rotation and lossyScale) that rays hit.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		// Every collider made (by AddComponent or Instantiate), so that queries need not walk the scenes.
		internal static readonly HashSet<Collider> all = new HashSet<Collider>(ReferenceEqualityComparer.Instance);

		public Collider() => all.Add(this);

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		// World axis-aligned bounds of the shape.
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		internal bool Active => enabled && !destroyed && gameObject.activeInHierarchy;

		// The nearest entry of the ray (dir normalized) into the shape; a ray starting inside hits nothing, as in Unity.
		internal virtual bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out Vector2 uv)
		{
			distance = 0f;
			normal = Vector3.zero;
			uv = Vector2.zero;
			return false;
		}

		internal Vector3 ToWorld(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, local);

		internal Vector3 ToLocal(Vector3 world, bool isDirection)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (isDirection ? world : world - transform.position);
			Vector3 s = transform.lossyScale;
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}

		// A local-space normal turned into a world-space unit normal.
		internal Vector3 NormalToWorld(Vector3 local)
		{
			Vector3 s = transform.lossyScale;
			return (transform.rotation * new Vector3(local.x / s.x, local.y / s.y, local.z / s.z)).normalized;
		}

		internal Bounds WorldBoundsOf(Bounds local)
		{
			Vector3 min = local.min, max = local.max;
			var world = new Bounds(ToWorld(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				world.Encapsulate(ToWorld(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
			return world;
		}

		internal Mesh FilterMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}
	}
}
