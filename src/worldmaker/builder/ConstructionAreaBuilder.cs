/*
 * Places a random number of construction cranes inside a mapped polygon. buildConstructionArea
 * loads the crane prefab, creates a holder object carrying this component, has CreateCranes fill
 * it, and only then parents the holder under the given transform. CreateCranes seeds its random
 * source with the polygon id and skips polygons that have no triangulation or are smaller than
 * MIN_AREA.
 */
using com.drarezo.worldmaker.data;
using UnityEngine;
using com.drarezo.utilities;
using com.drarezo.utilities.math;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.builder {
    public class ConstructionAreaBuilder : MonoBehaviour {
        static float CRANE_CHANCE = 0.5f;
        static float MIN_AREA = 0.15f;


        public static void buildConstructionArea(OsmPolygon poly, Transform parent) {
            var cranePrefab = Resources.Load<GameObject>("Models/ConstructionCrane");

            GameObject gameObj;
            
            if(Config.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity) {
                gameObj = new GameObject("construction-area-objects-" + poly.id);
            } else {
                gameObj = new GameObject(string.Empty);
            }

            var cab = gameObj.AddComponent<ConstructionAreaBuilder>();
            cab.CreateCranes(poly, cranePrefab);

            gameObj.transform.SetParent(parent);
        }

        private void CreateCranes(OsmPolygon poly, GameObject cranePrefab) {
            PseudoRandom pseudoRandom = new PseudoRandom(poly.id);
            if (poly.tri == null) {
                Debug.Log("No triangulation for construction area");
                return;
            }
            float area = PolygonArea.polygonArea(poly);
            if (area < MIN_AREA) { // Area not large enough, skip
                return;
            }

            int n = 0;
            // Counts successive draws below CRANE_CHANCE until one fails: draws 0.3, 0.2, 0.7 give
            // n = 2, while a first draw of 0.6 gives no cranes.
            while (pseudoRandom.nextFloat() < CRANE_CHANCE) {
                n++;
            }
            if (n < 1) {
                return;
            }
            var coords = PolygonArea.randomFromArea(poly.worldCoordinates, poly.tri, n, pseudoRandom.asFloatStream());
            foreach (var coord in coords) {
                var go = Instantiate(cranePrefab);
                go.transform.position = coord;
                // Passing true keeps the world position set above while attaching the crane to
                // this holder.
                go.transform.SetParent(transform, true);
                go.transform.rotation = Quaternion.Euler(0, pseudoRandom.nextFloat() * 360f, 0);
            }
        }

        void Start() {
            // Disabling the component at Start stops Unity from calling Update on each holder.
            enabled = false;
        }

        void Update() {

        }
    }
}
