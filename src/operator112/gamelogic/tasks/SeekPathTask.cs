/*
 * Finds a path for a seeker between two points as a coroutine. When a water-road unit starts or
 * ends on water, it chains up to three A* searches across the road graph (mask bit 0) and the
 * water graph (mask bit 1). Each leg starts with Seeker.StartPath, and the coroutine waits until
 * the matching completion callback stores Result, Result2 or Result3. CheckLastNodeClose then
 * tests whether the leg ends near the target. A leg that ends too far away either starts the next
 * leg from its end point or fails the search, which sets PathFailed2 and, outside management mode,
 * clears Result. Static counters collect timing, distance and node totals across all searches.
 */
using System.Collections;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using UnityEngine;
using com.drarezo.operator112.units;
using Pathfinding;


namespace com.drarezo.operator112.gamelogic.tasks
{
	public class SeekPathTask : GenericTask
	{
		private Seeker seeker;
		private Vector3 start;
		private Vector3 target;
		private int graphIndex;
		private int graphIndex2;
		/// <summary>
		/// A precomputed first-leg path, used only when the first leg would search the water graph.
		/// </summary>
		private Path readyPath1 = null;
		/// <summary>
		/// Set by OnPathSearchComplete; the wait for it to become non-null is what ties the
		/// coroutine to the callback.
		/// </summary>
		public  Path Result { get; private set; }
		public  Path Result2 { get; private set; }
		public Path Result3 { get; private set; }
		/// <summary>
		/// Set when a leg ends too far from the target and no further leg is tried.
		/// </summary>
		public bool PathFailed2 { get; private set; }
		private bool waterRoadUnit;
		public bool fromPatrolTask;

		/// <summary>
		/// Time.time when the first search started; the elapsed time feeds the static averages.
		/// </summary>
		private float time;

		public static float debugeAstartSearchMaxTime = float.MinValue;

		public SeekPathTask(Seeker seeker, Vector3 start, Vector3 target, int graphIndex = 0, bool _waterRoadUnit = false, bool _fromPatrolTask = false, Path readyPath1 = null)
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask==true) {
				Debug.LogError("SeekPathTask");
			}
			this.seeker = seeker;
			this.start = start;
			this.target = target;
			this.graphIndex = graphIndex;
			this.waterRoadUnit = _waterRoadUnit;
			this.fromPatrolTask = _fromPatrolTask;

			this.readyPath1 = readyPath1;
		}

		public override IEnumerator Execute()
		{
			// Always true, so comparing with it leaves a bool unchanged.
			bool c = true;
			SeekPathTask.debugCountHowManyTimeStartSearchAstar++;
			SeekPathTask.countStartPath++;
			if (seeker.blockModifires) {
				Debug.Log("this.seeker.blockModifires is true");
			}
			seeker.blockModifires = false;

			// Water membership is tested on the XZ plane; height is ignored.
			bool isUnitOnWater = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetWaterDistrictForPoint(
				    new Vector2(start.x, start.z))
			    != null;

			bool isTargetOnWater = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetWaterDistrictForPoint(
				    new Vector2(target.x, target.z))
			    != null;

			bool firstSearchOnGround = true;
			bool needSecondSearch = false;

			bool thirdSearch = false;

			bool secondSearchOnGround = true;
			bool thirdSearchOnGround = true;

			// Four cases pick the graphs for each leg: water to water searches water once; water
			// to land goes water, then road, then road; land to water goes road, then water, then
			// road; land to land searches road once.
			if (isUnitOnWater && isTargetOnWater == true) {
				needSecondSearch = false;
				firstSearchOnGround = false;
			} else if(isUnitOnWater && !isTargetOnWater){
				firstSearchOnGround = false;
				needSecondSearch = true;
				secondSearchOnGround = true;
				thirdSearchOnGround = true;
			} else if (!isUnitOnWater && isTargetOnWater == true) {
				firstSearchOnGround = true;
				needSecondSearch = true;
				secondSearchOnGround = false;
				thirdSearchOnGround = true;
			} else if (!isUnitOnWater && !isTargetOnWater) {
				needSecondSearch = false;
				firstSearchOnGround = true;
			}
				
			// For units that are not water-road units, graphIndex decides instead: 1 searches
			// water, and 0 or any other value searches road. Their later legs never run, because
			// those legs require waterRoadUnit.
			if (!waterRoadUnit) {
				firstSearchOnGround = true;
			}
			if (!waterRoadUnit && graphIndex == 1) {
				firstSearchOnGround = false;
			}
			if (!waterRoadUnit && graphIndex == 0) {
				firstSearchOnGround = true;
			}
				
			// A search runs unless a ready path exists and the first leg is on water.
			if (readyPath1 == null || firstSearchOnGround == true) {
				if (firstSearchOnGround == true) {
					pathNotDone = seeker.StartPath(start, target, OnPathSearchComplete, GraphMaskRoad ());
				} else {
					pathNotDone = seeker.StartPath(start, target, OnPathSearchComplete, GraphMaskWater ());
				}
				time = Time.time;
				if (firstSearchOnGround == true) {
					// blockModifires stays set on the seeker only while a road search is pending,
					// and is cleared once its result arrives.
					seeker.blockModifires = true;
				}

				yield return new WaitUntil(() => Result != null);
			
				seeker.blockModifires = false;
			} else {
				Result = readyPath1;
			}

			// A single-leg water search must still end near the target. For water-road units the
			// check runs without a radio report.
			if (!firstSearchOnGround && !needSecondSearch) {
				if (waterRoadUnit) {
					bool awayFromRoadOrWater = false;
					if (Result != null && Result.vectorPath != null && Result.vectorPath.Count > 0) {
						awayFromRoadOrWater = this.CheckLastNodeClose (target, Result.vectorPath [Result.vectorPath.Count - 1], true);
					}
					if(awayFromRoadOrWater == false){
						Debug.Log("SeekPathTask114");
						// A water-road unit whose water path ends far away tries road next, then
						// water: secondSearchOnGround becomes true and thirdSearchOnGround false.
						needSecondSearch = true;
						secondSearchOnGround = !firstSearchOnGround;
						thirdSearchOnGround = !secondSearchOnGround;
						thirdSearch = true;
					}
				} else {
					bool awayFromRoadOrWater2 = false;
					if (Result != null && Result.vectorPath != null && Result.vectorPath.Count > 0) {
						awayFromRoadOrWater2 = this.CheckLastNodeClose (target, Result.vectorPath [Result.vectorPath.Count - 1]);
					}
					if(awayFromRoadOrWater2 == false){
						Debug.Log("SeekPathTask114");
						if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT) {
							// Outside management mode the caller sees a null Result. In management
							// mode Result keeps the short path and PathFailed2 stays false.
							this.Result = null;
							this.PathFailed2 = true;
						}
						yield break;
					}
				}
			}
			SeekPathTask.countEndPath++;
			if (Result.error == true) {
				Debug.Log("p.errorLog="+Result.errorLog);
				if (LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().districtsData != null && LevelDataHelper.GetLevelData().districtsData.name != null) {
					Debug.Log("p.errorLog inCity="+LevelDataHelper.GetLevelData().districtsData.name);
				} else {
					Debug.Log("p.errorLog LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().districtsData != null && LevelDataHelper.GetLevelData().districtsData.name != null");
				}
			}
			if(needSecondSearch==true && waterRoadUnit==true){
				// The second leg starts at the last point of the first path; an empty first path
				// fails the search.
				if (Result.vectorPath == null || Result.vectorPath.Count == 0) {
					this.PathFailed2 = true;
					if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT) {
						this.Result = null;
					}
					yield break;
				}
				Vector3 start2 = Result.vectorPath[Result.vectorPath.Count - 1];
				if(secondSearchOnGround==true){
					seeker.blockModifires = true;
				}
				if (secondSearchOnGround == true) {
					pathNotDone = seeker.StartPath(start2, target, OnPathSearchComplete2, GraphMaskRoad ());
				} else {
					pathNotDone = seeker.StartPath(start2, target, OnPathSearchComplete2, GraphMaskWater ());
				}
				yield return new WaitUntil(() => Result2 != null);
				seeker.blockModifires = false;
				if (Result2.error == true) {
					if (LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().districtsData != null && LevelDataHelper.GetLevelData().districtsData.name != null) {
						Debug.Log("2p.errorLog inCity=" + LevelDataHelper.GetLevelData().districtsData.name);
					} else {
						Debug.Log("2p.errorLog LevelDataHelper.GetLevelData() != null && LevelDataHelper.GetLevelData().districtsData != null && LevelDataHelper.GetLevelData().districtsData.name != null");
					}
				}
				bool awayFromRoadSearch2 = false;
				if (Result2 != null && Result2.path != null && Result2.path.Count > 0) {
					// thirdSearch == c is just thirdSearch, so the radio report is suppressed only
					// when a third leg is queued.
					awayFromRoadSearch2 = this.CheckLastNodeClose (target, Result2.vectorPath [Result2.vectorPath.Count - 1], thirdSearch == c);
				}
				if(awayFromRoadSearch2 == false){
					Debug.Log("SeekPathTask173");
					if (thirdSearch == false) {
						Debug.LogError("Prevent move to far water or away offroad");
						this.PathFailed2 = true;
						if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT) {
							this.Result = null;
						}
						this.Result2 = null;
						yield break;
					}else{
						// The third leg starts where the second ended; Result3 is not checked
						// against the target.
						Vector3 start3 = Result2.vectorPath[Result2.vectorPath.Count - 1];
						if(thirdSearchOnGround==true){
							seeker.blockModifires = true;
						}
						if (thirdSearchOnGround == true) {
							pathNotDone = seeker.StartPath(start3, target, OnPathSearchComplete3, GraphMaskRoad ());
						} else {
							pathNotDone = seeker.StartPath(start3, target, OnPathSearchComplete3, GraphMaskWater ());
						}
						yield return new WaitUntil(() => Result3 != null);
						seeker.blockModifires = false;
					}
				}
			}

			// The straight-line start-to-target distance is added even for failed or multi-leg
			// searches, as long as the coroutine reaches this point.
			totalDistanceAtoBInAllAstarSearch += Vector3.Distance (start, target);
			float secunds = Time.time - time;

			if (secunds > SeekPathTask.debugeAstartSearchMaxTime) {
				SeekPathTask.debugeAstartSearchMaxTime = secunds;
			}
			SeekPathTask.debugHelp += secunds;
			SeekPathTask.debugCount++;

			SeekPathTask.debugAvarageAstarSearchTime = SeekPathTask.debugHelp / SeekPathTask.debugCount;
			// Example: 30 of a 60 duty time gives 0.5, inside the open range 0.25 to 0.75, so the
			// search counts toward the mid-duty average.
			if(TimeController.TimeSinceDutyStart/TimeController.DutyTime<0.75f && TimeController.TimeSinceDutyStart/TimeController.DutyTime>0.25f){
				SeekPathTask.debugHelp2 += secunds;
				SeekPathTask.debugCount2++;

				SeekPathTask.debugAvarageAstarSearchInMidDuty = SeekPathTask.debugHelp2 / SeekPathTask.debugCount2;
			}
			SeekPathTask.debugCountHowManyTimeEndSearcgAstar++;
		}

		/// <summary>
		/// Running sums and counts shared by all instances; each average is recomputed as sum over
		/// count after every finished search.
		/// </summary>
		private static float debugHelp = 0;
		private static float debugCount = 0;
		public static float debugAvarageAstarSearchTime = 0;

		private static float debugHelp2 = 0;
		private static float debugCount2 = 0;
		public static float debugAvarageAstarSearchInMidDuty = 0;

		public static int debugCountHowManyTimeStartSearchAstar = 0;
		public static int debugCountHowManyTimeEndSearcgAstar = 0;
		public static int debugCountNodeInFindPathAstar = 0;

		public static float totalDistanceAtoBInAllAstarSearch = 0f;

		private Path pathNotDone;

		/// <summary>
		/// Example: graphIndex 1 gives mask 2, the same bit as GraphMaskWater; graphIndex 0 gives
		/// 1, the road bit.
		/// </summary>
		public int GraphMask()
		{
			return 1 << graphIndex;
		}

		public int GraphMaskWater()
		{
			return 1 << 1;
		}

		public int GraphMaskRoad()
		{
			return 1 << 0;
		}

		/// <summary>
		/// Set by any completion callback whose path reports an error and never cleared, so it
		/// stays true for this instance once any leg fails.
		/// </summary>
		public bool astarErrorOccur = false;


		/// <summary>
		/// Each callback adds its path's node count to the static total and stores the path, which
		/// releases the matching wait in Execute.
		/// </summary>
		void OnPathSearchComplete (Path p) {
			debugCountNodeInFindPathAstar += p.path.Count;
			Result = p;
			if(p.error==true){
				astarErrorOccur = true;
			}
		}

		void OnPathSearchComplete2 (Path p) {
			debugCountNodeInFindPathAstar += p.path.Count;

			Result2 = p;
			if(p.error==true){
				astarErrorOccur = true;
			}
		}

		void OnPathSearchComplete3 (Path p) {
			debugCountNodeInFindPathAstar += p.path.Count;

			Result3 = p;

			if(p.error==true){
				astarErrorOccur = true;
			}
		}

		public override void Abort()
		{

		}

		public static int countStartPath = 0;
		public static int countEndPath = 0;

		/// <summary>
		/// Compares squared distance on the XZ plane against the config value, so that value works
		/// as a squared range. Example: target (10,0,0) and end point (13,5,4) give 3² + 4² = 25;
		/// with a config value of 16 the end is too far and the result is false.
		/// </summary>
		public bool CheckLastNodeClose(Vector3 target, Vector3 v3, bool justCheckNoTellOnRadio = false){
			if (Vector2.SqrMagnitude(new Vector2(target.x, target.z) - new Vector2(v3.x, v3.z)) > Singleton<Config>.instance.devConfig.game.maxDistanceFromTargetToFindPath)
			{

				// The unit reports on the radio only outside management mode, when reporting is
				// not suppressed, when the search is not from a patrol, and when the seeker's
				// object has a Unit.
				if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT) {
					if (justCheckNoTellOnRadio == false) {
						if (fromPatrolTask == false) {
							Unit u = this.seeker.gameObject.GetComponent<Unit> ();
							if (u != null) {
								u.TellOnRadioUnable ();
							}
						}
					}
				}
				return false;
			}else{
				return true;
			}
		}
					
	}
}
