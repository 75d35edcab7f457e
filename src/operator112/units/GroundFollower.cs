/*
 * A road-bound unit that turns moves into RoadMoveTask, follow targets into routes to the node
 * they are attached to, and chases into ChaseTask. When burned by a big fire it drops all its
 * tasks and escapes. The escape task receives the interrupted task.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class GroundFollower : Unit, IRoadMover, IHasTaskExecuter
    {
        public override void EnqueueMoveTask(Vector3 target, bool assignDispatcherPosition = false)
        {
            // The target is clamped with PathfindingUtils only when both conditions hold. First,
            // the unit has no current road or its roadClass is above -50. Second, the
            // groundFollowerOptymalization flag is off.
            if ((currentRoad == null || currentRoad.roadClass > -50) && !Singleton<Config>.instance.devConfig.optimizationConfig.groundFollowerOptymalization)
            {
                target = PathfindingUtils.ClampUnitTargetPoint(target);
            }
            TryEnqueueTask(new RoadMoveTask(this, target, assignDispatcherPosition: assignDispatcherPosition));
        }

        public override void EnequeueChaseTask(TaskExecuter target)
        {
            TryEnqueueTask(new ChaseTask(this, target));
        }

        public override void Burn(BigFireGrid damageDealer)
        {
            // The current task is read before AbortAllTasks so it can be passed to
            // EscapeFromBigFireTask afterwards.
            ITask currentTask = base.CurrentTask;
            AbortAllTasks();
            TryEnqueueTask(new EscapeFromBigFireTask(this, damageDealer, currentTask));
        }

        public override ITaskWithDestination GetMoveTask(Vector3 target, bool exactPosition = false, bool fromPatrolTask = false)
        {
            return new RoadMoveTask(this, target, drawLine: true, 0, exactPosition, null, canBeStopped: true, fromPatrolTask);
        }

        public override GenericTask GetMoveTask(IFollowable target)
        {
            // The route goes to the target's AttachedToNode rather than its exact position.
            return new RoadMoveTask(this, target.AttachedToNode);
        }
    }
}
