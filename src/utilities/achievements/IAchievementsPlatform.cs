/*
 * Platform hook for achievements: register IDs, initialize, unlock an achievement or increment it
 * by a value, and read one or all of them back.
 */
using System;
using System.Collections.Generic;


namespace com.drarezo.utilities.achievements {
	public interface IAchievementsPlatform {
		void AddAchievements(List<AchievementID> allAchievementIds);

		void Init();

		void Unlock(AchievementID id);
		void IncrementBy(AchievementID id, Int32 value);

		Achievement GetAchievement(AchievementID id);

		List<Achievement> GetAllAchievements();
	}
}
