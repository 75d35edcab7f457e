/*
 * Sets its RectTransform's width to a fixed size per direct child times the child count, keeping
 * the height unchanged. It runs in edit mode as well as play mode. It resizes every frame only
 * when constant updating is on; otherwise it resizes when UpdateSize is called.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class RectTransformWidthBaseOnChildrenCount : MonoBehaviour
    {
        [SerializeField] private float oneChildSize;

        [SerializeField] private bool onlyActiveChild;
        [SerializeField] private bool updateConstantly;
        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (updateConstantly)
            {
                UpdateSize();
            }
        }

        public void UpdateSize()
        {
            // For example, 40 per child with three counted children gives a width of 120.
            _rectTransform.sizeDelta =
                new Vector2(oneChildSize * GetChildCount(), _rectTransform.sizeDelta.y);
        }

        private int GetChildCount()
        {
            int count = 0;
            foreach (Transform child in transform)
            {
                if (onlyActiveChild)
                {
                    // activeSelf ignores the parent chain, so a child that is switched on under an
                    // inactive parent still counts.
                    if (child.gameObject.activeSelf)
                    {
                        count++;
                    }
                }
                else
                {
                    count++;
                }
            }

            return count;
        }
    }
}
