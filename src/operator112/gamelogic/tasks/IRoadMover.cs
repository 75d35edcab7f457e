using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.tasks
{
	/// <summary>
	/// Something that drives along the road network; RoadMoveTask keeps its node and road in step
	/// with the path and moves it at its effective speed.
	/// </summary>
	public interface IRoadMover
	{
		NavNode currentNode { get; set; }
		NavConnection currentRoad { get; set; }
		float EffectiveSpeed { get; }
	}
}
