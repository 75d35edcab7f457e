/*
 * Moves an executer along an onsite-scene path to a GameObject's position or a fixed point. The
 * path is computed once in the constructor. The enumerator is advanced twice, so the first target
 * is the path's second point rather than the start. While moving, the optional LogicObject is made
 * non-static, and it is set static again on abort or end. GetTarget moves to the next point when
 * the executer is near the current one and returns null after the last.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class OnsiteFollowTask : BaseMoveTask
    {
        private GameObject target;
        private IEnumerator<Vector3> pathEnumerator;
        private OnsiteScene onsiteScene;
        private LogicObject logicObject;

        public OnsiteFollowTask(TaskExecuter taskExecuter, GameObject target, OnsiteScene onsiteScene, LogicObject logicObject, bool drawLine = true) : base(taskExecuter, drawLine)
        {
            this.target = target;
            this.onsiteScene = onsiteScene;
            this.logicObject = logicObject;
            // The target object's position is read only here; if it moves later, this path does
            // not change.
            MyPath = this.onsiteScene.GetPathTo(taskExecuter.transform.position, this.target.transform.position);
            pathEnumerator = MyPath.GetEnumerator();
            pathEnumerator.MoveNext();
            pathEnumerator.MoveNext();
            currentTarget = pathEnumerator.Current;
        }

        public OnsiteFollowTask(TaskExecuter taskExecuter, Vector3 targetPosition, OnsiteScene onsiteScene, LogicObject logicObject, bool drawLine = true) : base(taskExecuter, drawLine)
        {
            target = null;
            this.onsiteScene = onsiteScene;
            this.logicObject = logicObject;
            MyPath = this.onsiteScene.GetPathTo(taskExecuter.transform.position, targetPosition);
            pathEnumerator = MyPath.GetEnumerator();
            pathEnumerator.MoveNext();
            pathEnumerator.MoveNext();
            currentTarget = pathEnumerator.Current;
        }

        public override void TaskStarted()
        {
            if (logicObject != null)
                logicObject.SetStatic(false);
            base.TaskStarted();
        }

        public override void Abort()
        {
            if (logicObject != null)
                logicObject.SetStatic(true);
            base.Abort();
        }

        public override void TaskEnded()
        {
            if (logicObject != null)
                logicObject.SetStatic(true);
            base.TaskEnded();
        }

        /// <summary>
        /// Unlike PathMoveTask, reaching the end notifies no listener; the method simply returns
        /// null.
        /// </summary>
        protected override Vector3? GetTarget(Vector3 targetPos)
        {
            if (taskExecuter.IsNearTarget(targetPos))
            {
                if (pathEnumerator.MoveNext())
                {
                    return currentTarget = pathEnumerator.Current;
                }
                    
                return null;
            }
            return currentTarget = pathEnumerator.Current;
        }
    }
}
