/*
 * Applies one tile's centre, edge and corner values, set by hand on the component, to its
 * renderer's material properties a single time in Start. The values are not read from neighbouring
 * tiles and are not re-applied after Start.
 */
using UnityEngine;

namespace com.drarezo.utilities.visual
{
    public class FireTileSetup : MonoBehaviour
    {
        public float V;

        public float V_N; // Edges
        public float V_E;
        public float V_W;
        public float V_S;

        public float P_NW; // Points
        public float P_NE;
        public float P_SW;
        public float P_SE;

        // Start is called before the first frame update
        void Start()
        {
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            Renderer renderer = GetComponent<Renderer>();
            renderer.GetPropertyBlock(propertyBlock);
            renderer.GetPropertyBlock(propertyBlock);

            // Each edge value goes under both an "_EV_" and a "_V_" name, and each corner value
            // under both a "_PV_" and a "_V_" name.
            propertyBlock.SetFloat("_V", V);
            propertyBlock.SetFloat("_EV_N", V_N);
            propertyBlock.SetFloat("_EV_E", V_E);
            propertyBlock.SetFloat("_EV_W", V_W);
            propertyBlock.SetFloat("_EV_S", V_S);
            propertyBlock.SetFloat("_V_N", V_N);
            propertyBlock.SetFloat("_V_E", V_E);
            propertyBlock.SetFloat("_V_W", V_W);
            propertyBlock.SetFloat("_V_S", V_S);

            propertyBlock.SetFloat("_PV_NE", P_NE);
            propertyBlock.SetFloat("_PV_NW", P_NW);
            propertyBlock.SetFloat("_PV_SE", P_SE);
            propertyBlock.SetFloat("_PV_SW", P_SW);
            propertyBlock.SetFloat("_V_NE", P_NE);
            propertyBlock.SetFloat("_V_NW", P_NW);
            propertyBlock.SetFloat("_V_SE", P_SE);
            propertyBlock.SetFloat("_V_SW", P_SW);

            // Values set on the component after Start are not pushed to the renderer.
            renderer.SetPropertyBlock(propertyBlock);
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
