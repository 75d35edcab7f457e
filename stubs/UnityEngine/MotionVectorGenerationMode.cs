// Stand-in for UnityEngine's MotionVectorGenerationMode.
namespace UnityEngine
{
	public enum MotionVectorGenerationMode
	{
		Camera,
		Object,
		ForceNoMotion
	}
}
