// Stand-in for UnityEngine's Collision: the other collider of a contact.
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Transform transform => collider.transform;
	}
}
