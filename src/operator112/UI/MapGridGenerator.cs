/*
 * Builds and drives a grid of sprite cells over a city tile map, splitting each tile into
 * cellsPerTile × cellsPerTile cells of side quadSize / cellsPerTile. Options come from the nested
 * Builder or from a shared default. Init must run first: it reads quadSize, spawns the grid root
 * and allocates two parallel index arrays, gridIndex for the cell components and gridIndexBool
 * marking which positions hold a spawned cell. Cells are spawned all at once or on demand through
 * GetOrSpawnCell, and the colouring and material methods then walk that index.
 * ChangeGridResolution despawns everything and rebuilds the index at a new density.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.visual;
using com.drarezo.worldmaker;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI {
  public class MapGridGenerator {
    /// <summary>
    /// Fluent options holder: each setter returns the same builder so calls chain into Build, and
    /// gridSpacing stays 0 unless set.
    /// </summary>
    public class Builder {
      public int cellsPerTile;
      public string prefabName;
      public float gridSpacing;

      public Builder() {
        prefabName = "MapGridCell";
        cellsPerTile = Config.instance.devConfig.cityGeometry.cellsPerTile;
      }

      public MapGridGenerator.Builder SetCellsPerTile(int cellsPerTile) {
        this.cellsPerTile = cellsPerTile;
        return this;
      }

      public MapGridGenerator.Builder SetPrefabName(string prefabName) {
        this.prefabName = prefabName;
        return this;
      }

      public MapGridGenerator.Builder SetGridSpacing(float gridSpacing) {
        this.gridSpacing = gridSpacing;
        return this;
      }

      public MapGridGenerator Build() {
        return new MapGridGenerator(this);
      }
    }

    private GameObject mapGrid = null;
    private int cellsPerTile;
    private int quadSize;
    private int gridSpanW, gridSpanH;
    private float gridSpacing;
    private int singleIX;
    private int singleIY;
    private string prefabName;
    private GridCell[][] gridIndex = null;
    private bool[][] gridIndexBool = null;
    /// <summary>
    /// Fallback used when the constructor gets null; it is built once, so every default-built
    /// generator shares the cellsPerTile read from config at that time.
    /// </summary>
    private static MapGridGenerator.Builder DEFAULT = new MapGridGenerator.Builder();

    /// <summary>
    /// Copies the three options, so later changes to the builder do not reach this generator;
    /// quadSize and the grid spans stay 0 until Init.
    /// </summary>
    public MapGridGenerator(MapGridGenerator.Builder options = null) {
      if (options == null) {
        options = DEFAULT;
      }

      this.prefabName = options.prefabName;
      this.cellsPerTile = options.cellsPerTile;
      this.gridSpacing = options.gridSpacing;
    }

    /// <summary>
    /// Edge length of one cell in world units, e.g. quadSize 100 at 4 cells per tile gives 25; the
    /// float cast keeps fractions such as 100 / 3.
    /// </summary>
    public float CellSize {
      get { return quadSize / (float) cellsPerTile; }
    }

    public bool Active {
      get { return mapGrid.activeSelf; }
    }

    public int CellsPerTile {
      get { return cellsPerTile; }
    }

    /// <summary>
    /// Creates the grid root and the index arrays that every other method needs. Each array gets
    /// gridSpanW × cellsPerTile columns of gridSpanH × cellsPerTile entries, e.g. a 3 × 2 tile map
    /// at 4 cells per tile gives 12 columns of 8. The grid is hidden before cells spawn, and with
    /// spawnCells false the index stays empty until SpawnAllCells or GetOrSpawnCell fills it.
    /// </summary>
    public void Init(Transform parent, CityTileMap cityTileMap, bool spawnCells, bool hideGrid, string name) {
      quadSize = Config.instance.devConfig.cityGeometry.quadSize;
      gridSpanW = cityTileMap.gridSpanW;
      gridSpanH = cityTileMap.gridSpanH;
      mapGrid = GenerateMapGrid(parent, name);
      gridIndex = new GridCell[cityTileMap.gridSpanW * cellsPerTile][];
      for (int x = 0; x < gridIndex.Length; x++) {
        gridIndex[x] = new GridCell[cityTileMap.gridSpanH * cellsPerTile];
      }

      gridIndexBool = new bool[cityTileMap.gridSpanW * cellsPerTile][];
      for (int x = 0; x < gridIndexBool.Length; x++) {
        gridIndexBool[x] = new bool[cityTileMap.gridSpanH * cellsPerTile];
      }

      if (hideGrid) {
        HideGrid();
      }

      if (!spawnCells) {
        return;
      }

      SpawnAllCells();
    }

    public void SpawnAllCells() {
      SpawnMapGridCells(gridSpanW * cellsPerTile, gridSpanH * cellsPerTile, CellSize);
    }

    /// <summary>
    /// Assigns the callback's colour at every index position, so every cell must already be
    /// spawned.
    /// </summary>
    public void Colorize(Func<int, int, Color> coloringFunc) {
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      for (int x = 0; x < lengthX; x++) {
        for (int y = 0; y < lengthY; y++) {
          SpriteRenderer sprite = gridIndex[x][y].Sprite;
          sprite.color = coloringFunc(x, y);
        }
      }
    }

    public void ColorizeGrid(int x, int y, Color color) {
      if (x < gridIndex.Length && y < gridIndex[x].Length) {
        var sprite = gridIndex[x][y].Sprite;
        sprite.color = color;
      }
    }

    /// <summary>
    /// Formats each value to two decimals, e.g. 3.14159 becomes "3.14", and passes null through so
    /// UpdateValuesText hides that cell's label.
    /// </summary>
    public void UpdateValues(Func<int, int, float?> valuation) {
      UpdateValuesText((x, y) => {
        var val = valuation(x, y);
        return val == null ? null : string.Format("{0:0.00}", val);
      });
    }

    /// <summary>
    /// Each cell's label is the first child of its sprite transform and carries a TextMeshPro; a
    /// null or empty string deactivates that child rather than showing blank text.
    /// </summary>
    public void UpdateValuesText(Func<int, int, string> valuation) {
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      for (int x = 0; x < lengthX; x++) {
        for (int y = 0; y < lengthY; y++) {
          var sprite = gridIndex[x][y].Sprite;
          var text = valuation(x, y);
          var go = sprite.transform.GetChild(0).gameObject;
          if (!string.IsNullOrEmpty(text)) {
            go.SetActive(true);
            var textMesh = go.GetComponent<TMPro.TextMeshPro>();
            textMesh.text = text;
          }
          else {
            go.SetActive(false);
          }
        }
      }
    }

    /// <summary>
    /// https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.html
    /// </summary>
    public void SetMaterialPropertyBlock(Action<int, int, MaterialPropertyBlock> coloringFunc) {
      // Visits only cells flagged wasInit. Each cell's current property block is read, handed to
      // the callback and written back, so per-renderer values change without new material
      // instances and values the callback leaves alone are kept.
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      for (int x = 0; x < lengthX; x++) {
        for (int y = 0; y < lengthY; y++) {
          if (gridIndex[x][y].wasInit) {
            var propertyBlock = new MaterialPropertyBlock();
            var sprite = gridIndex[x][y].Sprite;

            sprite.GetPropertyBlock(propertyBlock);
            coloringFunc(x, y, propertyBlock);
            sprite.SetPropertyBlock(propertyBlock);
          }
        }
      }
    }

    /// <summary>
    /// https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.html
    /// </summary>
    public void SetMaterialTransform(Action<int, int, MpbTransform> coloringFunc, int layer = 0) {
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      for (int x = 0; x < lengthX; x++) {
        for (int y = 0; y < lengthY; y++) {
          if (!gridIndexBool[x][y]) {
            continue;
          }

          // Layer 0 addresses the cell itself; layer n addresses Childs[n - 1], e.g. layer 2 uses
          // Childs[1].
          MpbTransform sprite = (MpbTransform) gridIndex[x][y];
          if (layer != 0) {
            sprite = sprite.Childs[layer - 1];
          };

          if (BigFireGrid.debuginProfiling) { }

          coloringFunc(x, y, sprite);

          if (BigFireGrid.debuginProfiling) { }
        }
      }
    }

    /// <summary>
    /// https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.html
    /// </summary>
    public void SetMaterialTransformChanged(Action<int, int, MpbTransform> coloringFunc,
      HashSet<Vector2Int> changed, int layer = 0) {
      // Visits only the coordinates in changed, in the set's enumeration order; each must lie
      // inside the index arrays, and unspawned positions and layers are handled as in
      // SetMaterialTransform.
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      foreach (var xy in changed) {
        if (!gridIndexBool[xy.x][xy.y]) {
          continue;
        }

        MpbTransform sprite = (MpbTransform) gridIndex[xy.x][xy.y];
        if (layer != 0) {
          sprite = sprite.Childs[layer - 1];
        };

        if (BigFireGrid.debuginProfiling) { }

        coloringFunc(xy.x, xy.y, sprite);

        if (BigFireGrid.debuginProfiling) { }
      }
    }

    /// <summary>
    /// https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.html
    /// </summary>
    public void SetMaterialTransformSingle(Action<int, int, MpbTransform> coloringFunc, int cellsToUpdate, int layer = 0) {
      // Spreads the work over calls: singleIX and singleIY form a cursor kept between calls, with
      // x in the outer loop and y in the inner. Example on a 3 × 2 grid with every cell spawned
      // and a budget of 4, starting at (0, 0): cells (0,0), (0,1), (1,0) and (1,1) are updated,
      // the cursor wraps to (2, 0) and the next call starts there. A call that runs off the end
      // leaves singleIX at lengthX, which the next call resets to 0.
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      if (singleIX >= lengthX) {
        singleIX = 0;
      }

      for (; singleIX < lengthX; singleIX++) {
        if (singleIY >= lengthY) {
          singleIY = 0;
        }

        for (; singleIY < lengthY; singleIY++) {
          if (!gridIndexBool[singleIX][singleIY]) {
            continue;
          }

          MpbTransform sprite = (MpbTransform) gridIndex[singleIX][singleIY];
          if (layer != 0) {
            sprite = sprite.Childs[layer - 1];
          }

          coloringFunc(singleIX, singleIY, sprite);

          // Only spawned cells count toward the budget. The cursor moves past the cell just updated,
          // so the next call starts with the following cell.
          cellsToUpdate--;

          // The budget is decremented before this test, so a budget of 0 or less on entry still
          // updates one cell.
          if (cellsToUpdate <= 0) {
            singleIY++;
            if (singleIY >= lengthY) {
              singleIY = 0;
              singleIX++;
            }
            return;
          }
        }
      }
    }

    /// <summary>
    /// Sizes the root's RectTransform to the whole map in world units and puts its centre at half
    /// the width along x and minus half the height along z.
    /// </summary>
    private GameObject GenerateMapGrid(Transform parent, string name) {
      var mapGrid = PrefabsDatabase.instance.Spawn("MapGrid");
      mapGrid.name = name;
      mapGrid.transform.SetParent(parent, false);

      float width = GetGridWidth();
      float height = GetGridHeight();
      mapGrid.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
      mapGrid.transform.position = new Vector3(width / 2, 0, -height / 2);

      return mapGrid;
    }

    /// <summary>
    /// Spawns y outer and x inner over w × h positions; each cell sizes and places itself from
    /// CellSize.
    /// </summary>
    private void SpawnMapGridCells(int w, int h, float cellSize) {
      float width = GetGridWidth();
      float height = GetGridHeight();

      for (int y = 0; y < h; y++) {
        for (int x = 0; x < w; x++) {
          SpawnMapGridCell(x, y);
        }
      }
    }

    /// <summary>
    /// Returns the centre of cell (x, y) relative to the grid centre, with x growing rightwards and
    /// y growing downwards from the top-left corner. Example: a 200 × 200 grid with 25-unit cells
    /// puts cell (0, 0) at (-87.5, 87.5) and cell (1, 0) at (-62.5, 87.5).
    /// </summary>
    private Vector2 GetPositionInGridSpace(float x, float y) {
      float width = GetGridWidth();
      float height = GetGridHeight();

      float px = -width / 2 + (x + 0.5f) * CellSize;
      float py = height / 2 - (y + 0.5f) * CellSize;
      return new Vector2(px, py);
    }

    private GridCell SpawnMapGridCell(int x, int y) {
      var go = PrefabsDatabase.instance.Spawn(prefabName);
      go.name = string.Format("{0}-{1}-{2}", prefabName, x, y);
      go.transform.SetParent(mapGrid.transform, false);

      // A GridCell is added when the prefab lacks one, and Init runs before its Sprite is used.
      GridCell cell = go.GetComponent<GridCell>();
      if (cell == null) {
        cell = go.AddComponent<GridCell>();
      }

      cell.Init();

      // gridSpacing comes off each side to leave a gap, e.g. a 25-unit cell with spacing 1 is
      // drawn 24 × 24 but keeps its 25-unit pitch.
      var size = new Vector2(CellSize - gridSpacing, CellSize - gridSpacing);
      cell.Sprite.size = size;
      go.GetComponent<RectTransform>().sizeDelta = size;

      gridIndex[x][y] = cell;
      gridIndexBool[x][y] = true;
      go.GetComponent<RectTransform>().anchoredPosition = GetPositionInGridSpace(x, y);

      // The first child, the label used by UpdateValuesText, gets the same size as the cell.
      if (go.transform.childCount > 0) {
        Transform child = go.transform.GetChild(0);
        child.GetComponent<RectTransform>().sizeDelta = size;
        SpriteRenderer childSprite = child.GetComponent<SpriteRenderer>();
        if (childSprite != null) {
          childSprite.size = size;
        }
      }

      return cell;
    }

    /// <summary>
    /// Returns null outside the index, reuses a spawned cell and otherwise spawns one, so callers
    /// can fill the grid lazily.
    /// </summary>
    public GridCell GetOrSpawnCell(int x, int y) {
      if (x < 0 || y < 0 || x >= gridIndex.Length || y >= gridIndex[x].Length) {
        return null;
      }

      if (gridIndexBool[x][y]) {
        return gridIndex[x][y];
      }

      return SpawnMapGridCell(x, y);
    }

    /// <summary>
    /// Does nothing when the density is unchanged; otherwise every child of the root is despawned,
    /// the index is reallocated and all cells spawn again. CellSize follows the new density once
    /// cellsPerTile is set.
    /// </summary>
    public void ChangeGridResolution(int cellsPerTile) {
      if (this.cellsPerTile != cellsPerTile) {
        // The index arrays are rebuilt for the new resolution once the old cells are despawned.
        for (int i = 0; i < mapGrid.transform.childCount; i++) {
          PrefabsDatabase.Despawn(mapGrid.transform.GetChild(i).gameObject);
        }

        this.cellsPerTile = cellsPerTile;
        gridIndex = new GridCell[gridSpanW * cellsPerTile][];
        for (int x = 0; x < gridIndex.Length; x++) {
          gridIndex[x] = new GridCell[gridSpanH * cellsPerTile];
        }

        gridIndexBool = new bool[gridSpanW * cellsPerTile][];
        for (int x = 0; x < gridIndexBool.Length; x++) {
          gridIndexBool[x] = new bool[gridSpanH * cellsPerTile];
        }

        SpawnMapGridCells(gridSpanW * cellsPerTile, gridSpanH * cellsPerTile, quadSize / cellsPerTile);
      }
    }

    public void ToggleMapGrid() {
      mapGrid.SetActive(!mapGrid.activeSelf);
    }

    public void ShowGrid() {
      if (mapGrid != null) {
        mapGrid.SetActive(true);
      }
      else {
        Debug.LogError("ShowGrid mapGrid == null");
      }
    }

    public void HideGrid() {
      if (mapGrid != null) {
        mapGrid.SetActive(false);
      }
      else {
        Debug.LogError("HideGrid mapGrid == null");
      }
    }

    /// <summary>
    /// Re-enables the sprite of every cell present in gridIndex, skipping empty positions.
    /// </summary>
    public void EnableSprites() {
      var lengthX = gridIndex.Length;
      var lengthY = 0;
      if (gridIndex.Length > 0) {
        lengthY = gridIndex[0].Length;
      }

      for (int x = 0; x < lengthX; x++) {
        for (int y = 0; y < lengthY; y++) {
          if (gridIndex[x][y] != null) {
            gridIndex[x][y].Sprite.enabled = true;
          }
        }
      }
    }

    public GameObject GetMapGrid() {
      return mapGrid;
    }

    /// <summary>
    /// Tile count times quadSize, e.g. 3 tiles of 100 give 300; 0 before Init.
    /// </summary>
    public int GetGridWidth() {
      return gridSpanW * quadSize;
    }

    public int GetGridHeight() {
      return gridSpanH * quadSize;
    }

    public string GetPrefabName() {
      return prefabName;
    }
  }
}
