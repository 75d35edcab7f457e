// Stand-in for UnityEngine's MaterialPropertyBlock: per-renderer property values, kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

		/// <summary>
		/// Clear is internal in this stub, though Unity's MaterialPropertyBlock.Clear is public.
		/// </summary>
		internal void Clear() => values.Clear();

		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => values[nameID] = value;

		internal void CopyTo(MaterialPropertyBlock other)
		{
			other.values.Clear();
			foreach (var pair in values)
				other.values[pair.Key] = pair.Value;
		}
	}
}
