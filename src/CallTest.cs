/*
 * Test driver that, on start, switches localization to US English with missing keys shown, loads
 * scenario conversation "102" and passes its conversation to the assigned call window to begin the
 * call.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;

using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using LocalizationEditor;

using UnityEngine;
using UnityEngine.UI;

public class CallTest : MonoBehaviour
{
	public CallWindow cw;
	private bool started;

	private IEnumerator Start()
	{
		LEManager.CurrentLocSet = CommonLanguages.EN_US;
		LEManager.ShowMissingKeys = true;

		ScenarioConversations conv = new ScenarioConversations(new CityDataFuncLibrary());

		CoroutineResponse<IncidentInstance> c102 = new CoroutineResponse<IncidentInstance>();
		// Start waits here until the load has filled c102, so responseObject is read only after
		// loading finishes.
		yield return conv.LoadConversationByID("102", c102);

		cw.currentConv = c102.responseObject.conversation;
		cw.StartConversation();
	}
}
