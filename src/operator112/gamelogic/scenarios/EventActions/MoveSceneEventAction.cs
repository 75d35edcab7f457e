/*
 * Moves one scene of an incident toward a target by queuing a movement task on the scene's task
 * executer. Execute starts a coroutine that may swap in the incident from the current call and
 * waits a bounded number of frames for it to have scenes. It then attaches a SceneMovement
 * component, chooses a destination, and queues a running-away, flying, water or road task, in that
 * order of precedence. If an onFinish callback was given, it is hooked to the executer's
 * task-finished event. Any error is logged and reported through onFinish.
 */
using System;
using System.Collections;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class MoveSceneEventAction : IEventAction, ICallSource
    {
        /// <summary>
        /// A shared response object, so the coroutine writing responseObject changes what every
        /// holder of this object sees.
        /// </summary>
        private CoroutineResponse<Incident> mainIncident;
        private float speed;
        private float? timeFly;
        private Action onFinish;
        private Vector3 moveTo;
        private CoroutineResponse<Incident> moveToIncident;
        private bool canFly;
        private bool drawPath;
        private bool useCallScene;
        private string sceneId;
        private bool isRunningAway;
        private bool isOnWater;
        /// <summary>
        /// canFly defaults to true, and flying takes precedence over water and road movement, so
        /// those two modes need canFly set to false.
        /// </summary>
        public MoveSceneEventAction(ref CoroutineResponse<Incident> mainIncident, float speed = 5f,
            CoroutineResponse<Incident> moveToIncident = null, Vector3 moveTo = default, Action onFinish = null,
            object delayBeforeExecution = null, bool canFly = true, bool isRunningAway = false, bool drawPath = true, bool useCallScene = false, bool waitForFinish = false, string sceneId = null, float? timeFly = null, bool isOnWater = false)
        {
            this.mainIncident = mainIncident;
            this.speed = speed;
            this.timeFly = timeFly;
            this.moveToIncident = moveToIncident;
            this.moveTo = moveTo;
            this.canFly = canFly;
            this.DelayBeforeExecution = delayBeforeExecution;
            this.onFinish = onFinish;
            this.drawPath = drawPath;
            this.useCallScene = useCallScene;
            this.WaitForFinish = waitForFinish;
            this.sceneId = sceneId;
            this.isRunningAway = isRunningAway;
            this.isOnWater = isOnWater;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(MoveSceneExecute());
        }

        public void UnhookStaticEvent()
        {

        }
        private IEnumerator MoveSceneExecute()
        {
            // Overrides the given incident only when useCallScene is set and the whole call-window
            // chain is non-null. Otherwise it keeps the current value.
            mainIncident.responseObject = useCallScene && GameManager.instance.incidentInfo.CallWindow != null &&
                                          GameManager.instance.incidentInfo.CallWindow.currentConversationScene != null &&
                                          GameManager.instance.incidentInfo.CallWindow.currentConversationScene.incident != null
                ? GameManager.instance.incidentInfo.CallWindow.currentConversationScene.incident
                : mainIncident.responseObject;

            int counter = 0;
            // The counter rises before each yield and is checked after it. The incident therefore
            // gets 101 frames to appear before the coroutine gives up and calls onFinish.
            while (mainIncident.responseObject == null || mainIncident.responseObject.scenes.IsNullOrEmpty())
            {
                Debug.LogError("Waiting for incident or scene");
                counter++;
                yield return null;
                if (counter > 100)
                {
                    onFinish?.Invoke();
                    yield break;
                }
            }

            try
            {
                // Picks the scene whose id equals sceneId, or the first scene when no id is given.
                // A missing id match yields null and goes to the catch below.
                var scene = !string.IsNullOrEmpty(sceneId)
                    ? mainIncident.responseObject.scenes.FirstOrDefault(s => s.IncidentScene.id.Equals(sceneId))
                    : mainIncident.responseObject.scenes[0];
                if(scene == null)
                    throw new Exception("MoveSceneEventAction failed, because given scene is empty");
                scene.onMove = true;
                var move = scene.gameObject.AddComponent<SceneMovement>();
                move.Init(scene, false, isRunningAway);
                scene.sceneMovement = move;
                var taskExecuter = scene.sceneMovement.GetTaskExecuter();
                taskExecuter.defaultUpdateCategory = UpdateCategory.MAP_UNITS;

                // Vector3.zero means that no target was given. In that case the destination is the
                // BORDER_ROAD spawn point farthest from the scene, so the origin itself cannot be
                // chosen as a target.
                var movePosition = moveTo == Vector3.zero
                    ? GameManager.instance.CityArea
                        .GetFarthestSpawnpointOfType(PoiType.BORDER_ROAD, taskExecuter.transform.position).position
                    : moveTo;

                // A target incident overrides both moveTo and the border fallback with the
                // position of its first scene.
                if (moveToIncident != null)
                {
                    movePosition = moveToIncident.responseObject.scenes[0].transform.position;
                }

                if (isRunningAway)
                {
                    taskExecuter.EnqueueTask(new RunningAwayTask(move, movePosition, false, true));
                }
                else if(canFly)
                {
                    taskExecuter.EnqueueTask(
                        new AirFlyTask(taskExecuter, movePosition, speed, drawPath, timeFly));
                }
                else if (isOnWater)
                {
                    AddWaterFollowerComponents(scene);
                    taskExecuter.EnqueueTask(new WaterMoveTask(taskExecuter, movePosition, true, drawPath));
                }
                else
                {
                    taskExecuter.EnqueueTask(new RoadMoveTask(scene.sceneMovement, movePosition, drawPath, canBeStopped: scene.IncidentScene.ignorable));
                }
            }
            catch(Exception e)
            {
                // Errors during setup are logged and onFinish is called directly, because no
                // task-finished handler has been attached yet.
                Debug.LogError(e);
                onFinish?.Invoke();
                yield break;
            }

            // Looks the scene up again, the same way as above, to reach the executer that the task
            // was queued on.
            if (onFinish != null)
            {
                try
                {
                    var scene = !string.IsNullOrEmpty(sceneId)
                        ? mainIncident.responseObject.scenes.FirstOrDefault(s => s.IncidentScene.id.Equals(sceneId))
                        : mainIncident.responseObject.scenes[0];
                    TaskExecuter taskExecuter = scene.sceneMovement.GetTaskExecuter();
                    taskExecuter.OnTaskFinished += MoveFinish;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            // The coroutine ends one frame after setup, so ActionCoroutine finishing does not mean
            // the move is done. Completion is reported only through onFinish.
            yield return null;
        }

        private void MoveFinish()
        {
            // Invoked from each OnTaskFinished event. It is only attached when onFinish is not
            // null, so the direct call cannot hit a null delegate here.
            onFinish();
        }
        public int GetCallCount()
        {
            return 0;
        }

        /// <summary>
        /// Attaches RadiusModifier and FunnelModifier path modifiers from the Pathfinding library
        /// to the scene object. It is called before the water task is queued.
        /// </summary>
        public void AddWaterFollowerComponents(Scene scene)
        {
            RadiusModifier radiusModifier = scene.gameObject.AddComponent<RadiusModifier>();
            radiusModifier.radius = 0.05f;
            radiusModifier.detail = 1;
            scene.gameObject.AddComponent<FunnelModifier>();
        }
    }
}
