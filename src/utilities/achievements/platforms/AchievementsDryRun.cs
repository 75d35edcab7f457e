/*
 * Backend that reports nothing to any platform and only logs increments and unlocks. IsUnlocked
 * always returns false, so loading marks nothing as already unlocked.
 */
using UnityEngine;

namespace com.drarezo.utilities.achievements.platforms
{
    public class AchievementsDryRun : BaseAchievementsPlatform
    {
        public override void IncrementBy(AchievementID id, int value)
        {
            Debug.LogFormat("-- Achivemement {0} increased by {1}", id.id, value);
        }

        public override void Init()
        {
        }

        public override void Unlock(AchievementID id)
        {
            Debug.LogFormat("-- Achivemement {0} unlocked", id.id);
        }

        protected override bool IsUnlocked(string id)
        {
            return false;
        }
    }
}
