/*
 * Maps a level efficiency percentage to career points through a per-difficulty table of inclusive
 * ranges. The public method reads the current level data and picks the one of four Limits lists
 * that matches its difficulty. It then hands that list to a private scan, which returns the value
 * of the matching range, or 0 when nothing matches. Each list is its own instance, so editing one
 * difficulty's table leaves the others untouched.
 */
using com.drarezo.operator112.gamelogic;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class CareerPointsConfig
    {
        public int obligationNewDistrictLimit = 10;
        public float factorAreaDistictCarrier = 1;
        public float factorDensityDistrictCarrier = 3;
        public float valueWholeCityCarrier = 300;
        public int distictNeighberCostMinFake = 10;
        public int distictNeighberCostMaxFake = 70;
        public int startingDistrictsMinRoads = 500;
        public int addDistrictCareerPointsThreshold = 80;

        /// <summary>
        /// The defaults split 0 to 100 into four bands that share their edge values (50, 70 and
        /// 90). The reverse scan below settles each shared edge in favour of the higher band.
        /// </summary>
        public List<Limits> listLimitsEficientToCarrerPointEasy = new List<Limits>()
        {
            new Limits(0,50,0),
            new Limits(50,70,1),
            new Limits(70,90,2),
            new Limits(90,100,3)
        };
        public List<Limits> listLimitsEficientToCarrerPointNormal = new List<Limits>()
        {
            new Limits(0,50,0),
            new Limits(50,70,1),
            new Limits(70,90,2),
            new Limits(90,100,3)
        };
        public List<Limits> listLimitsEficientToCarrerPointHard = new List<Limits>()
        {
            new Limits(0,50,0),
            new Limits(50,70,1),
            new Limits(70,90,2),
            new Limits(90,100,3)
        };
        public List<Limits> listLimitsEficientToCarrerPointExpert = new List<Limits>()
        {
            new Limits(0,50,0),
            new Limits(50,70,1),
            new Limits(70,90,2),
            new Limits(90,100,3)
        };

        /// <summary>
        /// Returns 0 and logs an error when no level data is available. A difficulty that matches
        /// none of the four branches also returns 0, but with no log.
        /// </summary>
        public int GetCareerPointsFromEfficincy(int efficincyInPrecent)
        {
            var levelData = LevelDataHelper.GetLevelData();

            if (levelData != null)
            {
                if (levelData.dificulty == LevelData.Dificulty.EASY)
                {
                    return GetCareerPointsFromEfficincy(listLimitsEficientToCarrerPointEasy, efficincyInPrecent);
                }
                else if (levelData.dificulty == LevelData.Dificulty.NORMAL)
                {
                    return GetCareerPointsFromEfficincy(listLimitsEficientToCarrerPointNormal, efficincyInPrecent);
                }
                else if (levelData.dificulty == LevelData.Dificulty.HARD)
                {
                    return GetCareerPointsFromEfficincy(listLimitsEficientToCarrerPointHard, efficincyInPrecent);
                }
                else if (levelData.dificulty == LevelData.Dificulty.EXPERT)
                {
                    return GetCareerPointsFromEfficincy(listLimitsEficientToCarrerPointExpert, efficincyInPrecent);
                }
            }
            else
                Debug.LogError("level data is null");

            return 0;
        }

        private int GetCareerPointsFromEfficincy(List<Limits> limits, int efficincyInPrecent)
        {
            // Scanning from the last entry down means the later range wins where two inclusive
            // ranges overlap. With the defaults, 70 matches both 50-70 and 70-90 and yields 2, 100
            // yields 3 and 49 yields 0. Anything below 0 or above 100 falls through to 0, as does
            // an empty list.
            for (int i = limits.Count - 1; i >= 0; i--)
            {
                if (efficincyInPrecent >= limits[i].start
                    && efficincyInPrecent <= limits[i].end)
                {
                    return limits[i].value;
                }
            }

            return 0;
        }
    }
}
