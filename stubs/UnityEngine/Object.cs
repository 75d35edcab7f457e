// Stand-in for UnityEngine's Object: fake null, name, Instantiate, deferred Destroy, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// A destroyed object and a null reference compare equal and both convert to false, and name on
	/// a component reads and writes its game object's name.
	/// </summary>
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public string name
		{
			get => this is Component c && c.go is GameObject go ? go.name : objectName;
			set { if (this is Component c && c.go is GameObject go) go.name = value; else objectName = value; }
		}

		static bool IsNull(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object x, Object y) => IsNull(x) || IsNull(y) ? IsNull(x) && IsNull(y) : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !IsNull(exists);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		/// <summary>
		/// IDs come from RuntimeHelpers.GetHashCode, which .NET does not promise to keep unique,
		/// unlike Unity's instance IDs.
		/// </summary>
		public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, true);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Host.Clone(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			var clone = (T)Host.Clone(original, parent, false, true);
			var t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			Host.EndClone(t);
			return clone;
		}

		public static void Destroy(Object obj) => Host.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Host.Destroy(obj, t);
		public static void DontDestroyOnLoad(Object target) => Host.DontDestroyOnLoad(target);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => Host.FindActive(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Host.FindActive(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Host.FindActive(type).ToArray();
	}
}
