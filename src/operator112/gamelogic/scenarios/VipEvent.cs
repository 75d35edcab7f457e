/*
 * Runs a VIP convoy event: a VIP incident is spawned from a call, driven along roads to an end
 * point, and slowed or stopped by incidents placed on its path, while city opinion drops during
 * each stall. In free play one convoy uses a random road start and an end road point found by
 * distance. In campaign mode, started through InitParams, up to three convoys share one end
 * location and start one after another. Event actions queued with EnqueueEvent work alongside
 * coroutines on CoroutineRunner. Those coroutines wait for each VIP incident's task executer, hold
 * it at speed zero, then release it at vipSpeed. The static start and end addresses are readable
 * through GetStartAddress and GetEndAddress.
 */
namespace com.drarezo.operator112.gamelogic.scenarios
{
    using Assets.Scripts.General;
    using com.drarezo.operator112.gamelogic.incidents;
    using com.drarezo.operator112.gamelogic.onsite;
    using com.drarezo.operator112.gamelogic.scenarios.EventActions;
    using com.drarezo.operator112.gamelogic.storyModules;
    using com.drarezo.operator112.managers;
    using com.drarezo.operator112.util;
    using com.drarezo.utilities;
    using com.drarezo.utilities.extensions;
    using com.drarezo.utilities.templates;
    using com.drarezo.worldmaker.data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class VipEvent : ScenarioEvent, Events.IOperatorCall
    {
        /// <summary>
        /// Settings are read from the global Config when the instance is built, so a config change
        /// only affects VipEvent objects created afterwards.
        /// </summary>
        private readonly string callId = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.callId;
        private readonly string preCallId = "c_pre_vip";
        private readonly float delayBeforeStart = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.delayBeforeStart;
        private readonly float delayBeforeCampaignVipStart = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.campaignVipConfig.delayBeforeStart;
        private readonly bool useCallScheduling = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.useCallScheduling;
        private readonly float delayBeforeVipIncidentStartMoving = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.delayBeforeVipIncidentStartMoving;
        private readonly int amountOfIncidentToSpawnOnPath = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.amountOfIncidentToSpawnOnPath;
        /// <summary>
        /// Both speeds go through MetricUnits.KmH, so the config holds km/h values and these fields
        /// hold the converted values that task executers use for maxSpeed.
        /// </summary>
        private readonly float vipSpeed = MetricUnits.KmH(Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.vipSpeed);
        private readonly float vipSlowedSpeed = MetricUnits.KmH(Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.vipSlowedSpeed);
        private readonly float timeBetweenPointsDecrease = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.timeBetweenPointsDecrease;
        /// <summary>
        /// Random.Range(0, 2) with ints returns 0 or 1, so the opening conversation element is
        /// "1alt" or "1" with even odds; the pre-VIP branch of the constructor forces "1".
        /// </summary>
        private readonly string firstConversationElement = UnityEngine.Random.Range(0, 2) < 1 ? "1alt" : "1";

        private readonly string demons_protests_incident_id = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.demonsProtestIncidentId;
        private readonly string demons_riot_incident_id = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.demonsRiotIncidentId;

        private readonly float distanceToSlowDown = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.distanceToSlowDown;

        /// <summary>
        /// Static, so it is shared by every VipEvent; it selects which _startLocation entry
        /// GetStartAddress returns, and the constructor and EnqueueVipEvent move it.
        /// </summary>
        private static int currentVipIndex;
        /// <summary>
        /// The per-VIP arrays have three slots, one per campaign convoy; the free-play path only
        /// ever fills slot 0.
        /// </summary>
        private CoroutineResponse<Incident>[] vipIncident = new CoroutineResponse<Incident>[3];
        private TaskExecuter[] vipIncidentTaskExecuter = new TaskExecuter[3];
        /// <summary>
        /// Read by DecreasePoints on every tick; it is true while the convoy is held up by an
        /// incident on its path.
        /// </summary>
        private bool[] decreasingPointsActive = new bool[3];
        private EventActions.SpawnIncidentOnPathEventAction[] spawnIncidentOnPathEventAction = new EventActions.SpawnIncidentOnPathEventAction[3];
        /// <summary>
        /// Set once StartVipMovement has released the convoy; speed restores are ignored before
        /// that, so a path incident solved early cannot start the convoy before its delay.
        /// </summary>
        private bool[] vipMovementStarted = new bool[3];
        private bool canSpawnEvent = true;

        private string randomDang;
        private string randomDemons;
        private string listId;
        /// <summary>
        /// Static end address, shared with GetEndAddress; it is written by FindEndPosition or
        /// InitParams, so the last VipEvent to run either one decides the value.
        /// </summary>
        private static string _endLocation;
        private Location[] locations;
        private Vector3? endLocation;
        private Location startingLocation;
        private bool isCampaignVip;
        private bool preVip;

        /// <summary>
        /// Static start addresses: slots 0 to 2 hold the convoy starts and slot 3 holds the
        /// campaign end, as filled by GetLocationsBaseOnCells; free play writes only slot 0.
        /// </summary>
        private static string[] _startLocation = new string[4];

        public VipEvent(string eventId, bool preVip, string callId) : base(eventId, callId)
        {
            // The outcome lists must be filled before they are sampled for the "who", "dang" and
            // "demons" answers below.
            FillPossibleOutcome();
            this.listId = eventId;
            this.preVip = preVip;

            if (!preVip)
            {
                string randomWho = possibleOutcome["who"].RandomElement();
                this.randomDang = possibleOutcome["dang"].RandomElement();
                this.randomDemons = possibleOutcome["demons"].RandomElement();

                // When "dang_none" is drawn, it is drawn again from three values, so the final
                // odds become roughly two terrorist variants against one "dang_none".
                if (randomDang.Equals("dang_none"))
                {
                    this.randomDang = new string[] { "dang_terrorists", "dang_terrorists2", "dang_none" }.RandomElement();
                }

                this.planedAnswered = new NiceDictionary<string, string>()
                {
                    { "who", randomWho },
                    { "dang", randomDang },
                    { "demons", randomDemons }
                };
            }
            else
            {
                this.firstConversationElement = "1";
                this.randomDang = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.preVipDang;
                this.randomDemons = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.preVipDemons;
            }

            // A city with four districts or fewer gets no VIP event: canSpawnEvent blocks
            // CheckPrerequisites, and no spawn list or positions are chosen.
            if (GameManager.instance.CityArea.Districts.Count <= 4)
            {
                canSpawnEvent = false;
                return;
            }

            // The spawn list must be chosen from randomDang before any path action reads
            // incidentsToSpawnList[listId].
            SelectIncidentToSpawnList();
            FindPositions();

            VipEvent.currentVipIndex = 0;
            // The start call looks up its location in this cluster under the same call id it is
            // later started with, regular or pre-VIP.
            GameManager.instance.IncidentSpawner.locationCluster[!this.preVip ? callId : this.preCallId] = this.startingLocation;
        }

        /// <summary>
        /// Makes up to 100 tries at pairing a random road start with a road end at the configured
        /// distance. It stops at the first success with canSpawnEvent set to true. If every try
        /// fails, canSpawnEvent stays false and endLocation stays null.
        /// </summary>
        public override void FindPositions()
        {
            for (int i = 0; i < 100; i++)
            {
                this.startingLocation = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);
                _startLocation[0] = this.startingLocation.address;

                this.endLocation = FindEndPosition(this.startingLocation);
                if (!this.endLocation.HasValue)
                {
                    Debug.Log("Position for vip not found");
                    canSpawnEvent = false;
                    continue;
                }

                Debug.Log("Position for vip found");
                canSpawnEvent = true;
                return;
            }
        }

        public override void StartEvent()
        {
            // In campaign test mode, the event skips the normal flow and runs the campaign path
            // with a fixed set of four cells for the test city.
            if (Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.campaignVipConfig.isTestingEnable)
            {
                InitParams(new EventParam[]
                {
                new EventParam(){ name = "Warsaw", value = "one", x = 146332, y = 86295 },
                new EventParam(){ name = "Warsaw", value = "two", x = 146319, y = 86386 },
                new EventParam(){ name = "Warsaw", value = "three", x = 146412, y = 86349 },
                new EventParam(){ name = "Warsaw", value = "end", x = 146359, y = 86333 }
                });
                return;
            }

            // The answered-call path: the call is started directly, with the planned answers on
            // the regular VIP call.
            if (answerCalls)
            {
                string spawnIncidentCallId = !preVip ? this.callId : this.preCallId;
                // The out argument puts the response holder into vipIncident[0] before the lines
                // below use it; its responseObject only appears once the incident really spawns,
                // so the coroutines poll for it.
                EnqueueEvent(new EventActions.StartCallEventAction(spawnIncidentCallId, out vipIncident[0], !preVip ? planedAnswered : null, firstConversationElement, delayBeforeStart, false, useCallScheduling));
                EnqueueEvent(
                        new EventActions.WaitForCallSceneEventAction(!preVip ? callId : preCallId, () =>
                        {
                            InitializeEventAction(0, vipIncident[0], endLocation.Value, spawnIncidentOnPathEventAction[0]);
                        })
                    );

                // Path incidents are set up from the chosen list; solving one restores speed, and
                // the convoy reaching one may slow or stop it.
                spawnIncidentOnPathEventAction[0] = new EventActions.SpawnIncidentOnPathEventAction(vipIncident[0], incidentsToSpawnList[listId], amountOfIncidentToSpawnOnPath, 20, (Incident incident) => { ActionWhenIncidentOnPathSolved(incident, 0); },
                    true, (Incident incident) => { ActionWhenVipIncidentReachedIncidentOnPath(incident, 0); }, distanceToSlowDown);
                AddIncidentToIncidentsOnPath(spawnIncidentOnPathEventAction[0]);

                // Both coroutines start now but wait internally for the incident and its task
                // executer to exist.
                CoroutineRunner.instance.StartCoroutine(WaitForTaskExecuter(0));
                CoroutineRunner.instance.StartCoroutine(StartVipMovement(0));

                return;
            }

            // When calls are not answered, the flow waits for the event conversation, lets it pick
            // the call location, and waits again for the incident holder before building the path
            // action.
            EnqueueEvent(
                new EventActions.WaitUntilEventAction(() => { return eventConversation != null; }, () =>
                {
                    EnqueueEvent(new EventActions.SetLocationForCall(eventConversation, out vipIncident[0]));
                    EnqueueEvent(
                        new EventActions.WaitUntilEventAction(() => { return vipIncident[0] != null; }, () =>
                        {
                            spawnIncidentOnPathEventAction[0] = new EventActions.SpawnIncidentOnPathEventAction(vipIncident[0], incidentsToSpawnList[listId], amountOfIncidentToSpawnOnPath, 20, (Incident incident) => { ActionWhenIncidentOnPathSolved(incident, 0); },
                            true, (Incident incident) => { ActionWhenVipIncidentReachedIncidentOnPath(incident, 0); }, distanceToSlowDown);
                            InitializeEventAction(0, vipIncident[0], endLocation.Value, spawnIncidentOnPathEventAction[0]);
                            AddIncidentToIncidentsOnPath(spawnIncidentOnPathEventAction[0]);

                            CoroutineRunner.instance.StartCoroutine(WaitForTaskExecuter(0));
                            CoroutineRunner.instance.StartCoroutine(StartVipMovement(0));
                        })
                    );
                })
            );
        }

        /// <summary>
        /// Sets up the campaign flavour: fixed answers, four map cells per city for three VIP
        /// starts and one shared end, and a chain of three VIP calls. First() throws if a role
        /// among "one", "two", "three" and "end" has no parameter for the city.
        /// </summary>
        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            isCampaignVip = true;
            Vector2Int[] cells = new Vector2Int[4];

            var cityName = LevelDataHelper.GetLevelData().campaignData.campaignCityName;
            if (Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.campaignVipConfig.isTestingEnable)
            {
                cityName = Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.campaignVipConfig.cityNameForTest;
            }

            cells[0] = customParams.Where(p => p.name.Equals(cityName) && p.value.Equals("one")).Select(p => new Vector2Int((int)p.x, (int)p.y)).First();
            cells[1] = customParams.Where(p => p.name.Equals(cityName) && p.value.Equals("two")).Select(p => new Vector2Int((int)p.x, (int)p.y)).First();
            cells[2] = customParams.Where(p => p.name.Equals(cityName) && p.value.Equals("three")).Select(p => new Vector2Int((int)p.x, (int)p.y)).First();
            cells[3] = customParams.Where(p => p.name.Equals(cityName) && p.value.Equals("end")).Select(p => new Vector2Int((int)p.x, (int)p.y)).First();

            planedAnswered = new NiceDictionary<string, string>()
                {
                    { "who", "who_foreign_multi" },
                    { "dang", "dang_none" },
                    { "demons", "demons_none" }
                };

            // Cells are passed through the fire-grid range check before they become locations;
            // locations[3] is the shared destination.
            var cellsArray = GridLocationProvider.FireCellsInMapRange(cells).ToArray();
            locations = GetLocationsBaseOnCells(cellsArray);

            _endLocation = locations[3].address ?? "...";

            // Each of the three VIP calls gets its own start location from the cluster.
            GameManager.instance.IncidentSpawner.locationCluster[callId] = locations[0];
            GameManager.instance.IncidentSpawner.locationCluster["c_op_vip1"] = locations[1];
            GameManager.instance.IncidentSpawner.locationCluster["c_op_vip2"] = locations[2];

            // Campaign VIPs always use the "_normal" spawn list, matching the fixed "dang_none"
            // answer above.
            listId = $"{eventId}{"_normal"}";

            EnqueueEvents(new EventActions.IEventAction[]
            {
                new EventActions.StartCallEventAction("c_op_vip", out vipIncident[0], planedAnswered, "1camp", Utils.WaitByGameplayTime(delayBeforeCampaignVipStart), false, false),
                new EventActions.WaitForCallSceneEventAction(callId, () =>
                {
                    // Only VIP 0 is queued here; InitializeEventAction queues VIP 1 and then VIP 2
                    // as each one appears.
                    InitializeEventAction(0, vipIncident[0], locations[3].position, spawnIncidentOnPathEventAction[0]);
                })
            });

            spawnIncidentOnPathEventAction[0] = new EventActions.SpawnIncidentOnPathEventAction(vipIncident[0], incidentsToSpawnList[listId], amountOfIncidentToSpawnOnPath, 20, (Incident incident) => { ActionWhenIncidentOnPathSolved(incident, 0); },
                          true, (Incident incident) => { ActionWhenVipIncidentReachedIncidentOnPath(incident, 0); }, distanceToSlowDown);
            // The coroutines for VIP 0 start at once; later VIPs get theirs when their wait action
            // ends, in EnqueueVipEvent.
            AddCoroutineForVip(0);

            return base.InitParams(customParams);
        }

        private void AddCoroutineForVip(int index)
        {
            CoroutineRunner.instance.StartCoroutine(WaitForTaskExecuter(index));
            CoroutineRunner.instance.StartCoroutine(StartVipMovement(index));
        }

        /// <summary>
        /// Turns each cell into a location on the fire grid and stores its address in the static
        /// _startLocation at the same index, so index 3 holds the end address. The result always
        /// has four slots; unfilled slots stay null.
        /// </summary>
        private Location[] GetLocationsBaseOnCells(Vector2Int[] cells)
        {
            Location[] locations = new Location[4];

            for (int i = 0; i < cells.Length; i++)
            {
                locations[i] = GridLocationProvider.GetLocationBaseOnPosition(cells[i], GameManager.instance.GridsParent.FireGrid.CellSize);
                _startLocation[i] = locations[i].address;
            }

            return locations;
        }

        /// <summary>
        /// Runs when a VIP's call scene exists. It plays that VIP's sound, queues the drive to
        /// moveTo and then the path-incident action. In campaign mode it also chains the next VIP.
        /// </summary>
        private void InitializeEventAction(int index, CoroutineResponse<Incident> incident, Vector3 moveTo, EventActions.SpawnIncidentOnPathEventAction spawnIncidentOnPathEventAction)
        {
            PlayVipShowedSound(index);

            if (incident.responseObject == null || incident.responseObject.scenes.IsNullOrEmpty())
            {
                Debug.Log("EMPTY INCIDENT ON VIP");
            }

            Debug.LogFormat("Initialized vip with id: {0}", index);

            // The convoy drives the roads: the incidents on its path are placed along its road path.
            EnqueueEvent(
                new EventActions.MoveSceneEventAction(ref incident, 5f, null, moveTo, () =>
                {
                    CoroutineRunner.instance.StartCoroutine(new EventActions.PlaySoundEventAction("vip_arrived", null).PlayAsOneShoot());
                    // On arrival, the VIP incident and every incident still on its path are
                    // force-solved, ending the event for this convoy.
                    incident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
                    spawnIncidentOnPathEventAction.SolveAllIncidentsOnPath();
                }, canFly: false)
            );

            EnqueueEvent(spawnIncidentOnPathEventAction);

            if (isCampaignVip)
            {
                // Chaining example: VIP 0 queues VIP 1 with a delay of one timeToStartNextVipCall,
                // VIP 1 queues VIP 2 with two, and VIP 2 gives index 3, which fails the length
                // check and stops the chain.
                index++;

                if (vipIncident.Length > index)
                {
                    Debug.LogFormat("Enqueue event vip with index: {0}", index);
                    EnqueueVipEvent(index, $"c_op_vip{index}", Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.campaignVipConfig.timeToStartNextVipCall * index, $"Vip with index: {index} started");
                }
            }
        }

        /// <summary>
        /// Queues one campaign VIP: a wait, then its call, then its scene setup. currentVipIndex is
        /// moved at queue time, so GetStartAddress already gives this VIP's start during its call.
        /// Each lambda captures its own index argument.
        /// </summary>
        private void EnqueueVipEvent(int index, string vipCallId, float timeToWait, string logOnStart)
        {
            VipEvent.currentVipIndex = index;

            EnqueueEvents(new EventActions.IEventAction[]
               {
                        new EventActions.WaitForSecondEventAction(timeToWait, null, true, () => Debug.Log(logOnStart), ()=> AddCoroutineForVip(index)),
                        new EventActions.StartCallEventAction(vipCallId, out vipIncident[index], null, "1", null, false, false),
                        new EventActions.WaitForCallSceneEventAction(vipCallId, () =>
                        {
                             InitializeEventAction(index, vipIncident[index], locations[3].position, spawnIncidentOnPathEventAction[index]);
                         })
               });

            // Created after the actions are queued but before they run; the scene lambda reads the
            // array slot later, so it gets this instance.
            spawnIncidentOnPathEventAction[index] = new EventActions.SpawnIncidentOnPathEventAction(vipIncident[index], incidentsToSpawnList[listId], amountOfIncidentToSpawnOnPath, 20, (Incident incident) => { ActionWhenIncidentOnPathSolved(incident, index); },
                         true, (Incident incident) => { ActionWhenVipIncidentReachedIncidentOnPath(incident, index); }, distanceToSlowDown);
        }

        /// <summary>
        /// Adds one extra demonstration incident to the path, a protest or a riot, based on the
        /// drawn "demons" answer; "demons_none" adds nothing.
        /// </summary>
        private void AddIncidentToIncidentsOnPath(EventActions.SpawnIncidentOnPathEventAction spawnIncidentOnPathEventAction)
        {
            switch (randomDemons)
            {
                case "demons_protests":
                    CoroutineRunner.instance.StartCoroutine(spawnIncidentOnPathEventAction.AddIncidentToPath(demons_protests_incident_id));
                    break;

                case "demons_riot":
                    CoroutineRunner.instance.StartCoroutine(spawnIncidentOnPathEventAction.AddIncidentToPath(demons_riot_incident_id));
                    break;
            }
        }

        /// <summary>
        /// Maps the drawn danger to a spawn list id; any value not listed, such as "dang_none" or
        /// either terrorist value, uses the "_normal" list.
        /// </summary>
        private void SelectIncidentToSpawnList()
        {
            switch (randomDang)
            {
                case "dang_civaggressive":
                    listId = $"{eventId}{"_civaggressive"}";
                    break;

                case "dang_civedivided":
                    listId = $"{eventId}{"_civdivided"}";
                    break;

                default:
                    listId = $"{eventId}{"_normal"}";
                    break;
            }
        }

        /// <summary>
        /// Besides returning the end point, this writes the static _endLocation that GetEndAddress
        /// reports; on failure the previous value is left as it was.
        /// </summary>
        private Vector3? FindEndPosition(Location startingPosition)
        {
            Location endLocation = GameManager.instance.CityArea.GetPoiOfTypeWithDistanceFromPosition(PoiType.ROAD, startingPosition.position, Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.distanceFromStartPositionToEndPosition);
            if (endLocation == null)
            {
                Debug.LogError("Couldn't find end location for vip event");
                return null;
            }

            _endLocation = endLocation.address;

            return endLocation.position;
        }

        /// <summary>
        /// Called when the convoy reaches a path incident. It acts only when the first scene has no
        /// units on site or still holds onsite items. Then the opinion drain starts and the convoy
        /// is slowed, or stopped for a riot. Each call adds a new OnSolve handler, which restores
        /// speed once the incident is solved.
        /// </summary>
        private void ActionWhenVipIncidentReachedIncidentOnPath(Incident incident, int index)
        {
            if (incident.scenes.Count > 0)
            {
                if (!incident.scenes[0].Onsite.GetUnits().Any() || incident.scenes[0].Onsite.onsiteItems.Count > 0)
                {
                    decreasingPointsActive[index] = true;
                    vipIncidentTaskExecuter[index].maxSpeed = incident.incidentInstance.Scenes[0].id.Equals(incidentsToSpawnList[eventId].Elements[0].id) ? vipSlowedSpeed : 0;

                    // A riot stops the convoy fully and releases it only through
                    // ActionWhenIncidentOnPathSolved, which also settles the riot; other incidents
                    // only slow it, and their solve just restores the speed.
                    if (incident.name.Equals(demons_riot_incident_id))
                    {
                        vipIncidentTaskExecuter[index].maxSpeed = 0;
                        incident.OnSolve += (inci) => { ActionWhenIncidentOnPathSolved(inci, index); };
                    }
                    else
                    {
                        vipIncidentTaskExecuter[index].maxSpeed = vipSlowedSpeed;
                        incident.OnSolve += (inci) => { RevertVipSpeed(index); };
                    }
                }
            }
        }

        /// <summary>
        /// Ignored until movement has started, so the hold at speed zero set in WaitForTaskExecuter
        /// is not lifted before the start delay.
        /// </summary>
        private void RevertVipSpeed(int index)
        {
            if (!vipMovementStarted[index]) return;

            decreasingPointsActive[index] = false;
            vipIncidentTaskExecuter[index].maxSpeed = vipSpeed;
        }

        /// <summary>
        /// Restores full speed and stops the drain. For a scenario incident it then settles the
        /// incident itself: failed while onsite items remain, solved otherwise.
        /// </summary>
        private void ActionWhenIncidentOnPathSolved(Incident incident, int index)
        {
            if (!vipMovementStarted[index]) return;

            decreasingPointsActive[index] = false;
            vipIncidentTaskExecuter[index].maxSpeed = vipSpeed;

            if (incident.scenes.Count > 0 && incident.incidentInstance.IsScenario)
            {
                if (incident.scenes[0].Onsite.GetOnsiteItems().Any())//riot will be autofailed if there is a demonstrator in onsite
                {
                    incident.AutoFail();
                }
                else
                {
                    incident.AutoSolve(ForceFinishType.SOLVE_ALL);
                }
            }
        }

        /// <summary>
        /// Runs until the VIP incident's response object is gone. Each tick lowers opinionEffect by
        /// one while the convoy is held up. Example: a 2 second gameplay interval and a 10 second
        /// stall cost about 5 points.
        /// </summary>
        private IEnumerator DecreasePoints(int index)
        {
            while (vipIncident[index].responseObject != null)
            {
                if (decreasingPointsActive[index])
                {
                    vipIncident[index].responseObject.incidentInstance.opinionEffect--;
                    if (Singleton<Config>.instance.devConfig.eventConfig.vipEventConfig.debugOpinionEffect)
                    {
                        Debug.Log(vipIncident[index].responseObject.incidentInstance.opinionEffect);
                    }
                }

                yield return Utils.WaitByGameplayTime(timeBetweenPointsDecrease);
            }
        }

        private IEnumerator WaitForTaskExecuter(int index)
        {
            // Waits for the spawned incident and its first scene, then for that scene's movement
            // component, since the task executer comes from there.
            yield return new WaitUntil(() => { return vipIncident[index].responseObject != null && !vipIncident[index].responseObject.scenes.IsNullOrEmpty(); });
            yield return new WaitUntil(() => { return vipIncident[index].responseObject.scenes[0].sceneMovement != null; });

            CoroutineRunner.instance.StartCoroutine(DecreasePoints(index));

            // Speed zero holds the convoy in place until StartVipMovement releases it. The
            // executer and the zero are set in one step, so StartVipMovement can never read the
            // executer before the zero and then have its speed overwritten.
            vipIncidentTaskExecuter[index] = vipIncident[index].responseObject.scenes[0].sceneMovement.GetTaskExecuter();
            vipIncidentTaskExecuter[index].maxSpeed = 0;
            vipIncidentTaskExecuter[index].acceleration = MetricUnits.KmH(60);
        }

        /// <summary>
        /// Releases the convoy after the gameplay delay, or later if the task executer is not ready
        /// yet, and marks movement as started so speed restores take effect.
        /// </summary>
        private IEnumerator StartVipMovement(int index)
        {
            yield return Utils.WaitByGameplayTime(delayBeforeVipIncidentStartMoving);
            yield return new WaitUntil(() => { return vipIncidentTaskExecuter[index] != null; });

            vipIncidentTaskExecuter[index].maxSpeed = vipSpeed;
            vipMovementStarted[index] = true;

            Debug.LogFormat("Movement of vip {0} started", index);
        }

        /// <summary>
        /// Only indexes 0 to 2 have a sound; any other index plays nothing.
        /// </summary>
        private void PlayVipShowedSound(int index)
        {
            switch (index)
            {
                case 0:
                    CoroutineRunner.instance.StartCoroutine(new EventActions.PlaySoundEventAction("vip", null).PlayAsOneShoot());
                    break;

                case 1:
                    CoroutineRunner.instance.StartCoroutine(new EventActions.PlaySoundEventAction("vip_second", null).PlayAsOneShoot());
                    break;

                case 2:
                    CoroutineRunner.instance.StartCoroutine(new EventActions.PlaySoundEventAction("vip_third", null).PlayAsOneShoot());
                    break;
            }
        }

        /// <summary>
        /// These keys and values are the ones the constructor samples and that
        /// SelectIncidentToSpawnList and AddIncidentToIncidentsOnPath switch on.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("who", new List<string>() { "who_foreign_multi", "who_foreign", "who_politician", "who_convict" });
            possibleOutcome.Add("dang", new List<string>() { "dang_none", "dang_civaggressive", "dang_civedivided" });
            possibleOutcome.Add("demons", new List<string>() { "demons_none", "demons_protests", "demons_riot" });
        }

        /// <summary>
        /// Returns the start address of the VIP selected by currentVipIndex, or "..." when the
        /// index is out of range or that slot holds no address.
        /// </summary>
        public static string GetStartAddress()
        {
            Debug.LogFormat("Current vip index, when trying to get location : {0}", VipEvent.currentVipIndex);

            string locationName = "...";

            if (LocalizationEditor.ArrayExtensions.IsValidIndex(_startLocation, currentVipIndex))
            {
                locationName = _startLocation[currentVipIndex] ?? "...";
            }

            return locationName;
        }

        /// <summary>
        /// Can return null if neither FindEndPosition nor InitParams has set an end address yet.
        /// </summary>
        public static string GetEndAddress()
        {
            return _endLocation;
        }

        public override bool CheckPrerequisites()
        {
            var levelData = LevelDataHelper.GetLevelData();

            if (levelData != null)
            {
                var storyModuleList = levelData.storyModulesList;
                // Counts the "sm_vip" story modules that are in progress; when exactly two are
                // running, this event does not start.
                var storyModulesCount = storyModuleList.Count(s => s.id.StartsWith("sm_vip") && s.CompletionState == CompletionState.IN_PROGRESS);

                if (storyModulesCount == 2)
                {
                    return false;
                }
            }

            // Also blocked when the city was too small or no start and end pair was found.
            return this.canSpawnEvent && base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            return 1;
        }
    }
}
