/*
 * Keeps the active DispatcherControllers and drives them one per update in turn, and tracks which
 * dispatcher persons count toward salaries. The tracked set grows as controllers are added and is
 * not shrunk when one is removed. It is rebuilt from the current controllers whenever the
 * GameManager signals a new duty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
namespace com.drarezo.operator112.gamelogic.dispatchers
{
	public class DispatchersManager
	{
		public DispatchersManager()
		{
			this.dispatchers = new List<DispatcherController>();
			this.usedDispatchers = new HashSet<Dispatcher>();
			// Deinit must be called to drop this subscription; otherwise the singleton keeps
			// calling DutyStarted on this instance.
			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += new Action(this.DutyStarted);
		}

		public void Deinit()
		{
			MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= new Action(this.DutyStarted);
		}

		public void AddDispatcher(DispatcherController dispatcher)
		{
			if (!this.dispatchers.Contains(dispatcher))
			{
				this.dispatchers.Add(dispatcher);
				this.usedDispatchers.Add(dispatcher.DispatcherPerson);
			}
		}

		public void RemoveDispacher(DispatcherController dispatcher)
		{
			this.dispatchers.Remove(dispatcher);
		}

		public void DutyStarted()
		{
			this.usedDispatchers = new HashSet<Dispatcher>();
			foreach (DispatcherController dispatcherController in this.dispatchers)
			{
				this.usedDispatchers.Add(dispatcherController.DispatcherPerson);
			}
		}

		public int GetDispatchersSalaries()
		{
			return this.usedDispatchers.Sum((Dispatcher d) => d.GetSalary());
		}

		/// <summary>
		/// Only one controller is updated per call, so with three controllers each one's timer
		/// receives a time delta only on every third call.
		/// </summary>
		public void CustomUpdate()
		{
			this.NextIndex();
			if (this.dispatchers.Count > 0)
			{
				this.dispatchers[this.index].CustomUpdate();
			}
		}

		private void NextIndex()
		{
			this.index++;
			if (this.index >= this.dispatchers.Count)
			{
				this.index = 0;
			}
		}

		private List<DispatcherController> dispatchers;

		private int index;

		private HashSet<Dispatcher> usedDispatchers;
	}
}
