// Stand-in for UnityEngine.Events' UnityEventBase: the runtime listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are not part of the serialized state: a copy of the object starts without them.
		[NonSerialized]
		List<Delegate> m_Calls;

		List<Delegate> listeners => m_Calls ??= new List<Delegate>();

		protected void AddDelegate(Delegate listener)
		{
			if (listener != null)
				listeners.Add(listener);
		}

		// Removes every registration of the listener, as Unity does.
		protected void RemoveDelegate(Delegate listener)
		{
			listeners.RemoveAll(d => d.Equals(listener));
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// A copy: listeners added or removed while the event runs take effect from the next Invoke.
		protected Delegate[] PrepareInvoke()
		{
			return listeners.ToArray();
		}
	}
}
