// Stand-in for the post-processing stack (v1) VignetteModel: keeps its settings.
namespace UnityEngine.PostProcessing
{
	public class VignetteModel
	{
		public struct Settings
		{
			public float intensity;
		}

		public Settings settings { get; set; } = new Settings { intensity = 0.45f };
	}
}
