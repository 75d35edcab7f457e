// Stand-in for the post-processing stack (v1) PostProcessingBehaviour: holds the camera's profile, applies nothing.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
