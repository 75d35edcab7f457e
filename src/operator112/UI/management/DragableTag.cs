/*
 * Lets a tag follow the mouse while it is being dragged. It holds the resource it stands for,
 * together with a canvas and an origin object.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.teammembers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management {
	
	public class DragableTag : MonoBehaviour,
					IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler {

		public IResource resource;

		public Transform canvas;
		public GameObject origin;

		void Start() {
		}

		DragableTag Clone(GameObject origin) {
			IResource r;
			// Matches exact runtime types, so a subclass of TeamMember, VehicleInstance or
			// EquipmentInstance, like any other type, takes the GearInstance branch.
			if (resource.GetType() == typeof(TeamMember)) {
				r = new TeamMember();
			} else if (resource.GetType() == typeof(VehicleInstance)) {
				r = new VehicleInstance(resource.GetObjectTypeId());
			} else if (resource.GetType() == typeof(EquipmentInstance)) {
				r = new EquipmentInstance(resource.GetObjectTypeId());
			} else {
				r = new GearInstance(resource.GetObjectTypeId());
			}

			return null;
		}

		public void OnBeginDrag(PointerEventData eventData) {
		}

		public void OnDrag(PointerEventData eventData) {
			// Moves the tag to the raw mouse position from Input rather than to the position in
			// eventData.
			transform.position = Input.mousePosition;
		}

		public void OnEndDrag(PointerEventData eventData) {
		}

		public void OnPointerEnter(PointerEventData eventData) {
		}
	}
}
