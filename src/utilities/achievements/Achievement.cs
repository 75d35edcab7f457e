/*
 * Serializable record of one achievement's state: its AchievementID plus an unlock flag, a counter
 * and a percent progress. ID, Name and MaxValue are read straight from the AchievementID.
 */
using System;

using UnityEngine;

namespace com.drarezo.utilities.achievements
{
    [Serializable]
    public class Achievement
    {
        [SerializeField] public AchievementID achievementID;

        [SerializeField]
        public bool isUnlocked;

        [SerializeField]
        public int currentValue;
        
        [SerializeField]
        public double progress;
        private const double MAX_PROGRESS = 100.0;

        /// <summary>
        /// Parameterless constructor for serialization; the serializer then fills achievementID.
        /// </summary>
        public Achievement()
        {
            
        }

        public Achievement(AchievementID id)
        {
            this.achievementID = id;
            this.isUnlocked = false;
        }

        public string ID
        {
            get { return achievementID.id; }
        }

        public string Name
        {
            get { return achievementID.name; }
        }

        public int MaxValue
        {
            get { return achievementID.maxValue; }
        }

        /// <summary>
        /// Only adds to currentValue; progress and isUnlocked stay unchanged, and a negative value
        /// lowers the count.
        /// </summary>
        public void IncrementBy(int value)
        {
            this.currentValue += value;
        }


        /// <summary>
        /// Unlocking also sets progress to the full 100.
        /// </summary>
        public void Unlock()
        {
            this.isUnlocked = true;
            this.progress = MAX_PROGRESS;
        }
    }
}
