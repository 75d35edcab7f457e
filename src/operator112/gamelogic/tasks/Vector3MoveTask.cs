/*
 * Follows a list of world positions directly, using an identity position function and the
 * executer's effective speed. Like OnsiteFollowTask, it clears the optional LogicObject's static
 * flag when started and sets it again on abort or end, then calls the base behavior.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class Vector3MoveTask : PathMoveTask<Vector3>
    {
        private LogicObject logicObject;

        /// <summary>
        /// No path listener is passed, so reaching the end only returns null.
        /// </summary>
        public Vector3MoveTask(IHasTaskExecuter taskExecuter, IEnumerable<Vector3> pathMarkers, LogicObject logicObject, bool drawLine = true) : base(taskExecuter, pathMarkers, IDENTITY, null, drawLine)
        {
            this.logicObject = logicObject;
        }

        private static System.Func<Vector3, Vector3> IDENTITY = v => v;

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
    }
}
