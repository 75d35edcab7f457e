/*
 * Implements IAchievementsPlatform by forwarding each call unchanged to the platform passed to the
 * constructor and returning its result.
 */
using System.Collections.Generic;

namespace com.drarezo.utilities.achievements.platforms
{
	public class GaTrackingWrapper : IAchievementsPlatform
	{
		/// <summary>
		/// Every member delegates here; a null impl is not rejected when the wrapper is
		/// constructed.
		/// </summary>
		private IAchievementsPlatform impl;

		public GaTrackingWrapper(IAchievementsPlatform impl)
		{
			this.impl = impl;
		}

		public void AddAchievements(List<AchievementID> allAchievementIds)
		{
			impl.AddAchievements(allAchievementIds);
		}

		public Achievement GetAchievement(AchievementID id)
		{
			return impl.GetAchievement(id);
		}

		public List<Achievement> GetAllAchievements()
		{
			return impl.GetAllAchievements();
		}

		public void IncrementBy(AchievementID id, int value)
		{
			impl.IncrementBy(id, value);
		}

		public void Init()
		{
			impl.Init();
		}

		public void Unlock(AchievementID id)
		{
			impl.Unlock(id);
		}
	}
}
