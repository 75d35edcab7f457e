/*
 * Shares tile values between neighbouring tiles of a grid and feeds them to each tile's renderer.
 * In Start, each tile reads its grid position from its object name and writes its own V into the
 * matching edge or corner field of up to eight sibling tiles. In its first Update, each tile
 * copies its own V and the eight gathered values into a MaterialPropertyBlock once, so neighbours'
 * Start writes must land before that Update.
 */
using System;
using UnityEngine;

namespace com.drarezo.utilities.visual
{
    public class FireTileAutoSetup : MonoBehaviour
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

        /// <summary>
        /// Marks that the property block has been applied, so Update does the work only once.
        /// </summary>
        bool wasSet = false;

        // Start is called before the first frame update
        void Start()
        {
            // The object name must have the form "x_y", for example "3_4"; int.Parse throws if
            // either part is not an integer, and fewer than two parts throws on indexing.
            string[] parts = name.Split('_');
            int nx = int.Parse(parts[0]);
            int ny = int.Parse(parts[1]);

            // Each neighbour stores this tile's V in the field that names the side facing back:
            // for tile "3_4" with V 2, "4_4" gets V_W = 2, "3_5" gets V_N = 2 and "4_5" gets P_NW
            // = 2.
            SetVal(nx + 1, ny, delegate(FireTileAutoSetup tile)
            {
                tile.V_W = V; 
            });
            SetVal(nx - 1, ny, delegate(FireTileAutoSetup tile)
            {
                tile.V_E = V;
            });
            SetVal(nx, ny + 1, delegate(FireTileAutoSetup tile)
            {
                tile.V_N = V;
            });
            SetVal(nx, ny - 1, delegate(FireTileAutoSetup tile)
            {
                tile.V_S = V;
            });

            SetVal(nx + 1, ny + 1, delegate(FireTileAutoSetup tile)
            {
                tile.P_NW = V;
            });
            SetVal(nx + 1, ny - 1, delegate(FireTileAutoSetup tile)
            {
                tile.P_SW = V;
            });
            SetVal(nx - 1, ny + 1, delegate(FireTileAutoSetup tile)
            {
                tile.P_NE = V;
            });
            SetVal(nx - 1, ny - 1, delegate(FireTileAutoSetup tile)
            {
                tile.P_SE = V;
            });
        }

        /// <summary>
        /// Looks up the neighbour by name among this tile's siblings; grid-edge positions with no
        /// such sibling are skipped.
        /// </summary>
        private void SetVal(int nx, int ny, Action<FireTileAutoSetup> setupFunc)
        {
            Transform tile = transform.parent.Find(string.Format("{0}_{1}" , nx, ny));
            if (tile != null)
            {
                FireTileAutoSetup s = tile.GetComponent<FireTileAutoSetup>();
                setupFunc(s);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Runs on the first frame so that Start on the other tiles has already written into
            // this tile's fields.
            if (!wasSet)
            {
                MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                Renderer renderer = GetComponent<Renderer>();
                renderer.GetPropertyBlock(propertyBlock);
                renderer.GetPropertyBlock(propertyBlock);

                propertyBlock.SetFloat("_V", V);
                propertyBlock.SetFloat("_EV_N", V_N);
                propertyBlock.SetFloat("_EV_E", V_E);
                propertyBlock.SetFloat("_EV_W", V_W);
                propertyBlock.SetFloat("_EV_S", V_S);
                // Each edge value is written under two property names, "_EV_" and "_V_", and each
                // corner value under "_PV_" and "_V_".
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

                renderer.SetPropertyBlock(propertyBlock);

                wasSet = true;
            }
        }
    }
}
