// Stand-in for UnityEngine's WaitForEndOfFrame: resumes after LateUpdate, before the deferred destroys.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
