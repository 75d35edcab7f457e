/*
 * Default unit state. In DUTY game mode, setting IDLE flags the unit to return to its normal
 * position, which defaults to the squad's AssignedToPlace. CustomUpdate first hands an idle unit
 * with no tasks back to its dispatcher when it has one; otherwise, if flagged, it sends the unit
 * to that position without taking it from the dispatcher.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.units.unitStates
{
    public class UnitNormalState : UnitState
    {
        public bool gotoNormalPosition = false;
        public Vector3? normalPosition = null;
        /// <summary>
        /// Time of the last flag or move; both paths wait more than 0.1 s after it. Example: IDLE
        /// at 5.00 s sets the flag, and a second IDLE at 5.05 s is skipped because 0.05 is not over
        /// 0.1.
        /// </summary>
        private float timeGotoNormalPosition;
        /// <summary>
        /// Position at the last move order; starts at the zero vector.
        /// </summary>
        private Vector3 lastPosition;

        public UnitNormalState(Unit unit, TaskExecuter taskExecuter) : base(unit, taskExecuter)
        {
        }

        public override void SetStatus(UnitStatusType status)
        {
            base.SetStatus(status);
            if (status == UnitStatusType.IDLE)
            {
                if(Time.time - timeGotoNormalPosition > 0.1f)
                {
                    if (managers.GameManager.instance != null && managers.GameManager.instance.GameMode == managers.GameMode.DUTY)
                    {
                        timeGotoNormalPosition = Time.time;
                        this.gotoNormalPosition = true;
                        // Fixed on first use; later IDLE calls reuse it even if the squad's
                        // AssignedToPlace changes.
                        if (!this.normalPosition.HasValue) this.normalPosition = this.unit.Squad.AssignedToPlace;
                    }
                }
            }
        }

        public override void OnStateEnter()
        {
            this.unit.tag.RestoreAlpha();
            base.OnStateEnter();
        }

        public override void CustomUpdate()
        {
            // Returning to the dispatcher wins; the go-home branch runs only when the unit has no
            // dispatcher.
            if (!this.unit.GetTaskExecuter().HasAnyTask && !this.unit.ControlledByDispatcher && this.unit.Dispatcher != null)
            {
                this.unit.ReturnToDispatcher();
            }
            else if (gotoNormalPosition && !this.unit.GetTaskExecuter().HasAnyTask && !this.unit.ControlledByDispatcher && this.unit.Dispatcher == null && Time.time - timeGotoNormalPosition > 0.1f && Vector3.Distance(lastPosition, unit.gameObject.transform.position) > 0.01f)
            {
                // Reached only if the unit has moved more than 0.01 units since the last move
                // order; a unit still where it was last sent stays flagged without a new move.
                lastPosition = unit.gameObject.transform.position;
                this.gotoNormalPosition = false;
                if (!this.normalPosition.HasValue) this.normalPosition = this.unit.Squad.AssignedToPlace;
                this.unit.MoveToPosition(this.normalPosition.Value, false);
                timeGotoNormalPosition = Time.time;
            }
        }
    }
}
