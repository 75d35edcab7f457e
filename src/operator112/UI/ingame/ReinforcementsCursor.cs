/*
 * Replaces the system cursor with a UI cursor showing a vehicle icon from Show until Hide, and
 * places world markers that copy the same icon. DisplayCursor moves this RectTransform to the
 * mouse every frame while isActive is set. Hide clears the flag; the loop exits on the next frame
 * and restores the system cursor.
 */
using System.Collections;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class ReinforcementsCursor : MonoBehaviour
    {
        [SerializeField] private Transform reinforcementCursorHolder;
        [SerializeField] private GameObject cursor;
        [SerializeField] private Image vehicleIcon;
        [SerializeField] private Image background;

        private static readonly Color normalBg = Color.white;
        private static readonly Color disabledBg = Color.red;

        private bool isActive;

        private RectTransform rectTransform;

        private bool isDisabled;

        /// <summary>
        /// Tints both the icon and the background red when disabled and white otherwise; colors
        /// change only when the value actually changes.
        /// </summary>
        public bool IsDisabled
        {
            get { return isDisabled; }
            set
            {
                if (value != isDisabled)
                {
                    isDisabled = value;
                    var newColor = isDisabled ? disabledBg : normalBg;
                    vehicleIcon.color = newColor;
                    background.color = newColor;
                }
            }
        }


        public void Show(Sprite vehicleIcon)
        {
            this.vehicleIcon.sprite = vehicleIcon;
            // Resetting IsDisabled here clears any red tint left from an earlier use.
            IsDisabled = false;
            StartCoroutine(DisplayCursor());
        }

        void Start()
        {
            // Cached once; DisplayCursor writes the mouse position into it every frame.
            rectTransform = GetComponent<RectTransform>();
        }

        private IEnumerator DisplayCursor()
        {
            Cursor.visible = false;
            cursor.SetActive(true);
            isActive = true;

            while (isActive)
            {
                rectTransform.position = Input.mousePosition;
                yield return null;
            }

            cursor.SetActive(false);
            Cursor.visible = true;
        }

        public GameObject SpawnCursor(Vector3 position)
        {
            // Parents the spawned marker under the holder and copies the cursor's current sprite
            // into its "vehicleIcon" child; the caller keeps the object and hands it back through
            // DespawnCursor.
            GameObject obj = PrefabsDatabase.instance.Spawn("reinforcementIndicator");
            obj.transform.SetParent(reinforcementCursorHolder);
            obj.transform.position = position;
            obj.transform.Find("vehicleIcon").GetComponent<SpriteRenderer>().sprite = vehicleIcon.sprite;

            return obj;
        }

        public void DespawnCursor(GameObject obj)
        {
            PrefabsDatabase.Despawn(obj);
        }

        public void Hide()
        {
            isActive = false;
        }
    }
}
