/*
 * Wraps a delegate as a task. Execute invokes it once and then yields a single frame; Abort runs
 * the optional interrupt delegate only if one was given.
 */
using System;
using System.Collections;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class CallFunctionTask : GenericTask
	{
		private Action func;
		private Action abort;

		public CallFunctionTask(Action func)
		{
			this.func = func;
		}

		public CallFunctionTask(Action action, Action interruptAction)
		{
			this.func = action;
			this.abort = interruptAction;
		}

		public override void Abort()
		{
			if (abort != null)
			{
				abort();
			}
		}

		public override IEnumerator Execute()
		{
			func();

			yield return null;
		}
	}
}
