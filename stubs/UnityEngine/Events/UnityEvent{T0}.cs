// Stand-in for UnityEngine.Events' UnityEvent<T0>: a list of one-argument listeners.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

		public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in PrepareInvoke())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
