/*
 * Maps grid cells given in world cell space into cells relative to the city's loaded map, and
 * turns a cell into a game Location. Each conversion reads the current city object's top-left tile
 * and tile span, scaled by cells per tile, and warns about cells outside that window.
 * GetLocationBaseOnPosition then finds the cell's district, nearest road and address through the
 * city area and a CityLocationProvider.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public static class GridLocationProvider
    {
        /// <summary>
        /// Fire-grid resolution: each map tile holds 16 fire cells along each axis.
        /// </summary>
        public const int FIRE_CELLS_PER_TILE = 16;

        /// <summary>
        /// Lazy iterator: the map window is read when enumeration starts, and out-of-range cells
        /// are dropped with warnings. Example: top-left tile tx=2 and gridSpanW=10 give startTx 32
        /// and spanX 160; cell x=40 maps to 8, while x=200 gives 168, which is not below 160, so
        /// that cell is skipped.
        /// </summary>
        public static IEnumerable<Vector2Int> FireCellsInMapRange(IEnumerable<Vector2Int> cells)
        {
            var topLeftTile = GameManager.instance.cityGameObject.topLeftTileDebug;

            var startTx = topLeftTile.tx * FIRE_CELLS_PER_TILE;
            var startTy = topLeftTile.ty * FIRE_CELLS_PER_TILE;
            var spanX = GameManager.instance.cityGameObject.gridSpanW * FIRE_CELLS_PER_TILE;
            var spanY = GameManager.instance.cityGameObject.gridSpanH * FIRE_CELLS_PER_TILE;

            foreach(var cell in cells) {
                // Subtracting the window origin makes the cell map-relative; a negative result
                // lies before the window's start.
                long relTx = cell.x - startTx;
                long relTy = cell.y - startTy;

                if(relTx >= 0 && relTy >= 0 && relTx < spanX && relTy < spanY) {
                    yield return new Vector2Int((int)relTx, (int)relTy);
                } else {
                    Debug.LogWarningFormat("Skipping fire cell x:{0} y:{1}", cell.x, cell.y);
                    Debug.LogWarningFormat("-- {0} {1} {2} {3}", relTx, relTy, (relTx - spanX), (relTy - spanY) );
                }
            }
        }

        /// <summary>
        /// Single-cell version with a caller-chosen resolution. Instead of dropping an out-of-range
        /// cell, it logs the same warnings and returns (0, 0), so the caller still gets a location,
        /// at the map's first cell.
        /// </summary>
        static Vector2Int CellInMapRange(Vector2Int cell, int cellsPreTile) {
		  var topLeftTile = GameManager.instance.cityGameObject.topLeftTileDebug;

            var startTx = topLeftTile.tx * cellsPreTile;
            var startTy = topLeftTile.ty * cellsPreTile;
            var spanX = GameManager.instance.cityGameObject.gridSpanW * cellsPreTile;
            var spanY = GameManager.instance.cityGameObject.gridSpanH * cellsPreTile;

                long relTx = cell.x - startTx;
                long relTy = cell.y - startTy;

                if(relTx >= 0 && relTy >= 0 && relTx < spanX && relTy < spanY) {
                    return new Vector2Int((int)relTx, (int)relTy);
                } else {
                    Debug.LogWarningFormat("Skipping fire cell x:{0} y:{1}", cell.x, cell.y);
                    Debug.LogWarningFormat("-- {0} {1} {2} {3}", relTx, relTy, (relTx - spanX), (relTy - spanY) );
                    return Vector2Int.zero;
                }
        }

        public static Location GetLocationBaseOnPosition(Vector2Int cellPositionInWorld, float cellSize) {
            // The cell index becomes a world position at the cell's centre. The district is looked
            // up at that point and falls back to the city's first district when the point lies in
            // none.
            var pos = GridFunctions.GetCellCenter(cellPositionInWorld.x, cellPositionInWorld.y, cellSize);
            
            var district = GameManager.instance.CityArea.GetDistrictForPoint (pos.ToVector2WithoutY()) ?? GameManager.instance.CityArea.Districts[0];
		    var location = new Location(district, pos, null) {
			    road = new CityLocationProvider(GameManager.instance.CityArea, district).GetRoadAtPosition(pos),
		    };
		    // The road's address is preferred; when it gives null, the district's nearest address
		    // to the position is used.
		    location.address = location.road.GetAddress() ?? district.GetNearestAddress(location.position);
		    return location;
        }

        /// <summary>
        /// Converts world-space grid indices to map-relative ones first, so an out-of-range cell
        /// resolves to the location of cell (0, 0).
        /// </summary>
        public static Location GetLocationBaseOnGridPosition(int x, int y, float cellSize, int cellsPerTile)
        {
            var cellPositionInWorld = CellInMapRange(new Vector2Int(x, y), cellsPerTile);

            return GetLocationBaseOnPosition(cellPositionInWorld, cellSize);
        }
    }
}
