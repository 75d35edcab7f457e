/*
 * Base class for UI elements that can be dragged onto Droppable targets. Each Unity drag callback
 * forwards to an abstract hook only when drag-and-drop is enabled in the player config. Begin-drag
 * first has the subclass create DraggedObject, which the raycast helper later probes.
 */
using System.Linq;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management
{
    public abstract class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private bool _isEnable;
        protected GameObject DraggedObject;

        private void Start()
        {
            // The flag is read once at Start, so later config changes don't reach this instance,
            // and drags arriving before Start are ignored.
            _isEnable = Singleton<Config>.instance.playerConfig.isDragAndDropEnable;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Debug.Log("Started dragging");
            if (!_isEnable) return;
            InstantiateDraggedObject();
            MyOnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_isEnable) return;
            MyOnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Debug.Log("Ended dragging");
            if (!_isEnable) return;
            MyOnEndDrag(eventData);
        }

        public abstract void InstantiateDraggedObject();

        public abstract void MyOnBeginDrag(PointerEventData eventData);

        public abstract void MyOnDrag(PointerEventData eventData);

        public abstract void MyOnEndDrag(PointerEventData eventData);

        protected virtual Collider2D GetDroppableObjUnderDraggableObj()
        {
            if (DraggedObject == null)
                return null;

            var hits = new RaycastHit2D[5];
            // The ray starts at the dragged object's position offset by (0, 0, -50) and points
            // along +z.
            var ray = new Ray(DraggedObject.transform.position.MoveVectorBy(0f, 0f, -50), Vector3.forward);
            Physics2D.GetRayIntersectionNonAlloc(ray, hits);

            // Only five hits fit in the buffer, and empty slots have a null collider, so those are
            // skipped. The first collider with a Droppable is returned, or null if none.
            var hit2D = hits.Select(r => r.collider)
                .FirstOrDefault(c => c != null && c.GetComponent<Droppable>() != null);
            return hit2D;
        }
    }
}
