/*
 * Turns clicks on the management map viewport into selections and move orders. A left press
 * records the unit under the cursor, or the district if no unit was hit. The release, which the
 * base class reports only for short clicks, then selects that unit's squad or that district, or
 * clears the district selection. Holding the right button sends the cursor's world point to the
 * game manager as a move target for the selected units.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.cameras
{
    public class ManagementViewportCamera : ViewportCamera
    {
        private District currentDistrict;

        private UnitTag currentUnit;

        protected override void Init(Viewport target, int gridW, int gridH, float quadSize)
        {
            base.Init(target, gridW, gridH, quadSize);
            base.gameObject.name = "ManagementMapCamera";
        }

        public static ManagementViewportCamera CreateCamera(Viewport viewport, int gridW, int gridH, float quadSize)
        {
            // The camera lives on a new GameObject, and Init must run before the first Update
            // because it sets the viewport, map size and render texture that the base class reads.
            ManagementViewportCamera managementViewportCamera = new GameObject().AddComponent<ManagementViewportCamera>();
            managementViewportCamera.Init(viewport, gridW, gridH, quadSize);
            return managementViewportCamera;
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void LmbClicked()
        {
            base.LmbClicked();
            // A unit hit takes priority, and currentDistrict is refreshed only when no unit was
            // hit, which is the only case in which LmbReleased reads it.
            currentUnit = GetUnitOnCursor(mousePosition);
            if (currentUnit == null)
            {
                currentDistrict = GetAreaOnCursor(mousePosition);
            }
        }

        protected override void LmbReleased()
        {
            base.LmbReleased();
            if (currentUnit != null)
            {
                MonoBehaviourSingleton<ManagementController>.instance.SelectSquad(currentUnit.unit.Squad, ShopType.NONE);
            }
            else if (currentDistrict != null)
            {
                MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(currentDistrict, false);
            }
            else
            {
                MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(null, false);
            }
        }

        protected override void RmbClicked()
        {
            base.RmbClicked();
            MonoBehaviourSingleton<GameManager>.instance.SelectedUnitsMove(mousePosition);
        }

        private District GetAreaOnCursor(Vector3 mousePosition)
        {
            RaycastHit hitInfo;
            // Casts from the camera toward the cursor's world point on the ground plane, skipping
            // the ViewportOnly layer, and climbs to the nearest District on the hit collider or
            // its parents.
            if (Physics.Raycast(base.transform.position, mousePosition - base.transform.position, out hitInfo, float.PositiveInfinity, viewportMask.value))
            {
                return hitInfo.collider.GetComponentInParent<District>();
            }
            return null;
        }

        private UnitTag GetUnitOnCursor(Vector3 mousePosition)
        {
            RaycastHit hitInfo;
            // Unlike the district ray, this one tests every layer and looks for UnitTag only on
            // the hit collider itself, not on its parents.
            if (Physics.Raycast(base.transform.position, mousePosition - base.transform.position, out hitInfo))
            {
                return hitInfo.collider.GetComponent<UnitTag>();
            }
            return null;
        }
    }
}
