/*
 * Spawns zombie and stuck-in-snow incidents on map units during a duty shift. Each CustomUpdate
 * first tries a zombie attack on a moving police ground unit. Only when none is spawned does it
 * count down a fixed interval and then roll a snow incident for a random ground unit. The
 * WeatherTimeChanged event arms the snow path by testing the current forecast slot's temperature
 * and precipitation against config thresholds. Both paths stop once fewer than 10 units of duty
 * time remain.
 */
using System.Linq;
using UnityEngine;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using UnityEngine.AI;
using input = UnityEngine.Input;
using key = UnityEngine.KeyCode;
using com.drarezo.operator112.util;
using com.drarezo.operator112;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.webservices;
using Pathfinding.Util;

namespace com.drarezo.worldmaker.data.weather
{
    public class UnitInSnowManager : Updatable
    {
        private float _intervalTime;
        private bool _unitInSnowActive;
        /// <summary>
        /// Counts down from _intervalTime by game time; a snow attempt fires when it drops below
        /// zero.
        /// </summary>
        private float _currentIntervalTime;
        /// <summary>
        /// Read when the object is constructed, before Start runs.
        /// </summary>
        BurryInZombiesConfig zombiesConfig = Singleton<Config>.instance.devConfig.game.burryInZombiesConfig;

        void Start()
        {
            LevelDataHelper.WeatherTimeChanged += UpdateIsActive;
            this._intervalTime = Singleton<Config>.instance.devConfig.weatherConfig.buryUnitInSnowInterval;
            // Starting at the full interval makes the first snow attempt wait one whole interval.
            this._currentIntervalTime = this._intervalTime;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static event from calling back into a destroyed component.
            LevelDataHelper.WeatherTimeChanged -= UpdateIsActive;
        }

        private void UpdateIsActive(int time)
        {
            // time indexes the forecast arrays. Snow mode needs duty mode, a temperature strictly
            // below its threshold, and precipitation at or above its threshold in that slot.
            if (GameManager.instance.GameMode == GameMode.DUTY
                && GameManager.instance.Weather.temperature[time] < Singleton<Config>.instance.devConfig.weatherConfig.temperatureNeededToBuryUnitInSnow
                && GameManager.instance.Weather.precipitation[time] >= Singleton<Config>.instance.devConfig.weatherConfig.precipitationNeededToBuryUnitInSnow)
            {
                _unitInSnowActive = true;
            }
            else
                _unitInSnowActive = false;
        }

        /// <summary>
        /// Countdown for the zombie check. At zero or less, TryBuryUnitInZombies evaluates this
        /// frame, and it is reset to zero whenever duty is not running.
        /// </summary>
        private float zombieDelay;

        public override void CustomUpdate()
        {
            //Zombies
            if (TryBuryUnitInZombies())
                return;

            //Snow
            if (!this._unitInSnowActive || GameManager.instance.GameMode != GameMode.DUTY || TimeController.DutyTimeLeft < 10)
                return;
            // Subtracts and tests in one step. The countdown resets whether or not a unit ends up
            // buried.
            if ((this._currentIntervalTime = this._currentIntervalTime - TimeController.GameTimeDelta) < 0)
            {
                // Candidates are units in normal state that are not air units.
                TryToBuryUnitInSnow(GameManager.instance.unitList.Where((u) => u.IsInNormalState && !u.IsAirUnit()).RandomElement());
                this._currentIntervalTime = this._intervalTime;
            }
        }

        public override UpdateCategory GetUpdateCategory()
        {
            return UpdateCategory.MAP_UNITS;
        }

        private static void TryToBuryUnitInSnow(Unit unit)
        {
            if (unit == null)
            {
                return;
            }

            bool ignoreMoving = false;
            // Only a moving unit can get stuck. A scene task counts while it is moving; otherwise
            // map move and chase tasks count.
            if (unit.CurrentTask is SolveSceneTask sceneTask)
            {
                ignoreMoving = sceneTask.IsMoving;
            }
            else
            {
                ignoreMoving = unit.CurrentTask is MapMoveTask || unit.CurrentTask is ChaseTask;
            }
            
            int unitProbability = Singleton<Config>.instance.devConfig.weatherConfig.chanceToBuryUnitInSnow;
            // Test mode forces the moving check and sets the chance to 1000, which every roll of 0
            // to 99 passes.
            if (Singleton<Config>.instance.devConfig.weatherConfig.buryUnitInSnowTest)
            {
                ignoreMoving = true;
                unitProbability = 1000;
            }
            
            bool waterSquad = false;
            if (unit.Squad != null)
            {
                waterSquad = unit.Squad.IsWaterUnit();
            }

            if(!waterSquad && unit.IsInNormalState)
                if(ignoreMoving && unit.atOnsite == null)
                    if((unit.currentRoad != null && unit.currentRoad.roadClass < 0) || UnityEngine.Random.Range(0, 100) <= unitProbability)
                    {
                        GameManager.instance.IncidentSpawner.SpawnSquadIncident(
                            Singleton<Config>.instance.devConfig.game.specialIncidents.incidentOccuringWhenUnitBurredInSnow, unit);
                        unit.TellOnRadioStuckInSnow();
                    }
        }

        private bool TryBuryUnitInZombies()
        {
            // Zombie attacks are off until the level's last duty stage reaches the configured
            // minimum.
            if(GameManager.instance.levelData.lastDutyStage < zombiesConfig.minLastStage)
                return false;
            
            if(TimeController.DutyTimeLeft < 10 || GameManager.instance.GameMode != GameMode.DUTY)
            {
                zombieDelay = 0;
                return false;
            }

            if(zombieDelay > 0)
            {
                zombieDelay -= TimeController.GameTimeDelta;
                return false;
            }

            // While duty time is under 75, each pass re-arms a random start delay, so checks begin
            // only after that point plus part of a delay.
            if(TimeController.TimeSinceDutyStart < 75f)
            {
                zombieDelay = UnityEngine.Random.Range(zombiesConfig.minStart, zombiesConfig.maxStart);
                return false;
            }

            Unit unit = null;
            // Candidates are ground police units on a non-water squad and not on site.
            var unitsLone = GameManager.instance.unitList.Where((u) => u.IsInNormalState && !u.IsAirUnit() && u. 
            Squad != null 
            && !u.Squad.IsWaterUnit() 
            && u.atOnsite == null
            && u.Squad.Type == ManagementObject.ObjectType.POLICE);
            
            // Where never returns null, so the Count test is what rules out an empty set. With no
            // candidate the delay is left as it is and the search repeats next frame.
            if(unitsLone != null && unitsLone.Count() > 0)
                unit = unitsLone.RandomElement();
            if(unit == null)
                return false;

            bool ignoreMoving = false;
            if (unit.CurrentTask is SolveSceneTask sceneTask)
            {
                ignoreMoving = sceneTask.IsMoving;
            }
            else
            {
                // Unlike the snow path, a patrol also counts as moving here.
                ignoreMoving = unit.CurrentTask is MapMoveTask || unit.CurrentTask is ChaseTask || unit.CurrentTask is PatrolTask;
            }

            // The threshold scales with the infected ratio. Chance 20 at ratio 0.5 gives 10, so
            // rolls 0 to 10 pass, 11 in 100.
            if (ignoreMoving && UnityEngine.Random.Range(0, 100) <= (zombiesConfig.chance * GameManager.instance.levelData.infectedsRatio))
            {
                GameManager.instance.IncidentSpawner.SpawnSquadIncident("rep_last_patrolattack", unit);
                zombieDelay = UnityEngine.Random.Range(zombiesConfig.minDelay, zombiesConfig.maxDelay);
                // Returning true makes CustomUpdate skip the snow path on this frame.
                return true;
            }
            else
            {
                // A failed roll waits nextCheckDelay before the next try.
                zombieDelay = zombiesConfig.nextCheckDelay;
            }
            return false;
        }
    }
}
