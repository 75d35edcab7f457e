/*
 * Places eight border pieces and a tiled background around a city grid of gridW by gridH quads.
 * The grid spans x from 0 to gridW*quadSize and z from 0 down to -gridH*quadSize. Corner pieces
 * sit one unit outside each corner, and edge pieces sit two units outside at each side's midpoint.
 * Set has to be called again whenever the grid size changes.
 */
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    public class BorderFog : MonoBehaviour
    {
        private const float BASE_TILING = 2f;

        public Transform topLeftBorder;
        public Transform topBorder;
        public Transform topRightBorder;
        public Transform rightBorder;
        public Transform botRightBorder;
        public Transform botBorder;
        public Transform botLeftBorder;
        public Transform leftBorder;
        public Transform background;
        public Renderer backgroundTile;

        public void Set(int gridW, int gridH)
        {
            // quadSize is the world size of one grid cell and sets where the pieces are placed.
            int quadSize = Config.instance.devConfig.cityGeometry.quadSize;

            topRightBorder.position = new Vector3(gridW * quadSize + 1, 0, 1);
            botRightBorder.position = new Vector3(gridW * quadSize + 1, 0, -gridH * quadSize - 1);
            botLeftBorder.position = new Vector3(-1, 0, -gridH * quadSize - 1);
            topLeftBorder.position = new Vector3(-1, 0, 1);

            // Integer division truncates the midpoint, e.g. gridW 3 and quadSize 5 give x = 7, not
            // 7.5.
            topBorder.position = new Vector3(gridW * quadSize / 2, 0, 2);
            // Edge length is scaled by the cell count minus one and does not depend on quadSize;
            // gridW 4 gives scale 3.
            topBorder.localScale = new Vector3(gridW - 1, 1, 1);

            rightBorder.position = new Vector3(gridW * quadSize + 2, 0, -gridH * quadSize / 2);
            rightBorder.localScale = new Vector3(1, 1, gridH - 1);

            botBorder.position = new Vector3(gridW * quadSize / 2, 0, -gridH * quadSize - 2);
            botBorder.localScale = new Vector3(gridW - 1, 1, 1);

            leftBorder.position = new Vector3(-2, 0, -gridH * quadSize / 2);
            leftBorder.localScale = new Vector3(1, 1, gridH - 1);

            // The background is 10 units per cell, and the texture repeats BASE_TILING times per
            // unit; gridW 4 gives scale 40 and tiling 80.
            background.localScale = new Vector3(gridW * 10 , 1, gridH * 10);

            backgroundTile.material.SetTextureScale("_MainTex", new Vector2(gridW * 10 * BASE_TILING, gridH * 10 * BASE_TILING));
        }
    }
}
