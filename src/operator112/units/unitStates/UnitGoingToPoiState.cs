/*
 * Unit state for the trip to a point of interest: the siren runs from entry until the current task
 * finishes, when the squad is marked as in base.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.units;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitGoingToPoiState : UnitState
    {
        public UnitGoingToPoiState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            this.unit.TurnOnSiren();
        }

        public override void OnTaskFinish()
        {
            this.unit.TurnOffSiren();
            if(unit.Squad != null)
                this.unit.Squad.isInBase = true;
            this.unit.CheckIfAreaChanged();

            // IDLE only when the unit is in a district and not on a patrol; unlike the base
            // version, an ExtinguishAnyGridFireTask does not prevent it.
            if(this.unit.District != null && this.unit.CurrentTask as PatrolTask == null)
            {
                this.SetStatus(UnitStatusType.IDLE);
            }
        }
    }
}
