/*
 * Lets the player drag a team member's portrait out of a management label and drop it on a member
 * tag, a new-squad button, a district label or a district on the city map. At drag time a copy of
 * the label's person image is created and follows the mouse; on release the copy is destroyed, and
 * the Droppable under it chooses the handler. Every handler first makes its own selection and then
 * invokes the label's button onClick, so each successful drop ends the same way a click on the
 * label does. When nothing is found under the copy, a dispatcher can still be dropped straight
 * onto a map district.
 */
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.extensions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberGridLabelDrag : Draggable
    {
        [SerializeField] private TeamMemberLabel teamMemberLabel;

        public override void InstantiateDraggedObject()
        {
            // The copy is parented three levels above the label's Parent transform, and
            // worldPositionStays true keeps its world position when it is created.
            this.DraggedObject =
                Instantiate(this.teamMemberLabel.PersonImage.gameObject,
                    this.teamMemberLabel.Parent.transform.parent.parent.parent, true);
        }

        public override void MyOnBeginDrag(PointerEventData eventData)
        {
            // Unlike MyOnDrag there is no null check here, so DraggedObject must already exist
            // when dragging begins.
            this.DraggedObject.transform.position = Input.mousePosition;
        }

        public override void MyOnDrag(PointerEventData eventData)
        {
            if (this.DraggedObject != null)
            {
                this.DraggedObject.transform.position = Input.mousePosition;
            }
        }

        public override void MyOnEndDrag(PointerEventData eventData)
        {
            // The lookup is made under the dragged copy, so it has to run before the copy is
            // destroyed.
            Collider2D hittedCollider = GetDroppableObjUnderDraggableObj();

            Destroy(DraggedObject);

            if (hittedCollider != null)
            {
                // Assumes the hit collider carries a Droppable component; any DroppableType
                // without a case is ignored, and the label click is not invoked.
                switch (hittedCollider.GetComponent<Droppable>().droppableType)
                {
                    case DroppableType.TeamMemberTag:
                        HandelTeamMemberTag(hittedCollider);
                        break;
                    case DroppableType.AssignTeamMemberButton:
                        HandelAssignTeamMemberButton(hittedCollider);
                        break;
                    case DroppableType.DistrictLabel:
                        HandelDistrictLabel(hittedCollider);
                        break;
                }
            }
            else
            {
                // The miss is logged only when the map-drop path also declines the drop.
                if (!HandelDispatcherDropOnDistrict())
                {
                    Debug.Log("Not found any collider under draggable object");
                }
            }
        }

        private bool HandelDispatcherDropOnDistrict()
        {
            // Only dispatchers can be dropped on the map; every other type returns false here and
            // leads to the log message.
            if (teamMemberLabel.member.type != gamelogic.ManagementObject.ObjectType.DISPATCHER) return false;
            
            
            var mousePosition = CameraManager.instance.GameCamera.GetMousePosition();
            // The game camera's mouse position becomes a 2D point without its Y component, which
            // is what the district lookup takes.
            var mouse = mousePosition.ToVector2WithoutY();
            var district = GameManager.instance.CityArea.GetDistrictForPoint(mouse);
            // Fails when the point lies in no district or when no ManagementUI instance exists.
            if (district == null || ManagementUI.instance == null) return false;
            
            var labelDistrict = ManagementUI.instance.DistrictsPanel.GetLabel(district);

            if (labelDistrict == null) return false;
            
            // Same order as a drop on a DistrictLabel: the district's dispatcher image click
            // first, then the member label's click.
            labelDistrict.DispatcherImageClicked();
            teamMemberLabel.button.onClick.Invoke();
            return true;
        }

        private void OnGUI()
        {
        }

        private void HandelTeamMemberTag(Collider2D hittedCollider)
        {
            TeamMemberTag tag = hittedCollider.gameObject.GetComponent<TeamMemberTag>();


            // The tag's squad and member are selected before any unassignment, whether or not the
            // types match.
            gamelogic.ManagementController.instance.SelectTeamMember(tag.Element.assignedSquad, tag.Element, false);

            // Only a member of the same type is unassigned; from a shop label this also requires
            // LevelDataHelper.CanBuy on the tag's member.
            if (tag.Element.type == this.teamMemberLabel.Element.type)
            {
                if (this.teamMemberLabel is TeamMemberShopLabel)
                {
                    if (gamelogic.LevelDataHelper.CanBuy(tag.Element))
                    {
                        gamelogic.ManagementController.instance.Unassign(
                            (tag.Element.assignedSquad),
                            tag);
                    }
                }
                else
                {
                    gamelogic.ManagementController.instance.Unassign(
                        (tag.Element.assignedSquad),
                        tag);
                }
            }
            
            
            // Runs even when the types differ, so the dragged member's click action always
            // follows.
            teamMemberLabel.button.onClick.Invoke();
        }

        private void HandelAssignTeamMemberButton(Collider2D hittedCollider)
        {
            // GetComponentInParent searches the hit object and then its ancestors, so the collider
            // may sit on a child of the squad label.
            NewSquadLabel squadLabel = hittedCollider.GetComponentInParent<NewSquadLabel>();

            gamelogic.ManagementController.instance.SelectAddingMembers(squadLabel.Element, false);

            teamMemberLabel.button.onClick.Invoke();
        }

        private void HandelDistrictLabel(Collider2D hittedCollider)
        {
            DistrictLabel districtLabel = hittedCollider.GetComponentInParent<DistrictLabel>();

            districtLabel.DispatcherImageClicked();

            teamMemberLabel.button.onClick.Invoke();
        }
    }
}
