/*
 * Google Play backend that reports an unlock through Unity's Social API as 100 percent progress.
 */
using UnityEngine;

namespace com.drarezo.utilities.achievements.platforms
{
    public class AndroidAchievements : BaseAchievementsPlatform
    {
        public override void Init()
        {
            GooglePlayGamesInit();
        }

        public override void Unlock(AchievementID achivID)
        {
            // The callback marks the local Achievement unlocked whether success is true or false,
            // then logs the result. GetAchievement throws if this id was never added.
            Social.ReportProgress(achivID.id, 100, (bool success) =>
            {
                GetAchievement(achivID).Unlock();
                Debug.Log("Google Play Games Service " + success + ": On Achievement Unlock - id = " +
                          achivID.name);
            });
        }

        public override void IncrementBy(AchievementID achivID, int value)
        {
        }

        protected override bool IsUnlocked(string id)
        {
            return false;
        }

        void GooglePlayGamesInit()
        {
        }
    }
}
