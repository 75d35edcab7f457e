/*
 * Picks one random train-crash outcome from a fixed five-entry table in the constructor and turns
 * its three traits into planned answers for "how", "injured", "block" and "damage". It also
 * records whether any city district has a rail crossing, and CheckPrerequisites rejects the event
 * when none does. When answerCalls is set, StartEvent queues a call and then a wait for its scene,
 * which shows the scene matching the chosen outcome. Otherwise it spawns the matching incident
 * directly at a rail crossing in a random district. In the constructor, FillPossibleOutcome must
 * run before the random pick and FindPositions must run after it.
 */
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class TrainCrashEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Read once from config. Both StartCallEventAction and WaitForCallSceneEventAction use it,
        /// so the wait targets the same call that was started.
        /// </summary>
        private readonly string TrainCrashCallId = Config.instance.devConfig.eventConfig.trainCrashEventConfig.callId;

        /// <summary>
        /// FindPositions sets this when no district has a rail crossing, and CheckPrerequisites
        /// then returns false.
        /// </summary>
        private bool failed;
        /// <summary>
        /// Chosen once in the constructor. GetSceneId and EnqueueIncidentEvent switch on it, so the
        /// call scene and the spawned incident both follow the same outcome.
        /// </summary>
        private string randomOutcomeKey;

        public TrainCrashEvent(string eventId, string callId) : base(eventId, callId)
        {
            // The table has to be filled first, because RandomElement below picks from its keys.
            FillPossibleOutcome();

            randomOutcomeKey = possibleOutcome.Keys.RandomElement();
            // Each list holds size, block and damage at indexes 0, 1 and 2. For example, "carhit"
            // gives injured = size_medium, block = block_yes and damage = dmg_med.
            var randomOutcomeValuesKey = possibleOutcome[randomOutcomeKey];

            planedAnswered = new Assets.Scripts.General.NiceDictionary<string, string>() {
                {"how",  randomOutcomeKey},
                {"injured", randomOutcomeValuesKey[0]},
                {"block", randomOutcomeValuesKey[1]},
                {"damage", randomOutcomeValuesKey[2]}
            };

            // Stores only the failed flag and not the districts, which is why StartEvent repeats
            // the rail-crossing query.
            FindPositions();
        }

        public override void FindPositions()
        {

            // Where is lazy, and the Any call below is what actually runs the district check.
            var districts = GameManager.instance.CityArea.Districts

           .Where(d => d.HasPoiOfType(worldmaker.data.PoiType.RAIL_CROSSING));
            // With no district that has a rail crossing, the event stays constructed but never
            // passes CheckPrerequisites.
            if (!districts.Any())
                failed = true;
        }

        public override void StartEvent()
        {
            if (this.answerCalls)
            {
                // The actions run in this order: start the call, then wait for its scene, which
                // calls SetCallerScene.
                this.EnqueueEvents(new IEventAction[]
                {
                    new StartCallEventAction(this.TrainCrashCallId, this.planedAnswered, "1", null, false,
                        Config.instance.devConfig.eventConfig.trainCrashEventConfig.useCallScheduling, null, null),
                    new WaitForCallSceneEventAction(this.TrainCrashCallId, this.SetCallerScene, true, null, true),
                });
            }
            else
            {
                // Re-filters districts with rail crossings, because FindPositions kept only a
                // flag.
                EnqueueIncidentEvent(GameManager.instance.CityArea.Districts
               .Where(d => d.HasPoiOfType(worldmaker.data.PoiType.RAIL_CROSSING)));
            }
        }

        private void SetCallerScene()
        {
            // GetSceneId maps the outcome chosen in the constructor to a config incident id. The
            // result is null for a key it does not list.
            GameManager.instance.incidentInfo.CallWindow.SetCallerScene(GetSceneId());
        }

        /// <summary>
        /// Five outcomes. personhit and personhit2 differ only in their block value, and derailment
        /// and othertrain share the same three values.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add(
                "personhit",
                new System.Collections.Generic.List<string> {
                        "size_small",
                        "block_no",
                        "dmg_low"
                });

            possibleOutcome.Add(
                "personhit2",
                new System.Collections.Generic.List<string> {
                        "size_small",
                        "block_yes",
                        "dmg_low"
                });

            possibleOutcome.Add(
                "carhit",
                new System.Collections.Generic.List<string> {
                        "size_medium",
                        "block_yes",
                        "dmg_med"
                });

            possibleOutcome.Add(
                "derailment",
                new System.Collections.Generic.List<string> {
                        "size_large",
                        "block_yes_high",
                        "dmg_high"
                });

            possibleOutcome.Add(
                "othertrain",
                new System.Collections.Generic.List<string> {
                        "size_large",
                        "block_yes_high",
                        "dmg_high"
                });
        }


        private string GetSceneId()
        {
            // Config field names are used exactly as they are declared.
            switch (randomOutcomeKey)
            {
                case "personhit":
                    return Config.instance.devConfig.eventConfig.trainCrashEventConfig.personhitIncidentId;
                case "personhit2":
                    return Config.instance.devConfig.eventConfig.trainCrashEventConfig.personhit2IncidnetId;
                case "carhit":
                    return Config.instance.devConfig.eventConfig.trainCrashEventConfig.carhitIncidentId;
                case "derailment":
                    return Config.instance.devConfig.eventConfig.trainCrashEventConfig.derailmentIncidnentId;
                case "othertrain":
                    return Config.instance.devConfig.eventConfig.trainCrashEventConfig.othertrainIncidnetId;
            }
            // Reached only when randomOutcomeKey is not one of the five keys in the switch.
            Debug.LogErrorFormat("Dictionary don't contain element: {0}", randomOutcomeKey);
            return null;
        }

        private void EnqueueIncidentEvent(System.Collections.Generic.IEnumerable<worldmaker.data.District> districts)
        {

            // Each case builds its own CityLocationProvider for a randomly chosen district and
            // spawns at that district's rail-crossing POI position.
            switch (randomOutcomeKey)
            {
                case "personhit":
                    EnqueueEvent(
                        new SpawnSingleIncidentEventAction(
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.personhitIncidentId,
                            new incidents.CityLocationProvider(GameManager.instance.CityArea, districts.RandomElement()).GetPOI(worldmaker.data.PoiType.RAIL_CROSSING).position));

                    break;
                case "personhit2":
                    EnqueueEvent(
                        new SpawnSingleIncidentEventAction(
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.personhit2IncidnetId,
                            new incidents.CityLocationProvider(GameManager.instance.CityArea, districts.RandomElement()).GetPOI(worldmaker.data.PoiType.RAIL_CROSSING).position));
 

                    break;
                case "carhit":
                    EnqueueEvent(
                        new SpawnSingleIncidentEventAction(
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.carhitIncidentId,
                            new incidents.CityLocationProvider(GameManager.instance.CityArea, districts.RandomElement()).GetPOI(worldmaker.data.PoiType.RAIL_CROSSING).position));
 
                    break;
                case "derailment":
                    // Derailment and othertrain pass an extra config distance that the other three
                    // outcomes do not.
                    EnqueueEvent(
                        new SpawnSingleIncidentEventAction(
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.derailmentIncidnentId,
                            new incidents.CityLocationProvider(GameManager.instance.CityArea, districts.RandomElement()).GetPOI(worldmaker.data.PoiType.RAIL_CROSSING).position,
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.derailmentIncidentsDistanceFromMainIncident));
  
                    break;
                case "othertrain":
                    EnqueueEvent(
                        new SpawnSingleIncidentEventAction(
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.othertrainIncidnetId, 
                            new incidents.CityLocationProvider(GameManager.instance.CityArea, districts.RandomElement()).GetPOI(worldmaker.data.PoiType.RAIL_CROSSING).position,
                            Config.instance.devConfig.eventConfig.trainCrashEventConfig.othertrainIncidentsDistanceFromMainIncident));
  
                    break;
            }
        }

        public override bool CheckPrerequisites()
        {
            // The rail-crossing check comes before the base prerequisites.
            if (failed)
                return false;
            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // The event always makes exactly one call, whether or not answerCalls is set.
            return 1;
        }
    }
}
