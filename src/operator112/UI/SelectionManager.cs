/*
 * Drives mouse drag selection and reads selection-related keys. StartSelect records the world
 * point under the cursor and spawns a SelectBox; each Selecting call clears the previous selection
 * once per drag and resizes the box to the current point; FinishSelecting resets the drag flags
 * and despawns the box. Static helpers report Shift state and number keys used for groups.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class SelectionManager : MonoBehaviourSingleton<SelectionManager>
    {
        private static readonly KeyCode[] keysToSelect = {KeyCode.LeftShift, KeyCode.RightShift};

        /// <summary>
        /// Building this dictionary also fills createGroupKeys; since that field has no initializer
        /// of its own, the assignment survives static initialization.
        /// </summary>
        public static readonly Dictionary<KeyCode, int> keysToCreateGroup =
            GetNumericKeys();

        public bool IsSelecting()
        {
          return selecting;
        }

        void SpawnSelectBox()
        {
            selectBoxObj = PrefabsDatabase.instance.Spawn("SelectBox").transform;
            selectBoxObj.SetParent(GameManager.instance.cityGameObject.transform, false);
            selectBoxObj.localPosition = mouseDownPoint;
            selectBox = selectBoxObj.GetComponent<SelectBox>();
        }

        internal void StartSelect()
        {
            mouseDownPoint = GetCurrentPos();
            SpawnSelectBox();
        }

        private bool selecting;
        private Vector3 mouseDownPoint;
        private Transform selectBoxObj;
        private SelectBox selectBox;
	    private static KeyCode[] createGroupKeys;
        private bool deselectedUnitsInThisSelect;


        /// <summary>
        /// Called repeatedly during a drag; deselectedUnitsInThisSelect makes DeselectAllUnits run
        /// only on the first call, until FinishSelecting clears it.
        /// </summary>
        internal void Selecting()
        {
            if (!deselectedUnitsInThisSelect)
            {
                deselectedUnitsInThisSelect = true;
                GameManager.instance.DeselectAllUnits();
            }

            if (selectBox == null)
            {
                return;
            }

            selecting = true;
            var currMousePoint = GetCurrentPos();
            var x = currMousePoint.x - mouseDownPoint.x;
            // The two inversions cancel to mouseDownPoint.y minus current y; e.g. start 10 and
            // current 4 give 6.
            var y = InvertMouseY(currMousePoint.y) - InvertMouseY(mouseDownPoint.y);
            selectBox.SetSize(new Vector2(x, y));
        }

        internal void FinishSelecting()
        {
            deselectedUnitsInThisSelect = false;
            selecting = false;

            if (selectBoxObj == null || selectBoxObj.gameObject == null)
            {
                return;
            }

            PrefabsDatabase.Despawn(selectBoxObj.gameObject);
        }

        public float InvertMouseY(float y)
        {
            return Screen.height - y;
        }

        /// <summary>
        /// Points are returned as (world x, world z, 0), matching the box's local position under
        /// the city object.
        /// </summary>
        private Vector3 GetCurrentPos()
        {
            RaycastHit hit;
            Physics.Raycast(
                CameraManager.instance.GameCamera.Cam.ScreenPointToRay(Input.mousePosition),
                out hit,
                Mathf.Infinity
                );
            var hitPoint = hit.point;

            return new Vector3(hitPoint.x, hit.point.z, 0);
        }

        static Dictionary<KeyCode, int> GetNumericKeys()
        {
            Dictionary<KeyCode, int> dic = new Dictionary<KeyCode, int>();
            dic.Add(KeyCode.Alpha1, 1);
            dic.Add(KeyCode.Alpha2, 2);
            dic.Add(KeyCode.Alpha3, 3);
            dic.Add(KeyCode.Alpha4, 4);
            dic.Add(KeyCode.Alpha5, 5);
            dic.Add(KeyCode.Alpha6, 6);
            dic.Add(KeyCode.Alpha7, 7);
            dic.Add(KeyCode.Alpha8, 8);
            dic.Add(KeyCode.Alpha9, 9);
            dic.Add(KeyCode.Keypad1, 1);
            dic.Add(KeyCode.Keypad2, 2);
            dic.Add(KeyCode.Keypad3, 3);
            dic.Add(KeyCode.Keypad4, 4);
            dic.Add(KeyCode.Keypad5, 5);
            dic.Add(KeyCode.Keypad6, 6);
            dic.Add(KeyCode.Keypad7, 7);
            dic.Add(KeyCode.Keypad8, 8);
            dic.Add(KeyCode.Keypad9, 9);
            createGroupKeys = dic.Keys.ToArray();
            return dic;
        }

        /// <summary>
        /// False unless instance converts to true, then true while either Shift key is held.
        /// </summary>
        public static bool IsHoldsKeyToSelect()
        {
            return instance && (InputManager.GetKey(keysToSelect[0]) || InputManager.GetKey(keysToSelect[1]));
        }

       
        /// <summary>
        /// Returns the group number 1–9 for the first matching key pressed this frame, in
        /// createGroupKeys order, and 0 if none.
        /// </summary>
        public static int IsDigitKeyDown()
        {
            var curCreateGrp = 0;
	        
            for (var i = 0; i < createGroupKeys.Length; i++)
            {
                if (!InputManager.GetKeyDown(createGroupKeys[i]))
                {
                    continue;
                }

                if (!keysToCreateGroup.ContainsKey(createGroupKeys[i]))
                {
                    continue;
                }

                return keysToCreateGroup[createGroupKeys[i]];
            }

            return curCreateGrp;
        }
    }
}
