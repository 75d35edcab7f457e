/*
 * Places incident scenes on the map. Candidate points are snapped to the active A* graph through
 * GetNearestPath. They are accepted only when CanSpawnAt finds no burning fire-grid cell there and
 * no existing incident scene at the same x and z. SetNearestPosition jitters around a point and
 * places the scene even when every try fails, while RandomSpawnNear and RandomPositionNear sample
 * around a target and report failure instead. SetInCityCentre uses the city map centre, optionally
 * replaced by a point of interest of the requested type; all methods read shared state from
 * GameManager.instance.
 */
using System.Collections;
using UnityEngine;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.math;
using Pathfinding;
using com.drarezo.operator112.managers;
using com.drarezo.worldmaker.data;
namespace com.drarezo.operator112.gamelogic.incidents {
    public static class IncidentLocation {
        #region Variables
        /// <summary>
        /// Lower bound of the random offset, drawn separately for x and for z in the two
        /// random-near methods; maxDistance is the upper bound.
        /// </summary>
        private static float MIN_INCIDENT_DISTANCE = 0.05f;
        #endregion
        #region Public methodss
        /// <summary>
        /// Sets the position to the center of city or to the closest POI by type.
        /// </summary>
        public static void SetInCityCentre(IncidentScene incidentScene, PoiType assignedToPOI = PoiType.NONE) {
            Vector2 center = GameManager.instance.CityArea.MapCenterPoint;
            // The 2D map centre's y becomes the world z, and height is set to 0.
            Vector3 position = new Vector3(center.x, 0, center.y);
            Vector3 resultPosition;
            if (!assignedToPOI.Equals(PoiType.NONE)) {
                CoroutineResponse<Vector3?> cityCentreRes = new CoroutineResponse<Vector3?>();
                cityCentreRes.responseObject = null;
                IEnumerator getCityCentre = GameManager.instance.CityArea.GetClosestPoiOfType(assignedToPOI, position, cityCentreRes);
                GameManager.instance.StartCoroutine(getCityCentre);
                // The response is read right after StartCoroutine returns; if responseObject is
                // still null at that moment, the scene stays at the map centre.
                resultPosition = cityCentreRes.responseObject == null ? position : (Vector3)cityCentreRes.responseObject;
            } else {
                resultPosition = position;
            }
            incidentScene.Location.position = resultPosition;
        }
        /// <summary>
        /// Can spawn at is random-accessed function what checks is ok to spawn at specified
        /// location (position).
        /// </summary>
        public static bool CanSpawnAt(Vector3 position) {
            Vector2Int firePosision = GameManager.instance.GridsParent.FireGrid.FireGridCell(position);
            // Any fire value above 0 in the cell that holds the point blocks spawning there.
            if (GameManager.instance.GridsParent.FireGrid.GetFire(firePosision) > 0) {
                return false;
            }
            foreach (Incident incident in GameManager.instance.incidentList) {
                foreach (IncidentScene scene in incident.incidentInstance.Scenes) {
                    // Only x and z are compared, with tolerance 0.001, so a scene on the same
                    // ground spot blocks the point whatever its height.
                    if (MathUtils.CompareFloat(position.x, scene.Location.position.x, 0.001f) && MathUtils.CompareFloat(position.z, scene.Location.position.z, 0.001f)) {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Gets the nearest A* path
        /// </summary>
        public static Vector3 GetNearestPath(Vector3 position) {
            return AstarPath.active.GetNearest(position).position;
        }
        /// <summary>
        /// Sets the nearest position.
        /// </summary>
        public static void SetNearestPosition(IncidentScene scene, Vector3 position, float radius = 0.1f) {
            // Starts from the graph point closest to the requested position.
            Vector3 pos = GetNearestPath(position);
            int maxAttempts = 50;
            for (int currentAttempts = 0; ; currentAttempts++) {
                // Checks run for attempts 0 through 50, so there are up to 51 checks. Once
                // maxAttempts is reached, the last candidate is used even if CanSpawnAt rejects
                // it, so the scene always gets a position.
                if (CanSpawnAt(pos) || currentAttempts >= maxAttempts) {
                    scene.Location.position = pos;
                    return;
                }
                // Shifts the current candidate by up to radius on x and z (default 0.1) and then
                // snaps again. The search therefore walks away from the start instead of
                // resampling around it.
                Vector3 newPos = new Vector3(pos.x += Random.Range(-radius, radius), pos.y, pos.z += Random.Range(-radius, radius));
                pos = GetNearestPath(newPos);
            }
        }
        /// <summary>
        /// Sets the position to random point with specified radius.
        /// </summary>
        public static bool RandomSpawnNear(IncidentScene scene, IncidentScene target, float maxDistance = 1f) {
            int angle = 0;
            Vector3 incidentPosX = target.Location.position;
            Vector3 newPosition = new Vector3();
            Vector3 newPath = new Vector3();
            int maxAttempts = 50;
            int currentAttempts = 0;
            while (true) {
                // Integer Random.Range yields 0 to 360 inclusive, and the value is passed
                // unchanged to Mathf.Sin and Mathf.Cos.
                angle = Random.Range(0, 361);
                newPosition.x = incidentPosX.x + (Mathf.Sin(angle) * Random.Range(MIN_INCIDENT_DISTANCE, maxDistance));
                newPosition.z = incidentPosX.z + (Mathf.Cos(angle) * Random.Range(MIN_INCIDENT_DISTANCE, maxDistance));
                newPath = GetNearestPath(newPosition);
                if (CanSpawnAt(newPath)) {
                    scene.Location.position = newPath;
                    break;
                }
                // After 51 rejected candidates the method gives up and returns false, leaving the
                // scene's position unchanged.
                if (currentAttempts >= maxAttempts) {
                    return false;
                }
                currentAttempts++;
            }
            return true;
        }
        /// <summary>
        /// Finds nearest path.
        /// </summary>
        public static Vector3? RandomPositionNear(Vector3 position, float maxDistance = 1f) {
            int angle = 0;
            Vector3 newPosition = new Vector3();
            Vector3 newPath = new Vector3();
            int maxAttempts = 50;
            int currentAttempts = 0;
            while (true) {
                angle = Random.Range(0, 361);
                newPosition.x = position.x + (Mathf.Sin(angle) * Random.Range(MIN_INCIDENT_DISTANCE, maxDistance));
                newPosition.z = position.z + (Mathf.Cos(angle) * Random.Range(MIN_INCIDENT_DISTANCE, maxDistance));
                newPath = GetNearestPath(newPosition);
                if (CanSpawnAt(newPath)) {
                    return newPath;
                }
                // Returns null after 51 rejected samples, so callers can tell that no spot was
                // found.
                if (currentAttempts >= maxAttempts) {
                    return null;
                }
                currentAttempts++;
            }
        }
        #endregion
    }
}
