/*
 * Unit state that swallows orders: every override here is empty except TryEnqueueTask, which only
 * logs, so tasks, moves, aborts, fighting, fire damage, transport requests and status changes are
 * dropped while it is active. OnStateEnter, OnStateExit, TransportedToPOI, SpeedModifier and
 * TryEnqueueTaskAsFirst keep the UnitState behavior.
 */
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitDontDisturbState : UnitState
    {

        public UnitDontDisturbState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override void AbortAllTasks()
        {
        }

        public override void AbortCurrentTask()
        {
        }

        public override void EnqueueSolveIncidentTask(Scene scene, bool abortCurrent = false, bool moveToIncident = true)
        {
        }

        public override void MemberFighting()
        {
        }

        public override void MemberStopsFighting()
        {
        }

        public override void MoveToPosition(Vector3 position, bool takeFromDispatcher = true)
        {
        }

        public override void OnTaskAbort()
        {
        }

        public override void OnTaskFinish()
        {
        }

        /// <summary>
        /// Blocking SetStatus also makes Destroyed and the inherited TransportedToPOI leave the
        /// status unchanged.
        /// </summary>
        public override void SetStatus(UnitStatusType status)
        {
        }

        public override void TakeBurningDamage(BigFireGrid damageDealer)
        {
        }

        public override void TryEnqueueTask(ITask task)
        {
            // Calls GetType on the task, so the task must not be null.
            Debug.Log("Cant enqueue task: " + task.GetType() + " - unit in DontDisturbState");
        }

        public override void TryTransportToPOI(TransportToPOITask task)
        {
        }
    }
}
