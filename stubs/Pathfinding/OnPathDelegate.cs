// Stand-in for A* Pathfinding's OnPathDelegate: the callback a finished path is handed to.
namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);
}
