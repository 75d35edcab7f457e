// Stand-in for UnityEngine's YieldInstruction: base of what a coroutine can wait on.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
