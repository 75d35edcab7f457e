/*
 * At start, builds a 6 by 6 grid of fire tiles under this object and gives each tile shader values
 * taken from a grid of intensities. The intensities fall off with distance from the local origin.
 * Nothing changes after Start.
 */
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class OnsiteFire : MonoBehaviour
    {
        private float[,] fire = new float[RESOLUTION, RESOLUTION];
        private const int RESOLUTION = 6;
        private const string PREFAB_NAME = "FireWorkTile";

        private void Start()
        {
            // Only the inner 4 by 4 cells get a value; border cells keep the default of 0.
            // Example: j = 2, i = 2 gives position (-1/6, 0, 0.5), a distance of about 0.53 and a
            // value of about 0.47.
            for (int i = 1; i < RESOLUTION - 1; ++i)
            {
                for (int j = 1; j < RESOLUTION - 1; ++j)
                {
                    var pos = new Vector3(
                        (1f / RESOLUTION) * (1 + 2 * j - RESOLUTION),
                        0f,
                        (1f / RESOLUTION) * (1 - 2 * i + RESOLUTION));

                    float dist = pos.magnitude;
                    dist = Mathf.Clamp01(dist);

                    fire[j, i] = Random.value * 0f + (1 - dist);
                }
            }

            for (int i = 0; i < RESOLUTION; ++i)
            {
                for (int j = 0; j < RESOLUTION; ++j)
                {
                    GameObject go = PrefabsDatabase.instance.Spawn(PREFAB_NAME);
                    go.name = string.Format("tile-{0}-{1}", j, i);
                    go.transform.SetParent(transform, false);

                    // Uses the same formula as above: x runs from -5/6 to 5/6 in steps of 2/6 as j
                    // goes from 0 to 5, and z runs from 7/6 down to -3/6 as i goes from 0 to 5.
                    go.transform.localPosition = new Vector3(
                        (1f / RESOLUTION) * (1 + 2 * j - RESOLUTION),
                        0f,
                        (1f / RESOLUTION) * (1 - 2 * i + RESOLUTION));

                    go.transform.localScale = new Vector3(1f, 1f, 1f) / RESOLUTION;

                    var block = new MaterialPropertyBlock();
                    var renderer = go.GetComponent<Renderer>();
                    // Reading the current block first keeps any overrides already set on this
                    // renderer. A property block changes values per renderer without copying the
                    // shared material.
                    renderer.GetPropertyBlock(block);
                    
                    ShaderUtils.SetMaterialPropsInTiledShader(fire, j, i, block);
                    renderer.SetPropertyBlock(block);
                }
            }
        }

        private void Update()
        {
        }
    }
}
