/*
 * Drives a tsunami scenario that floods the city from a sea district. The constructor gives up
 * when a flood grid already exists or no district yields a TsunamiSetup, leaving setup null so
 * that CheckPrerequisites rejects the event. Otherwise it links the high and deep answers to the
 * chosen when answer and creates the FloodGrid. StartEvent turns the answers into wave setups, a
 * start offset and a flood config, initialises the grid with that config and optionally starts the
 * call. It then enqueues one incident spawn and one flood start per wave, each gated on
 * FloodGrid.isSet. With config.repeat, a new round is queued once no incidents remain in the
 * flooding area and the loop delay has passed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class TsunamiEvent : ScenarioEvent
    {
        /// <summary>
        /// Main wave found by FindTsunamiPoints; null means the event cannot run.
        /// </summary>
        private TsunamiSetup setup;
        /// <summary>
        /// The main wave plus its parallel waves, built in CalculateParralerWaves.
        /// </summary>
        private List<TsunamiSetup> allWaves;
        private FloodConfig floodConfig;
        private readonly TsunamiEventConfig config = Singleton<Config>.instance.devConfig.eventConfig.tsunamiEventConfig;

        private Vector3 startPositionOffset = Vector3.zero;

        public TsunamiEvent(string eventId, storyModules.EventParam[] answers) : base(eventId, Singleton<Config>.instance.devConfig.eventConfig.tsunamiEventConfig.tsunamiCallId)
        {
            // Returning here keeps setup null, so CheckPrerequisites later returns false; this
            // stops a second flood event from taking over an existing grid.
            if (GameManager.instance.GridsParent.FloodGrid != null)
            {
                Debug.Log("Other flood event is started already");
                return;
            }

            if (!FindTsunamiPoints())
                return;

            this.answers = answers;
            FillPossibleOutcome();
            var selectedAnswerWhenId = ChooseFromAnswersOrRandom("when", answers);
            // The high and deep answers follow the when answer by index, e.g. when2 gives high2
            // and deep2.
            var selectedAnswerHighId = ConnectAnswers("when", selectedAnswerWhenId, "high");
            var selectedAnswerDeepId = ConnectAnswers("when", selectedAnswerWhenId, "deep");

            planedAnswered = new NiceDictionary<string, string>() { { "when", selectedAnswerWhenId }, {"high", selectedAnswerHighId }, {"deep", selectedAnswerDeepId } };

            // Prepare flood
            GameManager.instance.GridsParent.FloodGrid = new FloodGrid();
        }

        /// <summary>
        /// The loop repeats the waves only when config.repeat is set. Each wave first waits for
        /// FloodGrid.isSet before spawning its incident and starting its flood.
        /// </summary>
        IEnumerable<IEventAction> AfterCallActions()
        {
            while (true)
            {
                // Reshuffles the waves every round; with DecreasingMultipleWaves this decides
                // which wave's actions are queued first.
                allWaves.Shuffle();

                // Set params
                var impactPoint = setup.impactPoint;

                // OneFarAway uses only the main impact point, and the parallel waves are ignored.
                if (config.waveType == WaveType.OneFarAway)
                {
                    var incident = new CoroutineResponse<Incident>();
                    // These EnqueueEvent calls run while ToArray enumerates the iterator, so the
                    // wave actions enter the queue before any wait this round yields.
                    EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FloodGrid.isSet, 
                    () => CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(config.tsunamiIncidentId, impactPoint, incident))));
                    // Uses the same gate as the spawn. StartFlood auto-solves the incident only if
                    // the spawn has already filled its response.
                    EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FloodGrid.isSet, () => StartFlood(impactPoint, incident)));
                }
                else if (config.waveType == WaveType.DecreasingMultipleWaves)
                {
                    foreach (var wave in allWaves)
                    {
                        // A new response per wave, and the per-iteration foreach variable, keep
                        // each closure bound to its own wave.
                        var incident = new CoroutineResponse<Incident>();
                        EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FloodGrid.isSet,
                            () => CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(config.tsunamiIncidentId, wave.impactPoint, incident))));
                        EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FloodGrid.isSet, 
                            () => StartFlood(wave.impactPoint, incident)));
                    }
                }

                // Without repeat the iterator yields nothing, so only the directly enqueued wave
                // actions run.
                if (!config.repeat)
                    break;

                // Wait until next wave
                var nextWaveTime = float.MaxValue;
                // nextWaveTime starts at float.MaxValue, so the next wait cannot pass until this
                // callback sets it; both closures share the local. Example: the area clears at
                // time 120 with timeBetweenLoops 30, so the next round starts at 150.
                yield return new WaitUntilEventAction(() => GameManager.instance.GridsParent.CountIncidentsInFloodingArea() == 0,
                    () => nextWaveTime = Time.time + config.timeBetweenLoops);
                // The next round is a fresh iterator enqueued from this callback, and yield break
                // ends this one, so the loop body runs once per iterator.
                yield return new WaitUntilEventAction(() => Time.time >= nextWaveTime,
                    () => EnqueueEvents(AfterCallActions().ToArray()));
                yield break;
            }
        }

        public override void StartEvent()
        {
            SetVariablesBasedOnAnswers();
            // Has to follow SetVariablesBasedOnAnswers, which chooses floodConfig.
            GameManager.instance.GridsParent.FloodGrid.Init(GameManager.instance.GridsParent.transform, GameManager.instance.cityGameObject, GameManager.instance.GridsParent.FireGrid, floodConfig);
            var incident = new CoroutineResponse<Incident>();

            if (answerCalls)
            {
                // The waves queued below do not depend on answerCalls, and none of them wait on
                // this call's incident.
                EnqueueEvent(new StartCallEventAction(config.tsunamiCallId, out incident, planedAnswered, "1",
                    null, true, config.useCallScheduling, null, null, false));
            } 

            EnqueueEvents(AfterCallActions().ToArray());
        }

        public void StartFlood(Vector3 pos, CoroutineResponse<Incident> waveIncident)
        {
            if (waveIncident != null && waveIncident.responseObject != null)
                waveIncident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
            // Converts the world position to a grid cell and starts the flood at that cell's
            // coordinates.
            Vector2Int cell = GameManager.instance.GridsParent.FloodGrid.FloodCell(pos);
            GameManager.instance.GridsParent.FloodGrid.StartFlood(cell.x, cell.y);

        }

        public bool FindTsunamiPoints()
        {
            // Sea districts are tried from the largest sea area down, and the first one that
            // yields a non-null setup wins.
            var disctrictsWithSea = GameManager.instance.CityArea.WaterDistricts.Where(w => w.WaterPolygons.SeaPolygon != null).OrderByDescending(w => w.WaterPolygons.SeaPolygon.absArea);
            if (disctrictsWithSea.Count() == 0)
            {
                Debug.Log("no water district with sea in city area");
            }

            foreach (var waterDistrict in disctrictsWithSea)
            {
                // A throwing district is logged and skipped. Setup is still null after any failed
                // attempt, so returning false leaves setup null.
                try
                {
                    setup = TsunamiSetupFactory.GetSetupForDistrict(waterDistrict, config);
                }
                catch (System.Exception e)
                {
                    Debug.Log(e.Message);
                    continue;
                }

                if(setup != null)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool CheckPrerequisites()
        {
            if (setup == null)
                return false;

            return base.CheckPrerequisites();
        }

        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("when", new List<string>() { "when1", "when2", "when3" });
            possibleOutcome.Add("high", new List<string>() { "high1", "high2", "high3" });
            possibleOutcome.Add("deep", new List<string>() { "deep1", "deep2", "deep3" });
        }

        public string ConnectAnswers( string baseQuestion, string baseAnswer, string dependedQuestion)
        {
            // baseAnswer must be one of the listed options; its index picks the dependent answer,
            // e.g. when3 at index 2 gives deep3.
            var index = possibleOutcome[baseQuestion].IndexOf(baseAnswer);
            return possibleOutcome[dependedQuestion][index];
        }

        public void SetVariablesBasedOnAnswers()
        {
            CalculateParralerWaves(planedAnswered["deep"]);
            SetStartingPosition(planedAnswered["when"]);
            SetFloodConfig(planedAnswered["high"]);
        }

        public void CalculateParralerWaves(string deep)
        {
            int wavesForDeep;

            switch (deep)
            {
                case "deep1":
                    wavesForDeep = config.parallelWavesForDeep1;
                    break;
                case "deep2":
                    wavesForDeep = config.parallelWavesForDeep2;
                    break;
                // Any value other than deep1 or deep2 uses parallelWavesForDeep3.
                default:
                    wavesForDeep = config.parallelWavesForDeep3;
                    break;
            }

            // The main setup comes first, followed by whatever GetParallelTsunamiSetups returns
            // for the chosen count.
            allWaves = new List<TsunamiSetup>() { setup };
            allWaves.AddRange(setup.GetParallelTsunamiSetups(config, wavesForDeep));

            // Squared distance from the world origin gives the same order as plain distance,
            // without a square root.
            allWaves = allWaves.OrderBy(w => Vector3.SqrMagnitude(Vector3.zero - w.startingPoint)).ToList();
        }

        public void SetStartingPosition(string when)
        {
            float distanceForWhen;

            switch (when)
            {
                case "when1":
                    distanceForWhen = config.distanceForWhen1;
                    break;
                case "when2":
                    distanceForWhen = config.distanceForWhen2;
                    break;
                // Any value other than when1 or when2 uses distanceForWhen3.
                default:
                    distanceForWhen = config.distanceForWhen3;
                    break;
            }

            Vector3 startToImpactDiff = setup.startingPoint - setup.impactPoint;
            // The offset runs along the impact-to-start direction and moves the start so it sits
            // distanceForWhen from impact. Example: start (0,0,300), impact at the origin and
            // distance 500 give (0,0,200); a smaller distance gives a negative scale and pulls the
            // start toward the impact point.
            startPositionOffset = startToImpactDiff.normalized * (distanceForWhen - startToImpactDiff.magnitude);
        }

        public void SetFloodConfig(string high)
        {
            switch (high)
            {
                case "high1":
                    floodConfig = config.floodConfigForHigh1;
                    break;
                case "high2":
                    floodConfig = config.floodConfigForHigh2;
                    break;
                // Any value other than high1 or high2 uses floodConfigForHigh3.
                default:
                    floodConfig = config.floodConfigForHigh3;
                    break;
            }
        }
    }
}
