/*
 * Simulates floodwater spreading over a grid that takes its cell layout from BigFireGrid. Each dry
 * cell holds an energy that incoming water wears down; once it drops below zero the cell floods
 * and is queued. Queued cells become active only during CustomUpdate, after a water pass. At that
 * point they close roads, immobilize ground units, time out unscripted scenes and get visuals.
 * Each pass, active cells weaken fires, push water into one random dry neighbor and decay. Cells
 * that fall below 1.5 are removed: roads reopen, units move again, and a follow-up incident may
 * spawn with a doubling pseudo-chance. Init must run first, and Deinit unregisters the grid.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.visual;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;
using static com.drarezo.operator112.units.unitStates.ImmobilizedBy;
using com.drarezo.utilities.extensions;
using Random = UnityEngine.Random;


namespace com.drarezo.operator112.gamelogic.city
{
	public class FloodGrid : IUpdatable
    {
		/// <summary>
		/// Set in Init to quadSize divided by cellsPerTile. FloodCell uses it to map world
		/// positions to cells.
		/// </summary>
		public float CellSize { get; private set; }
		/// <summary>
		/// Counts only active cells, not those still waiting in tilesToSpawn.
		/// </summary>
		public bool IsFloodOnMap { get { return floodTiles.Count > 0; } }

		FloodConfig config;
		/// <summary>
		/// Active wet cells, walked by UpdateWater through floodIterator. Entries are added only in
		/// SpawnWaterCell.
		/// </summary>
		List<Vector2Int> floodTiles = new List<Vector2Int>();
		Queue<Vector2Int> tilesToSpawn = new Queue<Vector2Int>();
		MapGridGenerator floodGrid;
		BigFireGrid bigFire;



		/// <summary>
		/// Water level per cell. A non-zero value means wet, including cells that are still queued.
		/// </summary>
		float[,] flood;
		/// <summary>
		/// flood scaled by visualMultiplicator; this is what the shader reads.
		/// </summary>
		float[,] floodVisual;
		/// <summary>
		/// Resistance a dry cell has left. -0.0001 marks a cell that has flooded.
		/// </summary>
		double[,] initEnergy;
		/// <summary>
		/// Lazily cached per cell: null until IsWaterCell first checks that cell.
		/// </summary>
		bool?[,] isWater;
		int gridSpanW, gridSpanH, cellsPerTile;
		float timeToUpdate = UPDATE_INTERVAL;
		/// <summary>
		/// Kept between calls so a pass that stops early resumes at the same cell.
		/// </summary>
		int floodIterator = 0;
		/// <summary>
		/// Equals 3 / initFloodValue, so a freshly seeded cell always shows 3. For example,
		/// initFloodValue 6 gives 0.5.
		/// </summary>
		float visualMultiplicator;

		WaterTransfer leftTransfer;
		WaterTransfer rightTransfer;
		WaterTransfer topTransfer;
		WaterTransfer botTransfer;
		/// <summary>
		/// Scratch list of the neighbor directions that accept water, refilled for each cell. Only
		/// the first i entries count.
		/// </summary>
		WaterTransfer[] transfers = new WaterTransfer[4];

		/// <summary>
		/// Starts at the configured chance, doubles after each miss, and resets after a hit.
		/// </summary>
		float incidentSpawnChance;

		public bool isSet = false;

		const float UPDATE_INTERVAL = 0.3f;

		/// <summary>
		/// A fixed neighbor offset. CanTransfer probes with zero water, which changes nothing but
		/// reports whether that neighbor is in bounds, not a water district, and still dry.
		/// </summary>
		class WaterTransfer
        {
			int ixOffset;
			int iyOffset;
			FloodGrid floodGrid;

			public WaterTransfer(int ixOffset, int iyOffset, FloodGrid floodGrid)
            {
				this.ixOffset = ixOffset;
				this.iyOffset = iyOffset;
				this.floodGrid = floodGrid;
			}

			public void Transfer(int ix, int iy, float water, float nextFlood)
            {
				floodGrid.TransferWater(ix + ixOffset, iy + iyOffset, water, nextFlood);
			}

			public bool CanTransfer(int ix, int iy, float nextFlood)
			{
				return floodGrid.TransferWater(ix + ixOffset, iy + iyOffset, 0, nextFlood);

			}




		}

		/// <summary>
		/// fireGrid must already be set up, because its CellsPerTile and energy array size define
		/// this grid.
		/// </summary>
		public void Init(Transform parent, CityTileMap map, BigFireGrid fireGrid, FloodConfig config)
		{
			this.config = config;
			this.bigFire = fireGrid;
			this.incidentSpawnChance = config.spawningIncidentsPseudoChance;
			this.visualMultiplicator = 3 / config.initFloodValue;

			floodGrid = new MapGridGenerator.Builder()
				.SetCellsPerTile(fireGrid.CellsPerTile)
				.SetPrefabName("MapGridFloodCell")
				.Build();
			floodGrid.Init(parent, map, false, false, "flood");

			// The returned array supplies only the dimensions; every entry is overwritten with
			// config.initEnergy.
			initEnergy = fireGrid.CopyInitEnergy();
			for (int x = 0; x < initEnergy.GetLength(0); x++)
			{
				for (int y = 0; y < initEnergy.GetLength(1); y++)
				{
					initEnergy[x, y] = config.initEnergy;
				}
			}
			this.flood = new float[initEnergy.GetLength(0), initEnergy.GetLength(1)];
			this.floodVisual = new float[initEnergy.GetLength(0), initEnergy.GetLength(1)];
			this.isWater = new bool?[initEnergy.GetLength(0), initEnergy.GetLength(1)];

			this.cellsPerTile = fireGrid.CellsPerTile;
			// Cell-count bounds used when spawning visuals for neighbor cells.
			this.gridSpanW = map.gridSpanW * cellsPerTile;
			this.gridSpanH = map.gridSpanH * cellsPerTile;


			CellSize = (float)Config.instance.devConfig.cityGeometry.quadSize / cellsPerTile;

			leftTransfer = new WaterTransfer(-1, 0, this);
			rightTransfer = new WaterTransfer(1, 0, this);
			topTransfer = new WaterTransfer(0, 1, this);
			botTransfer = new WaterTransfer(0, -1, this);

			// isSet turns true only after the grid is registered for updates.
			UpdateSystem.AddUpdateable(this);
			isSet = true;
		}

		public void Deinit(bool dutyEnded)
        {
			// Only active cells are despawned, not queued ones. dutyEnded true suppresses the
			// follow-up incidents.
			foreach (var cell in floodTiles)
            {
				DespawnWaterCell(cell, dutyEnded);
            }
			UpdateSystem.RemoveUpdateable(this);
			if (floodGrid!=null)
			{
				UnityEngine.Object.Destroy(floodGrid.GetMapGrid());
			}
        }

		public void CustomUpdate()
		{
			// Runs only in DUTY mode and only while something is wet or queued.
			if (GameManager.instance.GameMode != GameMode.DUTY) return;
			if (floodTiles.Count == 0 && tilesToSpawn.Count==0) return;

			timeToUpdate -= TimeController.GameTimeDelta;


			if (timeToUpdate < 0)
			{
				// dt includes the overshoot: if timeToUpdate reached -0.05, water moves for 0.35
				// s. Queued cells are spawned after the pass, and the shader refreshes last.
				UpdateWater(UPDATE_INTERVAL - timeToUpdate);
				timeToUpdate = UPDATE_INTERVAL;

				while (tilesToSpawn.Count>0)
                {
					SpawnWaterCell(tilesToSpawn.Dequeue());
                }
				UpdateShader();
			}
		}



		public void UpdateWater(float dt)
        {
			if (flood == null) return;
			// Wraps the resume point when the list has shrunk below it.
			if (floodIterator >= floodTiles.Count) floodIterator = 0;
			
			while (floodIterator < floodTiles.Count)
			{
				// While any fire burns, each wet cell lowers its fire by 10 and adds 10 energy
				// when that energy is under 20, so the value can reach up to 29.
				if (bigFire.BurningTiles.Count>0)
                {
					if (bigFire.GetFire(floodTiles[floodIterator]) > 0)
					{
						bigFire.DecreaseFire(floodTiles[floodIterator], 10);
					}
					if (bigFire.GetInitEnergy(floodTiles[floodIterator]) < 20)
					{
						bigFire.IncreaseInitEnergy(floodTiles[floodIterator], 10);
					}
				}

				int x = floodTiles[floodIterator].x;
				int y = floodTiles[floodIterator].y;

				float currentCellFlood = flood[x, y];
				// Energy taken from a neighbor. For example, level 4, dt 0.3 and rate 2 take 2.4.
				float waterTransfer = currentCellFlood * dt * config.transmissionPerSec;

				// Level a newly flooded neighbor starts at. Spreading happens only above 1.5,
				// which is the same threshold that removes a cell.
				float nextFlood = currentCellFlood * config.nextCellMultiplication;
				if (nextFlood>1.5f)
                {
					int i = 0;
					AddTransfer(leftTransfer, x, y, waterTransfer, nextFlood, ref i);
					AddTransfer(rightTransfer, x, y, waterTransfer, nextFlood, ref i);
					AddTransfer(topTransfer, x, y, waterTransfer, nextFlood, ref i);
					AddTransfer(botTransfer, x, y, waterTransfer, nextFlood, ref i);

					if (i>0)
                    {
						// One accepting direction is picked at random and hit four times. For a
						// neighbor with energy 5 and a transfer of 2.4, energy goes to 2.6, then
						// 0.2, then -2.2, which floods it. The fourth call then does nothing,
						// because the cell is no longer dry.
						int transferVariant = Random.Range(0,i);

						transfers[transferVariant].Transfer(x, y, waterTransfer, nextFlood);
						transfers[transferVariant].Transfer(x, y, waterTransfer, nextFlood);
						transfers[transferVariant].Transfer(x, y, waterTransfer, nextFlood);
						transfers[transferVariant].Transfer(x, y, waterTransfer, nextFlood);
						

					}
					
				}
			
				// Decay is linear: config.floodCellDecay is subtracted for each second of dt.
				flood[x, y] -= dt * config.floodCellDecay;

				// The cell's energy stays negative, so spreading never reaches it again; only
				// StartFlood can reflood it. Decrementing floodIterator makes the next increment
				// land on the element that shifted into this slot.
				if (flood[x, y] < 1.5f)
				{
					flood[x, y] = 0;

					DespawnWaterCell(floodTiles[floodIterator], false);
					floodTiles.RemoveAt(floodIterator);
					floodIterator--;
				}

				floodVisual[x, y] = flood[x, y] * visualMultiplicator;

				// When new cells were queued, the pass stops here so CustomUpdate can spawn them.
				// The next pass continues from floodIterator.
				if (tilesToSpawn.Count>0)
                {
					floodIterator++;
					return;
				}
				else
                {
					floodIterator++;
				}



			}
		}

		public void UpdateShader()
        {
			// The shader receives floodVisual values unchanged through the identity mapping.
			this.floodGrid.SetMaterialTransform((x, y, mt) => ShaderUtils.SetMaterialPropsInTiledShader(this.floodVisual, d => d, x, y, mt.targetValues));
		}


		private void AddTransfer(WaterTransfer waterTransfer, int ix, int iy, float water, float nextFlood, ref int index)
        {
			if (waterTransfer.CanTransfer(ix, iy, nextFlood))
            {
				transfers[index] = waterTransfer;
				index++;
			}
		}

        /// <summary>
        /// Returns true for an in-bounds, non-water, still-dry cell and subtracts the water from
        /// its energy. When the energy falls below zero, the cell gets nextFlood as its level, is
        /// marked wet and is queued. Wet cells, water cells and out-of-bounds cells return false.
        /// </summary>
        public bool TransferWater(int ix, int iy, float waterTransfer, float nextFlood)
        {
			if (initEnergy.InBounds(ix,iy) && !IsWaterCell(ix, iy) )
            {

				if (initEnergy[ix,iy]<0)
                {
					return false;
				}

				initEnergy[ix, iy] -= waterTransfer;
				if
					(initEnergy[ix,iy]<0)
                {
					flood[ix, iy] = nextFlood;
					floodVisual[ix, iy] = nextFlood * visualMultiplicator;
					initEnergy[ix, iy] = -0.0001f;


					var cell = new Vector2Int(ix, iy);

					AddWaterCellToSpawn(cell);
				}
				return true;
			}
			return false;
        }

		private bool IsWaterCell(int ix, int iy)
        {
			// The cell center is checked once for a water district, and the answer is cached.
			if (!isWater[ix, iy].HasValue)
			{
				var center = GridFunctions.GetCellCenterVector2(ix, iy, CellSize);
				var district = GameManager.instance.CityArea.GetWaterDistrictForPoint(center);
				isWater[ix, iy] = district!=null; 
			}
			return isWater[ix, iy].Value;
		}

		public Vector2Int FloodCell(Vector3 position)
        {
			return GridFunctions.GetCell(position, CellSize);
		}

		public bool IsFloodCell(Vector3 position)
        {
			var cell = FloodCell(position);
			// True for any level above 0, which includes queued cells that are not yet active.
			return this.flood.InBounds(cell.x, cell.y) && this.flood[cell.x, cell.y] > 0;
		}

		public void StartFlood(Vector3 position)
		{
			Vector2Int cell = FloodCell(position);

			StartFlood(cell.x, cell.y);
		}

		public void StartFlood(int px, int py)
		{
			if (!this.flood.InBounds(px, py))
			{
				Debug.LogWarningFormat("Index {0},{1} is not in flood grid", px, py);
				return;
			}

			// A cell that is already wet is not re-seeded. The negative energy makes transfers
			// skip this cell.
			if (flood[px, py] > 0) return;

			initEnergy[px, py] = -0.0001f;
			flood[px, py] = config.initFloodValue;
			floodVisual[px, py] = config.initFloodValue * visualMultiplicator;

			var cell = new Vector2Int(px, py);

			AddWaterCellToSpawn(cell);
		}

		private void AddWaterCellToSpawn(Vector2Int pos)
        {

			if (!floodTiles.Contains(pos))
			{
				AddFloodTile(pos);
			}
		}

		/// <summary>
		/// Reopens the cell's roads on the fire grid and frees ground units standing on it.
		/// </summary>
		private void DespawnWaterCell(Vector2Int pos, bool dutyEnded)
		{
			GameManager.instance.GridsParent.FireGrid.ToggleRoadsForTile(pos, true);
			
			MobilizeUnits(pos);
			if (!dutyEnded)
			{
				SpawnAfterFloodIncident(pos);
			}
		}

		private void SpawnWaterCell(Vector2Int pos)
        {
			// Cells enter the active list only here, so they take part in UpdateWater only from
			// the next pass on.
			floodTiles.Add(pos);
			GameManager.instance.GridsParent.FireGrid.ToggleRoadsForTile(pos, false);

			ImmobilizeUnits(pos);

			TimeoutScenes(pos);

			floodGrid.GetOrSpawnCell(pos.x, pos.y);
			// Visual cells are also spawned for the neighbors, within the gridSpanW × gridSpanH
			// bounds.
			var adj = pos.GetAdjacentCells(gridSpanW, gridSpanH);
			foreach (var item in adj)
			{
				floodGrid.GetOrSpawnCell(item.x, item.y);
			}
		}

		private void TimeoutScenes(Vector2Int pos)
		{
			var list = GameManager.instance.sceneList;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				// Only unscripted scenes whose position maps to this cell are timed out.
				if (list[i] != null && pos == FloodCell(list[i].transform.position)
					&& !list[i].IncidentScene.scripted)
				{
					list[i].IncidentScene.TimeOut();
				}
			}
		}

        private void ImmobilizeUnits(Vector2Int pos)
		{
			foreach (Unit unit in GameManager.instance.unitList)
			{
				// Only GroundFollower units are affected, tagged with the FLOOD reason so that
				// MobilizeUnits can release that reason alone.
				if (unit is GroundFollower && pos == FloodCell(unit.transform.position))
				{
					unit.MakeImmobile(FLOOD);
				}
			}
		}

		/// <summary>
		/// For a single unit checked on its own. It looks at active cells only, not queued ones.
		/// </summary>
		public void ImmobilizeUnit(Unit unit)
        {
			if (unit is GroundFollower && floodTiles.Contains(FloodCell(unit.transform.position)))
			{
				unit.MakeImmobile(FLOOD);
			}
		}

		private void MobilizeUnits(Vector2Int pos)
        {
			foreach (Unit unit in GameManager.instance.unitList)
			{
				if (unit is GroundFollower && pos == FloodCell(unit.transform.position))
				{
					unit.MakeMobile(FLOOD);
				}
			}
        }

        private void AddFloodTile(Vector2Int pos)
		{
			tilesToSpawn.Enqueue(pos);
		}

        #region Spawn After Flood
        private void SpawnAfterFloodIncident(Vector2Int pos)
        {
            // Pseudo-chance: with a base of 0.1, misses raise it to 0.2, 0.4, 0.8 and then 1.6,
            // which makes a spawn certain. A hit resets it even when neither spawn attempt
            // succeeds.
            if (Random.value < incidentSpawnChance)
            {
				incidentSpawnChance = config.spawningIncidentsPseudoChance;
				// A coin flip decides whether a building or a road incident is tried first; the
				// other kind is the fallback.
				if (Random.value< 0.5f)
                {
					if (TryToSpawnBuildingIncident(pos))
                    {
						return;
                    }
					if (TryToSpawnRoadIncident(pos))
					{
						return;
					}
				}
				else
                {
					if (TryToSpawnRoadIncident(pos))
                    {
						return;
                    }
					if (TryToSpawnBuildingIncident(pos))
					{
						return;
					}
				}
            }
			else
            {
				incidentSpawnChance *=2;
            }
        }

        private bool TryToSpawnBuildingIncident(Vector2Int pos)
        {
            var poi = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.BUILDING, GridFunctions.GetCellCenter((Vector2)pos, CellSize));
            // The closest building must be known and must lie in this same cell.
            if (poi != null && !poi.unknown && FloodCell(poi.position) == pos)
            {
                CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(config.buildingIncidents.RandomElement(), poi.position, new CoroutineResponse<Incident>()));
                return true;
            }
            return false;
        }

        private bool TryToSpawnRoadIncident(Vector2Int pos)
        {
            var node = GameManager.instance.GridsParent.FireGrid.GetFirstPointNode(pos);
            // The tile's first point node must be a CityPointNode whose navNode is on-road.
            if (node != null && node is CityPointNode c && c.navNode != null && !c.navNode.offroad)
            {
                CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(config.roadIncidents.RandomElement(), (Vector3)node.position, new CoroutineResponse<Incident>()));
                return true;
            }
            return false;
        }

		#endregion

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.LARGE_AREA_SIMULATION;
		}

	}
}
