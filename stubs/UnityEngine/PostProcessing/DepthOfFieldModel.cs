// Stand-in for the post-processing stack (v1) DepthOfFieldModel: keeps its settings (the stack's model base class is left out).
namespace UnityEngine.PostProcessing
{
	public class DepthOfFieldModel
	{
		public struct Settings
		{
			public float focusDistance;
			public float aperture;
		}

		public Settings settings { get; set; } = new Settings { focusDistance = 10f, aperture = 5.6f };
	}
}
