// Stand-in for UnityEngine's Material: a shader and a store of its properties (colors, floats, textures, texture scales).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		static readonly int ColorId = Shader.PropertyToID("_Color");
		static readonly int MainTexId = Shader.PropertyToID("_MainTex");
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();

		public Shader shader { get; set; }
		/// <summary>
		/// This is 2000 for every shader until it is set, whereas Unity reports the shader's own
		/// queue until it is overridden.
		/// </summary>
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (var pair in source.values)
				values[pair.Key] = pair.Value;
			foreach (var pair in source.scales)
				scales[pair.Key] = pair.Value;
		}

		public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
		public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

		// The shader's own properties are not known here; _Color and _MainTex count as present.
		public bool HasProperty(int nameID) => nameID == ColorId || nameID == MainTexId || values.ContainsKey(nameID);

		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => values[nameID] = value;
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;
		public void SetTextureScale(int nameID, Vector2 value) => scales[nameID] = value;
		public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
	}
}
