// Stand-in for UnityEngine.Events' UnityEventBase: the runtime listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are not part of the serialized state: a copy of the object starts without them.
		[NonSerialized]
		List<Delegate> m_Calls;

		List<Delegate> listeners => m_Calls ??= new List<Delegate>();

		// The calls that the scene or prefab file sets (an object and its method, also a private one, as Unity finds
		// them): serialized, so a copy keeps them, pointed at the copied object; RemoveAllListeners leaves them.
		[SerializeField]
		List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		internal void AddPersistentCall(Object target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		// Persistent calls run before the runtime listeners, as in Unity.
		protected void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				for (Type t = call.target != null ? call.target.GetType() : null; t != null; t = t.BaseType)
					if (t.GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is MethodInfo m)
					{
						try { m.Invoke(call.target, args); }
						catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
						break;
					}
		}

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
