// Stand-in for UnityEngine.Events' UnityEvent: a list of argumentless listeners.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }

		public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

		public void Invoke()
		{
			InvokePersistent(null);
			foreach (Delegate d in PrepareInvoke())
				((UnityAction)d)();
		}
	}
}
