// Stand-in for UnityEngine's LineTextureMode.
namespace UnityEngine
{
	public enum LineTextureMode
	{
		Stretch,
		Tile,
		DistributePerSegment,
		RepeatPerSegment
	}
}
