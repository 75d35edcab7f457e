// Stand-in for UnityEngine's CollisionDetectionMode.
namespace UnityEngine
{
	public enum CollisionDetectionMode
	{
		Discrete,
		Continuous,
		ContinuousDynamic,
		ContinuousSpeculative
	}
}
