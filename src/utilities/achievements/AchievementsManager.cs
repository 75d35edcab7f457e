/*
 * Creates and owns the process-wide achievements backend. The singleton survives scene loads. In
 * Start it picks a backend from the config, wraps it in GaTrackingWrapper, registers the
 * achievement catalogue and only then calls Init. Other code reaches the backend through Platform,
 * which stays null until Start has run.
 */
using com.drarezo.utilities.achievements.platforms;

using com.drarezo.operator112.util;

using UnityEngine;

namespace com.drarezo.utilities.achievements
{
    public class AchievementsManager : MonoBehaviourSingleton<AchievementsManager>
    {
        private IAchievementsPlatform platform;

        public IAchievementsPlatform Platform
        {
            get { return platform; }
        }

        /// <summary>
        /// DontDestroyOnLoad runs before base.Awake, which keeps this object alive across scene
        /// loads.
        /// </summary>
        protected override void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
            base.Awake();
        }

        private void Start()
        {
            platform = new GaTrackingWrapper(this.NewPlatform());
            // This list repeats the entries of AchievementsConfig's array by hand, so an
            // achievement left out here is not registered. Registering one id twice would fail
            // wherever ids are stored with Dictionary.Add, as BaseAchievementsPlatform does.
            platform.AddAchievements(new System.Collections.Generic.List<AchievementID>()
            {
                AchievementsConfig.achievement_achiv_field,
                AchievementsConfig.achievement_achiv_heart,
                AchievementsConfig.achievement_achiv_valor,
                AchievementsConfig.achievement_achiv_meritorius,
                AchievementsConfig.achievement_achiv_community,
                AchievementsConfig.achievement_achiv_lifesaving,
                AchievementsConfig.achievement_achiv_driving,
                AchievementsConfig.achievement_achiv_tactical,
                AchievementsConfig.achievement_achiv_advanced,
                AchievementsConfig.achievement_achiv_sacrefice,
                AchievementsConfig.achievement_achiv_honor,
                AchievementsConfig.achievement_achiv_smile,
                AchievementsConfig.achievement_achiv_meds,
                AchievementsConfig.achievement_achiv_fires,
                AchievementsConfig.achievement_achiv_intern,
                AchievementsConfig.achievement_achiv_fast,
                AchievementsConfig.achievement_achiv_heroism,
                AchievementsConfig.achievement_achiv_memorial,
                AchievementsConfig.achievement_achiv_bravery,
                AchievementsConfig.achievement_achiv_lead,
                AchievementsConfig.achievement_achiv_emmerit,
                AchievementsConfig.achievement_achiv_envmerit,
                AchievementsConfig.achievement_achiv_virtuti,
                AchievementsConfig.achievement_achiv_local,
                AchievementsConfig.achievement_achiv_form,
                AchievementsConfig.achievement_achiv_sc_blizzard,
                AchievementsConfig.achievement_achiv_sc_earthquake,                
                AchievementsConfig.achievement_achiv_sc_frankenstorm,                
                AchievementsConfig.achievement_achiv_sc_heat,                
                AchievementsConfig.achievement_achiv_sc_planecrash,                
                AchievementsConfig.achievement_achiv_sc_shootout,                
                AchievementsConfig.achievement_achiv_sc_summit,                
                AchievementsConfig.achievement_achiv_sc_areafire_basic,                
                AchievementsConfig.achievement_achiv_fac_sc_areafire,                
                AchievementsConfig.achievement_achiv_fac_sc_concert,                
                AchievementsConfig.achievement_achiv_fac_sc_riot,                
                AchievementsConfig.achievement_achiv_fac_sc_tornado,                
                AchievementsConfig.achievement_achiv_wat_sc_concordia,                
                AchievementsConfig.achievement_achiv_wat_sc_rain,                
                AchievementsConfig.achievement_achiv_wat_sc_tsunami,
                AchievementsConfig.achievement_achiv_wat_sc_water_landing,
                AchievementsConfig.achievement_achiv_pand_sc_pandemic,
                AchievementsConfig.achievement_achiv_last_sc_last_duty,
                AchievementsConfig.achievement_achiv_last_kills,
                AchievementsConfig.achievement_achiv_last_zone,
            });

            // Init comes after AddAchievements, so the catalogue is registered before the backend
            // starts.
            platform.Init();
        }

        /// <summary>
        /// achievementsDryRun in the debugging config selects the logging-only backend; otherwise
        /// the Steam backend is created.
        /// </summary>
        IAchievementsPlatform NewPlatform()
        {
            if (Config.instance.devConfig.debuggingConfig.achievementsDryRun)
            {
                return new AchievementsDryRun();
            }

            return new SteamAchievements();
        }
    }

    public class AchievementsHelper
    {
    }
}
