/*
 * Unit variant for water vehicles: every move and chase request is built as a WaterMoveTask that
 * carries the waterRoadUnit flag, and district membership is tracked against water districts.
 * Units with waterRoadUnit set may go to any location and may fall back to a land district. Other
 * units are limited to water locations and water districts.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.units
{
	public class WaterFollower : Unit
	{
		public bool waterRoadUnit;

		#region Override
		public override void EnqueueMoveTask(Vector3 target, bool assignDispatcherPosition = false)
		{
			TryEnqueueTask(new WaterMoveTask(this, target, waterRoadUnit, true, false, assignDispatcherPosition));
		}

		public override void EnequeueChaseTask(TaskExecuter target)
		{
			TryEnqueueTask(new WaterMoveTask(this, target, waterRoadUnit, true));
		}

		public override ITaskWithDestination GetMoveTask(Vector3 target, bool exactPosition = false, bool fromPatrolTask = false)
		{
			return new WaterMoveTask(this, target, waterRoadUnit, true, fromPatrolTask, false);
		}

		public override GenericTask GetMoveTask(IFollowable target)
		{
			return new WaterMoveTask(this, target, waterRoadUnit, true);
		}

		public override bool CanGoToLocation(Location loc)
		{
			// With waterRoadUnit set every location is accepted; otherwise only locations on water
			// are.
			if (waterRoadUnit)
				return true;

			return loc.IsOnWater;
		}
		public override PoiType GetPoiType()
		{
			return PoiType.PORT;
		}

		public override void CheckIfAreaChanged()
		{
			District newDistrict = null;
			// A new district is searched for only when there is none, when the current one is not
			// a WaterDistrict, or when the unit has left its selection area. A waterRoadUnit
			// sitting in a land district therefore searches again on every call.
			if (District == null || (!(District is WaterDistrict) || !District.SelectionArea.ContainsPoint(transform.position.ToVector2WithoutY())))
				newDistrict = FindNewDistrict();

			// A null result, or the same district, leaves the current registration unchanged.
			if (newDistrict != null && newDistrict != District)
			{
				if (District != null)
				{
					District.UnregisterUnit(this);
				}
				newDistrict.RegisterUnit(this);
			}
		}
		#endregion

		public District FindNewDistrict()
		{
			if (waterRoadUnit)
			{
				// Water districts take priority; the land district lookup is used only when no
				// water district contains the point.
				District waterDistrict = GameManager.instance.CityArea.GetWaterDistrictForPoint(transform.position.ToVector2WithoutY());
				if (waterDistrict == null)
					return GameManager.instance.CityArea.GetDistrictForPoint(transform.position.ToVector2WithoutY());
				return waterDistrict;
			}
			else
				return GameManager.instance.CityArea.GetWaterDistrictForPoint(transform.position.ToVector2WithoutY());
		}
	}
}
