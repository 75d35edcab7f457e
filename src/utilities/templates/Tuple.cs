/*
 * Pairs two values by handing both to System.Tuple's constructor and adds no members of its own.
 */
namespace com.drarezo.utilities.templates
{
	public class Tuple<T1, T2> : System.Tuple<T1, T2>
	{
		public Tuple(T1 item1, T2 item2) : base(item1, item2)
		{
		}
	}
}
