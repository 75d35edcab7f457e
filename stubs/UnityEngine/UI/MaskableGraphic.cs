// Stand-in for UnityEngine.UI's MaskableGraphic: a Graphic that masks can clip.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
