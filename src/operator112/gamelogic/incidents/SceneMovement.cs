/*
 * Makes an incident scene flee across the road network or across water as a vehicle. Init adds a
 * TaskExecuter component, resolves the vehicle type, sets the seeker's off-road penalty and starts
 * moving by enqueueing a run-away task. From then on the TaskExecuter holds the speed, path and
 * attached position that the tasks and the IRoadMover members share. EffectiveSpeed supplies the
 * travel distance for each frame, and CustomUpdate keeps the scene's district in step with
 * currentRoad. StopMoving ends the chase for good by marking the scene caught.
 */
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class SceneMovement : Updatable, IRoadMover, IHasTaskExecuter
    {
        public bool onMove;
        public bool avoidPolice;
        public bool easyCatch;
        /// <summary>
        /// Speed cap used on roads with traffic: the vehicle's MaxSpeed scaled by
        /// TrafficSpeedModif, computed once in Init.
        /// </summary>
        private float trafficMaxSpeed;
        private Scene scene;
        public Scene Scene
        {
            get { return scene; }
        }

        // IRoadMover fields
        public Vector3 AttachedToNode
        {
            get { return taskExecuter.AttachedToNode; }
            set { taskExecuter.AttachedToNode = value; }
        }

        public NavConnection currentRoad { get; set; }
        public NavNode currentNode { get; set; }
        private VehicleInstance vehicleInstance;
        private TaskExecuter taskExecuter;
        private const float REACH_DISTANCE = 0.05f;

        private UpdateCategory updateCategory = UpdateCategory.MAP_UNITS;

        public event System.Action SceneEnd = delegate { };

        /// <summary>
        /// Set by StopMoving and never cleared in this class. Once true, CustomUpdate no longer
        /// restarts movement and CheckIfStop does nothing.
        /// </summary>
        private bool caught = false;

        private float incidentMovementSpeedModifier;

        /// <summary>
        /// Each read adds acceleration times game delta to the executer's speed, caps it at
        /// maxSpeed, applies road limits and returns speed times delta as this frame's distance.
        /// Reading it more than once per frame therefore accelerates more than once.
        /// </summary>
        public float EffectiveSpeed
        {
            get
            {
                taskExecuter.speed += taskExecuter.acceleration * TimeController.GameTimeDelta;
                if (taskExecuter.speed > taskExecuter.maxSpeed)
                {
                    taskExecuter.speed = taskExecuter.maxSpeed;
                }

                if (currentRoad != null)
                {
                    // Road classes at or below -50 cap speed at the off-road fraction of maxSpeed.
                    // Classes between -50 and 0 get no road limit.
                    if (currentRoad.roadClass <= -50)
                    {
                        taskExecuter.speed = Mathf.Min(taskExecuter.speed,
                            taskExecuter.maxSpeed * vehicleInstance.VehicleType.OffroadSpeedModif);
                    }
                    else if (currentRoad.roadClass >= 0)
                    {
                        // The larger of the congestion-clamped speed and the speed capped at
                        // trafficMaxSpeed wins, so congestion slows the scene no further than its
                        // own traffic cap. Example: speed 20, congestion clamp 8 and
                        // trafficMaxSpeed 12 give max(8, 12) = 12.
                        var speedWithTraffic = TrafficCongestionUpdater.ClampSpeedWithTraffic(currentRoad,
                            taskExecuter.speed);
                        var maxSpeedClampByTrafficScene = Mathf.Min(taskExecuter.speed, trafficMaxSpeed);

                        taskExecuter.speed = Mathf.Max(speedWithTraffic, maxSpeedClampByTrafficScene);
                    }
                }


                return taskExecuter.speed * TimeController.GameTimeDelta;
            }
        }

        /// <summary>
        /// Has to run before Start and CustomUpdate, since both read taskExecuter and
        /// vehicleInstance, which are created here. Passing shouldUseRunAwayTask as false starts
        /// movement without queueing a flee task.
        /// </summary>
        public void Init(Scene scene, bool shouldUseRunAwayTask = true, bool shouldAvoidPolice = false)
        {
            this.scene = scene;

            easyCatch = scene.IncidentScene.easyCatch;

            avoidPolice = shouldAvoidPolice;

            taskExecuter = gameObject.AddComponent<TaskExecuter>();
            taskExecuter.defaultUpdateCategory = UpdateCategory.MAP_UNITS;
            incidentMovementSpeedModifier = Config.instance.devConfig.incidents.incidentMovementSpeedModifier;

            // A scene without a vehicle still moves: it logs a warning and uses a fixed fallback
            // vehicle id.
            if (scene.IncidentScene.vehicle != null)
            {
                vehicleInstance = new VehicleInstance(scene.IncidentScene.vehicle);
            }
            else
            {
                Debug.LogWarning("Scene " + scene.IncidentScene.id +
                                 " has the property onMove, but has no vehicle defined");
                vehicleInstance = new VehicleInstance("ve_medvan");
            }

            trafficMaxSpeed = MetricUnits.KmH(vehicleInstance.VehicleType.MaxSpeed *
                                              vehicleInstance.VehicleType.TrafficSpeedModif);

            var seeker = this.Scene.GetComponent<Seeker>();
            // The off-road tag penalty depends on the vehicle type, so path search weighs off-road
            // links for this particular vehicle.
            if (seeker != null)
            {
                seeker.tagPenalties[RoadGraph.OFFROAD] =
                    SquadMarkerCreator.OffroadPenalty(vehicleInstance.VehicleType);
            }

            // Anchors the executer at the scene's current position before any task runs.
            AttachedToNode = scene.transform.position;

            canStop = scene.IncidentScene.canStop;
            StartMoving(shouldUseRunAwayTask);
        }

        void Start()
        {
            // Acceleration is set only here. StopMoving zeroes it, and nothing in this class
            // restores it.
            taskExecuter.acceleration = MetricUnits.KmH(vehicleInstance.VehicleType.Acceleration);
            // reachDistancePow2 must be recomputed whenever reachDistance changes.
            taskExecuter.reachDistance = REACH_DISTANCE;
            taskExecuter.reachDistancePow2 = taskExecuter.reachDistance * taskExecuter.reachDistance;
        }

        public override void CustomUpdate()
        {
            // Restarts movement when the incident scene's onMove flag is true while this component
            // is idle, unless the scene was caught. This StartMoving call also queues a new
            // run-away task.
            if (scene.IncidentScene.onMove != onMove && scene.IncidentScene.onMove &&
                !caught)
            {
                StartMoving();
            }

            if (scene.Activated && onMove)
            {
                var district = scene.MyDistrict;

                // Re-resolves the district when currentRoad is not among the district's
                // connections, or when there is no district or no connection list.
                if (district != null && district.NavConnections != null)
                {
                    if (!district.NavConnections.Contains(currentRoad))
                    {
                        scene.FindNewDistrict(currentRoad);
                    }
                }
                else
                {
                    scene.FindNewDistrict(currentRoad);
                }
            }
        }

        private void StartMoving(bool shouldUseRunAwayTask = true)
        {
            // Resets maxSpeed from the vehicle type scaled by the configured incident modifier,
            // which discards any earlier ChangeMaxSpeed adjustments.
            taskExecuter.maxSpeed = MetricUnits.KmH(vehicleInstance.VehicleType.MaxSpeed * incidentMovementSpeedModifier);
            if (shouldUseRunAwayTask)
            {
                RunAwayTask();
            }

            onMove = true;
            AttachedToNode = scene.transform.position;
        }

        public void StopMoving()
        {
            // Once the scene is stopped, repeated calls do nothing.
            if (!onMove)
            {
                return;
            }

            taskExecuter.speed = 0;
            taskExecuter.acceleration = 0;

            onMove = false;
            taskExecuter.myPath = null;
            taskExecuter.AttachedToNode = transform.position;
            // With path and tasks cleared and speed and acceleration at zero, the scene stays
            // parked where it is, and caught then blocks any restart.
            taskExecuter.AbortAllTasks();
            caught = true;
        }

        public void ChangeMaxSpeed(float value)
        {
            // Adds to the current cap rather than replacing it, so a negative value lowers it. The
            // next StartMoving overwrites the result.
            taskExecuter.maxSpeed += value;
        }

        /// <summary>
        /// Chance, taken from the incident scene, that a CheckIfStop call stops the scene. A value
        /// of 0 disables stopping.
        /// </summary>
        private float canStop;

        public void CheckIfStop()
        {
            if (canStop == 0 || caught)
                return;

            // Random.value lies in 0..1, so canStop 0.25 stops on roughly one call in four and 1
            // always stops.
            var prob = Random.value;

            if (prob <= canStop)
            {
                StopMoving();
            }
        }

        private void RunAwayTask()
        {
            // Water scenes flee with a water task, and the road run-away task is not queued for
            // them.
            if (scene.IncidentScene.Location.IsOnWater)
            {
                WaterRunAwayTask();
                return;
            }

            Vector3? moveTo = null;

            // For the configured final-chase incident, the target comes from
            // FinalChaseEvent.moveTo and the occurrence counter is increased. Every other incident
            // passes a null target.
            if (scene.IncidentScene.id.Equals(
                Config.instance.devConfig.game.specialIncidents
                    .incidentOccuringWhenSuspectRunAwayFromFinalChase))
            {
                moveTo = FinalChaseEvent.moveTo;
                FinalChaseEvent.runAwayFinalChaseOccurence++;
            }

            var task = new RunningAwayTask(this, moveTo);
            taskExecuter.EnqueueTask(task);
        }

        private void WaterRunAwayTask()
        {
            // A task is queued only when the location's district is a WaterDistrict; any other
            // district leaves nothing queued. The target is the coast point of the district's POI
            // that lies farthest from the current position.
            if (scene.IncidentScene.Location.district is WaterDistrict district)
            {
                PoiInfo poiInfo = (district.POI as WaterPOI).GetFarthestCoastPointByDistance(transform.position);

                WaterMoveTask task = new WaterMoveTask(this, poiInfo.position);

                taskExecuter.EnqueueTask(task);
            }
        }

        public TaskExecuter GetTaskExecuter()
        {
            return taskExecuter;
        }

        public override UpdateCategory GetUpdateCategory()
        {
            return updateCategory;
        }

        public void Escaped()
        {
            // Escape is reported as a timeout of the incident scene.
            scene.IncidentScene.TimeOut();
        }

        public void InvokeSceneEndEvent()
        {
            // SceneEnd starts as an empty delegate, so it has a handler even with no subscribers.
            SceneEnd?.Invoke();
        }
    }
}
