/*
 * Tracks the reputation gained or lost during the current duty and lists the most recent changes.
 * Each ReputationChanged2 event adds to a running total, which is shown truncated to an integer
 * with a localized reputation or public order format. Unless the change came from debug, the event
 * is also appended to a bounded queue that feeds the list. The end of a duty resets both the total
 * and the queue.
 */
namespace com.drarezo.operator112.UI.ingame
{
	using System;
	using System.Collections.Generic;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.gamelogic.incidents;
	using com.drarezo.operator112.managers;
	using LocalizationEditor;
	using TMPro;
	using UnityEngine;

	public class ReputationLayerList : ListView<ReputationInfo, ReputationLabel>
	{
		[SerializeField]
		private TextMeshProUGUI allReputation;

		/// <summary>
		/// The running total since the last duty end. It is not read back from the level data.
		/// </summary>
		private float curentReputation;

		/// <summary>
		/// Caps the number of listed entries. With the default of 9, a tenth entry drops the oldest
		/// one first.
		/// </summary>
		[SerializeField]
		private int maxAmountOfMessages = 9;

		private Queue<ReputationInfo> queueReputationInfo = new Queue<ReputationInfo>();

		private void Start()
		{
			LevelDataHelper.ReputationChanged2 += UpdateReputation;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += OnDutyEnded;
		}

		private void OnDestroy()
		{
			LevelDataHelper.ReputationChanged2 -= UpdateReputation;
			// GameManager may already be gone when this object is destroyed, so its event is only
			// unsubscribed while the instance exists.
			if (MonoBehaviourSingleton<GameManager>.instance != null)
			{
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= OnDutyEnded;
			}
		}

		private void OnDutyEnded()
		{
			queueReputationInfo.Clear();
			curentReputation = 0;
			allReputation.text = ((int)(curentReputation)).ToString(); 
			UpdateList(queueReputationInfo);
		}

		private void UpdateReputation(ReputationInfo ri)
		{
			curentReputation += ri.changeReputation;
			if (LevelDataHelper.GetLevelData().publicOrder)
			{
				allReputation.text = string.Format(LEManager.Get("text.descriptions.PublicOrderSpecial"), ((int)(curentReputation)).ToString());
			}
			else
			{
				allReputation.text = string.Format(LEManager.Get("text.descriptions.REPUTATIONSpecial"), ((int)(curentReputation)).ToString());
			}
			// Debug changes still count toward the total, but they are not listed.
			if (ri.reason != ReputationInfo.Reason.debug)
			{
				if (queueReputationInfo.Count >= maxAmountOfMessages)
				{
					queueReputationInfo.Dequeue();
				}
				queueReputationInfo.Enqueue(ri);
				UpdateList(queueReputationInfo);
			}
			else
			{
				Debug.Log("not showing  add reputation from debug");
			}
		}

		protected override bool CanWaitTimeUpdateElement()
		{
			return false;
		}
	}
}
