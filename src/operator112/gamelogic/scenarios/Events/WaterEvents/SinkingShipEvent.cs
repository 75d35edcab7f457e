/*
 * Runs a sinking-ship scenario: one ship incident, then a cluster of extra incidents around it
 * whose set comes from the how_big answer, after which the ship incident is auto-solved. The ship
 * incident arrives through the shipIncident response, either from a started call or, for
 * scheduler-started events, from the active conversation's location. Once it arrives,
 * SetCallVariables moves the cluster spawner to the ship's scene location and POI type. The
 * spawner then runs, and IncidentsSpawned closes the ship incident when it reports done.
 * SetVariablesBasedOnAnswers must run before AfterCallActions, because the spawner is built from
 * howBigIncidents.
 */
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class SinkingShipEvent : ScenarioEvent
    {
        /// <summary>
        /// Chosen in SetIncidentsConfig; it stays null until StartEvent runs.
        /// </summary>
        private EventSpawnIncidentsConfig howBigIncidents;
        private readonly SinkingShipEventConfig config = Singleton<Config>.instance.devConfig.eventConfig.sinkingShipEventConfig;

        /// <summary>
        /// Built inside AfterCallActions; SetCallVariables requires it to exist before it writes
        /// the position.
        /// </summary>
        SpawnIncidentClusterEventAction incidentSpawner;

        /// <summary>
        /// Holds the ship incident. The call paths replace it through out parameters, and the waits
        /// read responseObject from whatever object is stored here.
        /// </summary>
        private CoroutineResponse<gamelogic.incidents.Incident> shipIncident = new CoroutineResponse<gamelogic.incidents.Incident>();

        public SinkingShipEvent(string eventId, storyModules.EventParam[] answers) : base(eventId, Singleton<Config>.instance.devConfig.eventConfig.sinkingShipEventConfig.sinknigShipEventId)
        {
            this.answers = answers;
            // Runs first so that the how_big options exist for the choice on the next line.
            FillPossibleOutcome();
            var selectedAnswerHighId = ChooseFromAnswersOrRandom("how_big", answers);

            planedAnswered = new Assets.Scripts.General.NiceDictionary<string, string>() { { "how_big", selectedAnswerHighId } };
        }

        /// <summary>
        /// Callers turn this into an array with ToArray, so the whole body runs at enqueue time.
        /// That builds incidentSpawner and binds the waits to shipIncident before any action
        /// executes.
        /// </summary>
        IEnumerable<IEventAction> AfterCallActions(IEventAction callAction = null)
        {
            if(callAction != null)
                yield return callAction;

            // Blocks the queue until the ship incident response is filled.
            yield return new WaitForResponseObjectEventAction<gamelogic.incidents.Incident>(ref shipIncident, null, true);

            var incidents = howBigIncidents.incidents.ToList();
            ListShuffle.Shuffle(incidents);
            // The spawner starts at Vector3.zero; SetCallVariables writes the real position later.
            incidentSpawner = new SpawnIncidentClusterEventAction(incidents, Vector3.zero, howBigIncidents.distanceFromEvent, howBigIncidents.delayBetweenSpawns);
            //have to call this after setting distanceFromEvent

            if (callAction == null) //no call triggered this, we have to set these manually
                yield return new WaitUntilEventAction(() => shipIncident.responseObject != null, SetCallVariables);

            yield return incidentSpawner;
            // IncidentsSpawned fires once the cluster spawner reports IsDone.
            yield return new WaitUntilEventAction(() => incidentSpawner.IsDone, IncidentsSpawned);
        }

        public override void StartEvent()
        {
            SetVariablesBasedOnAnswers();

           
            if(answerCalls)
            {
                // The StartCallEventAction is constructed, which assigns shipIncident through out,
                // before AfterCallActions is enumerated, so the response wait sees that same
                // object. SetCallVariables is passed in as its callback.
                EnqueueEvents(AfterCallActions(
                    new StartCallEventAction(config.sinknigShipEventId, out shipIncident, planedAnswered, "1",
                    null, true, config.useCallScheduling,
                    SetCallVariables, null, true)).ToArray());
            } 
            else
            {
                // Scheduler path: wait for the conversation and let SetLocationForCall provide
                // shipIncident. Then enqueue the post-call actions without a call action, so they
                // add their own SetCallVariables wait.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () => {
                    EnqueueEvents(
                        new SetLocationForCall(eventConversation, out shipIncident),
                        new WaitUntilEventAction(() => shipIncident != null, ()=> {
                                EnqueueEvents(AfterCallActions().ToArray());
                            })
                        );
                })); //event started by scheduler, wait until conversation is active
            }
        }

        public void IncidentsSpawned()
        {
            // Solves every part of the ship incident; the earlier waits make sure the response is
            // filled by now.
            shipIncident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
        }

        public void SetCallVariables()
        {
            // Only the first scene is read, and both the position and the POI type come from its
            // location.
            incidentSpawner.eventPosition = shipIncident.responseObject.scenes[0].IncidentScene.Location.position;
            incidentSpawner.spawnAtPoi = shipIncident.responseObject.scenes[0].IncidentScene.Location.poiType;
        }

        public override bool CheckPrerequisites()
        {
            // Rejects the event before the base checks run when no call can be spawned for this
            // id.
            if (!GameManager.instance.ScenarioConversations.CanSpawnCall(config.sinknigShipEventId))
                return false;

            return base.CheckPrerequisites();
        }

        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("how_big", new List<string>() { "how_big_1", "how_big_2", "how_big_3" });
        }

        public void SetVariablesBasedOnAnswers()
        {
            SetIncidentsConfig(planedAnswered["how_big"]);
        }

        public void SetIncidentsConfig( string howBig)
        {
            switch (howBig)
            {
                case "how_big_1":
                    howBigIncidents = config.howBig1Incidents;
                    break;
                case "how_big_2":
                    howBigIncidents = config.howBig2Incidents;
                    break;
                // Any value other than how_big_1 or how_big_2, how_big_3 included, selects
                // howBig3Incidents.
                default:
                    howBigIncidents = config.howBig3Incidents;
                    break;
            }
        }

    }
}
