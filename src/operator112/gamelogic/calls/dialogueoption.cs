/*
 * A button script that shows one ConversationElement's reply label and, when clicked, passes that
 * element to the CallWindow's ChooseDialogueOption. SetDialogueOption must run first to bind both.
 */
using com.drarezo.operator112.utils;
using System;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.calls
{
	public class DialogueOption : MonoBehaviour {

		private CallWindow conversation;
		private ConversationElement conversationElement;

		private char[] delims = new[] { ' ', ',', '.', '\n' };
		public TextMeshProUGUI text;
		//that is the config in order to post process the text of the box
		private int maxTextLength = 100;
		private int substringLastIndex = 70;


		public void SetDialogueOption(ConversationElement ce, CallWindow cw) {
			this.conversationElement = ce;
			text.text = ce.getButtonText();
			if (text.text.Length > maxTextLength)
			{
				// Cuts at the last space, comma, period or newline from index 70 on. A
				// 120-character label whose last space is at 95 keeps 95 characters plus [...].
				// With no delimiter in that span, it keeps 69.
				text.text = ce.getButtonText().Substring(0, ce.getButtonText().Substring(substringLastIndex).LastIndexOfAny(delims) + substringLastIndex) + "[...]";
			}
			conversation = cw;

			ButtonAssignment.Assign(GetComponent<UnityEngine.UI.Button>(), ChooseDialogueOption, ClickType.NONE);
		}

		private void ChooseDialogueOption()
		{
			conversation.ChooseDialogueOption(conversationElement);
		}

		public ConversationElement GetConversationElement()
		{
			return conversationElement;
		}
	}
}
