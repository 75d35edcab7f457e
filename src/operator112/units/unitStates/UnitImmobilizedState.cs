/*
 * Unit state for a unit that cannot move, with its reasons held as ImmobilizedBy flags. Entering
 * saves the current status, aborts all tasks, fades the tag, takes the unit from the dispatcher
 * and shows IMMOBILIZED. While active, status requests only update the saved status, a transport
 * request is parked until exit, and only solve-scene tasks still get queued. MakeMobile clears a
 * reason and returns the unit to the normal state once none remain; an INCIDENT reason also clears
 * itself in CustomUpdate when the current task is not a SolveSceneTask and atOnsite is null.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitImmobilizedState : UnitState
    {
        /// <summary>
        /// Status to show once the unit is mobile again; SetStatus writes here while the visible
        /// status stays IMMOBILIZED.
        /// </summary>
        private UnitStatusType hiddenStatus;
        /// <summary>
        /// Stores the last transport request, made on exit; OnStateEnter and AbortAllTasks clear it.
        /// </summary>
        private TransportToPOITask awaitingTask;

        /// <summary>
        /// Bit flags combined with | and removed with &amp;~; the state only ends once they equal
        /// NONE.
        /// </summary>
        private ImmobilizedBy immobilizedBy;

        public UnitImmobilizedState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override float SpeedModifier { get
            {
                return 0; 
            } }

        public override void CustomUpdate()
        {
            base.CustomUpdate();
            // Example: with WEATHER and INCIDENT set and the scene task gone, INCIDENT is removed
            // but WEATHER keeps the unit immobilized.
            if ((this.immobilizedBy & ImmobilizedBy.INCIDENT) == ImmobilizedBy.INCIDENT)
            {
                if (!(this.unit.CurrentTask is SolveSceneTask) && this.unit.atOnsite == null)
                {
                    this.MakeMobile(ImmobilizedBy.INCIDENT);
                }
            }
        }

        public bool ImmobilizedByWeather { get { return (this.immobilizedBy & ImmobilizedBy.WEATHER) == ImmobilizedBy.WEATHER; } }

        public override void MemberFighting()
        {
        }

        public override void MemberStopsFighting()
        {
        }

        public override void OnStateEnter()
        {
            this.hiddenStatus = this.UnitStatus;
            this.awaitingTask = null;

            this.unit.AbortAllTasks();

            // Reads the flags, so a WEATHER reason must be added before entry to change how the
            // tag fades.
            this.unit.tag.ReduceAlpha(this.ImmobilizedByWeather);

            this.unit.TakeFromDispatcher();
            base.SetStatus(UnitStatusType.IMMOBILIZED);
        }

        public void AddReason(ImmobilizedBy immobilizedBy)
        {
            this.immobilizedBy |= immobilizedBy;
        }

        public void RemoveReason(ImmobilizedBy immobilizedBy)
        {
            this.immobilizedBy &= ~immobilizedBy;
        }

        public override void OnStateExit()
        {
            // Clears every reason, so a later entry starts with no flags until AddReason is called
            // again.
            this.immobilizedBy = ImmobilizedBy.NONE;
            this.unit.ReturnToDispatcher();
            this.unit.tag.RestoreAlpha();
            if (this.awaitingTask != null)
            {
                // Uses the base call so the task is queued as first; this class's override would
                // only park it again.
                base.TryTransportToPOI(this.awaitingTask);
                this.awaitingTask = null;
            }
            // Example: a replayed transport calls SetStatus(GOING_TO_BASE), which lands in
            // hiddenStatus via the override, so the unit ends up showing GOING_TO_BASE.
            base.SetStatus(this.hiddenStatus);
        }

        public override void MoveToPosition(Vector3 position, bool takeFromDispatcher = true)
        {
        }

        public override void TransportedToPOI()
        {
        }

        public override void SetStatus(UnitStatusType status)
        {
            // Only the saved status changes; IMMOBILIZED stays on display until exit.
            this.hiddenStatus = status;
        }

        /// <summary>
        /// Regular queueing is blocked; only EnqueueSolveIncidentTask gets through, via
        /// ForceEnqueueTask.
        /// </summary>
        public override void TryEnqueueTask(ITask task)
        {
        }

        public override void AbortAllTasks()
        {
            // Also drops a parked transport, so it is not replayed on exit.
            this.awaitingTask = null;
            base.AbortAllTasks();
        }

        private void ForceEnqueueTask(ITask task)
        {
            base.TryEnqueueTask(task);
        }

        /// <summary>
        /// Unlike the inherited version, the solve task is queued even while immobilized; with
        /// abortAllTask true, a parked transport is dropped too.
        /// </summary>
        public override void EnqueueSolveIncidentTask(Scene scene, bool abortAllTask = false, bool moveToIncident = true)
        {
            if(abortAllTask)
                this.AbortAllTasks();
            this.ForceEnqueueTask(new SolveSceneTask(this.unit, scene, this.unit.Squad, moveToIncident));
        }

        public override void TryTransportToPOI(TransportToPOITask task)
        {
            // Only the latest request is kept; a second call replaces the first.
            this.awaitingTask = task;
        }

        public void MakeMobile(ImmobilizedBy immobilizedBy)
        {
            this.RemoveReason(immobilizedBy);
            if(this.immobilizedBy == ImmobilizedBy.NONE)
            {
                this.unit.SetNormalState();
            }
        }
    }
}
