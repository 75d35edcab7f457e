/*
 * Spawns a pooled marker object for a squad, binds it to a Unit and its TaskExecuter, chooses a
 * start position and district, and tunes speed, acceleration and pathfinding penalties from the
 * squad's vehicle. SpawnSquad picks the prefab by unit kind (air, water-road, water, ground) and
 * drops a requested district whose type does not fit that kind. It then keeps the squad's assigned
 * place or finds a starting point through one of the two FindStartingPointForSquad overloads.
 * SpawnSquad appends the squad id to the marker name, and RemoveUnit cuts the name back before
 * despawning, so the two work as a pair.
 */
namespace com.drarezo.operator112.gamelogic.squads
{
	using System.Collections.Generic;
	using System.Linq;
	using com.drarezo.operator112.units;
	using com.drarezo.operator112.util;
	using com.drarezo.utilities;
	using com.drarezo.utilities.extensions;
	using com.drarezo.worldmaker.data;
	using Pathfinding;
	using UnityEngine;

	/// <summary>
	/// Prepares, preconfigures and deinit spawned resources - units markers
	/// </summary>
	public class SquadMarkerCreator
	{
		/// <summary>
		/// RemoveUnit cuts the name at the first occurrence of this character, so a prefab name
		/// containing it would be shortened too far.
		/// </summary>
		public const char NAME_SEPARATOR = '_';

		/// <summary>
		/// Instantiate marker with unit (or helicopter) based on the squad. 
		/// </summary>
		public Unit SpawnSquad(Transform parent, Squad squad, CityArea cityArea, District districtToUse = null)
		{
			GameObject marker;

			if (squad.IsFlyingUnit()) {
				marker = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("AirUnit");
			}
			else if (squad.IsWaterRoadUnit()) {
				marker = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("WaterRoadUnit");

				// A water-road marker keeps a requested district only if it is a WaterDistrict;
				// otherwise the start point is searched in the whole city area.
				if (districtToUse != null && !(districtToUse is WaterDistrict)) {
					districtToUse = null;
				}
			} 
			else if (squad.IsWaterUnit()) {
				marker = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("WaterUnit");

				if (districtToUse != null && !(districtToUse is WaterDistrict)) {
					districtToUse = null;
				}

				// Vector3.zero means "no assigned place"; a preset place outside every water
				// district is cleared, so a starting point is searched below.
				if (squad.AssignedToPlace != Vector3.zero && cityArea.GetWaterDistrictForPoint(squad.AssignedToPlace.ToVector2WithoutY()) == null) {
					squad.AssignedToPlace = Vector3.zero;
				}
			} else {
				marker = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("GroundUnit");

				if (districtToUse != null && districtToUse is WaterDistrict) {
					districtToUse = null;
				}
			}

			// For example, prefab "GroundUnit" with squad id 7 becomes "GroundUnit_7".
			marker.name = string.Format("{0}{1}{2}", marker.name, NAME_SEPARATOR, squad.squadId);
			marker.SetActive(true);

			Unit unit = marker.GetComponent<Unit>();
			unit.Init();

			TaskExecuter taskExecuter = marker.GetComponent<TaskExecuter>();

			unit.AssignSquad(squad);
			squad.unit = unit;

			// Three cases: keep the preset place, search the city area when no district is given,
			// or search the given district; the last two also store the found position on the
			// squad.
			if (squad.AssignedToPlace != Vector3.zero) {
				taskExecuter.AttachedToNode = squad.AssignedToPlace;

				if (squad.AssignedToRoad == null) {
					squad.RecalculateAssignedRoad();
				}

				if (districtToUse != null) {
					districtToUse.RegisterUnit(unit);
				} else {
					// Without a requested district, the unit takes the squad's road so
					// GetDistrictForRoadUnit can find its district; if none is found the unit is
					// not registered anywhere.
					if (unit.currentRoad == null) {
						unit.currentRoad = squad.AssignedToRoad;
					}

					District district = cityArea.GetDistrictForRoadUnit(unit);
					if (district != null) {
						district.RegisterUnit(unit);
					}
				}
			} else if (districtToUse == null) {
				Location loc = this.FindStartingPointForSquad(squad, cityArea);
				taskExecuter.AttachedToNode = loc.position;
				squad.AssignedToPlace = loc.position;
				loc.district.RegisterUnit(unit);
			} else {
				Location loc = this.FindStartingPointForSquad(squad, districtToUse);
				taskExecuter.AttachedToNode = loc.position;
				squad.AssignedToPlace = loc.position;
				districtToUse.RegisterUnit(unit);
			}

			// With worldPositionStays false, the position set next is in the parent's space, so
			// AttachedToNode is used as a local position.
			marker.transform.SetParent(parent, false);

			marker.transform.localPosition = taskExecuter.AttachedToNode;
			marker.transform.localScale = Vector3.one;

			VehicleType vehicleType = squad.vehicle.VehicleType;

			taskExecuter.maxSpeed = MetricUnits.KmH(vehicleType.MaxSpeed);
			// Traffic speed is max speed scaled by TrafficSpeedModif, e.g. 100 km/h with 0.6 gives
			// 60 km/h.
			unit.trafficMaxSpeed = MetricUnits.KmH(vehicleType.MaxSpeed * vehicleType.TrafficSpeedModif);

			// Acceleration factor: 0.5 when the squad has no members, 0.05 when it has members but
			// no driver, otherwise the driver's skill floored at 0.05; e.g. acceleration 20 with
			// skill 0.3 gives 6 km/h.
			float driverSkill = 0.5f;
			if (squad.members.Count > 0) {
				var driver = squad.GetDriver();
				driverSkill = (driver == null) ? 0.05f : Mathf.Max(driver.drivingSkill, 0.05f);
			}
			else {
				UnityEngine.Debug.LogWarning("No driver for unit - using default");
			}

			taskExecuter.acceleration = MetricUnits.KmH(vehicleType.Acceleration * driverSkill) ;
			this.SetOffroadPenalty(unit, vehicleType);
			this.FillWater(unit);
			return unit;
		}

		private void SetOffroadPenalty(Unit unit, VehicleType vehicleType)
		{
			Seeker seeker = unit.GetComponent<Seeker>();

			unit.offroadSpeedModif = vehicleType.OffroadSpeedModif;

			// A modifier of zero or below restricts the seeker's traversable tags instead of
			// setting an offroad penalty.
			if (vehicleType.OffroadSpeedModif <= 0f) {
				seeker.traversableTags = -5;
			} else {
				seeker.tagPenalties[RoadGraph.OFFROAD] = OffroadPenalty(vehicleType);
			}
		}

		/// <summary>
		///OffroadSpeedModif = 1 - (OffroadPenalty / 10)           // 0   = max ^2^ penalty
		///OffroadSpeedModif * 10 = 10 - OffroadPenalty           // 0   = max ^2^ penalty
		///OffroadSpeedModif * 10 - 10 = -OffroadPenalty          // 0   = max ^2^ penalty
		///10 - OffroadSpeedModif * 10 = OffroadPenalty           // 0   = max ^2^ penalty
		///OffroadPenalty = 10 - OffroadSpeedModif * 10           // 0   = max ^2^ penalty
		/// </summary>
		public static int OffroadPenalty(VehicleType vehicleType)
		{
			// The cast truncates toward zero: modifier 0.75 gives 10 - 7.5 = 2.5, stored as 2;
			// modifier 1 gives 0.
			return (int)(10f - vehicleType.OffroadSpeedModif * 10f);
		}

		private void FillWater(Unit unit)
		{
			// Only fire squads get starting water.
			if (SquadInfo.IsFire(unit.Squad)) {
				unit.Squad.SetStartingWater();
			}
		}

		public void RemoveUnit(Squad squad, List<Unit> units, List<Unit> selectedUnits)
		{
			// Matches are copied to a list first because the other overload removes them from
			// units, which would break enumerating units directly.
			List<Unit> toRemove = units.Where(u => u.Squad == squad).ToList();
			for (int i = 0; i < toRemove.Count; ++i) {
				this.RemoveUnit(toRemove[i], units, selectedUnits);
			}
		}

		public void RemoveUnit(Unit unit, List<Unit> units, List<Unit> selectedUnits)
		{
			units.Remove(unit);
			if (selectedUnits.Contains(unit)) {
				selectedUnits.Remove(unit);
			}
			// Strips the separator and squad id added in SpawnSquad, so the pooled object goes
			// back with its prefab name.
			unit.gameObject.name = unit.gameObject.name.Substring(0, unit.gameObject.name.IndexOf(NAME_SEPARATOR));
			unit.Deinit();
			PrefabsDatabase.Despawn(unit.gameObject);
		}

		private Location FindStartingPointForSquad(Squad squad, CityArea cityArea)
		{
            ManagementObject.ObjectType stationType = squad.VehicleType.Type;
            Location loc = null;

			// Water units start at the port of a random water district that has one; if none has a
			// port they fall through to the station search.
			if (squad.IsWaterUnit()) {
				IEnumerable<WaterDistrict> waterDistricts = cityArea.WaterDistricts.Where(w => {
					return w.POI.HasPoiOfType(PoiType.PORT);
				});

				if (waterDistricts != null && waterDistricts.Count() > 0) {
					WaterDistrict wd = waterDistricts.RandomElement();
					return wd.GetNextStation(PoiType.PORT);
				}
			}

			switch (stationType) {
				case ManagementObject.ObjectType.POLICE:
					loc = cityArea.GetNextStation(PoiType.POLICE_STATION);
					break;
				case ManagementObject.ObjectType.FIRE:
					loc = cityArea.GetNextStation(PoiType.FIRE_STATION);
					break;
				case ManagementObject.ObjectType.MEDICAL:
					loc = cityArea.GetNextStation(PoiType.HOSPITAL);
					break;
			}

			// Fallback order: station for the vehicle type, then a road POI, then a random
			// district with position Vector3.zero.
			if (loc == null || loc.unknown) {
                loc = cityArea.GetPoiOfType(PoiType.ROAD);

                if (loc == null || loc.unknown) { // if doesnt have children - get some district
                    // This zero position becomes both AttachedToNode and AssignedToPlace in
                    // SpawnSquad.
                    return new Location(cityArea.Districts.RandomElement(), Vector3.zero, null);
                }
			}

			return loc;
		}

		private Location FindStartingPointForSquad(Squad squad, District district)
		{
			ManagementObject.ObjectType stationType = squad.VehicleType.Type;

			Location loc = null;

			// Only a water district with a port returns early; any other district uses the station
			// search.
			if (district is WaterDistrict && district.HasPoiOfType(PoiType.PORT)) {
				return district.GetNextStation(PoiType.PORT);
			}

			switch (stationType) {
				case ManagementObject.ObjectType.POLICE:
					loc = district.GetNextStation(PoiType.POLICE_STATION);
					break;
				case ManagementObject.ObjectType.FIRE:
					loc = district.GetNextStation(PoiType.FIRE_STATION);
					break;
				case ManagementObject.ObjectType.MEDICAL:
					loc = district.GetNextStation(PoiType.HOSPITAL);
					break;
			}

			if (loc == null || loc.unknown) {
				loc = district.GetPoiOfType(PoiType.ROAD);

				if (loc == null || loc.unknown) { // if doesnt have children - get some district
					return new Location(district, Vector3.zero, null);
				}
			}

			return loc;
		}
	}
}
