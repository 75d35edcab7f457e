// Stand-in for UnityEngine's AsyncOperation: an operation finishing over frames; coroutines can wait on it.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> completedHandlers;
		internal bool done;
		internal float progressValue;

		public bool isDone => done;
		public float progress => done ? 1f : progressValue;
		/// <summary>
		/// Stored only; when it is false, Unity stops a scene load at progress 0.9.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add { if (done) value(this); else completedHandlers += value; }
			remove { completedHandlers -= value; }
		}

		internal void Finish()
		{
			if (done) return;
			done = true;
			var handlers = completedHandlers;
			completedHandlers = null;
			try { handlers?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
