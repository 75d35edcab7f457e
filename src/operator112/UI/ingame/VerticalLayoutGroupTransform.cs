/*
 * Keeps the active children of a sprite-backed panel packed into the last of their original slots
 * and stretches the sprite's height to fit them. Start records each child's starting local
 * position as a slot, adds a VerticalLayoutGroupChild where one is missing, and runs a first
 * layout. Afterwards, each child's enable or disable calls ChildStateChanged, which raises the
 * private event that reruns the layout. The slot and child arrays are captured once in Start, so
 * children added later are not positioned.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class VerticalLayoutGroupTransform : MonoBehaviour
    {
        private SpriteRenderer _spriteRenderer;
        private Vector3[] _childPositions;
        private VerticalLayoutGroupChild[] _verticalLayoutGroupChildren;
        /// <summary>
        /// Its only subscriber is OnTransformChildrenChanged, attached in Start and removed in
        /// OnDestroy.
        /// </summary>
        private event Action OnChildStateChanged;
        
        /// <summary>
        /// Extra sprite height added on top of the summed child collider heights and the
        /// per-hidden-child padding.
        /// </summary>
        [SerializeField] private float additionalHeight;
        
        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            OnChildStateChanged += OnTransformChildrenChanged;
            _childPositions = new Vector3[transform.childCount];
            _verticalLayoutGroupChildren = new VerticalLayoutGroupChild[transform.childCount];

            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                _childPositions[i] = child.localPosition;
                var layoutChild = child.gameObject.GetComponent<VerticalLayoutGroupChild>();
                if (layoutChild == null)
                {
                    layoutChild = child.gameObject.AddComponent<VerticalLayoutGroupChild>();
                }
                _verticalLayoutGroupChildren[i] = layoutChild;
            }
            
            OnTransformChildrenChanged();
        }

        private void OnDestroy()
        {
            OnChildStateChanged -= OnTransformChildrenChanged;
        }
        
        /// <summary>
        /// Unity also sends this message when the transform's child list changes. It walks the
        /// children from last to first and gives each active one the next free slot from the end,
        /// so gaps collect at the front. Example: with three slots and the middle child inactive,
        /// child 2 gets slot 2, child 0 gets slot 1, and offset ends at 1.
        /// </summary>
        private void OnTransformChildrenChanged()
        {
            var offset = 0;
            var positionIndex = _childPositions.Length - 1;
            for (var i = _verticalLayoutGroupChildren.Length - 1; i >= 0; i--)
            {
                var child = _verticalLayoutGroupChildren[i];
                // Destroyed children compare equal to null in Unity; they are skipped and take
                // neither a slot nor padding.
                if (child == null)
                {
                    continue;
                }
                if (child.gameObject.activeInHierarchy)
                {
                    child.transform.localPosition = _childPositions[positionIndex];
                    positionIndex--;
                }
                else
                {
                    offset++;
                }
            }
            // Each hidden child adds 0.2 units: for example, additionalHeight 0.5 with one hidden
            // child gives 0.7 plus the active colliders' heights.
            var height = additionalHeight + 0.2f * offset;
            _spriteRenderer.size = new Vector2(_spriteRenderer.size.x, GetChildHeight(true)+height);
        }

        /// <summary>
        /// Sums the y size of each child's BoxCollider. With onlyActive set, it skips inactive
        /// children, refetches a missing collider reference, and logs a warning if none is found.
        /// </summary>
        private float GetChildHeight(bool onlyActive)
        {
            var height = 0f;
            
            for (var i = 0; i < _verticalLayoutGroupChildren.Length; i++)
            {
                if (_verticalLayoutGroupChildren[i] == null)
                {
                    continue;
                }
                if (onlyActive)
                {
                    if (_verticalLayoutGroupChildren[i].gameObject.activeSelf)
                    {
                        var boxCollider = _verticalLayoutGroupChildren[i].boxCollider;
                        if (boxCollider == null)
                        {
                            _verticalLayoutGroupChildren[i].boxCollider = _verticalLayoutGroupChildren[i].GetComponent<BoxCollider>();
                        }
                        
                        if (_verticalLayoutGroupChildren[i].boxCollider != null)
                        {
                            height += _verticalLayoutGroupChildren[i].boxCollider.size.y;
                        }
                        else
                        {
                            Debug.LogWarningFormat("Box collider of gameObject {0} has been destroyed",
                                _verticalLayoutGroupChildren[i].gameObject);
                        }
                    }
                }
                else
                {
                    height += _verticalLayoutGroupChildren[i].boxCollider.size.y;
                }
            }

            return height;
        }

        public void ChildStateChanged()
        {
            OnChildStateChanged?.Invoke();
        }
    }
}
