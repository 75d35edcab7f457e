// Stand-in for UnityEngine's MeshRenderer: draws nothing; bounds come from the MeshFilter's mesh.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
