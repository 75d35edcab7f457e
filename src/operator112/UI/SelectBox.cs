/*
 * Drag-selection box: SetSize reshapes its collider and visuals, and trigger events add or remove
 * units from the selection as the box sweeps over their UnitTag colliders.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class SelectBox : MonoBehaviour
    {
        [SerializeField] private BoxCollider boxCollider;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private RectTransform rectTrans;

        internal void SetSize(Vector2 selectSize)
        {
            // Abs keeps the collider size positive when dragging left or up; depth is the selected
            // count, or 1 when nothing is selected.
            boxCollider.size = new Vector3(
                System.Math.Abs(selectSize.x),
                System.Math.Abs(selectSize.y),
                GameManager.instance.selectedUnits.Count > 0 ? GameManager.instance.selectedUnits.Count : 1
            );
            // The signed half-size keeps the box anchored at the drag start corner; e.g. (-4, 6)
            // gives size (4, 6) and centre (-2, -3).
            boxCollider.center = new Vector3(selectSize.x / 2, -selectSize.y / 2);
            rectTrans.sizeDelta = selectSize;
            spriteRenderer.size = selectSize;
        }

        void OnTriggerEnter(Collider other)
        {
            UnitTag unitTag = other.GetComponent<UnitTag>();

            if (!unitTag)
            {
                return;
            }

            // The selected flag prevents adding the same unit twice while it stays inside the box.
            if (unitTag.selected)
            {
                return;
            }

            unitTag.selected = true;
            GameManager.instance.SelectUnitWithoutDeselect(unitTag.unit);
        }
        
        void OnTriggerExit(Collider other)
        {
            UnitTag unitTag = other.GetComponent<UnitTag>();

            if (!unitTag)
            {
                return;
            }

            if (!unitTag.selected)
            {
                return;
            }

            unitTag.selected = false;
            GameManager.instance.DeselectUnit(unitTag.unit);
        }
    }
}
