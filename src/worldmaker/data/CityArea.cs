/*
 * Keeps a city's land districts and the water districts built from its water polygons, and answers
 * the game's queries over them: points of interest by type, the closest station or spawn point,
 * the district at a point or on a road, and a compass direction on the map. Init must run first:
 * it stores the districts, spawn points and route index and subscribes to camera zoom. The
 * AddWaterDistricts coroutine then builds the water districts, uses up the route index, weights
 * incident chances, renders previews and places ports. Camera zoom switches every district between
 * a merged and a normal view. OnDestroy and CleanStatic remove the subscriptions again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EPPZ.Geometry;
using EPPZ.Geometry.Model;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.worldmaker.data {
	public class CityArea : MonoBehaviour {
	#region DELEGATES
		/// <summary>
		/// Raised by ToggleMergedScenes with the new merged state; being static it is shared by
		/// every instance and outlives them, which is why CleanStatic exists.
		/// </summary>
		public static event Action<bool> OnToggleMergedScenes;

		/// <summary>
		/// Drops every subscriber of the static event at once.
		/// </summary>
		public static void CleanStatic() {
			OnToggleMergedScenes = null;
		}
	#endregion

		private const float MERGED_SCENES_HEIGHT_FACTOR = 50f;

        public List<CountryIncidents> CountryIncidents { get; private set; }

		/// <summary>
		/// Land districts given to Init; point, id and road lookups scan this list in order and
		/// return the first match.
		/// </summary>
		public List<District> Districts { get; private set; }


		/// <summary>
		/// Created empty by Init and filled only by AddWaterDistricts, so it stays empty until that
		/// coroutine has run.
		/// </summary>
		public List<WaterDistrict> WaterDistricts { get; private set; }


        /// <summary>
        /// Assigned by AddWaterDistricts, which also removes from it the polygons that lie near no
        /// land district.
        /// </summary>
        public WaterArea WaterArea { get; private set; }


		/// <summary>
		/// Only created when Init receives a non-null climate; both GetNewWeather overloads call it
		/// directly, so they need a climate to have been given.
		/// </summary>
		WeatherForecastGenerator weatherForecastGenerator;

		public WeatherForecastGenerator WeatherForecastGenerator {
			get { return weatherForecastGenerator; }
		}


		/// <summary>
		/// False until AddWaterDistricts has set a WaterArea that reports itself valid.
		/// </summary>
		public bool HasWater {
			get {
				return WaterArea != null && WaterArea.IsValid;
			}
		}


		/// <summary>
		/// Route index from Init, handed to each water district's SetPois; AddWaterDistricts clears
		/// and nulls it once all water districts are built.
		/// </summary>
		private Dictionary<int, List<OsmRoute>> mapIndexes = null;


		private SpawnPoints spawnPoints;
		

		/// <summary>
		/// Read in Awake and multiplied with the merge height factor in OnCameraZoomChanged to get
		/// the camera height threshold.
		/// </summary>
		float quadSize;


		/// <summary>
		/// Changed only by ToggleMergedScenes; OnCameraZoomChanged reads it to decide which way to
		/// switch.
		/// </summary>
		bool scenesMerged;


		/// <summary>
		/// Lazily filled cache of the summed district career points; null means not computed yet.
		/// </summary>
		int? careerPoints = null;


	#region GET ALL DISTRICTS (WATER, SMALLER & LARGER)
		/// <summary>
		/// Lazy, so each enumeration reads both lists as they are at that moment, land districts
		/// first; callers that filter it also see water districts added later.
		/// </summary>
		public IEnumerable<District> GetAllDistricts() {
			foreach (District district in Districts)
				yield return district;

			foreach (WaterDistrict district in WaterDistricts)
				yield return district;
		}
	#endregion
	

		public SpawnPoints SpawnPoints {
			get { return spawnPoints; }
		}


		/// <summary>
		/// The sum is computed on the first read and cached. Every later read sums the districts
		/// again and logs an error if the result differs, but still returns the cached value.
		/// Example: districts worth 10 and 5 cache 15; if one later reports 7, the getter logs and
		/// returns 15.
		/// </summary>
		public int CareerPoints { 
			get {
				if (!careerPoints.HasValue) 
					careerPoints = Districts.Sum(d => d.CareerPoints);

				if (careerPoints.Value != Districts.Sum(d => d.CareerPoints))
					Debug.LogError("shoud not hapend");

				return (int)careerPoints; 
			} 
		}


	#region UNITY CALLBACKS
		/// <summary>
		/// Awake runs before Init, so quadSize is ready before the zoom callback can fire.
		/// </summary>
		void Awake() {
			quadSize = Config.instance.devConfig.cityGeometry.quadSize;
		}
	#endregion
	

	#region INITIALIZATION
		/// <summary>
		/// Must precede every other call. The zoom handler is only subscribed if the camera manager
		/// and its game camera already exist. DisableDisabledPois runs last because it searches the
		/// districts assigned just above.
		/// </summary>
		public void Init(
			List<CountryIncidents> countryIncidents,
			CityClimate climate,
			List<District> districts,
			SpawnPoints spawnPoints,
			Dictionary<int,List<OsmRoute>>  mapIndexes
			)
		{
            CountryIncidents = countryIncidents;
			if(climate != null) {
                weatherForecastGenerator = new WeatherForecastGenerator(climate);
            }
            Districts = districts;
			this.spawnPoints = spawnPoints;

			WaterDistricts = new List<WaterDistrict>();
			if (CameraManager.instance != null && CameraManager.instance.GameCamera != null) CameraManager.instance.GameCamera.OnZoomChanged += OnCameraZoomChanged;
			this.mapIndexes = mapIndexes;

			DisableDisabledPois();
		}

		
		/// <summary>
		/// Removes the same zoom handler and the layer handler that AddWaterDistricts adds;
		/// removing a handler that was never added does nothing in C#. A null Districts afterwards
		/// makes ToggleMergedScenes return early.
		/// </summary>
		void OnDestroy() 
		{
			if (CameraManager.instance != null && CameraManager.instance.GameCamera != null) CameraManager.instance.GameCamera.OnZoomChanged -= OnCameraZoomChanged;

			if (Districts != null) Districts.Clear(); 
			Districts = null;

			ViewData.LayerVisibilityChanged -= HandleLayerChange;
		}


		
		public WeatherForecast GetNewWeather(int month, bool isDay) {
			return weatherForecastGenerator.Generate(month, isDay);
		}

		/// <summary>
		/// The day flag is the inverse of the level's night flag.
		/// </summary>
		public WeatherForecast GetNewWeather(ScriptedWeather scriptedWeather, int month) {
			return weatherForecastGenerator.Generate(scriptedWeather, month, !GameManager.instance.levelData.isNight);
		}


		/// <summary>
		/// Runs as a coroutine and yields a frame whenever more than 1/15 s (about 67 ms) of real
		/// time has passed since the last yield. Saved level corners are mapped into Unity space
		/// only when both are present, otherwise both stay null.
		/// </summary>
		public IEnumerator AddWaterDistricts(WaterArea waterArea, WebMercatorMapper posMapper) {
			float timeLastFrame = Time.realtimeSinceStartup;
			float timeCheck = 1f / 15f;

			SpawnedPois spawnedPois = LevelDataHelper.GetLevelData().spawnedPois;

			// One list copy is shared by every AddWaterDistrict call.
			List<ExistingWater> waterMarkers = spawnedPois.waters.ToList();

			Vector2? botLeft = null;
			Vector2? topRight = null;

			if (spawnedPois.botLeftCorner != null && spawnedPois.topRightCorner != null) {
				botLeft = posMapper.toUnitySpace((Vector2)spawnedPois.botLeftCorner);
				topRight = posMapper.toUnitySpace((Vector2)spawnedPois.topRightCorner);
			}

			WaterArea = waterArea;
            Debug.Log("AddWaterDistricts1");

            // Polygons near no district are removed in place and i is stepped back so the element
            // that slid into slot i is still checked. Example: [A, B, C] with B far away: at i = 1
            // B is removed, i becomes 0 and then 1 again, so C is tested.
            for(int i = 0; i < WaterArea.waterDistrictPolygons.Count; i++) {
				if(IsWaterNearAnyDistrict(WaterArea.waterDistrictPolygons[i]))
					yield return AddWaterDistrict(WaterArea.waterDistrictPolygons[i], spawnedPois, waterMarkers, botLeft, topRight);
				else {
					WaterArea.waterDistrictPolygons.RemoveAt(i);
					i--;
				}

				if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) {
					yield return null;
					timeLastFrame = Time.realtimeSinceStartup;
				}
            }
            Debug.Log("AddWaterDistricts2");

            // Compares q with p, so the water districts end up in descending id order.
            WaterDistricts.Sort((p, q) => q.DistrictBounds.id.CompareTo(p.DistrictBounds.id));

			// Overwrites the saved corners with the current grid extent in world coordinates:
			// bottom-left is Unity (0, -gridSpanH * quadSize) and top-right is (gridSpanW *
			// quadSize, 0). Example: gridSpanW 10 and quadSize 100 put the right edge at x = 1000.
			spawnedPois.botLeftCorner = posMapper.ToWorldSpace(new Vector2(0, -MonoBehaviourSingleton<GameManager>.instance.cityGameObject.gridSpanH * (float)Config.instance.devConfig.cityGeometry.quadSize));
			spawnedPois.topRightCorner = posMapper.ToWorldSpace(new Vector2(MonoBehaviourSingleton<GameManager>.instance.cityGameObject.gridSpanW * (float)Config.instance.devConfig.cityGeometry.quadSize, 0));

			ViewData.LayerVisibilityChanged += HandleLayerChange;

			// After this the index is null, so AddWaterDistrict must not be called again on this
			// instance.
			mapIndexes.Clear();
			mapIndexes = null;
			// The remaining steps need the complete WaterDistricts list: weights divide by its
			// counts, previews render each entry and ports are matched against them.
			Districts.ForEach(d => d.AddExistingPois(PoiType.BEACH));
			SetWaterDistrictsWeight();
			InitWaterPreviews();
			SpawnCustomPorts(spawnedPois);
		}

		/// <summary>
		/// Splits water districts by absolute polygon area against the configured threshold. The
		/// small group shares the configured percentage and the large group shares the rest.
		/// Example: 30 percent with 3 small and 2 large gives each small one 10 and each large one
		/// 35. An empty group's share goes to no one.
		/// </summary>
		void SetWaterDistrictsWeight() {
			List<WaterDistrict> greaterWater = new List<WaterDistrict>();
			List<WaterDistrict> smallerWater = new List<WaterDistrict>();
			
			foreach (WaterDistrict waterDistrict in WaterDistricts) {
				if (waterDistrict.WaterPolygons.Water.absArea < Config.instance.devConfig.game.waterConfig.waterGeometry.smallWaterArea) {
					smallerWater.Add(waterDistrict);
				} else {
					greaterWater.Add(waterDistrict);
				}
			}

			SetWaterDistrictsWeight(smallerWater, Config.instance.devConfig.game.waterConfig.waterGeometry.smallWaterIncidentsPercent);
			SetWaterDistrictsWeight(greaterWater, 100f - Config.instance.devConfig.game.waterConfig.waterGeometry.smallWaterIncidentsPercent);
		}


		/// <summary>
		/// Returns early when there is no water, since the fallback below calls First(). Each PORT
		/// facility gets its world coordinates cleared and rebuilt. It is then added to the water
		/// district whose selection area contains it, or otherwise to the first water district's
		/// POI, cast to WaterPOI.
		/// </summary>
		void SpawnCustomPorts(SpawnedPois spawnedPois) {
			if(WaterDistricts.Count == 0)
				return;

			WorldCoordinatesCreator worldCoordinatesCreator = new WorldCoordinatesCreator();
			foreach (PoiToSpawn poiToSpawn in spawnedPois.facilitiesPois.Where(p => p.poiType == PoiType.PORT)) {				
				poiToSpawn.poi.worldCoordinates = null;
				worldCoordinatesCreator.createWorldCoordinates(poiToSpawn.poi, 0, GameManager.instance.cityGameObject.posMapper);

				District districtWater = GetWaterDistrictForPoint(poiToSpawn.poi.GetPoint().ToVector2WithoutY());
				if (districtWater != null) 
					districtWater.POI.AddCustomPoi(poiToSpawn.poi.GetPoint(), poiToSpawn.poiType, districtWater);
				else 
					((WaterPOI)WaterDistricts.First().POI).AddPortObject(poiToSpawn.poi.GetPoint());											
			}
		}


		/// <summary>
		/// An equal split: each district gets basePercentage divided by the group size, and an
		/// empty group changes nothing.
		/// </summary>
		void SetWaterDistrictsWeight(List<WaterDistrict> districts, float basePercentage) {
			if (districts.Count > 0) {
				var weight = basePercentage / districts.Count;
				foreach (WaterDistrict district in districts)
					district.InicidentWeight = weight;
			}	
		}
		

		/// <summary>
		/// Subscribed at the end of AddWaterDistricts; any layer other than WATER_BORDER is
		/// ignored.
		/// </summary>
		public void HandleLayerChange(MapLayer layer, bool isEnabled) {
			if (layer == MapLayer.WATER_BORDER)
				ToggleWaterBorders(isEnabled);
		}


		public void ToggleWaterBorders(bool isEnabled) {
			for (int i = 0; i < WaterDistricts.Count; i++)
				WaterDistricts[i].ToggleWaterBorders(isEnabled);
		}


		/// <summary>
		/// Water counts as near when its grown outline crosses a district's selection area, or when
		/// that area contains any of its points. The second test covers water lying wholly inside a
		/// district, where no edges cross.
		/// </summary>
		bool IsWaterNearAnyDistrict(WaterDistrictPolygons waterDistrictPolygons) {
			//We offset the polygon of water so that it has a bigger area and we can test for completely closed water
			Polygon offsetWaterPolygon = waterDistrictPolygons.Water.OffsetPolygon(Config.instance.devConfig.game.waterConfig.waterGeometry.minWaterDistanceToDistricts);

			foreach (District district in Districts) {
				if (EPPZ.Geometry.Geometry.ArePolygonsIntersecting(district.SelectionArea, offsetWaterPolygon) || EPPZ.Geometry.Geometry.IsPolygonContainsAnyPoint(district.SelectionArea, offsetWaterPolygon))
					return true;
			}

			return false;
		}


		/// <summary>
		/// Creates the district GameObject as a child of this one. Unity runs each yielded
		/// IEnumerator to completion as a nested coroutine, so Set finishes before the bounds lines
		/// are drawn, and those before InitDistrict. The player's border display setting is
		/// applied, then POIs are set from the route index, which must still exist. The district
		/// joins WaterDistricts only at the end, so it never appears half built.
		/// </summary>
		public IEnumerator AddWaterDistrict(WaterDistrictPolygons waterDistrictPolygons, SpawnedPois spawnedPois, List<ExistingWater> waterToCheck, Vector2? botLeft, Vector2? topRight) {
			float timeLastFrame = Time.realtimeSinceStartup;
			float timeCheck = 1f / 15f;

			WaterDistrict newWaterDistrict = new GameObject().AddComponent<WaterDistrict>();
			newWaterDistrict.transform.parent = transform;

			yield return newWaterDistrict.Set(waterDistrictPolygons, spawnedPois, waterToCheck);

			DistrictFactory<WaterDistrict> districtFactory = new DistrictFactory<WaterDistrict>(newWaterDistrict, newWaterDistrict.WaterPolygons.Water);
			yield return districtFactory.DistrictFactoryDrawBoundsLines(newWaterDistrict, newWaterDistrict.WaterPolygons.Water);

			districtFactory.InitDistrict();
			newWaterDistrict.ToggleWaterBorders(Config.instance.playerConfig.display.waterBorders);

			newWaterDistrict.SetPois(newWaterDistrict.ExistingWater, botLeft, topRight, mapIndexes, this);
            WaterDistricts.Add(newWaterDistrict);

			if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) {
				yield return null;
				timeLastFrame = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// A temporary camera with the "Tag" layer bit cleared from its culling mask renders each
		/// water district's preview, then is deactivated and destroyed in the same call.
		/// </summary>
		void InitWaterPreviews() {
			GameObject obj = new GameObject("cam-for-district-previews");
			Camera cam = obj.AddComponent<Camera>(); ;
			cam.cullingMask = cam.cullingMask & ~(1 << LayerMask.NameToLayer("Tag"));
			foreach (District district in WaterDistricts)
				district.RenderPreviewTexture(cam);

			obj.SetActive(false);
			Destroy(obj);
		}

		/// <summary>
		/// Picks a random district, land or water, whose existing POIs list the type; logs a
		/// warning and returns null if none does.
		/// </summary>
		public Location GetPoiOfType(PoiType poiType) {
			IEnumerable<District> districts = GetAllDistricts().Where(d => d.existingPois.Contains(poiType));
			if (districts != null && districts.Count() > 0)
				return districts.RandomElement().GetPoiOfType(poiType);
			else 
				Debug.LogWarning("No POI of type in CityArea: " + poiType);

			return null;
		}

		

		/// <summary>
		/// Tries districts that list the type, nearest centre point first by squared distance, and
		/// returns the first known location; null if none qualifies.
		/// </summary>
		public Location GetPoiOfTypeWithDistanceFromPosition(PoiType poiType, Vector3 from, float distance) {
			IEnumerable<District> districts = GetAllDistricts().Where(d => d.existingPois.Contains(poiType));
			if (districts.Any())
				foreach (District district in districts.OrderBy(d => Vector3.SqrMagnitude(from - d.CenterPoint))) {										
					if (district != null) {
						Location location = district.GetPoiOfTypeWithDistanceFromPosition(poiType, from, distance);
						if (!location.unknown)
							return location;
					}								
				}

			return null;
		}

		/// <summary>
		/// Same random district choice as GetPoiOfType; the district itself applies the minimum
		/// range filter.
		/// </summary>
		public Location GetPoiOfTypeAwayFromUnits(PoiType poiType, float minRange) {
			IEnumerable<District> districts = GetAllDistricts().Where(d => d.existingPois.Contains(poiType));
			if (districts != null && districts.Count() > 0)
				return districts.RandomElement().GetPoiOfTypeAwayFromUnitsAndIncydents(poiType, minRange);
			else
				Debug.LogWarning("No POI of type in CityArea: " + poiType);

			return null;
		}


		/// <summary>
		/// Collects from land districts only; water districts are not searched.
		/// </summary>
		public List<IObjectOnMap> GetPoisOfType(PoiType poiType) {
			List<IObjectOnMap> poisFromAreas = new List<IObjectOnMap>();			
			foreach (District area in Districts)
				poisFromAreas.AddNullableRange(area.GetPoisOfType(poiType));
			
			return poisFromAreas;
		}

		/// <summary>
		/// Only land districts listing the type are candidates, chosen at random.
		/// </summary>
		public Location GetNextStation(PoiType poiType) {
			return Districts.Where(d => d.HasPoiOfType(poiType)).RandomElement().GetNextStation(poiType);
		}


		public void OrderStationsByDistance() {
			foreach (District area in Districts) 
				area.OrderStationsByDistance();
		}
		

		/// <summary>
		/// Uses the first land district whose selection area contains the position with Y dropped;
		/// null if it lies in none.
		/// </summary>
		public IObjectOnMap DeletePoi(PoiType poiType, Vector3 position) {
			Vector2 startingPointV2 = position.ToVector2WithoutY();
			District areaContainingPoint = Districts.Where(p => p.SelectionArea.ContainsPoint(startingPointV2)).FirstOrDefault();
			if (areaContainingPoint != null)
				return areaContainingPoint.DeletePoi(poiType, position);

			return null;
		}

		/// <summary>
		/// Gathers hospitals, police stations and fire stations from land districts and disables,
		/// in loading mode, those whose ids are in the saved disabled list. Cast&lt;OsmPOI&gt;
		/// throws if any gathered entry is not an OsmPOI.
		/// </summary>
		public void DisableDisabledPois() {
			IEnumerable<OsmPOI> hospitals = GetPoisOfType(PoiType.HOSPITAL)
				.Concat(GetPoisOfType(PoiType.POLICE_STATION))
				.Concat(GetPoisOfType(PoiType.FIRE_STATION))
				.Cast<OsmPOI>();
			List<long> lDisabledPois = LevelDataHelper.GetLevelData().spawnedPois.disabledPois;
			foreach(OsmPOI osmPOI in hospitals) {
				if (lDisabledPois.Contains(osmPOI.id))
					DisablePoi(osmPOI.poiObject, true);
			}
		}

		/// <summary>
		/// Does nothing for a POI already marked full. In loading mode it also stops when one or no
		/// POI of the type is left, so a load never disables the last one.
		/// </summary>
		public void DisablePoi(POIObject poiObject, bool isLoading = false) {
			if (poiObject.poi.GetMarkFull())
				return;

			if (isLoading) {
				List<IObjectOnMap> hospitals = GetPoisOfType(poiObject.GetPoiType());
				if (hospitals == null || hospitals.Count <= 1)
					return;
			}

			DeletePoi(poiObject.GetPoiType(), poiObject.transform.position);
			poiObject.poi.MarkFull();
			poiObject.MarkFull(false);

			// Only for a live disable: the three station types are dropped from every district's
			// existing POIs. If no POI of this type remains, the duty is force-finished with the
			// matching failure key; otherwise the id is saved so DisableDisabledPois repeats the
			// disable on the next load.
			if (!isLoading) {
				foreach (District district in GameManager.instance.CityArea.Districts) {
					district.RemoveExistingPois(PoiType.HOSPITAL);
					district.RemoveExistingPois(PoiType.POLICE_STATION);
					district.RemoveExistingPois(PoiType.FIRE_STATION);
				}

				List<IObjectOnMap> poisOfType = GetPoisOfType(poiObject.GetPoiType());
				if (poisOfType.IsNullOrEmpty()) {
					GameManager.instance.ForceFinishDuty(ForceFinishType.IGNORE_ALL, true, GetRavagedPoisKey(poiObject.GetPoiType()));
				} else {
					LevelDataHelper.GetLevelData().spawnedPois.disabledPois.Add(poiObject.poi.id);
				}
			}
		}

		/// <summary>
		/// Hospital and fire station have their own keys; any other type, not just police stations,
		/// gets the police key.
		/// </summary>
		public static string GetRavagedPoisKey(PoiType poiType) {
			if (poiType == PoiType.HOSPITAL) {
				return "dutyFailed_station_medic";
			} else if (poiType == PoiType.FIRE_STATION) {
				return "dutyFailed_station_fire";
			} else {
				return "dutyFailed_station_police";
			}
		}

		/// <summary>
		/// Marks each given object full in every AreaPOI district, collects all POIObjects from the
		/// hospital dictionaries, and marks full every POIObject under the spawn parent that is in
		/// none of them. Districts whose hospitals are all marked lose HOSPITAL from their existing
		/// POIs. Because that pass runs first, the array filter at the end only runs for districts
		/// that still have an unmarked hospital.
		/// </summary>
		public void MarkDeletePoi(List<IObjectOnMap> hospitalsToMark) {
			POIObject[] gameObjects = spawnPoints.parentObject.GetComponentsInChildren<POIObject>();
			List<POIObject> poiObjects = new List<POIObject>();

			foreach (District district in GameManager.instance.CityArea.Districts) {
				if (district.POI is AreaPOI) {
					AreaPOI areaPOI = (AreaPOI)district.POI;
					foreach (IObjectOnMap objectOnMap in hospitalsToMark) {
						objectOnMap.MarkFull();
						if (areaPOI.dictionaryHospital.ContainsKey(objectOnMap))
							areaPOI.dictionaryHospital[objectOnMap].MarkFull(true);
					}
					foreach (KeyValuePair<IObjectOnMap, POIObject> entry in areaPOI.dictionaryHospital) {
						poiObjects.Add(entry.Value);
					}
				}
			}

			foreach (POIObject gameObject in gameObjects) {
				if (!poiObjects.Contains(gameObject)) {
					gameObject.MarkFull(true);
				}
			}

			//Remove hopitals from district if all hospitals are deleted
			foreach (District district in GameManager.instance.CityArea.Districts) {
				if(district.existingPois.Contains(PoiType.HOSPITAL) && district.POI is AreaPOI) {
					bool hasHospital = false;
					AreaPOI areaPOI = (AreaPOI)district.POI;
					foreach (KeyValuePair<IObjectOnMap, POIObject> entry in areaPOI.dictionaryHospital) {
						if (!entry.Key.GetMarkFull()) {
							hasHospital = true;
						}
					}
					if (!hasHospital) {
						district.existingPois.Remove(PoiType.HOSPITAL);
					}
				}
			}


            foreach (District district in GameManager.instance.CityArea.Districts) {
                if (district.existingPois.Contains(PoiType.HOSPITAL) && district.POI is AreaPOI) {
                    IObjectOnMap[] hospitalsAux = district.POI.TypeToArrayMap[PoiType.HOSPITAL];
                    hospitalsAux = hospitalsAux.Where(p => !p.GetMarkFull()).ToArray();
                    district.POI.TypeToArrayMap[PoiType.HOSPITAL] = hospitalsAux;
                }
            }

        }

		/// <summary>
		/// Reverses MarkDeletePoi's marks on the given objects and on every spawn POIObject outside
		/// the hospital dictionaries. HOSPITAL is re-added to districts with at least one unmarked
		/// hospital, and their hospital arrays are filtered again to unmarked entries.
		/// </summary>
		public void UnMarkDeletePoi(List<IObjectOnMap> hospitalsToMark) {
			POIObject[] gameObjects = spawnPoints.parentObject.GetComponentsInChildren<POIObject>();
			List<POIObject> poiObjects = new List<POIObject>();

			foreach (District district in GameManager.instance.CityArea.Districts) {
				if (district.POI is AreaPOI) {
					AreaPOI areaPOI = (AreaPOI)district.POI;
					foreach (IObjectOnMap objectOnMap in hospitalsToMark) {
						objectOnMap.UnMarkFull();
						if (areaPOI.dictionaryHospital.ContainsKey(objectOnMap))
							areaPOI.dictionaryHospital[objectOnMap].UnMarkFull();
					}
					foreach (KeyValuePair<IObjectOnMap, POIObject> entry in areaPOI.dictionaryHospital) {
						poiObjects.Add(entry.Value);
					}
				}
			}

			foreach (POIObject gameObject in gameObjects) {
				if (!poiObjects.Contains(gameObject)) {
					gameObject.UnMarkFull();
				}
			}

			//Add Hospitals to area if there is at least one hospital
			foreach (District district in GameManager.instance.CityArea.Districts) {
				if (district.POI is AreaPOI) {
					bool hasHospital = false;
					AreaPOI areaPOI = (AreaPOI)district.POI;
					foreach (KeyValuePair<IObjectOnMap, POIObject> entry in areaPOI.dictionaryHospital) {
						if (!entry.Key.GetMarkFull()) {
							hasHospital = true;
						}
					}
					if (hasHospital && !district.existingPois.Contains(PoiType.HOSPITAL))
						district.existingPois.Add(PoiType.HOSPITAL);
				}
			}


			foreach (District district in GameManager.instance.CityArea.Districts) {
				if (district.existingPois.Contains(PoiType.HOSPITAL) && district.POI is AreaPOI) {
					IObjectOnMap[] hospitalsAux = district.POI.TypeToArrayMap[PoiType.HOSPITAL];
					hospitalsAux = hospitalsAux.Where(p => !p.GetMarkFull()).ToArray();
					district.POI.TypeToArrayMap[PoiType.HOSPITAL] = hospitalsAux;
				}
			}
		}





		/// <summary>
		/// Adds to the first land district containing the point; ignored when the point lies in
		/// none.
		/// </summary>
		public void AddPoi(IObjectOnMap objectOnMap, PoiType poiType) {
			Vector2 startingPointV2 = objectOnMap.GetPoint().ToVector2WithoutY();
			District areaContainingPoint = Districts.Where(p => p.SelectionArea.ContainsPoint(startingPointV2)).FirstOrDefault();
			if (areaContainingPoint != null)
				areaContainingPoint.AddPoi(objectOnMap, poiType, true);
		}
		
		/// <summary>
		/// Writes its answer into result rather than returning it. First it asks the district that
		/// contains the point and lists the type. If that finds nothing, districts listing the type
		/// are ordered by centroid distance: the nearest five are searched by roads and distance,
		/// the rest by distance only, stopping at the first hit. Example: 8 districts means indices
		/// 0–4 by road and 5–7 by distance. The containing district may be searched a second time
		/// in the loop.
		/// </summary>
		public IEnumerator GetClosestPoiOfType(PoiType poiType, Vector3 startingPoint, CoroutineResponse<Vector3?> result) {
			Vector2 startingPointV2 = startingPoint.ToVector2WithoutY();
			District areaContainingPoint = GetAllDistricts().Where(p => p.existingPois.Contains(poiType) && p.SelectionArea.ContainsPoint(startingPointV2)).FirstOrDefault();
            if (areaContainingPoint != null)
				yield return areaContainingPoint.GetClosestPoiOfType(poiType, startingPoint, result, SearchType.BY_ROADS_AND_DISTANCE);


			if (result.responseObject != null)
				yield break;


			IEnumerable<District> districtsWithPoi = GetAllDistricts().Where(p => p.existingPois.Contains(poiType));
			if (districtsWithPoi.Any()) {
				List<District> closestAreas = districtsWithPoi.OrderBy(x => Vector3.Distance(x.SelectionArea.centroid.ToVector3WithoutY(), startingPoint)).ToList();

				//Check the 5 closest areas by road and if nothing is found we look for all other by distance

				int areasToCheck = Mathf.Clamp(closestAreas.Count, 0, 5);
				for (int i = 0; i < areasToCheck; i++) {
					yield return closestAreas[i].GetClosestPoiOfType(poiType, startingPoint, result, SearchType.BY_ROADS_AND_DISTANCE);
					if (result.responseObject != null)
						yield break;
				}

				for (int i = areasToCheck; i < closestAreas.Count; i++) {
					yield return closestAreas[i].GetClosestPoiOfType(poiType, startingPoint, result, SearchType.ONLY_BY_DISTANCE);
					if (result.responseObject != null)
						yield break;
				}
			}

		}



		/// <summary>
		/// Synchronous and distance-only. If a containing district exists, its answer is returned
		/// as it is, even null, and the ordered fallback is not tried.
		/// </summary>
		public Location GetClosestPoiOfTypeByDistance(PoiType poiType, Vector3 startingPoint) {
			Vector2 startingPointV2 = startingPoint.ToVector2WithoutY();
			District areaContainingPoint = GetAllDistricts().Where(p => p.existingPois.Contains(poiType) && p.SelectionArea.ContainsPoint(startingPointV2)).FirstOrDefault();
			if (areaContainingPoint != null)
				return areaContainingPoint.GetClosestPoiOfTypeByDistance(poiType, startingPoint);
			

			IEnumerable<District> districtsWithPoi = GetAllDistricts().Where(p => p.existingPois.Contains(poiType));
			if (districtsWithPoi.Any()) {
				List<District> closestAreas = districtsWithPoi.OrderBy(x => Vector3.Distance(x.SelectionArea.centroid.ToVector3WithoutY(), startingPoint)).ToList();
				for (int i = 0; i < closestAreas.Count; i++) {
					Location pointResult = closestAreas[i].GetClosestPoiOfTypeByDistance(poiType, startingPoint);
					if (pointResult != null)
						return pointResult;
				}				
			}
			return null;
		}

		/// <summary>
		/// These three getters pass straight through to the spawn points, with no district lookup.
		/// </summary>
		public PoiInfo GetFarthestSpawnpointOfType(PoiType type, Vector3 point) {
			return spawnPoints.GetFarthestPoiOfType(type, point);
		}

		public PoiInfo GetClosestSpawnpointOfType(PoiType type, Vector3 point) {
			return spawnPoints.GetClosestPoiOfTypeByDistance(type, point);
		}

		public PoiInfo GetSpawnpointOfType(PoiType type) {
			return spawnPoints.GetPoiOfType(type);
		}



		/// <summary>
		/// True when the nearest matching POI lies within sqrt(0.1), about 0.32 units, of the
		/// point. Water units look for a PORT in the water district containing the point and get
		/// false outside water. Other units search the land district containing the point, and only
		/// when there is none do they search the spawn points, using the unit's own POI type.
		/// </summary>
		public bool IsPointMyStation(Vector3 point, Unit unit) {
			District sourceSideArea;
			PoiInfo poi;
			if(unit.Squad.IsWaterUnit()) {
				sourceSideArea = GetWaterDistrictForPoint(point.ToVector2WithoutY());
				if(sourceSideArea != null) {
					poi = sourceSideArea.POI.GetClosestPoiOfTypeByDistance(PoiType.PORT, point);
					if(poi != null && ((Vector3)(poi.position - point)).sqrMagnitude < 0.1f)
						return true;
				}
				return false;
			} else if((sourceSideArea = GetDistrictForPoint(point.ToVector2WithoutY())) != null) {
				Vector3? poiPosition = null;
				Location location = sourceSideArea.GetClosestPoiOfTypeByDistance(unit.GetPoiType(), point);
				if(location != null && !location.unknown)
					poiPosition = location.position;
				if(poiPosition != null && ((Vector3)(poiPosition - point)).sqrMagnitude < 0.1f)
					return true;
			} else {
				Vector3? poiPosition = null;
				poi = spawnPoints.GetClosestPoiOfTypeByDistance(unit.GetPoiType(), point);
				if(poi != null && !poi.unknown)
					poiPosition = poi.position;
				if(poiPosition != null && ((Vector3)(poiPosition - point)).sqrMagnitude < 0.1f)
					return true;
			}
			return false;
		}


		/// <summary>
		/// Only land districts are checked; null outside all of them.
		/// </summary>
		public NavConnection GetClosestRoad(Vector3 position) {
			Vector2 startingPointV2 = position.ToVector2WithoutY();

			District areaContainingPoint = Districts.Where(p => p.SelectionArea.ContainsPoint(startingPointV2)).FirstOrDefault();
            if (areaContainingPoint != null) return areaContainingPoint.GetRoadAtPosition(position);

			return null;
		}


		/// <summary>
		/// Searches by roads for the POI type, unless it is BORDER_ROAD, and for the nearest border
		/// road, unless the type is PORT. The POI wins if it is closer than three times the border
		/// road's distance. Example: border at 100, POI at 250 gives 250 &lt; 300, so the POI wins;
		/// a POI at 350 loses to the border. If neither is found the result is null.
		/// </summary>
		public IEnumerator GetClosestSpawnPointOfType(PoiType poiType, Vector3 startingPoint, CoroutineResponse<Vector3?> result) {
			var poiPosition = new CoroutineResponse<Vector3?>();
			var borderPoint = new CoroutineResponse<Vector3?>();

			if (poiType != PoiType.BORDER_ROAD) yield return spawnPoints.GetClosestPoiOfType(poiType, startingPoint, poiPosition, SearchType.ONLY_BY_ROADS);
			if (poiType != PoiType.PORT) yield return spawnPoints.GetClosestPoiOfType(PoiType.BORDER_ROAD, startingPoint, borderPoint, SearchType.ONLY_BY_ROADS);

			if (poiPosition.responseObject != null) {
				if (borderPoint.responseObject != null) result.responseObject = Vector3.Distance(poiPosition.responseObject.Value, startingPoint) < Vector3.Distance(borderPoint.responseObject.Value, startingPoint) * 3f ? poiPosition.responseObject : borderPoint.responseObject; 
                else result.responseObject = poiPosition.responseObject;
            } else {
				if (borderPoint.responseObject != null) result.responseObject = borderPoint.responseObject;
                else result.responseObject = null;
            }
		}

		/// <summary>
		/// Tests containment against each water polygon, not the selection area used by
		/// GetWaterDistrictForPoint; null when the point lies in no water.
		/// </summary>
		public Vector3? GetClosestWaterSpawnPoint(Vector3 targetPoint) {
			Vector2 point = targetPoint.ToVector2WithoutY();
			foreach (WaterDistrict wd in WaterDistricts) {
				if (wd.WaterPolygons.Water.ContainsPoint(point))
					return wd.WaterPolygons.WaterPOI.GetClosestWaterSpawnPoint(targetPoint);
			}
            return null;
		}

		/// <summary>
		/// Same containment test as GetClosestWaterSpawnPoint, reduced to a yes or no.
		/// </summary>
		public bool HasTargetWaterSpawnPoint(Vector3 targetPoint) {
			Vector2 point = targetPoint.ToVector2WithoutY();
			foreach (WaterDistrict wd in WaterDistricts) {
				if (wd.WaterPolygons.Water.ContainsPoint(point))
					return true;
			}
            return false;
		}


	#endregion

	#region MERGED SCENES (INTO THIS ONE)

		/// <summary>
		/// The threshold is mergedScenesHeightFactor times quadSize when merging is enabled,
		/// otherwise 2000 times quadSize; example: 50 and 10 give 500. In duty mode and not
		/// view-only, a merged view drops back at or below the threshold. Above it, the view merges
		/// when it is not merged yet or path lines are showing. Outside that mode, a merged view is
		/// undone. The bool cast on the manager uses Unity's test for an existing, not destroyed
		/// object.
		/// </summary>
		public void OnCameraZoomChanged(float camY) {
			if ((bool)GameManager.instance && GameManager.instance.GameMode == GameMode.DUTY && !ManagementController.instance.ViewOnlny) {
				if (scenesMerged && camY <= ((Config.instance.devConfig.cityGeometry.sceneMergeEnabled ? Config.instance.devConfig.cityGeometry.mergedScenesHeightFactor : 2000) * quadSize)) {
					ToggleMergedScenes(false, true);
				} else if (!scenesMerged || PathLineHolder.instance.gameObject.activeSelf) {
					if (camY > ((Config.instance.devConfig.cityGeometry.sceneMergeEnabled ? Config.instance.devConfig.cityGeometry.mergedScenesHeightFactor : 2000) * quadSize)) {
						if (GameManager.instance.GameMode == GameMode.DUTY && !ManagementController.instance.ViewOnlny)
							ToggleMergedScenes(true, false);
						else
							ToggleMergedScenes(true, true);
					}
				}
			} else if (scenesMerged) {
				ToggleMergedScenes(false, true);
			}
		}

		/// <summary>
		/// Returns early before Init, after OnDestroy or without a path line holder; otherwise
		/// updates the flag, every land and water district and the line holder, then raises the
		/// static event.
		/// </summary>
		public void ToggleMergedScenes(bool showMerged, bool showLines) {
			if (Districts == null || PathLineHolder.instance == null)
				return;

			scenesMerged = showMerged;

			foreach (District district in GetAllDistricts())
				district.ToggleMergedScenes(showMerged);

			PathLineHolder.instance.gameObject.SetActive(showLines);

			if (OnToggleMergedScenes != null) OnToggleMergedScenes(showMerged);
		}
	#endregion

	#region DISTRICT GETTERS

		/// <summary>
		/// Air followers are located by their squad's assigned place; every other unit by the
		/// district id of its current road.
		/// </summary>
		public District GetDistrictForAirOrGroundFollower(Unit unit) {
			if (unit is AirFollower)
				return GetDistrictForPoint(unit.Squad.AssignedToPlace.ToVector2WithoutY());

			return GetDistrictForRoadUnit(unit);
		}

		public District GetDistrictForRoadUnit(Unit unit) {
			return GetDistrictForRoad(unit.currentRoad);
		}

		/// <summary>
		/// Null for a missing road or a road without a district id.
		/// </summary>
		public District GetDistrictForRoad(NavConnection road) {
			if (road != null && road.districtId != null)
				return GetDistrictForId((long)road.districtId);
			return null;
		}

		/// <summary>
		/// Searches land districts only.
		/// </summary>
		public District GetDistrictForId(long id) {
			foreach (District district in Districts)
				if (district.DistrictBounds.id == id) 
					return district;
			return null;
		}

		public District GetDistrictForPoint(Vector2 position) {
			foreach (District area in Districts)
				if (area.SelectionArea.ContainsPoint(position))
					return area;
			return null;
		}

		/// <summary>
		/// Searches water districts by selection area and returns the first that contains the
		/// point.
		/// </summary>
		public District GetWaterDistrictForPoint(Vector2 position) {
			foreach (WaterDistrict wd in WaterDistricts)
				if (wd.SelectionArea.ContainsPoint(position))
					return wd;
			return null;
		}

		public IEnumerable<string> GetAreasNames() {
			return Districts.Select(a => a.DistrictName);
		}

		public IEnumerable<long> GetDistrictID() {
			return Districts.Select(a => a.DistrictBounds.id);
		}

		/// <summary>
		/// Searches land and water districts; the first name match wins, otherwise null.
		/// </summary>
		public District GetAreaByName(String name) {
			return GetAllDistricts().Where(a => a.DistrictName == name).FirstOrDefault();
		}

		/// <summary>
		/// Recomputed from all land selection areas on every read.
		/// </summary>
		public Vector2 MapCenterPoint {
			get {
				Polygon[] areas = Districts.Select(a => a.SelectionArea).ToArray();				
				return Geometry.CentroidOfPolygons(areas);
			}
		}

		/// <summary>
		/// With includeCenter, returns "center" when the offset is shorter than a third of the
		/// centre point's own distance from the origin; example: centre (300, 400) gives a limit of
		/// about 166.7. Otherwise the larger axis decides, with positive x east and positive y
		/// north. A tie goes to north or south, and zero y gives "south".
		/// </summary>
		public string GetDirectionBaseOnPosition(Vector3 position, bool includeCenter = false) {
			Vector2 diff = position.ToVector2WithoutY() - MapCenterPoint;
			if (includeCenter) {
				if (diff.magnitude < MapCenterPoint.magnitude / 3f) {
					return "center";
				}
			}
			if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y)) {
				if (diff.x > 0) {
					return "east";
				} else {
					return "west";
				}
			}
			if (diff.y > 0) {
				return "north";
			} else {
				return "south";
			}
		}
	#endregion

	#region ASSIGN NAV CONNECTIONS 

		/// <summary>
		/// Does all the assignment in one synchronous call on the calling thread, then yields one
		/// frame only if that call took longer than 1/15 s.
		/// </summary>
		public IEnumerator AddNavConnectionsToPois(NavConnection[] navConnections) {
			float timeLastFrame = Time.realtimeSinceStartup;
			float timeCheck = 1f / 15f;

			NavConnectionsThreadData threadData = new NavConnectionsThreadData 
			{
				navConnections = navConnections
			};
			AddNavConnectionsToPoisThread(threadData);
			if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) {
				yield return null;
				timeLastFrame = Time.realtimeSinceStartup;
			}
		}


		/// <summary>
		/// A null payload returns at once. For each land district it collects the connections with
		/// that district's id and assigns them, so the work grows with districts times connections.
		/// CityTileMap.END_THREADS is checked before each district and stops the loop, leaving the
		/// remaining districts unassigned.
		/// </summary>
		private void AddNavConnectionsToPoisThread(object obj) {
			var threadData = (NavConnectionsThreadData)obj;
			if (threadData == null)
				return;


			var navConnections = threadData.navConnections;
			foreach (District district in Districts)
            {
				if (CityTileMap.END_THREADS)
					return;
                List<NavConnection> districtNavConnections = new List<NavConnection>();
                for (var i = 0; i < navConnections.Length; i++)
				{
					if (navConnections[i].districtId == district.DistrictBounds.id)
						districtNavConnections.Add(navConnections[i]);
				}
                district.AssignNavConnectionToPoi(districtNavConnections);
			}
			
		}

		/// <summary>
		/// Payload passed to AddNavConnectionsToPoisThread.
		/// </summary>
		public class NavConnectionsThreadData
		{
			public NavConnection[] navConnections = null;
			public Exception exception = null;
		}
		#endregion
	}
}
