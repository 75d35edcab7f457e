// Stand-in for UnityEngine's TransparencySortMode.
namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic,
		CustomAxis
	}
}
