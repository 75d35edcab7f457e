// Stand-in for the post-processing stack (v1) PostProcessingProfile: the effect models the code reads.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingProfile : ScriptableObject
	{
		public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
		public VignetteModel vignette = new VignetteModel();
	}
}
