// Stand-in for UnityEngine.SceneManagement's Scene: a handle to a loaded (or registered) scene.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	internal sealed class SceneData
	{
		internal readonly string name;
		internal readonly int buildIndex;
		internal bool loaded;
		internal readonly System.Collections.Generic.List<Transform> roots = new System.Collections.Generic.List<Transform>();
		internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	/// <summary>
	/// This has no buildIndex, path or GetRootGameObjects, unlike Unity's Scene.
	/// </summary>
	public struct Scene : IEquatable<Scene>
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }

		public string name => data?.name;
		public bool isLoaded => data != null && data.loaded;
		public int handle => data == null ? 0 : data.GetHashCode();
		public bool IsValid() => data != null;

		public bool Equals(Scene other) => data == other.data;
		public override bool Equals(object other) => other is Scene s && Equals(s);
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.data == b.data;
		public static bool operator !=(Scene a, Scene b) => a.data != b.data;
	}
}
