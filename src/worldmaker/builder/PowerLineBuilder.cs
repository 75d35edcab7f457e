/*
 * Places a power tower at every node of each point of interest whose type is "powerline", naming
 * each holder from the poi id and a running node index. SpawnPowerTower creates the holder and
 * lets its component instantiate the prefab as a child. It then parents the holder and moves it to
 * the node, which carries the tower along.
 */
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.worldmaker.builder {
    public class PowerLineBuilder : MonoBehaviour {

        public static void BuildPowerTowers(CityData cityData, Transform parent) {
            var powerTowerPrefab = Resources.Load<GameObject>("Models/PowerTower");
            foreach (var poi in cityData.poi) {
                if (poi.type == "powerline") {
                    int i = 0;
                    foreach (Vector3 coord in poi.worldCoordinates)
                    {
                        SpawnPowerTower(parent, coord, powerTowerPrefab, "powertower-" + poi.id + "-" + (i++));
                    }
                }
            }
        }
        private static void SpawnPowerTower(Transform parent, Vector3 coord, GameObject powerTowerPrefab, string name) {
            GameObject gameObj = new GameObject(name);
            var PowTowerBuilder = gameObj.AddComponent<PowerLineBuilder>();
            PowTowerBuilder.build(powerTowerPrefab);
            // Passing false keeps the holder's local transform; the world position set on the next
            // line replaces it anyway.
            gameObj.transform.SetParent(parent, false);
            gameObj.transform.position = coord;
        }

        private void build(GameObject powerTowerPrefab) {
            GameObject go = GameObject.Instantiate(powerTowerPrefab);
            go.transform.SetParent(transform);
        }


        void Start() {
            enabled = false;
        }

        void Update() {

        }
    }
}
