using System.Collections.Generic;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic
{
	public static class ListShuffle
	{
		/// <summary>
		/// Shuffles in place with the game's random generator, so a seeded run repeats the order.
		/// </summary>
		public static void Shuffle<T>(IList<T> list)
		{
			list.Shuffle();
		}
	}
}
