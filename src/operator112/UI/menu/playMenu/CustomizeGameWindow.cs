/*
 * Builds the free-game setup window and publishes its choices through static fields: player name,
 * start month, area expansion, 911 calls, answering calls, repeat calls, an incident multiplier,
 * and which story modules the player switched off. OnEnable reloads the story modules from
 * streaming assets, including the DLC lists that are enabled. It creates one toggle label for each
 * module the user may deactivate and resets every control to its default. Toggle and slider
 * listeners update the static values as the user changes them. PreparDataStatic must be called
 * before the game starts, because it copies the module toggles, names, month and slider value into
 * the statics that other code reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class CustomizeGameWindow : MonoBehaviour
    {
        [SerializeField] TMP_InputField inputFieldName;
        [SerializeField] TMP_InputField inputFieldLastName;
        [SerializeField] TMP_Dropdown dropDownDateMonth;
        [SerializeField] TextMeshProUGUI textIncidentMultiPlayer;
        [SerializeField] Slider sliderIncidentMultiPlayer;
        [SerializeField] Transform cotent;
        [SerializeField] EventLabel eventLabel;
        [SerializeField] Toggle togleForceAreaExpand;
        [SerializeField] Toggle enable911CallsToggle;
        [SerializeField] Toggle answerCallsToggle;
        [SerializeField] Toggle repeatCalls;

        /// <summary>
        /// Keyed by story module id. The value is true when that module's toggle is off, and it is
        /// filled only by PreparDataStatic.
        /// </summary>
        static Dictionary<string, bool> userCanDeactivateValues = new Dictionary<string, bool>();

        /// <summary>
        /// These statics are shared by every instance and keep their values after the window
        /// closes, so names and month carry over into the next time it opens.
        /// </summary>
        static DateTime? dayTimeCustomize = null;

        static string namee = null;
        static string lastName = null;

        static bool? forceAreaExpand = null;
        static float? incidentMultiPlayer = null;
        public static bool? Enable911Calls { get; set; }
        public static bool? AnswerCalls { get; set; }
        public static bool? RepeatCalls { get; set; }

        [SerializeField] DistrictsViewPanel districtsView;

        /// <summary>
        /// Maps each label created in OnEnable to its story module. It is rebuilt on every enable.
        /// </summary>
        Dictionary<EventLabel, StoryModule> dictionary = new Dictionary<EventLabel, StoryModule>();
        /// <summary>
        /// The month number, 1 to 12, taken from the dropdown index plus one.
        /// </summary>
        int monthSelected = 1;
        private EventSystem system;
        
        /// <summary>
        /// The dropdown gets twelve options, one per month, so option index i stands for month i +
        /// 1.
        /// </summary>
        void Awake()
        {
            List<string> monthsPerYear = new List<string>();
            for (int i = 1; i <= 12; i++)
            {
                monthsPerYear.Add(DutyDateUtil.FormatMonth(i));
            }
            dropDownDateMonth.ClearOptions();
            dropDownDateMonth.AddOptions(monthsPerYear);
            dropDownDateMonth.onValueChanged.AddListener(MonthChange);

            togleForceAreaExpand.onValueChanged.AddListener(TogleForceAreaExpandChange);
            enable911CallsToggle.onValueChanged.AddListener(Toggle991Calls); 
            answerCallsToggle.onValueChanged.AddListener(ToggleCalls);
            
            // The repeat-calls toggle is optional; when it is missing, RepeatCalls can only change
            // through its static setter.
            if (repeatCalls != null)
            {
                repeatCalls.onValueChanged.AddListener(ToggleRepeatCalls);
            }
            else
            {
                Debug.LogWarning("repeatCalls isnull this scenario");
            }

            
            if (sliderIncidentMultiPlayer != null)
            {
                sliderIncidentMultiPlayer.onValueChanged.AddListener(SetIncidentMultiplayerText);
            }
        }

        /// <summary>
        /// The value passed in is not used. The text reads the slider directly and formats it with
        /// two decimals into the localized template, so 1 becomes "1.00".
        /// </summary>
        public void SetIncidentMultiplayerText(float value)
        {
            if (textIncidentMultiPlayer != null)
            {
                textIncidentMultiPlayer.text = string.Format(LocalizationEditor.LEManager.Get("text.descriptions.IncidentsMultiplier"), sliderIncidentMultiPlayer.value.ToString("0.00") );
            }
        }

        void ToggleCalls(bool state)
        {
            AnswerCalls = state;
        }
        
        void Toggle991Calls(bool state)
        {
            Enable911Calls = state;
        }
        
        void ToggleRepeatCalls(bool state)
        {
            RepeatCalls = state;
        }
        
        /// <summary>
        /// The name fields start with the localized placeholder words and are replaced by names
        /// saved earlier, if any.
        /// </summary>
        void OnEnable()
        {
            if (dayTimeCustomize.HasValue)
            {
                dropDownDateMonth.value = dayTimeCustomize.Value.Month;
            }

            inputFieldName.text = LocalizationEditor.LEManager.Get("text.descriptions.Name");
            inputFieldLastName.text = LocalizationEditor.LEManager.Get("text.descriptions.LastName");

            if (!String.IsNullOrEmpty(namee))
            {
                inputFieldName.text = namee;
            }

            if (!String.IsNullOrEmpty(lastName))
            {
                inputFieldLastName.text = lastName;
            }

            List<StoryModule> storyModules = new List<StoryModule>();

            // The base free-game modules load first, and each enabled DLC list is appended after
            // them.
            StoryModuleListData data = StoryModuleListData.FromStreamingAssets(Config.instance.devConfig.storyModulesConfig.freegame.StoryModulesPath);
            storyModules = data.storyModules.ToList();
            
            if (DLCInfo.WATER)
            {
                StoryModuleListData dataWater = StoryModuleListData.FromStreamingAssets("Story_Module/storyModules_water_freegame.xml");
                storyModules.AddRange(dataWater.storyModules);
            }

            if (DLCInfo.PANDEMIC)
            {
                StoryModuleListData dataPandemic = StoryModuleListData.FromStreamingAssets("Story_Module/storyModules_pandemic_freegame.xml");
                storyModules.AddRange(dataPandemic.storyModules);
            }

            if (DLCInfo.ZOMBIE)
            {
                StoryModuleListData dataZombie = StoryModuleListData.FromStreamingAssets(Config.instance.devConfig.storyModulesConfig.freegameLastDuty.StoryModulesPath);
                storyModules.AddRange(dataZombie.storyModules);
            }

            // Labels left from the last time the window opened are destroyed before new ones are
            // created, so modules do not show up twice.
            if (dictionary != null)
            {
                foreach (var storyModule in dictionary)
                {
                    Destroy(storyModule.Key.gameObject);
                }
            }

            dictionary.Clear();
            // Only modules with a freegameSpecification whose userCanDeactivate is set get a
            // label, and each starts switched on. Walking the list backwards adds the labels to
            // the content in reverse list order.
            for (int i = storyModules.Count - 1; i >= 0; i--)
            {
                if (storyModules[i].freegameSpecification != null && storyModules[i].freegameSpecification.userCanDeactivate)
                {
                    EventLabel eventLabelObject = Instantiate(eventLabel, cotent);
                    eventLabelObject.Toggle.isOn = true;

                    eventLabelObject.TextMeshProUGUI.text = LocalizationEditor.LEManager.Get("text.descriptions." + storyModules[i].id);
                    // A missing translation falls back to showing the raw key and logs the module
                    // id.
                    if (string.IsNullOrEmpty(eventLabelObject.TextMeshProUGUI.text))
                    {
                        eventLabelObject.TextMeshProUGUI.text = "text.descriptions." + storyModules[i].id;
                        Debug.LogWarning("storyModule descriptio mising");
                        Debug.LogWarning(storyModules[i].id);
                    }
                    dictionary.Add(eventLabelObject, storyModules[i]);
                    eventLabelObject.Toggle.onValueChanged.AddListener(toogleChange);
                }
            }

            // Setting a control's value raises its change listener only when the value actually
            // differs. The statics are therefore assigned directly as well, so they match the
            // defaults even when no event fires.
            dropDownDateMonth.value = DateTime.Now.Month - 1;
            togleForceAreaExpand.isOn = true;
            forceAreaExpand = togleForceAreaExpand.isOn;
            enable911CallsToggle.isOn = false;
            Enable911Calls = false;
            
            answerCallsToggle.isOn = true;
            AnswerCalls= true;
            
            if (repeatCalls != null)
            {
                repeatCalls.isOn = false;
            }
            else
            {
                Debug.LogWarning("repeatCalls is null scenario");
            }
            RepeatCalls= false;

            // Each enable resets the multiplier to 1 before the slider and its text are synced to
            // it.
            IncidentMultiPlayer = 1;
            if (sliderIncidentMultiPlayer != null)
            {
                sliderIncidentMultiPlayer.value = IncidentMultiPlayer.Value;
                SetIncidentMultiplayerText(sliderIncidentMultiPlayer.value);
            }
        }

        public static Dictionary<string, bool> UserCanDeactivateValues => userCanDeactivateValues;


        /// <summary>
        /// Reports the toggle state of the module with id "sm_last", or false if no label exists
        /// for it.
        /// </summary>
        public bool IsLastDutyEnabled()
        {
            foreach (var keyValuePair in dictionary)
            {
                if (keyValuePair.Value.id == "sm_last")
                {
                    return keyValuePair.Key.Toggle.isOn;
                }
            }

            return false;
        }

        /// <summary>
        /// Dictionary.Add throws if two labeled modules share an id. A name field that still holds
        /// the localized placeholder leaves the stored name unchanged, so the player keeps any
        /// earlier name or none.
        /// </summary>
        public void PreparDataStatic()
        {
            userCanDeactivateValues.Clear();
            foreach (var keyValuePair in dictionary)
            {
                userCanDeactivateValues.Add(keyValuePair.Value.id, !keyValuePair.Key.Toggle.isOn);
            }

            
            if (LocalizationEditor.LEManager.Get("text.descriptions.Name") != inputFieldName.text)
            {
                namee = inputFieldName.text;
            }

            if (LocalizationEditor.LEManager.Get("text.descriptions.LastName") != inputFieldLastName.text)
            {
                lastName = inputFieldLastName.text;
            }
            
            // The day is always the first of the chosen month in the current year; for example,
            // choosing March gives 1 March of this year.
            dayTimeCustomize = new DateTime(DateTime.Now.Year, monthSelected, 1);

            if (sliderIncidentMultiPlayer != null)
            {
                IncidentMultiPlayer = sliderIncidentMultiPlayer.value;
            }
        }

        /// <summary>
        /// Any single toggle change rewrites the userCanDeactivate flag on every labeled module to
        /// match its toggle's current state.
        /// </summary>
        void toogleChange(bool b)
        {
            foreach (var keyValuePair in dictionary)
            {
                keyValuePair.Value.freegameSpecification.userCanDeactivate = keyValuePair.Key.Toggle.isOn;
            }
        }

        /// <summary>
        /// Dropdown index 0 is January, so index 2 sets month 3.
        /// </summary>
        void MonthChange(int i)
        {
            monthSelected = i + 1;
        }

        void TogleForceAreaExpandChange(bool _forceAreaExpand)
        {
            forceAreaExpand = _forceAreaExpand;
        }

        public static DateTime? DayTimeCustomize
        {
            get => dayTimeCustomize;
            set => dayTimeCustomize = value;
        }
        
        public static String Namee
        {
            get => namee;
            set => namee = value;
        }

        public static string LastName
        {
            get => lastName;
            set => lastName = value;
        }

        public static bool? ForceAreaExpand
        {
            get => forceAreaExpand;
            set => forceAreaExpand = value;
        }

        public static float? IncidentMultiPlayer
        {
            get => incidentMultiPlayer;
            set => incidentMultiPlayer = value;
        }

        /// <summary>
        /// Tooltips on the districts view are turned off while this window is shown.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            
            districtsView.NotShowToolTip = true;
        }

        void Start()
        {
            system = FindObjectOfType<EventSystem>();
        }

        /// <summary>
        /// Tab moves focus between the first-name and last-name fields and back; Tab from any other
        /// control does nothing.
        /// </summary>
        public void Update()
        {
            // SWITCH INPUT FIELDS ON TABULATOR
            if (InputManager.GetKeyDown(KeyCode.Tab) && system != null&& system.currentSelectedGameObject != null)
            {
                var selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
                if (selectable != null)
                {
                    Selectable next = null;
                    if (selectable.gameObject == inputFieldName.gameObject)
                    {
                        next = inputFieldLastName;
                    }
                    if (selectable.gameObject == inputFieldLastName.gameObject)
                    {
                        next = inputFieldName;
                    }

                    if (next != null)
                    {
                        // A synthetic click is sent only if the target also carries a legacy
                        // InputField. It is selected through the event system either way.
                        var inputfield = next.GetComponent<InputField>();
                        if (inputfield != null)
                        {
                            inputfield.OnPointerClick(new PointerEventData(system));
                        }
                        system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
                    }
                }
            }

        }
    }
}
