/*
 * Keeps, for each point-of-interest category, an array of map objects, and answers spatial queries
 * on them: random, nearest, farthest, away from units, away from floods, and nearest address.
 * Subclasses fill the category map in Init through ProcessPoi, which drops objects that sit too
 * close together, and spawn icon GameObjects through SpawnPoi. Custom stations and deployed units
 * add and remove entries at run time by replacing whole arrays. For faster nearest lookups,
 * GenerateBeterPoi builds one quadtree over roads and one over buildings after the map is filled;
 * GetNearestPositionFast and GetNearestAddress1Part1 only read those trees. Every instance is
 * recorded in a static list so that CleanStatic can release the state of all of them, and some
 * scratch lists are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.utilities.extensions;
using Assets.Scripts.General;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.templates;
using System.Collections;
using com.drarezo.utilities;

namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// Subclasses supply Init and SpawnPois; the base holds the category map, the quadtrees and all
	/// query logic, and reads its tuning values from the config singleton.
	/// </summary>
	public abstract class POI
	{
		/// <summary>
		/// These static readonly values are read from the config singleton once, when the type is
		/// first initialized, so later config changes do not reach them.
		/// </summary>
		protected static readonly float TALL_BUILDING_HEIGHT_M = Singleton<Config>.instance.devConfig.cityGeometry.tallBuildingHeight;

		public static readonly float POI_ICON_SCALE = Singleton<Config>.instance.devConfig.cityGeometry.poiIconScale;
		/// <summary>
		/// Multiplied by quadSize in DeleteClosePois to give the minimum spacing between objects
		/// kept in one category.
		/// </summary>
		protected static readonly float POI_MIN_DISTANCE_SCALE = Singleton<Config>.instance.devConfig.cityGeometry.poiMinDistanceScale;

		/// <summary>
		/// The constructor adds every instance here, and CleanStatic walks this list to clear each
		/// instance before resetting it.
		/// </summary>
		private static List<POI> AllPOI = new List<POI>();
		/// <summary>
		/// Scratch list reused by GetPoiAwayFromUnitsAndIncydents for the node positions of visible
		/// units; it is cleared at the start of each call and shared by all instances.
		/// </summary>
		private static List<Vector3> helpListGetPoiAwayFromUnits = new List<Vector3>();
		/// <summary>
		/// Incremented on each GetNearestAddress1 call and never reset here.
		/// </summary>
		public static int countGetNearestAddress1 = 0;



		private static List<IObjectOnMap> helpList = new List<IObjectOnMap>();
		/// <summary>
		/// Scratch list that GetPoiInMinRange fills with a shuffled copy of its candidates; it is
		/// cleared on entry, so its contents only hold during one call.
		/// </summary>
		private static List<IObjectOnMap> listHelp = new List<IObjectOnMap>();
		/// <summary>
		/// Main store from category to objects. AddPoi, DeletePoi and RemoveDeployedPOI build a new
		/// array and assign it rather than editing the stored one, and CleanStaticLocal sets it to
		/// null.
		/// </summary>
		private NiceDictionary<PoiType, IObjectOnMap[]> typeToArrayMap = new NiceDictionary<PoiType, IObjectOnMap[]>();

		protected CityData data;
		protected float quadSize;
		public GameObject parentObject;
		/// <summary>
		/// When the config seed is non-zero, random picks repeat between runs; a seed of 0 gives a
		/// time-seeded generator.
		/// </summary>
		private System.Random rng;


		/// <summary>
		/// Child-list size that GenerateBeterPoiPart1 compares against when it decides whether to
		/// split further.
		/// </summary>
		public static int howMuchPoiinBucket = 10000;

		/// <summary>
		/// Filled by SpawnPoi with the component of every spawned object whose icon maps to
		/// HOSPITAL, keyed by its map object.
		/// </summary>
		public Dictionary<IObjectOnMap, POIObject> dictionaryHospital = new Dictionary<IObjectOnMap, POIObject>();

		/// <summary>
		/// Roots built by GenerateBeterPoi; they stay null until then and are set to null again by
		/// CleanStaticLocal.
		/// </summary>
		private QuadTree quadTreeRoad;
		private QuadTree quadTreeBuilding;


		/// <summary>
		/// Quadtree node. rect is the node's own quadrant and guides descent; rect2 has the
		/// parent's full width and height and decides which objects the node collects, so
		/// neighbouring children share objects. leaft marks a child that kept a non-empty list
		/// without further splitting.
		/// </summary>
		private class QuadTree
		{
			public List<IObjectOnMap> IObjecMapList = new List<IObjectOnMap>();
			public Rect rect;
			public Rect rect2;
			public QuadTree q1;
			public QuadTree q2;
			public QuadTree q3;
			public QuadTree q4;
			public bool leaft;
		}

		/// <summary>
		/// Set after the first GenerateBeterPoi run, so that a second call can be logged.
		/// </summary>
		private bool generateBeterPoi;

		/// <summary>
		/// Array lengths recorded when the trees were built; GetNearestAddress1Fast compares them
		/// with the current lengths, because adding or removing objects does not rebuild the trees.
		/// </summary>
		private int countRoad;
		private int countBuildings;

		/// <summary>
		/// Counts recursive builder calls as a guard against runaway recursion; it is reset before
		/// the building tree is built.
		/// </summary>
		private int GenerateBeterPoiPart1Count;

		public abstract void Init(long districtID);

		public abstract void SpawnPois(Transform parent);

		/// <summary>
		/// Registers the instance in AllPOI before anything else, so CleanStatic reaches it even if
		/// a subclass constructor later fails.
		/// </summary>
		public POI(CityData data, float quadSize)
		{
			AllPOI.Add(this);
			this.data = data;
			this.quadSize = quadSize;
			this.rng = Singleton<Config>.instance.devConfig.incidents.seed == 0 ? new System.Random() : new System.Random(Singleton<Config>.instance.devConfig.incidents.seed);
		}


		/// <summary>
		/// Clears and reallocates the shared scratch lists, strips every registered instance of its
		/// map and trees, then resets the registry. After this, HasPoiOfType on an old instance
		/// logs an error and returns false, because its map is null.
		/// </summary>
		static public void CleanStatic()
		{
			Debug.Log("CleanStatic");
			POI.helpListGetPoiAwayFromUnits.Clear();
			helpListGetPoiAwayFromUnits = new List<Vector3>();

			POI.helpList.Clear();
			helpList = new List<IObjectOnMap>();

			POI.listHelp.Clear();
			listHelp = new List<IObjectOnMap>();

			foreach (var item in AllPOI)
			{
				item.CleanStaticLocal();
			}
			POI.AllPOI.Clear();
			AllPOI = new List<POI>();
		}

		/// <summary>
		/// Drops this instance's city data, category map and both quadtrees. The map is cleared
		/// before it is set to null.
		/// </summary>
		public void CleanStaticLocal()
		{
			this.data = null;
			TypeToArrayMap.Clear();
			typeToArrayMap = null;
			quadTreeRoad = null;
			quadTreeBuilding = null;
		}



		public NiceDictionary<PoiType, IObjectOnMap[]> TypeToArrayMap
		{
			get { return this.typeToArrayMap; }
		}

		/// <summary>
		/// Gives every category that has no objects a one-element array holding the first road
		/// object, so tests can query any type; this needs at least one road.
		/// </summary>
		public void FillAllPoisForTest()
		{
			foreach (PoiType type in Enum.GetValues(typeof(PoiType)))
			{
				if (!HasPoiOfType(type))
				{

					var dummyValue = TypeToArrayMap[PoiType.ROAD][0];
					TypeToArrayMap[type] = new IObjectOnMap[] { dummyValue };
				}
			}
		}

		/// <summary>
		/// True only when the key exists and its array is non-empty; a missing key, an empty array
		/// and a null map all give false.
		/// </summary>
		public bool HasPoiOfType(PoiType type)
		{
			if (TypeToArrayMap != null)
			{
				if (TypeToArrayMap.ContainsKey(type))
				{
					IObjectOnMap[] tmp = TypeToArrayMap[type];
					return !this.TypeToArrayMap[type].IsNullOrEmpty();
				}
			}
			else
			{
				Debug.LogError("POI.cs HasPoiOfType typeToArrayMap is null why?");
				Debug.LogError("POI.cs HasPoiOfType type=" + type);
			}
			return false;
		}

		/// <summary>
		/// Picks uniformly at random with the instance rng. The road field is the object cast to
		/// NavConnection, so it is null for objects of other kinds, and a missing category gives
		/// PoiInfo.UNKNOWN.
		/// </summary>
		public PoiInfo GetPoiOfType(PoiType type)
		{
			if (HasPoiOfType(type))
			{
				var somePoi = this.TypeToArrayMap[type][this.rng.Next(0, this.TypeToArrayMap[type].Length)];
				return new PoiInfo() { position = somePoi.GetPoint(), road = somePoi as NavConnection, address = somePoi.GetAddress() };
			}
			return PoiInfo.UNKNOWN;
		}

		/// <summary>
		/// Calls Shuffle on the stored array, then takes the first object whose straight-line
		/// distance from the position lies strictly inside distance ± the config offset; for
		/// example, distance 5 with offset 1 accepts 4 &lt; d &lt; 6. Returns UNKNOWN when none
		/// qualifies.
		/// </summary>
		public PoiInfo GetPoiOfTypeWithDistanceFromPosition(PoiType type, Vector3 from, float distance)
		{
			if (HasPoiOfType(type))
			{
				TypeToArrayMap[type].Shuffle();
				var somePoi = TypeToArrayMap[type].FirstOrDefault(p => Vector3.Distance(from, p.GetPoint()) > distance - Singleton<Config>.instance.devConfig.cityGeometry.offsetInSearchingPoiWithDistanceFromAnotherPoi
												 && Vector3.Distance(from, p.GetPoint()) < distance + Singleton<Config>.instance.devConfig.cityGeometry.offsetInSearchingPoiWithDistanceFromAnotherPoi);
				if (somePoi == null)
				{
					Debug.LogWarning("None poi met requirements");
					return PoiInfo.UNKNOWN;
				}

				return new PoiInfo() { position = somePoi.GetPoint(), road = somePoi as NavConnection, address = somePoi.GetAddress() };
			}
			return PoiInfo.UNKNOWN;
		}

		/// <summary>
		/// Only units whose vehicle visibility is exactly 1.0 count as blockers, and their
		/// AttachedToNode positions are used. Up to 20 candidates are all checked; larger
		/// categories test only 10 random picks, which keeps the cost fixed.
		/// </summary>
		public PoiInfo GetPoiAwayFromUnitsAndIncydents(PoiType type, List<Unit> units, List<Incident> incidents, float minDistance)
		{
			if (HasPoiOfType(type))
			{
				IObjectOnMap[] array = this.TypeToArrayMap[type];
				POI.helpListGetPoiAwayFromUnits.Clear();
				for (int i = 0; i < units.Count; ++i)
				{
					if (units[i].Squad.VehicleType.Visibility == 1.0f)
					{
						POI.helpListGetPoiAwayFromUnits.Add(units[i].AttachedToNode);
					}
				}
				IObjectOnMap somePoi;
				if (array.Length <= 20)
				{
					somePoi = this.GetPoiInMinRange(array, POI.helpListGetPoiAwayFromUnits, minDistance);
				}
				else
				{
					somePoi = this.GetPoiInMinRange(array, POI.helpListGetPoiAwayFromUnits, minDistance, 10);
				}
				// If an incident scene already sits on the chosen point, the returned position is
				// moved by a random XZ offset in the 0.02–0.08 range so two incidents do not
				// overlap.
				return new PoiInfo()
				{
					position = ChangePositionIfThereIsIncidentAlready(somePoi.GetPoint(), incidents, 0.02f, 0.08f),
					road = somePoi as NavConnection,
					address = somePoi.GetAddress()
				};
			}
			return PoiInfo.UNKNOWN;
		}

		/// <summary>
		/// Unlike the other queries, returns null rather than UNKNOWN when the category is missing,
		/// and may return an empty array.
		/// </summary>
		public IObjectOnMap[] GetPoisOfType(PoiType type)
		{
			if (TypeToArrayMap.ContainsKey(type))
			{
				return this.TypeToArrayMap[type];
			}
			return null;
		}

		/// <summary>
		/// Prefers the nearest building address and falls back to roads when there are no
		/// buildings, or when no building has a non-empty address.
		/// </summary>
		public String GetNearestAddress1(Vector3 point)
		{
			countGetNearestAddress1++;
			if (!HasPoiOfType(PoiType.BUILDING))
			{
				Debug.Log("no poi buildings");
				return GetNearestAddress2(point, TypeToArrayMap[PoiType.ROAD], 10);
			}
			else
			{
				string tmpString = GetNearestAddress2(point, TypeToArrayMap[PoiType.BUILDING], 10);
				if (!string.IsNullOrEmpty(tmpString))
					return tmpString;
				return GetNearestAddress2(point, TypeToArrayMap[PoiType.ROAD], 10);
			}
		}

		public void Compare()
		{
		}

		/// <summary>
		/// Linear scan by squared distance that skips objects with empty addresses. Because the
		/// comparison is strict, the earliest of equally near objects wins, and the result is
		/// String.Empty when the array is null or empty or no object has an address.
		/// </summary>
		public String GetNearestAddress2(Vector3 point, IObjectOnMap[] array, int maxPoi = 10)
		{

			if (!array.IsNullOrEmpty())
			{
				float minDist = Single.MaxValue;
				String nearestString = String.Empty;
				String tmpString = String.Empty;
				Vector3 tmpVector;
				for (int i = 0; i < array.Length; i++)
				{
					tmpString = array[i].GetAddress();
					if (!string.IsNullOrEmpty(tmpString))
					{
						tmpVector = point - array[i].GetPoint();
						float tmpMinDist = Vector3.SqrMagnitude(tmpVector);
						if (minDist > tmpMinDist)
						{
							minDist = tmpMinDist;
							nearestString = tmpString;
						}
					}

				}

				return nearestString;
			}
			return String.Empty;
		}

		/// <summary>
		/// Coroutine that writes into result instead of returning. result is left untouched when
		/// the feature is turned off in config or the category is empty, and also when the path
		/// search finds no points.
		/// </summary>
		public IEnumerator GetClosestPoiOfType(PoiType type, Vector3 point, CoroutineResponse<Vector3?> result, SearchType searchType = SearchType.BY_ROADS_AND_DISTANCE, List<Incident> incidents = null)
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.GetClosestPoiOfTypeTurnOff)
			{
				Debug.LogError("GetClosestPoiOfType");
			}
			else if (this.HasPoiOfType(type))
			{
				IObjectOnMap[] subarray = this.TypeToArrayMap[type];
				if (subarray.Length == 1)
				{
					result.responseObject = subarray[0].GetPoint();
				}
				else if (subarray.Length > 10 && searchType == SearchType.BY_ROADS_AND_DISTANCE || searchType == SearchType.ONLY_BY_DISTANCE)
				{
					// Objects marked full are given float.MaxValue so they lose to any free
					// object; if all are full, the first one found by AnyMinBy is still returned.
					result.responseObject = subarray.AnyMinBy(p => !p.GetMarkFull() ? Vector3.SqrMagnitude(point - p.GetPoint()) : float.MaxValue).FirstOrDefault().GetPoint();
				}
				else
				{
					// The path search below runs asynchronously: it yields once per frame until
					// BestPath is set and then takes the last point of the path as the answer.
					if (!Singleton<Config>.instance.devConfig.optimizationConfig.useGetPoiFast2)
					{
						Vector3[] tabPosition = new Vector3[subarray.Length];

						for (int n = 0; n < subarray.Length; n++)
						{
							tabPosition[n] = subarray[n].GetPoint();
						}
						ClosestPoint closestPoint = new ClosestPoint(point, tabPosition);
						closestPoint.SearchClosest();
						while (closestPoint.BestPath == null)
						{
							yield return null;
						}
						if (closestPoint.BestPath.vectorPath.Count == 0)
						{
							Debug.LogWarning("No points found!");
						}
						else
						{
							result.responseObject = closestPoint.BestPath.vectorPath.Last();
						}
					}
					else
					{
						Vector3 returnValue = Vector3.zero;

						// Roads and buildings use the quadtrees, which must have been built by
						// GenerateBeterPoi first; other types fall back to a linear scan that
						// ignores the full mark.
						if (type == PoiType.ROAD)
						{
							returnValue = GetNearestPositionFast(point, PoiType.ROAD);
						}
						else if (type == PoiType.BUILDING)
						{
							returnValue = GetNearestPositionFast(point, PoiType.BUILDING);
						}
						else
						{
							if (subarray.Length > 10000)
							{
								Debug.LogError("Realy big this array POI.cs");
							}
							float minDist = float.MaxValue;
							for (int n = 0; n < subarray.Length; n++)
							{
								float tmpMinDist = Vector3.Distance(point, subarray[n].GetPoint());
								if (tmpMinDist < minDist)
								{
									minDist = tmpMinDist;
									returnValue = subarray[n].GetPoint();
								}
							}
						}
						result.responseObject = returnValue;
					}
				}

				// Uses a wider offset (0.05–0.1) than GetPoiAwayFromUnitsAndIncydents when the
				// answer coincides with an existing incident scene.
				if (incidents != null && result.responseObject != null)
				{
					result.responseObject = this.ChangePositionIfThereIsIncidentAlready(result.responseObject.Value, incidents, 0.05f, 0.1f);
				}
			}

		}

		/// <summary>
		/// Synchronous straight-line nearest pick; unlike the coroutine, it does not skip objects
		/// marked full.
		/// </summary>
		public PoiInfo GetClosestPoiOfTypeByDistance(PoiType type, Vector3 point)
		{
			if (this.HasPoiOfType(type))
			{
				var info = this.TypeToArrayMap[type].AnyMinBy(p => Vector3.SqrMagnitude(point - p.GetPoint())).FirstOrDefault();
				return new PoiInfo() { position = info.GetPoint(), road = info as NavConnection, address = info.GetAddress() };
			}
			return PoiInfo.UNKNOWN;
		}

		public PoiInfo GetFarthestPoiOfType(PoiType type, Vector3 point)
		{
			if (this.HasPoiOfType(type))
			{
				var info = this.TypeToArrayMap[type].AnyMaxBy(p => Vector3.SqrMagnitude(point - p.GetPoint())).FirstOrDefault();
				return new PoiInfo() { position = info.GetPoint(), road = info as NavConnection, address = info.GetAddress() };
			}
			return PoiInfo.UNKNOWN;
		}

		/// <summary>
		/// Maximin choice: for each object it finds the squared distance to its nearest point and
		/// keeps the object where that value is largest. Ties keep the earlier index, so an empty
		/// points list, or every object lying exactly on a point, returns array[0].
		/// </summary>
		public IObjectOnMap GetFarthestPoiFromArray(IObjectOnMap[] array, List<Vector3> points)
		{
			Vector3 point;
			int maxIndex = 0;
			float maxValueMin = 0f;
			float distanceSquared;
			for (int i = 0; i < array.Length; ++i)
			{
				float minValueTmp = float.MaxValue;
				point = array[i].GetPoint();
				for (int j = 0; j < points.Count; ++j)
				{
					distanceSquared = Vector3.SqrMagnitude(point - points[j]);
					if (distanceSquared < minValueTmp)
					{
						minValueTmp = distanceSquared;
					}
				}
				if (minValueTmp > maxValueMin)
				{
					maxValueMin = minValueTmp;
					maxIndex = i;
				}
			}
			return array[maxIndex];
		}
		/// <summary>
		/// Builds an array of objectsToRandomize entries, each taken by a separate RandomElement
		/// call, and searches only those; the fallback then also sees only this sample.
		/// </summary>
		public IObjectOnMap GetPoiInMinRange(IObjectOnMap[] array, List<Vector3> points, float minRange, int objectsToRandomize)
		{
			IObjectOnMap[] tmpArray = new IObjectOnMap[objectsToRandomize];
			for (int i = 0; i < objectsToRandomize; ++i)
			{
				tmpArray[i] = array.RandomElement();
			}
			return GetPoiInMinRange(tmpArray, points, minRange);
		}

		/// <summary>
		/// Returns the first object in shuffled order that is at least minRange from every point.
		/// If none qualifies, it returns the farthest by GetFarthestPoiFromArray instead.
		/// </summary>
		public IObjectOnMap GetPoiInMinRange(IObjectOnMap[] array, List<Vector3> points, float minRange)
		{
			listHelp.Clear();
			if (listHelp.Capacity < array.Length)
			{
				listHelp.Capacity = array.Length;
			}
			for (int i = 0; i < array.Length; ++i)
			{
				listHelp.Add(array[i]);
			}
			listHelp.Shuffle();
			// The range is squared so it can be compared with SqrMagnitude without square roots;
			// for example, minRange 3 becomes 9.
			minRange *= minRange;

			Vector3 randomPoint;
			for (int i = 0; i < listHelp.Count; ++i)
			{
				randomPoint = listHelp[i].GetPoint();
				// An object is accepted only when the last point is reached without a break. So
				// with an empty points list nothing is accepted here, and the fallback returns
				// array[0].
				for (int j = 0; j < points.Count; ++j)
				{
					if (Vector3.SqrMagnitude(randomPoint - points[j]) < minRange)
					{
						break;
					}
					if (j == points.Count - 1)
					{
						return listHelp[i];
					}
				}
			}
			return GetFarthestPoiFromArray(array, points);
		}

		/// <summary>
		/// Sorts all road objects by distance just to take the first one; it returns null when
		/// there are no roads, or when the nearest object is not a NavConnection.
		/// </summary>
		public NavConnection GetClosestRoad(Vector3 point)
		{
			if (!this.HasPoiOfType(PoiType.ROAD))
			{
				return null;
			}

			IObjectOnMap[] subarray = this.TypeToArrayMap[PoiType.ROAD];

			IObjectOnMap closestPoi = subarray.OrderBy(p => Vector3.Distance(point, p.GetPoint())).FirstOrDefault();
			return closestPoi as NavConnection;
		}

		/// <summary>
		/// Collects the city objects whose type string matches, then stores the thinned result; any
		/// earlier array for this category is replaced.
		/// </summary>
		protected void ProcessPoi(CityData cityData, PoiType poiType, string typeName)
		{
			List<IObjectOnMap> returnPOI = cityData.poi.Where(p => p.type == typeName).Cast<IObjectOnMap>().ToList();
			this.typeToArrayMap[poiType] = this.DeleteClosePois(returnPOI);
		}

		protected void ProcessPoi(CityData cityData, PoiType poiType, string[] typeNames)
		{
			List<IObjectOnMap> returnPOI = cityData.poi.Where(p => typeNames.Contains(p.type)).Cast<IObjectOnMap>().ToList();
			this.typeToArrayMap[poiType] = this.DeleteClosePois(returnPOI);
		}

		/// <summary>
		/// Places a prefab instance at the object's point, named after the object and scaled
		/// uniformly by quadSize × POI_ICON_SCALE; for example, quadSize 2 and scale 0.5 give 1.
		/// </summary>
		protected POIObject SpawnPoi(Transform parent, GameObject poiPrefab, IObjectOnMap osmPOI, string iconName, bool isSellAble = false)
		{
			GameObject gameObject = GameObject.Instantiate(poiPrefab, parent) as GameObject;
			gameObject.transform.position = osmPOI.GetPoint();
			gameObject.name = osmPOI.GetName();
			float scale = this.quadSize * POI_ICON_SCALE;
			gameObject.transform.localScale = new Vector3(scale, scale, scale);

			PoiType poiTypeToCheck = PoiType.NONE;

			if (iconName != null)
			{
				// Only these three icon names map to a station type; any other icon, or a null
				// icon name, leaves NONE.
				switch (iconName)
				{
					case "i_firestation":
						poiTypeToCheck = PoiType.FIRE_STATION;
						break;
					case "i_station":
						poiTypeToCheck = PoiType.POLICE_STATION;
						break;
					case "i_hospital":
						poiTypeToCheck = PoiType.HOSPITAL;
						break;
				}
			}

			POIObject component = gameObject.GetComponent<POIObject>();
			component.SetPoiType(poiTypeToCheck, osmPOI);
			
			// The sprite is loaded from Resources by icon name. Station types also get the shared
			// "full" sprite, which the component can switch to.
			component.SetSprite(Resources.Load<Sprite>("Graphics/Icons/POIs/" + iconName));
			switch (poiTypeToCheck)
			{
				case PoiType.POLICE_STATION:
				case PoiType.FIRE_STATION:
				case PoiType.HOSPITAL:
					component.SetSpriteFull(Resources.Load<Sprite>("Graphics/Icons/POIs/i_station_dead"));
					break;
				default:

					break;
			}
			// Objects that cannot be sold lose their sell button at once; only AddCustomPoi passes
			// true.
			if (!isSellAble)
			{
				component.DestroySellButton();

			}

			if(poiTypeToCheck==PoiType.HOSPITAL)
			{
				dictionaryHospital[osmPOI] = component;
			}
			return component;
		}

		/// <summary>
		/// Walks the list from the front and drops each object if any later object lies within
		/// quadSize × POI_MIN_DISTANCE_SCALE, so in a close pair the later one survives. A chain
		/// A–B–C with neighbours 0.8 apart and minDist 1 keeps only C. The input list is emptied as
		/// a side effect.
		/// </summary>
		private IObjectOnMap[] DeleteClosePois(List<IObjectOnMap> pois)
		{
			List<IObjectOnMap> points = new List<IObjectOnMap>();
			// Each distinct object's point is cached once, so the quadratic distance checks do not
			// call GetPoint repeatedly. A duplicate reference has distance 0 to itself, so only
			// its last occurrence is kept.
			Dictionary<IObjectOnMap, Vector3> coordsMap = new Dictionary<IObjectOnMap, Vector3>();
			foreach (IObjectOnMap p in pois)
			{
				if (!coordsMap.ContainsKey(p))
				{
					coordsMap.Add(p, p.GetPoint());
				}
			}
			float minDist = quadSize * POI_MIN_DISTANCE_SCALE;
			while (pois.Count > 0)
			{
				IObjectOnMap tmpPoi = pois[0];
				pois.RemoveAt(0);
				if (pois.Any(p => Vector3.Distance(coordsMap[p], coordsMap[tmpPoi]) < minDist))
				{
				}
				else
				{
					points.Add(tmpPoi);
				}
			}

			return points.ToArray();
		}

		/// <summary>
		/// Removes the object nearest to the position, whatever their distance, stores a new array,
		/// and tells the district one object of this type is gone.
		/// </summary>
		public IObjectOnMap DeletePoi(Vector3 position, PoiType poiType, District district)
		{
			List<IObjectOnMap> pois = this.TypeToArrayMap[poiType].ToList();
			IObjectOnMap poiToRemove = pois.AnyMinBy(p => Vector3.SqrMagnitude(position - p.GetPoint())).FirstOrDefault(); ;
			pois.Remove(poiToRemove);
			this.TypeToArrayMap[poiType] = pois.ToArray();
			district.RemoveExistingPois(poiType);
			return poiToRemove;
		}

		/// <summary>
		/// With delete true, the whole list is thinned again after the append. The new object is
		/// last and is always kept, while earlier objects within minimum distance of it are
		/// dropped.
		/// </summary>
		public void AddPoi(IObjectOnMap objectOnMap, PoiType poiType, bool delete = true)
		{
			List<IObjectOnMap> poiPoints = new List<IObjectOnMap>();
			if (this.TypeToArrayMap.ContainsKey(poiType))
			{
				poiPoints = this.TypeToArrayMap[poiType].ToList();
			}
			poiPoints.Add(objectOnMap);
			this.TypeToArrayMap[poiType] = delete ? (DeleteClosePois(poiPoints)) : (poiPoints.ToArray());
		}


		/// <summary>
		/// Only the three station types are accepted. Any other type throws before anything is
		/// created.
		/// </summary>
		public OsmPOI AddCustomPoi(Vector3 worldPosition, PoiType poiType, District district)
		{
			if (poiType != PoiType.POLICE_STATION && poiType != PoiType.HOSPITAL && poiType != PoiType.FIRE_STATION)
			{
				throw new ArgumentOutOfRangeException("poiType", "Function AddCustomPoi can only add HOSPITAL/POLICE_STATION/FIRE_STATION");
			}

			Vector2 mapCoordinate = MonoBehaviourSingleton<GameManager>.instance.cityGameObject.posMapper.ToWorldSpace(worldPosition);

			// The id comes from the world position, x − 1000000·z, truncated toward zero by the
			// cast; for example, x 12.7 and z 3 give −2999987.
			OsmPOI osmPOI = new OsmPOI
			{
				type = AreaPOI.PoiTypeToName(poiType),
				isBuilding = false,
				id = (long)(worldPosition.x - 1000000 * worldPosition.z),
				worldCoordinates = new Vector3[] { worldPosition },
				x = new float[] { mapCoordinate.x },
				y = new float[] { mapCoordinate.y },
			};

			// Spawned as sellable. The sprite is then replaced with a background per type, and
			// SetPoiType is called again with the requested type, because SpawnPoi set the type
			// from the icon name.
			POIObject poiObject = this.SpawnPoi(this.parentObject.transform, Resources.Load<GameObject>("Models/POIBase"), osmPOI, AreaPOI.PoiTypeToStationIcon(poiType), true);

			switch (poiType)
			{
				case PoiType.POLICE_STATION:
					poiObject.SetSprite(Resources.Load<Sprite>("Graphics/Icons/POIs/police_bg"));
					break;
				case PoiType.HOSPITAL:
					poiObject.SetSprite(Resources.Load<Sprite>("Graphics/Icons/POIs/medic_bg"));
					break;
				case PoiType.FIRE_STATION:
					poiObject.SetSprite(Resources.Load<Sprite>("Graphics/Icons/POIs/fire_bg"));
					break;
				default:

					break;
			}

			poiObject.SetPoiType(poiType, osmPOI);


			// Thinning here can remove existing stations of the same type that lie near the new
			// one.
			this.AddPoi(osmPOI, poiType);

			if (district != null)
			{
				district.AddExistingPois(poiType);
			}

			return osmPOI;
		}

		public IObjectOnMap RemoveCustomPoi(Vector3 worldPosition, PoiType poiType, District district)
		{
			if (poiType != PoiType.POLICE_STATION && poiType != PoiType.HOSPITAL && poiType != PoiType.FIRE_STATION)
			{
				throw new ArgumentOutOfRangeException("poiType", "Function RemoveCustomPoi can only add HOSPITAL/POLICE_STATION/FIRE_STATION");
			}
			IObjectOnMap objectOnMap = this.DeletePoi(worldPosition, poiType, district);
			return objectOnMap;
		}

		/// <summary>
		/// The object sits at the unit's current position with id 0. It is not added to the
		/// category map here: the callback handed to POIDeployed.Set adds it, with thinning, when
		/// that component calls it.
		/// </summary>
		public DeployedUnitInfo AddNewPoiFromUnit(Unit unit, PoiType poiType)
		{
			DeployedUnitInfo info = new DeployedUnitInfo();

			info.poi = new OsmPOI
			{
				type = AreaPOI.PoiTypeToName(poiType),
				isBuilding = false,
				id = 0,
				worldCoordinates = new Vector3[] { unit.transform.position }
			};
			info.type = poiType;
			info.poiParent = this;
			info.unit = unit;
			info.obj = this.SpawnPoi(this.parentObject.transform, Resources.Load<GameObject>("Models/POIDeployed"), info.poi, AreaPOI.PoiTypeToStationIcon(poiType));
			(info.obj as POIDeployed)
			.Set(
				() =>
				{
					AddPoi(info.poi, poiType, true);
				}, poiType, unit);
			return info;
		}

		/// <summary>
		/// Removes by reference, not by position, then destroys the icon GameObject. Any exception,
		/// such as a missing category, is logged and not rethrown.
		/// </summary>
		public void RemoveDeployedPOI(DeployedUnitInfo info)
		{
			try
			{
				List<IObjectOnMap> pois = this.TypeToArrayMap[info.type].ToList();
				pois.Remove(info.poi);
				this.TypeToArrayMap[info.type] = pois.ToArray();
				GameObject.Destroy(info.obj.gameObject);
			}
			catch (Exception e)
			{
				Debug.LogError("failed to remove deployed poi " + e.Message + e.StackTrace);
			}
		}

		/// <summary>
		/// Squared threshold 0.001 means scenes within about 0.0316 units count as the same spot.
		/// Only the first match shifts the position, and the shifted position is not checked again.
		/// </summary>
		public Vector3 ChangePositionIfThereIsIncidentAlready(Vector3 position, List<Incident> incidents, float newRangeMin, float newRangeMax)
		{
			for (int i = 0; i < incidents.Count; ++i)
			{
				for (int n = 0; n < incidents[i].scenes.Count; ++n)
				{
					// using SqrMagnitude for optimalization
					if (Vector3.SqrMagnitude(incidents[i].scenes[n].transform.position - position) < 0.001f)
					{
						return position.OffsetInRandomRangeXZ(newRangeMin, newRangeMax);
					}
				}
			}
			return position;
		}

		static public bool IsWaterPoi(PoiType poiType)
		{
			if (poiType == PoiType.WATER_COAST || poiType == PoiType.WATER_DEEP || poiType == PoiType.WATER_SEA)
				return true;
			return false;
		}

		/// <summary>
		/// Draws a random object and checks it against the flood grid at most 20 times. If every
		/// check hits a flooded cell, the last object drawn is returned without being checked.
		/// </summary>
		public PoiInfo GetPoiOfTypeAwayFromFlood(PoiType type, FloodGrid flood)
		{
			if (HasPoiOfType(type))
			{
				var somePoi = TypeToArrayMap[type][rng.Next(0, TypeToArrayMap[type].Length)];

				for (int i = 0; i < 20; ++i)
				{
					if (!flood.IsFloodCell(somePoi.GetPoint()))
					{
						break;
					}
					somePoi = TypeToArrayMap[type][rng.Next(0, TypeToArrayMap[type].Length)];

				}
				return new PoiInfo() { position = somePoi.GetPoint(), road = somePoi as NavConnection, address = somePoi.GetAddress() };
			}
			return PoiInfo.UNKNOWN;
		}

		/// <summary>
		/// Does nothing unless useGetPoiFast is on in config. It must run after the category map is
		/// filled. A repeat call is logged but still rebuilds both trees, and a missing ROAD or
		/// BUILDING key is replaced by an empty array first.
		/// </summary>
		public void GenerateBeterPoi()
		{
			if (!Singleton<Config>.instance.devConfig.optimizationConfig.useGetPoiFast)
				return;
			if (generateBeterPoi == true)
			{
				Debug.LogError("One time was generateBeterPOI shoud not invoke second time");
			}
			if (!typeToArrayMap.ContainsKey(PoiType.ROAD))
			{
				Debug.LogWarning("building not exists in this poi creat empty array");
				typeToArrayMap.Add(PoiType.ROAD, new IObjectOnMap[0]);
			}
			IObjectOnMap[] array = this.TypeToArrayMap[PoiType.ROAD];
			countRoad = array.Length;
			quadTreeRoad = GenerateBeterPoiPart1(array, array);
			if (!typeToArrayMap.ContainsKey(PoiType.BUILDING))
			{
				Debug.LogWarning("building not exists in this poi creat empty array");
				typeToArrayMap.Add(PoiType.BUILDING, new IObjectOnMap[0]);
			}
			array = this.TypeToArrayMap[PoiType.BUILDING];
			countBuildings = array.Length;
			GenerateBeterPoiPart1Count = 0;
			quadTreeBuilding = GenerateBeterPoiPart1(array, array);
			generateBeterPoi = true;
		}

		/// <summary>
		/// Recursive builder. With no rectangle given, the root bounds come from all objects;
		/// children are built over their own collected objects within their quadrant rectangles.
		/// </summary>
		private QuadTree GenerateBeterPoiPart1(IObjectOnMap[] tab, IObjectOnMap[] tabAll, Rect? rectTTTTT = null)
		{
			// Past 10000 calls the builder returns null rather than recursing further.
			if (GenerateBeterPoiPart1Count > 10000)
			{
				Debug.LogError("GenerateBeterPoiPart1 rekurencja bad");
				return null;
			}
			GenerateBeterPoiPart1Count++;
			QuadTree quadTree = new QuadTree();
			Rect myRect = new Rect();
			if (!rectTTTTT.HasValue)
			{
				float minX = float.MaxValue;
				float maxX = float.MinValue;
				float minY = float.MaxValue; ;
				float maxY = float.MinValue;
				Vector2 point;
				for (int i = 0, count = tabAll.Length; i < count; ++i)
				{
					// The tree works in the XZ plane: world x becomes 2D x and world z becomes 2D
					// y.
					Vector3 obj3d = (tabAll[i].GetPoint());
					point.x = obj3d.x;
					point.y = obj3d.z;
					if (point.x < minX)
					{
						minX = point.x;
					}
					if (point.x > maxX)
					{
						maxX = point.x;
					}
					if (point.y < minY)
					{
						minY = point.y;
					}
					if (point.y > maxY)
					{
						maxY = point.y;
					}
				}
				// The bounds are padded by 0.005 on each side, because Unity's Rect.Contains
				// excludes the max edge and would otherwise drop the outermost points. For
				// example, x from 2 to 8 gives xMin 1.995 and width 6.01.
				myRect = new Rect(minX - 0.005f, minY - 0.005f, maxX - minX + 0.01f, maxY - minY + 0.01f);
			}
			else
			{
				myRect = rectTTTTT.Value;
			}

			QuadTree q1 = new QuadTree();
			QuadTree q2 = new QuadTree();
			QuadTree q3 = new QuadTree();
			QuadTree q4 = new QuadTree();

			quadTree.q1 = q1;
			quadTree.q2 = q2;
			quadTree.q3 = q3;
			quadTree.q4 = q4;
			q1.IObjecMapList.Capacity = tabAll.Length;
			q2.IObjecMapList.Capacity = tabAll.Length;
			q3.IObjecMapList.Capacity = tabAll.Length;
			q4.IObjecMapList.Capacity = tabAll.Length;

			// The four quadrants are half the parent's width and height, centred a quarter of the
			// size away from the parent centre. Child 1 is low-x/low-y, 2 high/high, 3
			// low-x/high-y and 4 high-x/low-y.
			Rect tmpRect1 = new Rect(0, 0, myRect.width * 0.5f, myRect.height * 0.5f);
			tmpRect1.center = new Vector2(myRect.center.x - myRect.width / 4, myRect.center.y - myRect.height / 4);

			Rect tmpRect2 = new Rect(0, 0, myRect.width * 0.5f, myRect.height * 0.5f);
			tmpRect2.center = new Vector2(myRect.center.x + myRect.width / 4, myRect.center.y + myRect.height / 4);

			Rect tmpRect3 = new Rect(0, 0, myRect.width * 0.5f, myRect.height * 0.5f);
			tmpRect3.center = new Vector2(myRect.center.x - myRect.width / 4, myRect.center.y + myRect.height / 4);

			Rect tmpRect4 = new Rect(0, 0, myRect.width * 0.5f, myRect.height * 0.5f);
			tmpRect4.center = new Vector2(myRect.center.x + myRect.width / 4, myRect.center.y - myRect.height / 4);

			quadTree.q1.rect = tmpRect1;
			quadTree.q2.rect = tmpRect2;
			quadTree.q3.rect = tmpRect3;
			quadTree.q4.rect = tmpRect4;

			Rect big1;
			Rect big2;
			Rect big3;
			Rect big4;

			// Every collection rectangle has the parent's full width and height, so it covers more
			// than its child's quadrant and one object can be added to several children.
			big1 = new Rect(0, 0, myRect.width, myRect.height);
			big1.center = myRect.center += new Vector2(-myRect.width / 4, -myRect.height / 4);

			big2 = new Rect(-myRect.width / 4, myRect.height / 4, myRect.width, myRect.height);
			big2.center = myRect.center += new Vector2(myRect.width / 4, myRect.height / 4);

			big3 = new Rect(0, 0, myRect.width, myRect.height);
			big3.center = myRect.center += new Vector2(-myRect.width / 4, myRect.height / 4);

			big4 = new Rect(-myRect.width / 4, -myRect.height / 4, myRect.width, myRect.height);
			big4.center = myRect.center += new Vector2(myRect.width / 4, -myRect.height / 4);

			quadTree.q1.rect2 = big1;
			quadTree.q2.rect2 = big2;
			quadTree.q3.rect2 = big3;
			quadTree.q4.rect2 = big4;
			for (int i = 0; i < tab.Length; ++i)
			{
				Vector3 obj3d = (tab[i].GetPoint());
				Vector2 point = default;
				point.x = obj3d.x;
				point.y = obj3d.z;
				if (quadTree.q1.rect2.Contains(point))
				{
					quadTree.q1.IObjecMapList.Add(tab[i]);
				}
				if (quadTree.q2.rect2.Contains(point))
				{
					quadTree.q2.IObjecMapList.Add(tab[i]);
				}
				if (quadTree.q3.rect2.Contains(point))
				{
					quadTree.q3.IObjecMapList.Add(tab[i]);
				}
				if (quadTree.q4.rect2.Contains(point))
				{
					quadTree.q4.IObjecMapList.Add(tab[i]);
				}
			}

			bool divide = true;
			// The node splits further only when all four child lists exceed howMuchPoiinBucket.
			// With the default of 10000, a category of 5000 roads yields a root with at most four
			// leaf children.
			if (quadTree.q1.IObjecMapList.Count > POI.howMuchPoiinBucket
				&& quadTree.q2.IObjecMapList.Count > POI.howMuchPoiinBucket
				&& quadTree.q3.IObjecMapList.Count > POI.howMuchPoiinBucket
				&& quadTree.q4.IObjecMapList.Count > POI.howMuchPoiinBucket)
			{
				divide = false;
			}

			if (!divide)
			{
				quadTree.q1.leaft = false;
				IObjectOnMap[] array = new IObjectOnMap[quadTree.q1.IObjecMapList.Count];
				for (int i = 0; i < quadTree.q1.IObjecMapList.Count; ++i)
				{
					array[i] = quadTree.q1.IObjecMapList[i];
				}
				quadTree.q1.IObjecMapList = null;
				Rect tmpBig = quadTree.q1.rect2;
				// The subtree is built only from this child's objects, inside its quadrant. Its
				// collection rectangle is saved first and restored afterwards, because the
				// recursive call returns a new node.
				quadTree.q1 = GenerateBeterPoiPart1(array, tab, quadTree.q1.rect);
				quadTree.q1.rect2 = tmpBig;
			}
			else
			{
				// Without a split, a non-empty child becomes a leaf and keeps its list, and an
				// empty child becomes null so descent skips it.
				if (quadTree.q1.IObjecMapList.Count > 0)
				{
					quadTree.q1.leaft = true;
				}
				else
				{
					quadTree.q1 = null;
				}
			}

			if (!divide)
			{
				quadTree.q2.leaft = false;
				IObjectOnMap[] array = new IObjectOnMap[quadTree.q2.IObjecMapList.Count];
				for (int i = 0; i < quadTree.q2.IObjecMapList.Count; ++i)
				{
					array[i] = quadTree.q2.IObjecMapList[i];
				}
				quadTree.q2.IObjecMapList = null;
				Rect tmpBig = quadTree.q2.rect2;
				quadTree.q2 = GenerateBeterPoiPart1(array, tab, quadTree.q2.rect);
				quadTree.q2.rect2 = tmpBig;
			}
			else
			{
				if (quadTree.q2.IObjecMapList.Count > 0)
				{
					quadTree.q2.leaft = true;
				}
				else
				{
					quadTree.q2 = null;
				}
			}

			if (!divide)
			{
				quadTree.q3.leaft = false;
				IObjectOnMap[] array = new IObjectOnMap[quadTree.q3.IObjecMapList.Count];
				for (int i = 0; i < quadTree.q3.IObjecMapList.Count; ++i)
				{
					array[i] = quadTree.q3.IObjecMapList[i];
				}
				quadTree.q3.IObjecMapList = null;
				Rect tmpBig = quadTree.q3.rect2;
				quadTree.q3 = GenerateBeterPoiPart1(array, tab, quadTree.q3.rect);
				quadTree.q3.rect2 = tmpBig;
			}
			else
			{
				if (quadTree.q3.IObjecMapList.Count > 0)
				{
					quadTree.q3.leaft = true;
				}
				else
				{
					quadTree.q3 = null;
				}
			}

			if (!divide)
			{
				quadTree.q4.leaft = false;
				IObjectOnMap[] array = new IObjectOnMap[quadTree.q4.IObjecMapList.Count];
				for (int i = 0; i < quadTree.q4.IObjecMapList.Count; ++i)
				{
					array[i] = quadTree.q4.IObjecMapList[i];
				}
				quadTree.q4.IObjecMapList = null;
				Rect tmpBig = quadTree.q4.rect2;
				quadTree.q4 = GenerateBeterPoiPart1(array, tab, quadTree.q4.rect);
				quadTree.q4.rect2 = tmpBig;
			}
			else
			{
				if (quadTree.q4.IObjecMapList.Count > 0)
				{
					quadTree.q4.leaft = true;
				}
				else
				{
					quadTree.q4 = null;
				}
			}
			// The node's rect is read by GetNearestAddress1Part1 on the root, to test whether a
			// point lies inside the tree at all.
			quadTree.rect = myRect;
			return quadTree;
		}

		/// <summary>
		/// Descends by quadrant to one node and scans only that node's list. The answer is the
		/// nearest free object with an address among that leaf's entries, and it returns the input
		/// point itself when nothing qualifies.
		/// </summary>
		public Vector3 GetNearestPositionFast(Vector3 point, PoiType poiType)
		{

			IObjectOnMap thatClosestPoint = null;

			QuadTree quadTreeTmp = null;
			if (poiType == PoiType.ROAD)
			{
				quadTreeTmp = quadTreeRoad;
			}
			else if (poiType == PoiType.BUILDING)
			{
				quadTreeTmp = quadTreeBuilding;
			}
			else
			{
				Debug.LogError("wrong poi type poiType=" + poiType);
				return Vector3.zero;
			}
			IObjectOnMap[] array = this.TypeToArrayMap[poiType];


			Vector3 pointTmp = point;
			Vector2 pointV2 = new Vector2(pointTmp.x, pointTmp.z);


			Vector3 distanceSquared = new Vector3(0.0f, 0.0f, 0.0f);
			String addressTmp;
			QuadTree quadTreeTmpOld = null;
			int safetyCount = 0;
			while (true)
			{
				// A node seen twice in a row means no child quadrant held the point. The node's
				// own list is then scanned, and for nodes built by GenerateBeterPoiPart1 it is
				// empty, so no candidate is found.
				if (quadTreeTmp == quadTreeTmpOld || quadTreeTmp.leaft == true)
				{
					int count = quadTreeTmp.IObjecMapList.Count;
					float minValueTmp = float.MaxValue;
					for (int i = 0; i < count; ++i)
					{
						// Only entries whose GetMarkFull() is false and whose address is non-empty
						// are candidates here.
						if (quadTreeTmp.IObjecMapList[i].GetMarkFull() == false)
						{
							distanceSquared = (point - quadTreeTmp.IObjecMapList[i].GetPoint());
							float distanceSquaredFloat = Vector3.SqrMagnitude(distanceSquared);
							addressTmp = quadTreeTmp.IObjecMapList[i].GetAddress();

							if (minValueTmp > distanceSquaredFloat && !string.IsNullOrEmpty(addressTmp))
							{
								minValueTmp = distanceSquaredFloat;
								thatClosestPoint = quadTreeTmp.IObjecMapList[i];
							}
						}
					}
					if (count == 0)
					{
						Debug.Log("GetNearestAddress1Part1 fail empty list shoud not hapend");
					}

					break;
				}
				// Each pass either moves into a child or stays put, and staying ends the loop on
				// the next pass. So the loop runs about tree-depth times, and the safety counter
				// is only a backstop.
				quadTreeTmpOld = quadTreeTmp;
				if (quadTreeTmp.q1 != null && quadTreeTmp.q1.rect.Contains(pointV2) == true)
				{
					quadTreeTmp = quadTreeTmp.q1;
				}
				else if (quadTreeTmp.q2 != null && quadTreeTmp.q2.rect.Contains(pointV2) == true)
				{
					quadTreeTmp = quadTreeTmp.q2;
				}
				else if (quadTreeTmp.q3 != null && quadTreeTmp.q3.rect.Contains(pointV2) == true)
				{
					quadTreeTmp = quadTreeTmp.q3;
				}
				else if (quadTreeTmp.q4 != null && quadTreeTmp.q4.rect.Contains(pointV2) == true)
				{
					quadTreeTmp = quadTreeTmp.q4;
				}
				safetyCount++;
				if (safetyCount > 100000000)
				{
					Debug.LogError("GetNearestAddress1Fast fail safty exit");
					break;
				}
			}

			if (thatClosestPoint != null)
			{
				return thatClosestPoint.GetPoint();
			}
			return point;
		}

		/// <summary>
		/// Logs when the road or building counts differ from those recorded at build time, since
		/// the trees then no longer match the map. It prefers a building address and falls back to
		/// roads.
		/// </summary>
		public String GetNearestAddress1Fast(Vector3 point)
		{
			IObjectOnMap[] array = this.TypeToArrayMap[PoiType.ROAD];
			int tmpUpdateRoad = array.Length;
			array = this.TypeToArrayMap[PoiType.BUILDING];
			int tmpUpdateBuilding = array.Length;

			if (tmpUpdateRoad != countRoad)
			{
				Debug.LogError("road why count is not same");
			}
			if (tmpUpdateBuilding != countBuildings)
			{
				Debug.LogError("building why count is not same");
			}

			String tmpString = GetNearestAddress1Part1(point, PoiType.BUILDING);
			if (string.IsNullOrEmpty(tmpString))
			{
				tmpString = GetNearestAddress1Part1(point, PoiType.ROAD);
			}
			return tmpString;
		}

		/// <summary>
		/// Like GetNearestPositionFast but returns an address; it does not skip objects marked
		/// full. It returns String.Empty when the tree is missing, the point lies outside the root
		/// bounds, or no scanned object has an address.
		/// </summary>
		public String GetNearestAddress1Part1(Vector3 point, PoiType poiType)
		{
			IObjectOnMap thatClosestPoint = null;
			String resultString = String.Empty;

			int safetyCount = 0;
			QuadTree quadTreeTmp = null;
			if (poiType == PoiType.ROAD)
			{
				quadTreeTmp = quadTreeRoad;
			}
			else if (poiType == PoiType.BUILDING)
			{
				quadTreeTmp = quadTreeBuilding;
			}
			else
			{
				Debug.LogError("GetNearestAddress1Part1 wrong poiType poiType=" + poiType);
				return string.Empty;
			}

			if (quadTreeTmp == null)
			{
				Debug.LogError("GetNearestAddress1Part1 can not work not generate");
				return string.Empty;
			}

			IObjectOnMap[] array = this.TypeToArrayMap[poiType];

			Vector3 pointTmp = point;
			Vector2 pointV2 = new Vector2(pointTmp.x, pointTmp.z);


			Vector3 distanceSquared = new Vector3(0.0f, 0.0f, 0.0f);
			String addressTmp;
			QuadTree quadTreeTmpOld = null;
			if (quadTreeTmp.rect.Contains(pointV2))
			{
				while (true)
				{
					// A node marked as a leaf but holding no list stops the search with a warning
					// instead of a scan.
					if (quadTreeTmp.leaft == true && quadTreeTmp.IObjecMapList == null)
					{
						Debug.LogWarning("GetNearestAddress1Part1 fail empty list shoud not hapend quadTree.IObjecMapList == null");
						break;
					}
					else if (quadTreeTmp == quadTreeTmpOld || quadTreeTmp.leaft == true)
					{
						int count = quadTreeTmp.IObjecMapList.Count;
						float minValueTmp = float.MaxValue;
						for (int i = 0; i < count; ++i)
						{
							distanceSquared = point - quadTreeTmp.IObjecMapList[i].GetPoint();
							float distanceSquaredFloat = Vector3.SqrMagnitude(distanceSquared);
							addressTmp = quadTreeTmp.IObjecMapList[i].GetAddress();

							if (minValueTmp > distanceSquaredFloat && !string.IsNullOrEmpty(addressTmp))
							{
								minValueTmp = distanceSquaredFloat;
								thatClosestPoint = quadTreeTmp.IObjecMapList[i];
								resultString = addressTmp;
							}
						}
						if (count == 0)
						{
							Debug.LogWarning("GetNearestAddress1Part1 fail empty list shoud not hapend");
						}

						break;
					}
					quadTreeTmpOld = quadTreeTmp;
					if (quadTreeTmp.q1 != null && quadTreeTmp.q1.rect.Contains(pointV2) == true)
					{
						quadTreeTmp = quadTreeTmp.q1;
					}
					else if (quadTreeTmp.q2 != null && quadTreeTmp.q2.rect.Contains(pointV2) == true)
					{
						quadTreeTmp = quadTreeTmp.q2;
					}
					else if (quadTreeTmp.q3 != null && quadTreeTmp.q3.rect.Contains(pointV2) == true)
					{
						quadTreeTmp = quadTreeTmp.q3;
					}
					else if (quadTreeTmp.q4 != null && quadTreeTmp.q4.rect.Contains(pointV2) == true)
					{
						quadTreeTmp = quadTreeTmp.q4;
					}

					safetyCount++;
					if (safetyCount > 100000000)
					{
						Debug.LogError("GetNearestAddress1Fast fail safty exit");
						break;
					}
				}
			}
			else
			{
				Debug.Log("not search in tree");
			}

			// The address is read again and compared with the one recorded during the scan, and
			// any difference is logged. The freshly read value is what gets returned.
			if (thatClosestPoint != null)
			{
				String tmp2 = thatClosestPoint.GetAddress();
				if (tmp2 != resultString)
				{
					Debug.LogError("why address change"
					+ " resultString=" + resultString
					+ "tmp2=" + tmp2
					);
				}
				return thatClosestPoint.GetAddress();
			}
			return string.Empty;
		}
	}
}
