/*
 * Deals every known call out of one queue. Calls the player has never played, judged by the player
 * config's invoked call counts, come first, and each group is shuffled. The queue is built on the
 * first GetNextCallId and wraps around once its end is passed. The queue, the position and the
 * initialized flag are serialized fields.
 */
namespace com.drarezo.operator112.gamelogic.calls
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Random = System.Random;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.util;
	using com.drarezo.operator112.utils;
	using com.drarezo.utilities.extensions;

	[Serializable]
	public class ScenarioConversationsGenerationStrategy_AllCallsOnce : ScenarioConversationsGenerationStrategy
	{
		/// <summary>
		/// When the level's repeatCalls is set, CallLeft rebuilds the full queue once none of these
		/// ids remain in it.
		/// </summary>
		public static readonly string[] REPEATING_CALLS = new string[]
		{
			"c_autonomous_car", "c_booty", "c_car_crash", "c_detention", "c_devcall",
			"c_dojo_child", "c_dojo_knee", "c_dojo_sword", "c_drunk_driver_classic", "c_elevator_stuck",
			"c_family_kidnap", "c_followed_remastered", "c_karen", "c_overdose", "c_pin",
			"c_presuicide", "c_railcross", "c_schoolbomb_false", "c_security", "c_slenderman",
			"c_suicide", "c_trunk", "c_tutorial", "c_wifestrangle", "c_wounded_criminal"
		};

		[SerializeField] private List<string> allCalls = new List<string>();
		[SerializeField] private List<string> queue = new List<string>();
		[SerializeField] private int idx = 0;
		[SerializeField] private bool isInitialized = false;
		public List<string> tempRemovedIds = new List<string>();

		public List<string> removeCallsFromStoryModule = new List<string>();

		public ScenarioConversationsGenerationStrategy_AllCallsOnce(List<string> allCalls)
		{
			this.allCalls = allCalls;
		}

		public void AddCalls(List<string> calls)
		{
			this.allCalls.AddDistinctRange(calls);
			this.queue.AddDistinctRange(calls);
		}

		public void AddCall(string call)
		{
			if (!allCalls.Contains(call))
			{
				allCalls.Add(call);
				queue.Add(call);
			}
		}

		public void InitializeQueue()
		{
			Debug.Log("Initialized calls queue");
			idx = 0;
			if (removeCallsFromStoryModule == null)
			{
				removeCallsFromStoryModule = new List<string>();
			}
			queue = new List<string>();
			foreach (var call in allCalls)
			{
				// Story-module removals apply only here; AddCall and AddCalls still put ids
				// straight into the queue.
				if (!removeCallsFromStoryModule.Contains(call)) 
				{
					queue.Add(call);
				}
			}
	
			OrderCalls();
		}

		public void Reset()
		{
			this.idx = 0;
		}

		/// <summary>
		/// With queue [a, b] and idx 2, idx resets to 0 and "a" comes back, so ids repeat. null
		/// appears only when the queue is empty.
		/// </summary>
		public string GetNextCallId()
		{
			TryToInitializeCallQueue();
			if (idx >= this.queue.Count)
			{
				this.Reset();
			}

			idx++;
			return idx > queue.Count ? null : queue[idx - 1];
		}

		/// <summary>
		/// Ids left over from the last duty rejoin the end of the queue unshuffled, and then the
		/// list is emptied.
		/// </summary>
		public void AddNotUsedCallsFromLastDuty()
		{
			if (tempRemovedIds != null)
			{
				foreach (var id in tempRemovedIds)
				{
					AddCallId(id);
				}
			}

			tempRemovedIds = new List<string>();
		}

		private void AddCallId(string id)
		{
			queue.AddDistinct(id);
			Debug.LogFormat("Added call id {0}", id);
		}

		public void RemoveCallId(string id)
		{
			if (queue.Contains(id))
			{
				Debug.LogFormat("Removed call id {0}", id);
				queue.Remove(id);
				OrderCalls();
				Debug.LogFormat("Call left in queue: {0}", queue.Count);
			}
		}

		public void TryToInitializeCallQueue()
		{
			if (isInitialized)
				return;
			isInitialized = true;
			InitializeQueue();
		}

		public void OrderCalls()
		{
			this.Reset();
			
			var callPlayedAmount = Singleton<Config>.instance.playerConfig.invokedCallsCount;
			// Played calls sort as 1 and unplayed ones as 0, and a fresh Guid per id shuffles
			// calls within each group. Reset puts the position back to the start first.
			queue = queue.OrderBy(id => !callPlayedAmount.Any(c => c.callId.Equals(id)) ? 0 : 1).ThenBy(x => Guid.NewGuid()).ToList();
		}

		public int CallLeft()
		{
			if (MonoBehaviourSingleton<GameManager>.instance.levelData.repeatCalls)
			{
				var callEnumerator = queue.Intersect(REPEATING_CALLS);
				if (callEnumerator.Count() == 0)
				{
					InitializeQueue();
				}
			}

			return queue.Count;
		}
	}
}
