// Stand-in for UnityEngine's TrailRenderer: draws no trail.
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
	}
}
