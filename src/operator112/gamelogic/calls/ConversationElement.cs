/*
 * Models one line of a call's dialogue: its text, its speaker, its audio, and the answers that can
 * follow it, which are other elements of the same Conversation. The stored text carries the spoken
 * line plus, inside braces, the label for its reply button. getConvText strips the braced part and
 * fills [[...]] placeholders with random or level data, while getButtonText keeps only the braced
 * part. OptionsProxy and addAnswerByAttribute link answers by id through the conversation, so a
 * target may be a placeholder that is filled in later.
 */
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.calls {
	public class OptionsProxy {
		private ConversationElement parent;

		public OptionsProxy(ConversationElement parent)
		{
			this.parent = parent;
		}

		public void Add(string option)
		{
			parent.addAnswerByAttribute(option);
		}
	}

	public class ConversationElement
	{
		public enum SpeakerType
		{
			OPERATOR,
			CALLLER,
			REDIRECTED
		}

		public string id;
		public string text;
		public SpeakerType speakerType;
		public AudioClip voice;
		public GetAudioResponse audioResponse;
		public Conversation conversation;
		public OptionsProxy options;
		public bool possibilityToUse911;
		public bool possibilityToUse112;
		public bool played;
		internal bool wasClicked;
		public ConversationElement cameHereFrom;
		public bool hangUpInNextElement;

		public float chanceToPlay = .33f;
		public float x;
		public float y;
		public string bgsound= string.Empty;
		internal string emotions;
		internal AudioClip bgAudioClip;
		public List<ConversationElement> answers = new List<ConversationElement>();
		public ExprParsedOrRaw actionOnEnd { get; internal set; }
		public float chance;

		/// <summary>
		/// This is the inverse of wasClicked, so setting it false marks the element as clicked.
		/// </summary>
		public bool isActive {
			get { return !this.wasClicked; }
			set { this.wasClicked = !value; }
		}

		public ConversationElement(Conversation parent, string id)
		{
			// This text stays visible when an answer refers to an id that is never loaded.
			this.text = "EMPTY ID: " + id;
			this.conversation = parent;
			this.id = id;
			this.options = new OptionsProxy(this);
		}

		public string getConvText()
		{
			// The greedy match removes everything from the first { to the last } on a line, so
			// "Help me {Ask for help}" becomes "Help me ". That result is then trimmed and
			// prefixed with one space.
			string s= Regex.Replace(text, @"\{.*\}", string.Empty);
			try {
				s = " " + s.Trim();
				if (s.Contains("[[PLATES]]", StringComparison.OrdinalIgnoreCase))
				{
					// The replacement is built once, so every [[PLATES]] in the line gets the same
					// plate.
					s = Regex.Replace(s, @"\[\[PLATES\]\]", getRandomPlates(), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[AGE]]", StringComparison.OrdinalIgnoreCase))
				{
					// The int upper bound is exclusive, so ages run from 65 to 96.
					s = Regex.Replace(s, @"\[\[AGE\]\]", UnityEngine.Random.Range(65, 97).ToString(), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[DISTRICT1]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[DISTRICT1\]\]", BlackoutEvent.GetDistrictName(0), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[DISTRICT2]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[DISTRICT2\]\]", BlackoutEvent.GetDistrictName(1), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[DISTRICT3]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[DISTRICT3\]\]", BlackoutEvent.GetDistrictName(2), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[ADDRESS_START]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[ADDRESS_START\]\]", VipEvent.GetStartAddress(), RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[ADDRESS_END]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[ADDRESS_END\]\]", VipEvent.GetEndAddress(), RegexOptions.IgnoreCase);
				}
				// Outside a campaign that has a daughter set, an error is logged and the literal
				// word DAUGHTER is inserted.
				if (s.Contains("[[DAUGHTER]]", StringComparison.OrdinalIgnoreCase)) {
					string daughterName = "DAUGHTER";
					if (LevelDataHelper.GetLevelData().campaignData != null && LevelDataHelper.GetLevelData().campaignData.isCampaignPlay && LevelDataHelper.GetLevelData().campaignData.daughter!=null) {
						daughterName = LevelDataHelper.GetLevelData().campaignData.daughter.name;
					}else {
						Debug.LogError("you starting call in free game not in campane");
					}
					s = Regex.Replace(s, @"\[\[DAUGHTER\]\]", daughterName, RegexOptions.IgnoreCase);
				}
				if (s.Contains("[[WIFE]]", StringComparison.OrdinalIgnoreCase))
				{
					s = Regex.Replace(s, @"\[\[WIFE\]\]", LevelDataHelper.GetLevelData().campaignData.wife.name, RegexOptions.IgnoreCase);
				}
			}
			catch(Exception e) {
				// On failure, s is returned as far as it was substituted.
				Debug.LogError("error when ConversationElement.cs getConvText text=" + this.text);
				Debug.LogException(e);
			}

			return s;
		}

		/// <summary>
		/// Three letters from a 25-letter set, then a number from 100 to 99999. The int upper bound
		/// is exclusive, so indices 0 to 24 give every letter of the set.
		/// </summary>
		string getRandomPlates()
		{
			string ENGLISH_LETTERS = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
			return string.Empty + ENGLISH_LETTERS[UnityEngine.Random.Range(0,25)] + ENGLISH_LETTERS[UnityEngine.Random.Range(0, 25)] + ENGLISH_LETTERS[UnityEngine.Random.Range(0, 25)] + UnityEngine.Random.Range(100, 100000);
		}

		public string getButtonText()
		{
			// Keeps only the text inside the braces, so "Help me {Ask for help}" gives "Ask for
			// help". Without braces the pattern does not match and text comes back unchanged.
			// Empty braces fall back to the full text.
			string s = Regex.Replace(text, @".*\{(.*)\}.*", "$1");
			if (s == string.Empty) {
				s = text;
			}
			return s;
		}

		public void addAnswerByAttribute(string ids)
		{
			// Empty ids and -1 mean no answer. Any other id is resolved or created through the
			// conversation and appended, so a repeated id is appended twice.
			if (ids != string.Empty && ids != "-1")
				answers.Add(conversation.GetElementByID(ids));
		}
	}
}
