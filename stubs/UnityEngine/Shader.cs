// Stand-in for UnityEngine's Shader: a named shader, stable property ids, and the global property store.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		/// <summary>
		/// Any name yields a shader, made on first request, while Unity's Shader.Find returns null
		/// when no such shader exists.
		/// </summary>
		public static Shader Find(string name)
		{
			lock (shaders)
			{
				if (!shaders.TryGetValue(name, out Shader shader))
					shaders[name] = shader = new Shader { name = name };
				return shader;
			}
		}

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
					ids[name] = id = ids.Count + 1;
				return id;
			}
		}

		public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
		public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
	}
}
