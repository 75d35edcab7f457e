using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.drarezo.operator112.utils
{
public static class GridFunctions
{
    /** Converts world position coordinates to grid cell coordinates */
    public static Vector2Int GetCell(Vector3 position, float cellSize)
    {
        Vector3 posToCell = position / cellSize;
        return new Vector2Int((int)posToCell.x, Mathf.Abs((int)posToCell.z));
    }
    public static Vector2Int GetCellWithoutBounds(Vector3 position, float cellSize)
    {
        Vector3 posToCell = position / cellSize;
        // Same as GetCell but keeps the sign, so positive z yields negative rows instead of
        // folding them back.
        return new Vector2Int((int)posToCell.x, -(int)posToCell.z);
    }

    /** Returns the position of the center of the cell. This can be used as the target position when moving between cells. */
    public static Vector3 GetCellCenter(Vector2 cellCoordinates, float cellSize)
    {
        return GetCellCenter(cellCoordinates.x, cellCoordinates.y, cellSize);
    }
    public static Vector3 GetCellCenter(float x, float y, float cellSize)
    {
        // Row y maps to world -z; with cellSize 2, cell (1,1) has its center at (3, 0, -3).
        Vector3 position = new Vector3(x, 0, -y);
        position *= cellSize;
        position.x += cellSize / 2f;
        position.z -= cellSize / 2f;
        return position;
    }
    public static Vector2 GetCellCenterVector2(float x, float y, float cellSize)
    {
        // The Vector3 is narrowed to Vector2, dropping z; cell (1,1) with size 2 gives (3, -3).
        Vector2 position = new Vector3(x, -y);
        position *= cellSize;
        position.x += cellSize / 2f;
        position.y -= cellSize / 2f;
        return position;
    }
    /** Returns the cells adjacent to a center cell */
    public static IEnumerable<Vector2Int> GetAdjacentCells(Vector2Int centerCell, int gridSpanW, int gridSpanH){
        // Edge clamping only checks the bounds, so a center outside the grid yields cells outside
        // it too.
        int xMin = centerCell.x <= 0 ? centerCell.x : centerCell.x - 1;   
        int xMax = centerCell.x >= gridSpanW - 1  ? centerCell.x : centerCell.x + 1;
        int yMin = centerCell.y <= 0 ? centerCell.y : centerCell.y - 1;
        int yMax = centerCell.y >= gridSpanH - 1 ? centerCell.y : centerCell.y + 1;
       
        for (int x = xMin; x <= xMax; x++){
            for (int y = yMin; y <= yMax; y++){        
                if (x != centerCell.x || y != centerCell.y){
                    yield return new Vector2Int(x, y);
                }
            }
        }
    }
    
    /** Returns all the cells that are within the diamond shaped range */
    public static IEnumerable<Vector2Int> GetCellsInRange(Vector2 startingCell, int range, int gridSpanW, int gridSpanH){
        if (range <= 0){
            Debug.LogError("Incorrect range");
            yield break;
        }
        // x is the horizontal offset and yRange the vertical budget left, which together make the
        // diamond shape.
        for (int x = 0; x <= range; x++){                       //include the range on x axis
            int yRange = range - x;

            for (int y = 0; y <= yRange; y++){                  //include the range on y axis
                if (startingCell.x - x >= 0){                   //include all the units on horizontal points to the range and adjust the y axis acording to the sizes of the y axis on x                                   
                    // Skips the zero offset so the starting cell is not returned.
                    if (x == 0 && y == 0) { continue; }
                    foreach (Vector2Int cellInRange in AddInX((int)startingCell.x - x, (int)startingCell.y, y, gridSpanH)){
                        yield return cellInRange;                   
                    }
                }
                // With x 0 the left pass already covered this column, so the right pass would
                // repeat it.
                if (x == 0) { continue; }
                // This bound and the ones in AddInX keep indices below gridSpanW and gridSpanH, as
                // ValidateCell requires.
                if (startingCell.x + x < gridSpanW){            //include the other range on X axis
                    foreach (Vector2Int cellInRange in AddInX((int)startingCell.x + x, (int)startingCell.y, y, gridSpanH)){
                        yield return cellInRange;
                    }
                }

            }

        }
    }
    /// <summary>
    /// Yields the cell yDistance above and below y; for yDistance 0 only one cell, so it is not
    /// returned twice.
    /// </summary>
    private static IEnumerable<Vector2Int> AddInX(int x, int y, int yDistance, int gridSpanH) {
        if ((y + yDistance < gridSpanH)){         //include the x axis cells in the up part of the y range
            yield return new Vector2Int(x, y + yDistance);
        }
        if(yDistance == 0) { yield break; }
        if(y - yDistance >= 0){                 //include the x axis cells in the down part of the y range
            yield return new Vector2Int(x, y - yDistance);
        }
    }
    /** Returns all the cells that are on the same distance */
    public static IEnumerable<Vector2Int> GetCellsOnDistance(Vector2Int startingCell, int distance, int gridSpanW, int gridSpanH){
        for (int x = 0; x <= distance; x++){                //include the distance on X axis 
            int y = distance - x;
            
            if (startingCell.x - x >= 0) {                  //include all the cells that are on the sides
                // At x 0 both passes would walk the same column, so only this pass yields it and its
                // continue skips the right pass. With no y != 0 check here, distance 0 yields the
                // starting cell twice.
                if (x == 0){
                    if (ValidateCell(new Vector2Int(startingCell.x - x, startingCell.y + y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x - x, startingCell.y + y); }                                                                          
                    if (ValidateCell(new Vector2Int(startingCell.x - x, startingCell.y - y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x - x, startingCell.y - y); }                                                                                                                            
                    continue;
                }
                if (ValidateCell(new Vector2Int(startingCell.x - x, startingCell.y + y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x - x, startingCell.y + y); }      //Top Left Vertical
                if (y != 0 && ValidateCell(new Vector2Int(startingCell.x - x, startingCell.y - y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x - x, startingCell.y - y); }      //Bottom Left Vertical
            }

            if (startingCell.x + x <= gridSpanW){

                if (x == 0) {                              //include the last 2 cells on X axis                 
                        if (ValidateCell(new Vector2Int(startingCell.x + x, startingCell.y + y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x + x, startingCell.y + y); }                                                                      
                        if (ValidateCell(new Vector2Int(startingCell.x + x, startingCell.y - y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x + x, startingCell.y - y); }                                                                                                                     
                        continue;
                }
                if (ValidateCell(new Vector2Int(startingCell.x + x, startingCell.y + y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x + x, startingCell.y + y); }      //Top Right Vertical
                if (y != 0 && ValidateCell(new Vector2Int(startingCell.x + x, startingCell.y - y), gridSpanW, gridSpanH)) { yield return new Vector2Int(startingCell.x + x, startingCell.y - y); }      //Bottom Right Vertical
            }

        }
    }

    /// <summary>
    /// Yields rings of growing distance 1 to range, each walked as a diamond, so nearer cells
    /// always come first; range 0 or less yields nothing.
    /// </summary>
    public static IEnumerable<Vector2Int> GetCellsInRangeSorted(Vector2Int startingCell, int range, int gridSpanW, int gridSpanH)
    {
        for (int x = 0; x < range; x++){
            // Each ring starts at (d, 0) and its four walks end back on it, visiting each of the
            // 4·d cells once.
            Vector2Int currentCell = new Vector2Int(x+1, 0);
            while (currentCell.x > 0){
                currentCell.x -= 1;
                currentCell.y += 1;
                if (ValidateCell(startingCell + currentCell, gridSpanW, gridSpanH)){
                    yield return startingCell + currentCell;
                }
            }
            while (currentCell.y > 0){
                currentCell.x -= 1;
                currentCell.y -= 1;
                if (ValidateCell(startingCell + currentCell, gridSpanW, gridSpanH)){
                    yield return startingCell + currentCell;
                }
            }
            while (currentCell.x < 0){
                currentCell.x += 1;
                currentCell.y -= 1;
                if (ValidateCell(startingCell + currentCell, gridSpanW, gridSpanH)){
                    yield return startingCell + currentCell;
                }
            }
            while (currentCell.y < 0){
                currentCell.x += 1;
                currentCell.y += 1;
                if (ValidateCell(startingCell + currentCell, gridSpanW, gridSpanH)){
                    yield return startingCell + currentCell;
                }
            }
        }
    }
    /// <summary>
    /// Valid cells lie in [0, gridSpanW) by [0, gridSpanH).
    /// </summary>
    public static bool ValidateCell(Vector2Int cell, int gridSpanW, int gridSpanH) {
        if (cell.x < 0 || cell.x >= gridSpanW || cell.y < 0 || cell.y >= gridSpanH) { return false; }
        return true;
    }
}
}
