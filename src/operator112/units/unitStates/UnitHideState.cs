/*
 * Unit state for a deployed unit. Entering deselects it, aborts every task, takes it, sets
 * DEPLOYED, announces the deployment on the radio and minimizes its tag; exiting sets IDLE and
 * maximizes the tag. While active, speed is zero and every order, task callback and status change
 * is ignored.
 */
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitHideState : UnitState
    {
        public UnitHideState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override float SpeedModifier
        {
            get
            {
                // Logs on every read, and reading it requires unit.Squad to be set.
                Debug.LogFormat("Unit of squad: {0} is deployed", unit.Squad.Name);
                return 0;
            }
        }
        public override void OnStateEnter()
        {
            if (MonoBehaviourSingleton<managers.GameManager>.instance != null)
                MonoBehaviourSingleton<managers.GameManager>.instance.DeselectUnit(unit);
            else
                this.unit.Deselect();

            this.unit.AbortAllTasks();
            this.unit.TakeUnit();
            // base.SetStatus is needed because this class's SetStatus override discards every
            // status.
            base.SetStatus(UnitStatusType.DEPLOYED);
            this.unit.TellOnRadioDeployStart();
            this.unit.tag.Minimalize();
        }

        public override void OnStateExit()
        {
            // No earlier status is remembered, unlike the dead and immobilized states, so exit
            // always lands on IDLE.
            base.SetStatus(UnitStatusType.IDLE);
            this.unit.tag.Maximize();
        }

        /// <summary>
        /// Empty, so Destroyed and any outside status request leave DEPLOYED in place.
        /// </summary>
        public override void SetStatus(UnitStatusType status)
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

        public override void TryEnqueueTask(gamelogic.tasks.ITask task)
        {
        }

        public override void AbortAllTasks()
        {
        }

        public override void AbortCurrentTask()
        {
        }

        public override void OnTaskAbort()
        {
        }

        public override void OnTaskFinish()
        {
        }

        public override void TakeBurningDamage(gamelogic.city.BigFireGrid damageDealer)
        {
        }

        public override void TryTransportToPOI(gamelogic.tasks.TransportToPOITask task)
        {
        }

        public override void TransportedToPOI()
        {
        }

        public override void EnqueueSolveIncidentTask(Scene scene, bool abortCurrent = false, bool moveToIncident = true)
        {
        }
    }
}
