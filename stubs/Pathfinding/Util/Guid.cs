// Stand-in for A* Pathfinding's Util.Guid: a random 128-bit id written as hex.
namespace Pathfinding.Util
{
	public struct Guid
	{
		readonly System.Guid value;

		Guid(System.Guid value) { this.value = value; }

		public static Guid NewGuid() => new Guid(System.Guid.NewGuid());

		public override string ToString() => value.ToString("N");
	}
}
