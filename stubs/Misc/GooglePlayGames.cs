// Stand-in for the parts of Google Play Games that the game's copied files name: the status codes and a null check.
using System;

namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus
	{
		Success = 1,
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class Misc
	{
		public static T CheckNotNull<T>(T value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			return value;
		}
	}
}
