/*
 * Unit state for a dead unit. Entering deselects the unit, fades its tag, aborts every task, shows
 * the status icon and forces DEAD while remembering the previous status. While it is active,
 * nearly every action override is empty, so orders, movement, fighting and fire damage are
 * ignored. Status writes through SetStatus are dropped until OnStateExit sets canChangeStatus;
 * exit restores the tag, sets the icon's visibility from the extra-info layer and re-applies the
 * remembered status.
 */
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitDeadState : UnitState
    {

        /// <summary>
        /// Status held before death, captured on entry and re-applied on exit.
        /// </summary>
        private UnitStatusType hiddenStatus;
        /// <summary>
        /// Starts false, so the SetStatus override drops every status change; OnStateExit sets it
        /// and nothing here clears it again.
        /// </summary>
        private bool canChangeStatus;

        public UnitDeadState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override float SpeedModifier
        {
            get
            {
                // Logs on every read, and reading it requires unit.Squad to be set.
                Debug.LogFormat("Unit of squad: {0} is dead", unit.Squad.Name);
                return 0; 
            }
        }

        public override void OnStateEnter()
        {
            // Captured before SetStatus(DEAD) below overwrites UnitStatus.
            this.hiddenStatus = UnitStatus;

            // Uses the GameManager's deselect when a manager instance exists; without one, the
            // unit deselects itself.
            if(MonoBehaviourSingleton<managers.GameManager>.instance != null)
                MonoBehaviourSingleton<managers.GameManager>.instance.DeselectUnit(unit);
            else
                this.unit.Deselect();

            this.unit.tag.ReduceAlpha(false);
            this.unit.AbortAllTasks();
            this.unit.TakeUnit();
            this.unit.statusDisplay.gameObject.SetActive(true);

            // base.SetStatus skips this class's override, which would drop the change while
            // canChangeStatus is false.
            base.SetStatus(UnitStatusType.DEAD);
        }

        public override void OnStateExit()
        {
            if (unit != null)
            {
                this.unit.tag.RestoreAlpha();
            }
            canChangeStatus = true;

            if (unit != null && unit.statusDisplay != null)
                this.unit.statusDisplay.gameObject.SetActive(UI.ViewData.layerVisibility[UI.MapLayer.EXTRA_UNIT_INFO]);
            // Uses base.SetStatus, so the restore does not depend on canChangeStatus.
            base.SetStatus(this.hiddenStatus);
        }

        public override void SetStatus(UnitStatusType status)
        {
            if(canChangeStatus) base.SetStatus(status);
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

        public override void TryEnqueueTask(ITask task)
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

		public override void TakeBurningDamage(BigFireGrid damageDealer)
		{
		}

        public override void TryTransportToPOI(TransportToPOITask task)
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
