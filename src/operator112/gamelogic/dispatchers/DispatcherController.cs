/*
 * Runs one dispatcher person's automatic decisions across the districts assigned to it. Each
 * district gets its own DistrictDispatcher, but all of them share this controller's single
 * DispatcherResources, so units and scenes from every district form one pool for the AI.
 * CustomUpdate waits out a cooldown derived from the person's actions per minute, then lets the
 * next district in rotation make one action.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.drarezo.utilities;
using com.drarezo.operator112.units;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.tasks;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.collections;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.worldmaker.data;
namespace com.drarezo.operator112.gamelogic.dispatchers
{
	public class DispatcherController
	{
		public DispatcherController(Dispatcher dispatcher)
		{
			this.DispatcherAI = new DispatcherAI();
			this.districts = new List<District>();
			this.Resources = new DispatcherController.DispatcherResources();
			this.districtsDispatchers = new Dictionary<District, DistrictDispatcher>();
			this.DispatcherPerson = dispatcher;
			// Seconds between actions: 30 actions per minute gives 60/30 = 2 s, and a value of
			// zero is treated as 1, which gives 60 s.
			this.cooldown = 60f / (float)(dispatcher.ActionsPerMinute != 0 ? dispatcher.ActionsPerMinute : 1);
		}
		public DispatcherAI DispatcherAI { get; private set; }

		public Dispatcher DispatcherPerson { get; private set; }

		public DispatcherController.DispatcherResources Resources { get; private set; }

		/// <summary>
		/// Registers the district's current units and scenes into the shared pool; a repeated
		/// district is logged and its existing dispatcher is returned unchanged.
		/// </summary>
		public DistrictDispatcher AddDistrict(District district)
		{
			if (!this.districtsDispatchers.ContainsKey(district))
			{
				DistrictDispatcher districtDispatcher = new DistrictDispatcher(this);
				this.districtsDispatchers.Add(district, districtDispatcher);
				foreach (Unit unit in district.Units)
				{
					districtDispatcher.AddUnit(unit);
				}
				foreach (Scene scene in district.Scenes)
				{
					districtDispatcher.AddScene(scene);
				}
				this.districts.Add(district);
				return districtDispatcher;
			}
			Debug.LogError("trying to add district for dispatcher second time");
			return this.districtsDispatchers[district];
		}

		public void RemoveDistrict(District district)
		{
			if (this.districtsDispatchers.ContainsKey(district))
			{
				this.districtsDispatchers.Remove(district);
				this.districts.Remove(district);
				return;
			}
			Debug.LogError("trying to remove non-existing districtDispatcher");
		}

		public void CustomUpdate()
		{
			// The timer grows only while below the cooldown; with no districts it stays at or
			// above it, so the first district added acts on the next call.
			if (this.timer < this.cooldown)
			{
				this.timer += TimeController.GameTimeDelta;
				return;
			}
			if (this.districts.Count > 0)
			{
				// The index is advanced before use, so with three districts the order is 1, 2, 0,
				// 1 and so on; the wrap in NextIndex also repairs an index left out of range by a
				// removal.
				this.NextIndex();
				this.districtsDispatchers[this.districts[this.districtIndex]].MakeAction();
				this.lastAction = Time.realtimeSinceStartup;
				this.timer = 0f;
			}
		}

		public void NextIndex()
		{
			this.districtIndex++;
			if (this.districtIndex >= this.districts.Count)
			{
				this.districtIndex = 0;
			}
		}

		private List<District> districts;

		private Dictionary<District, DistrictDispatcher> districtsDispatchers;

		private float cooldown;

		private float timer;

		private int districtIndex;

		private float lastAction;

		/// <summary>
		/// Pools read by DispatcherAI and written by every DistrictDispatcher of one controller;
		/// lastUnitsOrders keeps each unit's recent orders for loop detection.
		/// </summary>
		public class DispatcherResources
		{
			public HashSet<Unit> units = new HashSet<Unit>();

			public HashSet<Scene> scenes = new HashSet<Scene>();

			public Dictionary<Unit, FixedSizeQueue<UnitSceneScore>> lastUnitsOrders = new Dictionary<Unit, FixedSizeQueue<UnitSceneScore>>();
		}
	}
}
