/*
 * A radio message bar. NewReport puts the newest message at the front of a bounded list, redraws
 * the RadioMessageLabel rows and shows the short localized text as the headline; important
 * messages flash it red through a coroutine. The button moves the camera to the newest message's
 * unit while the feed is open. Duty start clears the bar, and duty end or a view-only change hides
 * the feed. OnListShown fires when the UiToggler enables its target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
	public class RadioBar : ListView<RadioMessage, RadioMessageLabel>
	{
        [SerializeField]
        private TextMeshProUGUI newestMessageText;

        [SerializeField]
        private int maxAmountOfMessages;

        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject radioMessageFeed;

        [SerializeField]
        private SetActiveOnHoverCondishion  setActiveOnHoverCondishion;

        private List<RadioMessage> radioMessages = new List<RadioMessage>();

        public Color colorRed = Color.red;

        /// <summary>
        /// Non-null while a flash runs; NewReport turns the vertex gradient on only when it is
        /// null.
        /// </summary>
        private Coroutine corutineShowImportant;


        [SerializeField]
        private UiToggler _uiToggler;
        public RadioBar()
        {
            PrefabName = "RadioMessageLabel";
        }

        public event Action<GameObject> OnListShown;
      
        private void Awake()
        {
            ButtonAssignment.Assign( button , FindSource);
        }

        private void FindSource()
        {
            if (radioMessageFeed.activeSelf && radioMessages.Count > 0)
            {
                // radioMessages[0] is the newest message, and elementsMap gives its row and focus
                // unit; the camera follows it with 5f.
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Follow(elementsMap[ radioMessages[ 0 ] ].FocusUnit ,  5f);
            }
        }

		private void Start()
		{
            newestMessageText.text = LEManager.Get("text.descriptions.NO NEW MESSAGES"); 

			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += ClearBar;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += HideMessages;

            // Static event, so it is removed again in OnDestroy to stop a destroyed bar from being
            // called.
            com.drarezo.operator112.gamelogic.ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;

            if (_uiToggler != null)
            {
                _uiToggler.OnTargetEnable += InvokeOnListShown;
            }
		}

        private void InvokeOnListShown()
        {
            OnListShown?.Invoke(radioMessageFeed);
        }


        private void ManagementController_viewOnlyChange(bool obj)
        {
            radioMessageFeed.SetActive(false);
        }

        public void NewReport(RadioMessage message, string messageName, Transform unitTransform , bool important = false)
        {
            if (CommandManager.debugStopUpdateList)
            {
                return;
            }
            // The key is built from the name, e.g. messageName "arrived" gives
            // "text.radio.arrived_short". A missing key is logged below, but the text is still
            // assigned.
            string shortText = LEManager.Get("text.radio."+ messageName + "_short");
            if ( (corutineShowImportant == null) )
            {
                newestMessageText.enableVertexGradient = true;
            }

            // Each important message starts a new flash; an earlier flash is not stopped, and the
            // field keeps only the newest one.
            if (important)
            {
                corutineShowImportant = StartCoroutine( ShowImportant() );
            }

            if (string.IsNullOrEmpty(shortText))
            {
                Debug.LogError("need key =text.radio." + messageName + "_short");
            }
            newestMessageText.text = shortText;

            // The last (oldest) entry is dropped before inserting, so a bar holding max 5 goes to
            // 4 and back to 5.
            if (radioMessages.Count >= maxAmountOfMessages)
            {
                radioMessages.RemoveLast();
            }

            // A new RadioMessage built from the argument is stored, and it is the key for its row
            // after UpdateList.
            RadioMessage messageInstance = new RadioMessage(message);

            radioMessages.Insert(0, messageInstance);

            UpdateList(radioMessages);

            // The row exists in elementsMap only after UpdateList has rebuilt the rows, so these
            // calls must come after it.
            elementsMap[ messageInstance ].SetUnitTransform(unitTransform);
            elementsMap[ messageInstance ].SetText(shortText);
        }

        /// <summary>
        /// The gradient is turned off so the plain colour shows. The colour then blends from the
        /// gradient's top-left colour to red over 0.5 s per frame, is set to red, and runs a second
        /// 0.5 s pass. Finally the gradient comes back on, the colour returns to white and the
        /// handle is cleared.
        /// </summary>
        private IEnumerator ShowImportant()
		{
            newestMessageText.enableVertexGradient = false;

            float timeStart = Time.time ;
            while ((Time.time - timeStart) < 0.5f)
            {
                newestMessageText.color = Color.Lerp(newestMessageText.colorGradient.topLeft, colorRed, (Time.time - timeStart) / 0.5f);
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
            newestMessageText.color = colorRed;
            timeStart = Time.time;
            while ((Time.time - timeStart) < 0.5f)
            {
                newestMessageText.color = Color.Lerp(newestMessageText.colorGradient.topLeft, colorRed, (Time.time - timeStart) / 0.5f);
                yield return new WaitForEndOfFrame();
            }

            newestMessageText.enableVertexGradient = true;
            newestMessageText.color = Color.white;
            corutineShowImportant = null;
        }

        private void OnDisable()
		{
			// Clearing the handle lets the next NewReport turn the vertex gradient back on.
			corutineShowImportant = null;         
        }

        private void ClearBar()
        {
            radioMessages.Clear();

            // Updating with the empty list removes every row.
            UpdateList(radioMessages);

            newestMessageText.text = LEManager.Get("text.descriptions.NO NEW MESSAGES");
        }

        private void OnDestroy()
        {
            if (_uiToggler != null)
            {
                _uiToggler.OnTargetEnable -= InvokeOnListShown;
            }
            if (MonoBehaviourSingleton<GameManager>.instance != null)
            {
                MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= ClearBar;
                MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= HideMessages;
            }
			ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;
        }

        private void HideMessages()
        {
            radioMessageFeed.SetActive(false);
        }


        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
