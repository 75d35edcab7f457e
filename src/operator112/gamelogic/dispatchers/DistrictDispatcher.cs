/*
 * Carries out one district's share of a dispatcher's decisions. MakeAction asks the controller's
 * DispatcherAI for the best unit-to-scene order over the shared resources, then checks that unit's
 * recent orders for a loop. If no loop is found, it sends the unit to a scene, to the squad's
 * assigned position, to base, or to a scene to wait together. Each successful send removes the
 * unit from the dispatcher lists of all pooled scenes before any new assignment. After every
 * action it may broadcast a radio call for help when scenes heavily outnumber units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;
using com.drarezo.operator112.units;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.utilities.collections;
using com.drarezo.worldmaker.data;
namespace com.drarezo.operator112.gamelogic.dispatchers
{
	public class DistrictDispatcher
	{
		public DistrictDispatcher(DispatcherController controller)
		{
			this.Controller = controller;
			// resources is the controller's shared object, so a unit or scene added here is
			// visible to the AI for every district of this controller.
			this.resources = controller.Resources;
		}

		public DispatcherController Controller { get; private set; }

		public void MakeAction()
		{
			UnitSceneScore unitSceneScore = this.Controller.DispatcherAI.FindBestAction(this.resources);
			if (unitSceneScore != null)
			{
				this.SendUnit(unitSceneScore);
			}
			// Runs whether or not an order was found, so the help check happens on every action
			// turn.
			this.CheckingNeedHelp();
		}

		/// <summary>
		/// Clears the recent-order history of every unit in the shared pool, not only this
		/// district's units.
		/// </summary>
		public void DutyStarted()
		{
			foreach (KeyValuePair<Unit, FixedSizeQueue<UnitSceneScore>> keyValuePair in this.resources.lastUnitsOrders)
			{
				keyValuePair.Value.Clear();
			}
		}

		public void AddScene(Scene scene)
		{
			this.resources.scenes.Add(scene);
		}

		public void RemoveScene(Scene scene)
		{
			this.resources.scenes.Remove(scene);
		}

		public void AddUnit(Unit unit)
		{
			this.resources.units.Add(unit);
			unit.SetDispatcher(this);
		}

		/// <summary>
		/// The unit is taken off scene assignments while still in the pool, then removed and
		/// detached from this dispatcher.
		/// </summary>
		public void RemoveUnit(Unit unit)
		{
			this.UnassignFromScenes(unit);
			this.resources.units.Remove(unit);
			unit.SetDispatcher(null);
		}

		private void UnassignFromScenes(Unit unit)
		{
			Func<Scene, bool> func = (Scene s) => s.unitsSendByDispatcher.Contains(unit);
			foreach (Scene scene in this.resources.scenes.Where(func))
			{
				scene.unitsSendByDispatcher.Remove(unit);
			}
		}

		/// <summary>
		/// A looped order hands the unit back through TakeFromDispatcher and returns false;
		/// otherwise the order is attempted, and a failure is flagged on the score through Failed
		/// while the method still returns true.
		/// </summary>
		private bool SendUnit(UnitSceneScore uss)
		{
			bool result;
			if (this.CheckIfOrdersLooped(uss))
			{
				uss.Unit.TakeFromDispatcher();
				result = false;
			}
			else
			{
				if (!this.SendUnitSwitch(uss))
				{
					uss.Failed = true;
				}
				result = true;
			}
			return result;
		}

		private bool SendUnitSwitch(UnitSceneScore uss)
		{
			switch (uss.Order)
			{
			case UnitSceneScore.OrderType.GO_TO_SCENE:
				return this.SendUnit(uss.Unit, uss.Scene);
			case UnitSceneScore.OrderType.GO_TO_ASSIGNED_POS:
				return this.SendUnit(uss.Unit, uss.Unit.Squad.DispatcherAssignedToPlace);
			case UnitSceneScore.OrderType.GO_TO_BASE:
				return this.SendUnitToBase(uss.Unit);
			case UnitSceneScore.OrderType.GO_TO_SCENE_AND_WAIT:
				return this.SendUnitTogheter(uss.Unit, uss.Scene);
			default:
				return false;
			}
		}

		private bool CheckIfOrdersLooped(UnitSceneScore uss)
		{
			bool result;
			if (!this.resources.lastUnitsOrders.ContainsKey(uss.Unit))
			{
				// A unit's first order creates its history with capacity 4, holding that order,
				// and is never treated as a loop.
				this.resources.lastUnitsOrders.Add(uss.Unit, new FixedSizeQueue<UnitSceneScore>(4, uss));
				result = false;
			}
			else
			{
				this.resources.lastUnitsOrders[uss.Unit].Enqueue(uss);
				result = this.resources.lastUnitsOrders[uss.Unit].IsLooped();
			}
			return result;
		}

		private bool SendUnit(Unit unit, Scene sceneToSolve)
		{
			bool result;
			try
			{
				// unitToSend is a one-slot array shared by the send methods; slot 0 is overwritten
				// before each call that takes it.
				this.unitToSend[0] = unit;
				if (sceneToSolve.SceneInteraction.InteractAsDispatcher(sceneToSolve, this.unitToSend, this.Controller))
				{
					unit.EnqueueSolveIncidentTask(sceneToSolve, true, true);
					// Unassigning before adding matters: UnassignFromScenes would otherwise also
					// remove the unit from sceneToSolve.
					this.UnassignFromScenes(unit);
					sceneToSolve.unitsSendByDispatcher.Add(unit);
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Concat(new object[]
				{
					"Cannot send unit: ",
					unit,
					" to scene: ",
					sceneToSolve,
					" - ",
					ex.Message
				}));
				result = false;
			}
			return result;
		}

		private bool SendUnit(Unit unit, Vector3 position)
		{
			bool result;
			try
			{
				MonoBehaviourSingleton<GameManager>.instance.MoveUnit(unit, position, false);
				this.UnassignFromScenes(unit);
				result = true;
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Concat(new object[]
				{
					"Cannot send unit: ",
					unit,
					" to position: ",
					position,
					" - ",
					ex.Message
				}));
				result = false;
			}
			return result;
		}

		private bool SendUnitToBase(Unit unit)
		{
			bool result;
			try
			{
				// The callback builds the base-return task for whichever unit the GameManager
				// passes to it.
				Func<Unit, ITask> callback = (Unit u) => new GoToPOITask(u, u.GetPoiType(), true, null, false);
				this.unitToSend[0] = unit;
				MonoBehaviourSingleton<GameManager>.instance.EnqueueTask(this.unitToSend, callback, null, false, true);
				this.UnassignFromScenes(unit);
				result = true;
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Concat(new object[]
				{
					"Cannot send unit: ",
					unit,
					" to base - ",
					ex.Message
				}));
				result = false;
			}
			return result;
		}

		private bool SendUnitTogheter(Unit unit, Scene scene)
		{
			bool result;
			try
			{
				this.unitToSend[0] = unit;
				// Unlike the GO_TO_SCENE path, no solve task is enqueued here; only the
				// interaction call and the scene bookkeeping happen.
				if (scene.SceneInteraction.InteractAsDispatcherSendTogheter(scene, this.unitToSend, this.Controller))
				{
					this.UnassignFromScenes(unit);
					scene.unitsSendByDispatcher.Add(unit);
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Concat(new object[]
				{
					"Cannot send unit: ",
					unit,
					" to scene - ",
					ex.Message
				}));
				result = false;
			}
			return result;
		}

		public void CheckingNeedHelp()
		{
			// With no recorded time, float.MinValue makes the elapsed time huge, so a dispatcher's
			// first check always passes the interval test.
			float num = float.MinValue;
			if (this.Controller != null && this.Controller.DispatcherPerson != null && DistrictDispatcher.timeLastTimeSayNeedHelpPersonDictionary.ContainsKey(this.Controller.DispatcherPerson))
			{
				num = DistrictDispatcher.timeLastTimeSayNeedHelpPersonDictionary[this.Controller.DispatcherPerson];
			}
			// Both counts cover the shared pool. For example, 2 units need more than 6 scenes, so
			// 7 scenes trigger the call; the 30 s interval is measured in Time.time.
			if (Time.time - num > DistrictDispatcher.howOfftenSayNeedHelp && this.resources.scenes.Count > this.resources.units.Count * DistrictDispatcher.howMuchMoreSceneToUnitToStalTellingneedHelp)
			{
				// The timestamp is static and keyed by person, so all districts of one dispatcher
				// share a single 30 s interval.
				DistrictDispatcher.timeLastTimeSayNeedHelpPersonDictionary[this.Controller.DispatcherPerson] = Time.time;
				// The message names the person's first non-null district, or no district if there
				// is none.
				District district = null;
				if (this.Controller != null && this.Controller.DispatcherPerson != null && this.Controller.DispatcherPerson.Districts != null)
				{
					foreach (District district2 in this.Controller.DispatcherPerson.Districts)
					{
						if (district2 != null)
						{
							district = district2;
							break;
						}
					}
				}
				MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.TellInRadioMessageDispatcher("opneedhelp", this.Controller.DispatcherPerson, district);
			}
		}

		/// <summary>
		/// Empties the shared timestamps, so every dispatcher may call for help again on its next
		/// check.
		/// </summary>
		public static void CleanStatic()
		{
			DistrictDispatcher.timeLastTimeSayNeedHelpPersonDictionary.Clear();
			DistrictDispatcher.timeLastTimeSayNeedHelpPersonDictionary = new Dictionary<Dispatcher, float>();
		}

		private UnitSceneScore lastFailedScore;

		private DispatcherController.DispatcherResources resources;

		private Unit[] unitToSend = new Unit[1];

		private const float howOfftenSayNeedHelp = 30f;

		private const float howMuchMoreSceneToUnitToStalTellingneedHelp = 3f;

		private static Dictionary<Dispatcher, float> timeLastTimeSayNeedHelpPersonDictionary = new Dictionary<Dispatcher, float>();
	}
}
