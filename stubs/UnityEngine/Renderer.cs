// Stand-in for UnityEngine's Renderer: material slots, property block, sorting and shadow settings, world bounds.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
		Material shared;
		bool ownMaterial;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Here a renderer counts as visible whenever it is enabled and its object is active in the
		/// hierarchy; Unity's isVisible is true only while some camera renders it.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Material sharedMaterial { get => shared; set { shared = value; ownMaterial = false; } }
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		// Reading `material` gives this renderer its own copy of the shared material, as in Unity.
		public Material material
		{
			get
			{
				if (!ownMaterial || shared == null)
				{
					shared = shared == null ? new Material(Shader.Find("Standard")) : new Material(shared) { name = shared.name + " (Instance)" };
					ownMaterial = true;
				}
				return shared;
			}
			set { shared = value; ownMaterial = true; }
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) block.Clear();
			else properties.CopyTo(block);
		}

		// The local bounds (mesh or sprite) turned into a world axis-aligned box.
		public Bounds bounds => WorldBounds(transform, LocalBounds);

		internal virtual Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
			}
		}

		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Vector3 min = local.min, max = local.max;
			var world = new Bounds(t.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
			return world;
		}
	}
}
