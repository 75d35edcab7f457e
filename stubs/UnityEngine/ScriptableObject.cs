// Stand-in for UnityEngine's ScriptableObject: a data object outside scenes; CreateInstance calls its Awake and OnEnable.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal static readonly ConditionalWeakTable<ScriptableObject, object> Live = new ConditionalWeakTable<ScriptableObject, object>();

		public ScriptableObject() { Live.AddOrUpdate(this, null); }

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Host.Call(so, "Awake");
			Host.Call(so, "OnEnable");
			return so;
		}
	}
}
