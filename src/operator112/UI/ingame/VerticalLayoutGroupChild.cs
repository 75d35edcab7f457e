/*
 * Marks a child of a VerticalLayoutGroupTransform and notifies that parent each time the child is
 * enabled or disabled, so the parent can re-stack its children and resize.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    [RequireComponent(typeof(BoxCollider))]
    public class VerticalLayoutGroupChild : MonoBehaviour
    {
        private VerticalLayoutGroupTransform _verticalLayoutGroupTransform;
        public BoxCollider boxCollider;
        private void Start()
        {
            _verticalLayoutGroupTransform = GetComponentInParent<VerticalLayoutGroupTransform>();
            boxCollider = GetComponent<BoxCollider>();
        }

        private void OnDisable()
        {
            InvokeChildStateChanged();
        }
        
        private void OnEnable()
        {
            InvokeChildStateChanged();
        }

        private void InvokeChildStateChanged()
        {
            // The parent is looked up only in Start, and OnEnable runs before Start on first
            // activation, so that first call finds it null and sends nothing.
            if (_verticalLayoutGroupTransform != null)
            {
                _verticalLayoutGroupTransform.ChildStateChanged();
            }
        }
    }
}
