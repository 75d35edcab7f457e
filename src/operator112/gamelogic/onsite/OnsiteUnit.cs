/*
 * Base for units on the onsite map. On Awake it caches the TooltipTrigger and the TaskExecuter and
 * sets the executer's speed and reach limits, and it reports the ONSITE_UNITS update category.
 * Touching units are nudged by a push that OnCollisionStay records and the next CustomUpdate
 * applies once.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using TMPro;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public abstract class OnsiteUnit : Updatable, IHasTaskExecuter, IOnsiteViewObject
    {
        public enum OnsiteStatusType
        {
            THINKING,
            RETURNING,
            FIGHTING,
            AIDING,
            WORKING,
            WRITING_TICKET,
            EXTINGUISHING_FIRE,
            MOVING,
            TRANSPORTING_INJURED,
            HANDCUFFING,
            TRANSPORTING_SUSPECT,
            REPRIMAND
        }

        protected TooltipTrigger tooltipTrigger;
        protected TaskExecuter taskExecuter;
        protected UpdateCategory updateCategory = UpdateCategory.ONSITE_UNITS;
        /// <summary>
        /// Pending push from OnCollisionStay; null when there is none.
        /// </summary>
        private Vector3? move;

        private void Awake()
        {
            tooltipTrigger = GetComponent<TooltipTrigger>();
            taskExecuter = GetComponent<TaskExecuter>();
            taskExecuter.maxSpeed = 1.39f;
            taskExecuter.reachDistance = 1.2f;
            taskExecuter.reachDistancePow2 = 0.0001f;
        }

        public virtual TooltipTrigger DisplayInfo()
        {
            return null;
        }

        public override void CustomUpdate()
        {
            if (move != null)
            {
                // Moves at 10 units per second along move for one frame, then clears it; a later
                // collision before that overwrites an earlier one.
                transform.position += (Vector3)move * 10 * Time.deltaTime;
                move = null;
            }
        }

        public TaskExecuter GetTaskExecuter()
        {
            return taskExecuter;
        }

        public override UpdateCategory GetUpdateCategory()
        {
            return updateCategory;
        }

        /// <summary>
        /// A subclass OnDestroy hides this one, so it must call this method to close an open
        /// tooltip.
        /// </summary>
        public void OnDestroy()
        {
            if(tooltipTrigger.displayed)
                tooltipTrigger.HideToolTip();
        }

        public void OnCollisionStay(Collision collision)
        {
            Vector3 delta = collision.transform.position - transform.position;
            // Acts only when the other object is within 0.5 units (squared distance under 0.25).
            if (delta.sqrMagnitude < 0.5f * 0.5f)
            {
                delta.y = 0;
                move = delta.normalized;
                // The direction is the flattened offset to the other object, normalized. At the
                // same spot it normalizes to zero, so a random horizontal vector with components
                // in -1..1 is used instead.
                if (move.Value.sqrMagnitude <= 0.11f)
                    move = new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f));
            }
        }
    }

    public static class OnsiteUnitHelper
    {
        public static string GetWeaponString(string weapon)
        {
            // Returns the literal "None" for an empty or null weapon id.
            return !string.IsNullOrEmpty(weapon) ? GameContent.instance.GetEquipmentTypeById(weapon).Name : "None";
        }
    }
}
