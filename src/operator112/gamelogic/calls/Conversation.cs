/*
 * Holds one call's dialogue as a graph of ConversationElements keyed by id, and runs its automatic
 * location countdown. LoadFrom walks an IncidentDialog's option templates one per frame and hands
 * each to SetElementFrom, which fills in the element for that id. When an answer points at an id
 * that is not loaded yet, GetElementByID creates a placeholder, so the link reaches the same
 * object once that id is loaded. After loading, element "1" becomes Start. Iterate counts
 * timeLeftToSetLocation down in game time and, if no location was set when it runs out, starts the
 * call window's SetLocation coroutine.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using LocalizationEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.calls {
	public class Conversation {
		public string id;

		public ConversationElement Start { get; set; }

		public string text;
		public IncidentScene incidentScene;
		public bool isLocationSet;
		public bool settingLocation;
		public CallWindow callWindow;
		public float timeToSetLocation;
		public float timeLeftToSetLocation;
		public bool forceStart;
		public float timeToExpired;
		public bool rolling;
		public string loadedFromPath;
		public float callIncidentLatitude;
		public float callIncidentLongtitude;
		public Incident callIncident;
		public float amountOfCorrectAnswer;
		public bool canTriggerOnArrive;

		/// <summary>
		/// An id maps to one shared element, whether it was loaded or only created as a placeholder
		/// for an answer.
		/// </summary>
		public NiceDictionary<string, ConversationElement> conversationElements = new NiceDictionary<string, ConversationElement>();
		public NiceDictionary<string, string> specialAttribute = new NiceDictionary<string, string>();

		public DialogTimer[] DialogTimers = new DialogTimer[0];
		

		public Conversation(string id)
		{
			this.id = id;
			this.timeLeftToSetLocation = timeToSetLocation;
			canTriggerOnArrive = false;

			Debug.Log("new conversation: " + id);
		}

		public void Iterate()
		{
			// The countdown runs only while time is left, so the automatic location is tried at
			// most once each time a positive value is given.
			if (timeLeftToSetLocation > 0)
			{
				timeLeftToSetLocation -= TimeController.GameTimeDelta;
				if (timeLeftToSetLocation <= 0)
				{
					if (!isLocationSet)
					{
						if (callWindow != null)
						{
							MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogScreen($"Conversation located automatically {id}");
							MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent($"DIALOGUE_{id}", "AUTO-LOCATED", callWindow.currentConvEle.id);
							// The second argument tells SetLocation whether this conversation is
							// the one the window is showing.
							CoroutineRunner.instance.StartCoroutine(callWindow.SetLocation(this, callWindow.currentConv == this, callIncident, CallWindow.SetLocationType.BTS_SEARCH));
						}
					}
				}
			}
		}

		public void SetCallIncidentLatLong()
		{
			// The scene's local position is mapped to world meters by the city's position mapper,
			// and inverse Mercator turns y into latitude and x into longitude. incidentScene and
			// callWindow must be set first.
			Vector3 localPosition = incidentScene.Location.position;
			Vector2 vector = MonoBehaviourSingleton<GameManager>.instance.cityGameObject.posMapper.ToWorldSpace(localPosition);
			callIncidentLatitude = MercatorProjection.metersToLat(vector.y);
			callIncidentLongtitude = MercatorProjection.metersToLon(vector.x);
			callIncident = callWindow.callIncident;
		}

		public float GetSetLocationProgress()
		{
			// This is the fraction of location time already spent: with 10 in total and 4 left,
			// (10 - 4) / 10 = 0.6. The result is clamped to the range 0 to 1.
			return Mathf.Clamp01(((timeToSetLocation - timeLeftToSetLocation) / timeToSetLocation));
		}

		public event Action OnSetLocation;
		public ConversationElement GetElementByID(string id, bool returnDefault = true)
		{
			// An unknown id gets a new element that is registered at once, so later lookups share
			// it. With returnDefault false, nothing is added and null is returned.
			if (!conversationElements.ContainsKey(id))
			{
				if (!returnDefault)
				{
					return null;
				}

				ConversationElement ret = new ConversationElement(this, id);
				conversationElements.Add(id, ret);
				return ret;
			}
			return conversationElements[id];
		}

		public static string GetTextForElem(IncidentDialogOptionTemplate elem, string callid)
		{			
			// Outside the DEBUG language set, the text comes from localization. For call fire and
			// option 3 the key is incident.fire.dialog.3. An empty lookup logs a warning and falls
			// through to the template text.
			if (LEManager.CurrentLocSet != CommonLanguages.DEBUG) {
				const string KEY_FORMAT = "incident.{0}.dialog.{1}";
				string key = string.Format(KEY_FORMAT, callid, elem.id);

				string ret = LEManager.Get(key);
				if (string.IsNullOrEmpty(ret))
				{
					UnityEngine.Debug.LogWarning("empty string for key: " + key);
				}
				else
				{
					return ret;
				}
			}
			// "(not set)" is returned only when the template has no text of its own either.
			return elem.texten ?? "(not set)";
		}

		private void SetElementFrom(IncidentDialogOptionTemplate dialogOpt)
		{
			string dialogID = dialogOpt.id;
			ConversationElement element = this.GetElementByID(dialogID);
			element.id = dialogID;
			element.possibilityToUse911 = dialogOpt.possibilityToUse911;
			element.possibilityToUse112 = dialogOpt.possibilityToUse112;
			element.text = GetTextForElem(dialogOpt, this.id);
			if (dialogOpt.option1 != null)
				element.addAnswerByAttribute(dialogOpt.option1);

			if (dialogOpt.option2 != null)
				element.addAnswerByAttribute(dialogOpt.option2);

			if (dialogOpt.option3 != null)
				element.addAnswerByAttribute(dialogOpt.option3);
			
			if (string.IsNullOrEmpty(dialogOpt.callOperator))
			{
				Debug.LogErrorFormat("Dialog option {0} does not contain operator", dialogOpt.id);
				element.speakerType = ConversationElement.SpeakerType.CALLLER;
			}
			else if (dialogOpt.callOperator.ToLower().Contains("operator"))
			{
				element.speakerType = ConversationElement.SpeakerType.OPERATOR;
			}
			else if (dialogOpt.callOperator.ToLower().Contains("redirected"))
			{
				element.speakerType = ConversationElement.SpeakerType.REDIRECTED;
			}
			else if (dialogOpt.callOperator.ToLower().Contains("caller"))
			{
				element.speakerType = ConversationElement.SpeakerType.CALLLER;
			}
			else if (dialogOpt.callOperator.ToLower().Contains("dispatcher"))
			{
				element.speakerType = ConversationElement.SpeakerType.CALLLER;
			}
			else
			{
				Debug.LogErrorFormat("Unrecognized operator {0} for dialog option {1}", dialogOpt.callOperator, dialogOpt.id);
				element.speakerType = ConversationElement.SpeakerType.CALLLER;
			}
			element.actionOnEnd = dialogOpt.actionOnEnd;
			
			// Audio
			if (Singleton<Config>.instance.devConfig.optimizationConfig.LoadAudioCallsSlowly)
			{
				element.audioResponse = ResourcesLoader.LoadDialogOptionFromGetAudioResponse(this.loadedFromPath, this.id, dialogID);
			}
			else
			{
				element.voice = ResourcesLoader.LoadDialogOptionFrom(this.loadedFromPath, this.id, dialogID);
			}
			// Under slow loading, voice is not assigned above, so this fallback then also covers
			// an operator element 1.
			if (dialogID == "1" && element.voice == null && element.speakerType == ConversationElement.SpeakerType.OPERATOR && MonoBehaviourSingleton<ScriptableObjectLibrary>.instance != null && MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.audioLibrary != null)
			{
				//in case the audio is missing, use the generic audio clip for emergency
				element.voice = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.audioLibrary.Get("calls/c_emergency"); 
			}
			
		}

		public void InvokeOnSetLocation()
		{
			OnSetLocation?.Invoke();
		}

		public IEnumerator LoadFrom(IncidentDialog dialog)
		{
			// Loads one option per yield, so the work is spread across frames. Run it as a
			// coroutine and let it finish before using Start.
			IEnumerator<IncidentDialogOptionTemplate> teamplateEnumarator = dialog.AllOptions().GetEnumerator();
			while (true)
			{
				if (!teamplateEnumarator.MoveNext())
				{
					break;
				}
				IncidentDialogOptionTemplate dialogOpt = teamplateEnumarator.Current;
				this.SetElementFrom(dialogOpt);
				yield return null;
			}
			// Indexing throws if there is no element with id 1, neither loaded nor created as a
			// placeholder.
			this.Start = this.conversationElements["1"];
			yield break;
		}
	}
}
