/*
 * Connects the achievement platform to Steam user stats. Init loads the registered achievements
 * and asks Steam for the current stats. Unlock checks whether Steam already has the achievement
 * and, if not, sets it, stores the stats and marks the local copy unlocked. IncrementBy reads the
 * stat named after the achievement with a "_count" suffix, adds the value and stores the sum.
 * Exceptions in either are logged, not thrown.
 */
using System;

using Steamworks;
using UnityEngine;

namespace com.drarezo.utilities.achievements.platforms
{
	public class SteamAchievements : BaseAchievementsPlatform
	{
		protected Callback<UserStatsReceived_t> m_UserStatsReceived;
		CGameID gameID;

		public override void Init()
		{
			LoadAllAchievements();

			SteamUserStats.RequestCurrentStats();
		}

		public override void Unlock(AchievementID achivID)
		{
			try
			{
				bool state;
				SteamUserStats.GetAchievement(achivID.id, out state);

				//achivement not added
				if (!state)
				{
					Debug.Log("achivement added! " + achivID.name);
					SteamUserStats.SetAchievement(achivID.id);
					SteamUserStats.StoreStats();

					GetAchievement(achivID).Unlock();
				}
			}
			catch (Exception e)// some issues with steam exception
			{
				Debug.LogError("Error adding achievement: "+achivID.name+" "+e.Message);
				Debug.LogException(e);
			}

		}

		public override void IncrementBy(AchievementID achivID, int value)
		{
			try
			{
				// E.g. an achievement with id "first_call" reads and writes the stat
				// "first_call_count".
				string stat_ID = achivID.id + "_count";

				// to get a stat you need .GetStat not a SteamUserStats.SetStat!!!
				int stat = GetStat(stat_ID);

				// No upper bound is applied: a stored 3 plus a value of 2 writes 5.
				stat = stat + value;

				SteamUserStats.SetStat(stat_ID, stat);
				SteamUserStats.StoreStats();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		private int GetStat(string stat_ID)
		{
			int stat = 0;
			SteamUserStats.GetStat(stat_ID, out stat);

			return stat;
		}

		protected override bool IsUnlocked(string id)
		{
			bool state = false;
			// Without an initialized Steam connection every achievement reports as locked.
			if (SteamManager.Initialized)
			{
				SteamUserStats.GetAchievement(id, out state);
			}

			return state;
		}
	}
}
