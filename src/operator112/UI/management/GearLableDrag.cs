/*
 * Lets the player drag a gear label onto a team member tag to equip that gear. Starting a drag
 * clones the label's tooltip object and moves the clone with the mouse. Releasing it destroys the
 * clone and checks the collider underneath. For a team member tag it replays two clicks: first the
 * tag's gear button, then the label's own button.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management
{
    public class GearLableDrag : Draggable
    {
        [SerializeField]
        private GearLabel gearLabel;

        public override void InstantiateDraggedObject()
        {
            // The clone is parented three levels above the label's Parent so it is drawn over the
            // list, and it keeps its world position.
            DraggedObject = Instantiate(gearLabel.infoTooltipTrigger.gameObject, gearLabel.Parent.transform.parent.parent.parent, true);
            // The clone keeps the TooltipTrigger component, so it is disabled to stop tooltips
            // from popping up while dragging.
            DraggedObject.GetComponent<TooltipTrigger>().enabled = false; // Disable Tooltips
        }

        public override void MyOnBeginDrag(PointerEventData eventData)
        {
            DraggedObject.transform.position = Input.mousePosition;
        }

        public override void MyOnDrag(PointerEventData eventData)
        {
            if (DraggedObject != null)
            {
                DraggedObject.transform.position = Input.mousePosition;
            }
        }

        public override void MyOnEndDrag(PointerEventData eventData)
        {
            // The droppable is looked up before the clone is destroyed, because the lookup uses
            // the dragged object's position.
            Collider2D droppable = GetDroppableObjUnderDraggableObj();
            Destroy(DraggedObject);
            if (droppable != null)
            {
                ingame.DroppableType droppableType = droppable.GetComponent<Droppable>().droppableType;
                // Only TEAMMEMBER_TAG drops do anything; other droppable types are ignored.
                switch (droppableType)
                {
                    case ingame.DroppableType.TEAMMEMBER_TAG:
                        HandelTeamMemberTag(droppable);
                        break;
                }
            }
            else
            {
                Debug.Log("Not found any collider under draggable object");
            }
        }

        private void HandelTeamMemberTag(Collider2D hittedCollier)
        {
            TeamMemberTag teamMemberTag = hittedCollier.gameObject.GetComponent<TeamMemberTag>();
            // The tag's gear button is clicked first and the label's button second, so a drop does
            // the same as clicking the member's gear slot and then the gear.
            teamMemberTag.gearButton.onClick.Invoke();
            gearLabel.button.onClick.Invoke();
        }
    }
}
