/*
 * Plays a fixed list of call ids in order, once each. After the last one, GetNextCallId returns
 * string.Empty, which GenerateRandomCall logs as an error rather than treating as the end.
 */
namespace com.drarezo.operator112.gamelogic.calls
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class ScenarioConversationsGenerationStrategy_FromList : ScenarioConversationsGenerationStrategy
	{
		private List<string> callsToPlay;
		private int idx;

		public ScenarioConversationsGenerationStrategy_FromList(List<string> callsToPlay)
		{
			this.callsToPlay = callsToPlay;
		}

		public string GetNextCallId()
		{
			if (idx < callsToPlay.Count)
			{
				idx++;
				return callsToPlay[idx - 1];
			}

			return string.Empty;
		}
	}
}
