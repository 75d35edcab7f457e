// Stand-in for UnityEngine's Rigidbody: no simulation; its presence makes colliders report triggers and collisions.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
	}
}
