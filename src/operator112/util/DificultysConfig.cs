/*
 * Keeps one tuning record per difficulty and returns the record for a requested difficulty by
 * linear search. The list is private and has no SerializeField attribute, so Unity does not
 * serialize it and the values in its initializer are the ones the lookup sees.
 */
using com.drarezo.operator112.gamelogic;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class DificultysConfig
    {
        List<DificultyConfig> listDificultyConfig = new List<DificultyConfig>()
        {
            new DificultyConfig(LevelData.Dificulty.EASY,0.5f,0.5f,false,false,false),
            new DificultyConfig(LevelData.Dificulty.NORMAL,1,1,false,false,false),
            new DificultyConfig(LevelData.Dificulty.HARD,2f,1.4f,false,false,false),
            new DificultyConfig(LevelData.Dificulty.EXPERT,4f,1.6f,true,true,true),
        };

        /// <summary>
        /// Returns the stored instance itself, so changes a caller makes to it persist for later
        /// lookups. If two entries share a difficulty, the first one in the list wins.
        /// </summary>
        public DificultyConfig GetDificulty(LevelData.Dificulty dificulty)
        {
            for (int i = 0; i < listDificultyConfig.Count; i++)
            {
                if (listDificultyConfig[i].dificulty == dificulty)
                {
                    return listDificultyConfig[i];
                }
            }

            // On a miss, every call builds a new object tagged EASY, with its own values rather
            // than those of the EASY entry in the list.
            Debug.LogWarning("something wrong geting DificultyConfig");
            return new DificultyConfig(LevelData.Dificulty.EASY, 1f, 0.8f, false, false, true);
        }
    }

    [Serializable]
    public class DificultyConfig
    {
        public LevelData.Dificulty dificulty;
        public float multiplayerRemovingReputationPoint;
        public float divineTimeToNextIncident;
        public bool noActivePause;
        public bool onlnyAutoSave;
        public bool limitsIncidentsLikeUnitsCount;

        public DificultyConfig(
            LevelData.Dificulty _dificulty,
            float _multiplayerRemovingReputationPoint,
            float _divineTimeToNextIncident,
            bool _noActivePause,
            bool _onlnyAutoSave,
            bool _limitsIncidentsLikeUnitsCount)
        {
            dificulty = _dificulty;
            multiplayerRemovingReputationPoint = _multiplayerRemovingReputationPoint;
            divineTimeToNextIncident = _divineTimeToNextIncident;
            noActivePause = _noActivePause;
            onlnyAutoSave = _onlnyAutoSave;
            limitsIncidentsLikeUnitsCount = _limitsIncidentsLikeUnitsCount;
        }
    }
}
