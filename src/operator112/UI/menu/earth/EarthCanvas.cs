/*
 * Animates the earth panel open and closed by blending its size and its canvas group alpha. Awake
 * stores the designed size as the shown size and collapses the panel to zero. ShowEarth and
 * HideEarth stop any running animation and start a new one from the current size and alpha, so
 * reversing partway through continues smoothly.
 */
using System.Collections;
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.earth
{
    public class EarthCanvas : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rect;

        [SerializeField]
        private CanvasGroup canvas;

        [SerializeField]
        private float speed;

        private Vector2 showSize;

        private Vector2 hideSize = Vector2.zero;

        private void Awake()
        {
            showSize = rect.sizeDelta;
            rect.sizeDelta = hideSize;
        }

        public void ShowEarth()
        {
            StopAllCoroutines();
            StartCoroutine(ShowRoutine());
        }

        public void HideEarth()
        {
            StopAllCoroutines();
            StartCoroutine(HideRoutine());
        }

        /// <summary>
        /// Progress advances by speed per second, so a speed of 2 finishes in half a second. Speed
        /// must be positive for the loop to end.
        /// </summary>
        private IEnumerator ShowRoutine()
        {
            float totalTime = 0f;
            Vector2 current = rect.sizeDelta;
            float currentAlpha = canvas.alpha;
            while (totalTime < 1f)
            {
                totalTime += Time.deltaTime * speed;
                rect.sizeDelta = Vector2.Lerp(current, showSize, totalTime);
                canvas.alpha = Mathf.Lerp(currentAlpha, 1f, totalTime);
                yield return null;
            }
            rect.sizeDelta = showSize;
        }

        private IEnumerator HideRoutine()
        {
            float totalTime = 0f;
            Vector2 current = rect.sizeDelta;
            float currentAlpha = canvas.alpha;
            while (totalTime < 1f)
            {
                totalTime += Time.deltaTime * speed;
                rect.sizeDelta = Vector2.Lerp(current, hideSize, totalTime);
                canvas.alpha = Mathf.Lerp(currentAlpha, 0f, totalTime);
                yield return null;
            }
            rect.sizeDelta = hideSize;
        }
    }
}
