/*
 * Base for the unit state objects: each holds the unit and its TaskExecuter, and subclasses
 * override the virtual hooks to block or change behavior. The default hooks pass tasks straight to
 * the executer, map events to a status (moving to GOING, fighting to FIGHTING, transport to
 * GOING_TO_BASE, finishing or aborting to IDLE) and switch the siren. Status changes go through
 * SetStatus, which notifies unit.Status and raises the sorting-order event.
 */
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public abstract class UnitState
    {
        protected Unit unit;
        protected TaskExecuter taskExecuter;

        public UnitState(Unit unit, TaskExecuter taskExecuter)
        {
            this.unit = unit;
            this.taskExecuter = taskExecuter;
        }

        public UnitStatusType UnitStatus { get; protected set; }

        /// <summary>
        /// Defaults to 1; states that stop the unit return 0.
        /// </summary>
        public virtual float SpeedModifier { get { return 1; } }
        public virtual void SetStatus(UnitStatusType status) {
            // Normal path: only a real change notifies unit.Status and raises the sorting-order
            // event.
            if (this.UnitStatus != status) {
                this.UnitStatus = status;
                this.unit.Status.StatusChanged(this);
                this.unit.InvokeEventSetSortingOrderChange();
            } else if(this.unit != null && this.unit.Status != null && this.unit.Status.currentState != null && this.unit.Status.currentState.UnitStatus != status) {
                // Second path: the stored value already matches, but the unit's current state
                // reports a different status, so the change is pushed again. Example: stored IDLE
                // while currentState shows GOING re-applies IDLE.
                if (!Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs) Debug.Log("Preventym error status not change");
                this.UnitStatus = status;
                this.unit.Status.StatusChanged(this);
                this.unit.InvokeEventSetSortingOrderChange();
            }
        }

        public virtual void OnStateEnter()
        {

        }

        public virtual void OnStateExit()
        {

        }

        public virtual void TryEnqueueTask(ITask task)
        {
            this.taskExecuter.EnqueueTask(task);
        }

        public virtual void TryEnqueueTaskAsFirst(ITask task)
        {
            this.taskExecuter.EnqueueTaskAsFirst(task);
        }

        public virtual void AbortAllTasks()
        {
            this.taskExecuter.AbortAllTasks();
        }

        public virtual void AbortCurrentTask()
        {
            this.taskExecuter.AbortCurrentTask();
        }

        public virtual void CustomUpdate()
        {

        }

        public virtual void OnTaskAbort()
        {
            this.unit.TurnOffSiren();
            // Patrolling squads keep their status on abort; a unit without a squad always goes
            // IDLE.
            if (this.unit.Squad == null || !this.unit.Squad.isPatrollingOn)
                this.SetStatus(UnitStatusType.IDLE);
        }

        public virtual void OnTaskFinish()
        {
            this.unit.TurnOffSiren();
            this.unit.CheckIfAreaChanged();

            // Example: a unit in a district whose CurrentTask is a PatrolTask or an
            // ExtinguishAnyGridFireTask keeps its status; with no district, the status never
            // changes here.
            if (this.unit.District != null && this.unit.CurrentTask as PatrolTask == null && this.unit.CurrentTask as ExtinguishAnyGridFireTask == null)
            {
                this.SetStatus(UnitStatusType.IDLE);
            }

        }

        public virtual void TakeBurningDamage(BigFireGrid damageDealer)
        {
            // No burn damage while escaping a big fire.
            if(this.unit.CurrentTask as EscapeFromBigFireTask == null)
            {
                this.unit.Burn(damageDealer);
            }
        }

        public virtual void MoveToPosition(Vector3 position, bool takeFromDispatcher = true)
        {
            // Aborts on the executer directly, skipping any AbortAllTasks override, and sets GOING
            // before taking the unit and queueing the move.
            this.taskExecuter.AbortAllTasks();
            this.SetStatus(UnitStatusType.GOING);
            this.unit.TakeUnit(takeFromDispatcher);
            this.unit.EnqueueMoveTask(position, takeFromDispatcher);
        }

        public void Destroyed()
        {
            // Non-virtual, but it goes through the virtual SetStatus, so states that block status
            // changes also block INACTIVE.
            this.SetStatus(UnitStatusType.INACTIVE);
        }

        public virtual void MemberFighting()
        {
            this.SetStatus(UnitStatusType.FIGHTING);
        }

        public virtual void MemberStopsFighting()
        {
            this.SetStatus(UnitStatusType.SOLVING_INCIDENT);
        }

        public virtual void TryTransportToPOI(TransportToPOITask task)
        {
            this.unit.TryEnqueueTaskAsFirst(task);
            this.unit.TurnOnSiren();
            // In the immobilized state this SetStatus only updates the saved status, which exit
            // then shows.
            SetStatus(UnitStatusType.GOING_TO_BASE);
        }

        public virtual void TransportedToPOI()
        {
            this.unit.TurnOffSiren();
            // The status is set before the switch to the normal state.
            this.SetStatus(UnitStatusType.IDLE);
            this.unit.SetNormalState();
        }

        public virtual void EnqueueSolveIncidentTask(Scene scene, bool abortAllTask = false, bool moveToIncident = true)
        {
            if(abortAllTask)
                this.AbortAllTasks();
            // Goes through the virtual TryEnqueueTask, so states that block it drop the solve task
            // unless they override this method, as the immobilized state does.
            this.TryEnqueueTask(new SolveSceneTask(this.unit, scene, this.unit.Squad, moveToIncident));
        }
    }
}
