/*
 * Common base for achievement backends. It keeps a dictionary of Achievement records keyed by
 * AchievementID.id, filled by AddAchievements or ReplaceAllAchievements, and leaves reporting to
 * subclasses. LoadAllAchievements asks the subclass's IsUnlocked for each record and unlocks the
 * ones that match.
 */
using System.Collections.Generic;
using System.Linq;

namespace com.drarezo.utilities.achievements.platforms
{
    public abstract class BaseAchievementsPlatform : IAchievementsPlatform
    {
        public abstract void Init();
        
        public abstract void Unlock(AchievementID id);
        public abstract void IncrementBy(AchievementID id, int value);
       
        private Dictionary<string, Achievement> allAchievements = new Dictionary<string, Achievement>();

        public void AddAchievements(List<AchievementID> achievementsIDs)
        {
            foreach (var achievementsID in achievementsIDs)
            {
                // Dictionary.Add throws ArgumentException on a duplicate id, so each id can be
                // added only once per instance.
                this.allAchievements.Add(achievementsID.id, new Achievement(achievementsID));
            }
        }

        protected void ReplaceAllAchievements(List<Achievement> achievements)
        {
            this.allAchievements.Clear();
            foreach (var achievement in achievements)
            {
                this.allAchievements.Add(achievement.ID, achievement);
            }
        }

        protected Achievement GetAchievement(string id)
        {
            // The indexer throws KeyNotFoundException for an id that was never added.
            return allAchievements[id];
        }

        public Achievement GetAchievement(AchievementID achivID)
        {
            return this.GetAchievement(achivID.id);
        }

        public List<Achievement> GetAllAchievements()
        {
            // Returns a new list, but the Achievement objects in it are the stored ones, so
            // changes made to them persist.
            return this.allAchievements.Values.ToList();
        }

        protected abstract bool IsUnlocked(string id);

        protected virtual void LoadAllAchievements()
        {
            foreach (var achievement in this.GetAllAchievements())
            {
                if (this.IsUnlocked(achievement.ID))
                {
                    achievement.Unlock();
                }
            }
        }
    }
}
