// Stand-in for UnityEngine's Coroutine: a running coroutine; the host's scheduler steps it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int resumeFrame;
		internal double resumeTime;
		internal bool done;
	}
}
