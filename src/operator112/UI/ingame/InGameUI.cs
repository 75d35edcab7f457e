/*
 * Drives the in-game HUD. It wires the pause and speed buttons to TimeController and lights the
 * button for the current speed. It fills the duty time bar and pulses overtime colours once the
 * duty runs past its length. It also shows the current hour's wind, temperature and precipitation.
 * Static events from LevelDataHelper, TimeController and CallWindow are subscribed in Start and
 * removed in OnDestroy. A forecast event must arrive before the first weather time event, because
 * UpdateWeatherTime reads the stored forecast and icon array, and the time buttons stay blocked
 * while a call is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.visual.texteffects;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class InGameUI : MonoBehaviour
    {
        [SerializeField]
        public Canvas gameUICanvas;

        [SerializeField]
        public Animator gameUI;

        [SerializeField]
        public SelectedUnitPanel selectedUnitPanel;

        #region TIME SERIES

        [Header("Time")]
        [SerializeField]
        public ButtonInteractableChange pauseButtonInteractableChange;
        [SerializeField]
        public Button speed1Button;
        [SerializeField]
        public Button speed2Button;
        [SerializeField]
        public Button speed3Button;
        [SerializeField]
        public Button speed4Button;

        /// <summary>
        /// Gradient highlights paired with the pause and speed buttons; ClickTimeSpeedButton turns
        /// on the one matching the speed TimeController reports.
        /// </summary>
        public TimeSpeedGradientSwitcher pauseButtonSwitcher;
        public TimeSpeedGradientSwitcher speed1ButtonSwitcher;
        public TimeSpeedGradientSwitcher speed2ButtonSwitcher;
        public TimeSpeedGradientSwitcher speed3ButtonSwitcher;
        public TimeSpeedGradientSwitcher speed4ButtonSwitcher;

        public RectTransform speedButtons;

        /// <summary>
        /// Filled image showing elapsed duty time as a fraction of the duty length; Update sets it
        /// every frame.
        /// </summary>
        [SerializeField]
        public Image timeFillBar;
        
        #region TimeOvertime
        [Header("TimeOvertTime")]
        [SerializeField]
        private Color colorStart = Color.white;
        [SerializeField]
        private Color colorEnd = Color.gray;
        /// <summary>
        /// Seconds for one half of the overtime pulse: start to end colour takes this long, and end
        /// back to start takes it again.
        /// </summary>
        [SerializeField]
        private float timeLerpColor = 1;
        [SerializeField]
        private Color colorStartText = Color.white;
        [SerializeField]
        private Color colorEndText = Color.red;
        
        [SerializeField]
        private Image imageToChangeColor;

        [SerializeField]
        private TextMeshProUGUI textToChangeColor;
        
        

        /// <summary>
        /// Handle of the running overtime pulse, or null when none runs; Update and OnDisable check
        /// it so only one pulse runs at a time and the colours can be reset when it stops.
        /// </summary>
        private Coroutine corutineOvertime;
        #endregion TimeOvertime
        #endregion TIME SERIES

        #region UNIT SERIES
        [Header( "Units" )]
        [SerializeField]
        public UnitsList unitsList;

        [SerializeField]
        public ReinforcementsList reinforcementsList;
        #endregion UNIT SERIES

        #region INCIDENT SERIES
        [Header( "Incidents" )]
        [SerializeField]
        public IncidentsList incidentsList;

        [SerializeField]
        public NewIncidentsButtonsPanel newIncidentsButtonsPanel;
        #endregion INCIDENT SERIES

        #region Call + Reputation SERIES
        [Header( "Call" )]
        [SerializeField]
        public Image callIconImage;
        [SerializeField]
        public Sprite callNormalSprite;
        [SerializeField]
        public Sprite callOperatorSprite;
        #endregion Call SERIES
        #region WEATHER SERIES
        [Header("Weather")]
        [SerializeField]
        public WeatherSprites weatherSprites;

        public Button weatherModeToggle;

        public Transform weatherShineParent;

        public GameObject weatherInfo;

        public Image weatherIcon;

        public TextMeshProUGUI weatherText;

        public GameObject windInfo;

        public RectTransform windArrow;

        public GameObject windlessArrow;

        public TextMeshProUGUI windText;

        public AnimationCurve windArrowCurve;

        private bool windChange;

        private Coroutine windArrowCoroutine;

        public GameObject rainInfo;

        public TextMeshProUGUI rainText;
        #endregion
        [Header("Misc")]
        [SerializeField]
        public GameObject shineOverlay;
        [SerializeField]
        public ReinforcementsCursor reinforcementsCursor;

        private float windArrowRotationSpeed = 1f;
        /// <summary>
        /// Which of the three weather panels the toggle button shows; ToggleWeatherUI steps through
        /// them in declaration order and wraps back to WIND.
        /// </summary>
        private enum WeatherBarModes
        {
            WIND,
            WEATHER,
            RAIN
        }

        private WeatherBarModes currentMode;
        /// <summary>
        /// Forecast stored by UpdateWeatherForecast; its per-hour arrays are indexed by the hour
        /// passed to UpdateWeatherTime.
        /// </summary>
        private WeatherForecast weather;
        private WeatherIcon[] weatherIcons;
        /// <summary>
        /// Hour index last received by UpdateWeatherTime, read again by UpdateWind.
        /// </summary>
        private int time;

        /// <summary>
        /// Condition tags active at the last checked hour, kept so CheckWeatherChangedNotification
        /// can tell when the set changes.
        /// </summary>
        private List<IncidentTagType> currentConditions = new List<IncidentTagType>();

        private void Start()
        {
            // Clicks only ask TimeController to change speed; the highlight is set later, when
            // TimeController raises TimeSpeedChanged and ClickTimeSpeedButton handles it.
            pauseButtonInteractableChange.Button.Assign(TimeController.TogglePause);
            speed1Button.Assign(TimeController.SetTimeSpeed1);
            speed2Button.Assign(TimeController.SetTimeSpeed2);
            speed3Button.Assign(TimeController.SetTimeSpeed3);
            speed4Button.Assign(TimeController.SetTimeSpeed4);

            weatherModeToggle.Assign(ToggleWeatherUI);
            // These static events outlive this component, so OnDestroy removes every handler added
            // here to stop calls into a destroyed UI.
            LevelDataHelper.WeatherForecastChanged += UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged += UpdateWeatherTime;
            // The mode is set here without touching the panels, so the scene must start with the
            // wind panel shown and the weather and rain panels hidden.
            currentMode = WeatherBarModes.WIND;

            TimeController.TimeSpeedChanged += ClickTimeSpeedButton;

            CallWindow.CallPickedUp += OnCallPickedUp;
            CallWindow.CallEnded += OnCallEnded;

            gameUICanvas.worldCamera = CameraManager.instance.UiCamera;

            var levelData = LevelDataHelper.GetLevelData();

            if (levelData != null)
            {
                // When the level's difficulty forbids active pause, the pause button is blocked
                // under Reason3, a different reason from the one a running call uses.
                pauseButtonInteractableChange.SetBlocking((Config.instance.devConfig.game.dificultyConfig.GetDificulty( levelData.dificulty ).noActivePause), EButtonInteractableReson.Reason3);
            }
            else
            {
                Debug.LogWarning( "levelData == null" );
            }
        }

        private void OnDestroy()
        {
            LevelDataHelper.WeatherForecastChanged -= UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged -= UpdateWeatherTime;
            TimeController.TimeSpeedChanged -= ClickTimeSpeedButton;

            CallWindow.CallPickedUp -= OnCallPickedUp;
            CallWindow.CallEnded -= OnCallEnded;
        }

        /// <summary>
        /// Shows the forecast for one hour: precipitation text, temperature with the hour's icon
        /// text, the icon itself, wind text and arrow, then the arrow rotation. weather and
        /// weatherIcons must already be set, and time must be a valid index into all their arrays.
        /// </summary>
        private void UpdateWeatherTime(int time)
        {
            this.time = time;
            var hour = weatherIcons[time].icon;

            var snow = LEManager.Get("text.descriptions.snow");
            var rain = LEManager.Get("text.descriptions.Rain");

            // Precipitation is rounded to two decimals first. So 0.004 counts as none, while 0.03
            // shows the rain or snow line even though GetPrecipitation formats it as 0.0 mm/h.
            // Snow or rain is chosen by a single flag for the whole forecast.
            if (Math.Round(weather.precipitation[time], 2) > 0)
                rainText.text = $"{WeatherUIHelper.GetPrecipitation(weather.precipitation[time])}, {(weather.changeRainToSnow ? snow : rain)}";
            else
                rainText.text = LEManager.Get("text.descriptions.No precipitation");

            weatherText.text = $"{WeatherUIHelper.GetTemperature(weather.temperature[time])}, {hour.text}";
            weatherIcon.sprite = hour.icon;

            UpdateWind();

            // The degree value is negated so the arrow turns clockwise on screen as the bearing
            // grows; a bearing of 90 gives a Z rotation of -90.
            windArrow.localRotation = Quaternion.Euler(0, 0, -weather.windDir[time]);

            // Hour 0 skips the check, so currentConditions is still empty afterwards and the next
            // check treats every active condition as new and plays the shine.
            if ((time > 0) && CheckWeatherChangedNotification(time))
            {
                MakeShineEffect(weatherShineParent);
            }
        }

        /// <summary>
        /// Wind speed rounded to two decimals chooses between described wind with a sized arrow and
        /// the windless marker with its text; afterwards only one of the two arrow objects is
        /// active.
        /// </summary>
        private void UpdateWind()
        {
            if (Math.Round(weather.windSpeed[time], 2) > 0)
            {
                // First line is the strength label, second the direction phrase built by
                // WeatherUIHelper.
                windText.text = $"{GetWindTextBasedOnSpeed(weather.windSpeed[time], weather.storm[time])}\n" +
                    $"{WeatherUIHelper.GetWindDescription(weather.windSpeed[time], weather.windDir[time])}";
                WeatherUIHelper.UpdateWindArrowSize(windArrow, weather.windSpeed[time]);

                windArrow.gameObject.SetActive(true);
                windlessArrow.SetActive(false);
            }
            else
            {
                windArrow.gameObject.SetActive(false);
                windlessArrow.gameObject.SetActive(true);
                windText.text = LEManager.Get("text.descriptions.Windless");
            }
        }

        /// <summary>
        /// Storm overrides speed. Otherwise above 15 is very strong, above 10 strong and anything
        /// else light, so 15 itself gives Strong and 10 gives Light.
        /// </summary>
        private string GetWindTextBasedOnSpeed(float speed, bool isStorm)
        {
            if (isStorm)
            {
                return LEManager.Get("text.descriptions.Storm");
            }

            else if (speed > 15)
            {
                return LEManager.Get("text.descriptions.Very Strong Wind");
            }
            else
            {
                return speed > 10 ? LEManager.Get("text.descriptions.Strong Wind") : LEManager.Get("text.descriptions.Light Wind");
            }
        }

        /// <summary>
        /// Spawns a copy of the shine overlay prefab under parent. Passing false keeps the prefab's
        /// local layout values, and sibling index 0 puts it first so the parent's other children
        /// draw over it.
        /// </summary>
        public void MakeShineEffect(Transform parent)
        {
            GameObject go = Instantiate(shineOverlay);
            go.transform.SetParent(parent, false);
            go.transform.SetSiblingIndex(0);
        }

        /// <summary>
        /// Brings currentConditions in line with the condition keys for the given hour and reports
        /// whether anything was added or removed. With [Rain] stored and keys {Rain, Fog}, Fog is
        /// added and the result is true; the same keys again give false.
        /// </summary>
        private bool CheckWeatherChangedNotification(int time)
        {
            var isNewNotification = false;
            var t = MonoBehaviourSingleton<GameManager>.instance.DutyConditions.GetModifiers(time);
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = currentConditions.Count-1;i>=0;i--)
            {
                if (!t.ContainsKey(currentConditions[i]))
                {
                    isNewNotification = true;
                    currentConditions.RemoveAt(i);   
                }
            }
            foreach (var modifier in t.Keys)
            {
                if (!currentConditions.Contains(modifier))
                {
                    isNewNotification = true;
                    currentConditions.Add(modifier);
                }
            }
            return isNewNotification;
        }

        /// <summary>
        /// Stores the forecast and builds the per-hour icon array from it; UpdateWeatherTime reads
        /// both.
        /// </summary>
        private void UpdateWeatherForecast(WeatherForecast weather)
        {
            this.weather = weather;
            weatherIcons = WeatherIcon.GetWeatherIcons(weather,weatherSprites);
        }

        /// <summary>
        /// A picked-up call blocks pause and all speed buttons until OnCallEnded releases them.
        /// </summary>
        private void OnCallPickedUp()
        {
            ToggleTimeButtonsInteractive(true);
        }

        /// <summary>
        /// Ending a call restores the normal call icon and unblocks the time buttons.
        /// </summary>
        private void OnCallEnded()
        {
            callIconImage.sprite = callNormalSprite;
            ToggleTimeButtonsInteractive(false);
        }

        public void SetCallIconSprite(string callId)
        {
            // Any id containing the substring c_op counts as an operator call; a null id throws.
            bool isOperator = callId.Contains("c_op");
            callIconImage.sprite = isOperator ? callOperatorSprite : callNormalSprite;
        }

        private void ToggleTimeButtonsInteractive(bool callActive)
        {
            pauseButtonInteractableChange.SetBlocking( callActive, EButtonInteractableReson.ReasonProgresData );
            
            speed1Button.interactable = !callActive;
            speed2Button.interactable= !callActive;
            speed3Button.interactable = !callActive;
            speed4Button.interactable = !callActive; 
        }

        /// <summary>
        /// Lights the highlight for the reported speed. FIVE lights the fourth button, MANAGEMENT
        /// changes nothing, and a value outside the enum throws.
        /// </summary>
        private void ClickTimeSpeedButton(TimeController.TimeSpeeds speed)
        {
            switch (speed)
            {
                case TimeController.TimeSpeeds.PAUSE:
                    pauseButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.ONE:
                    speed1ButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.TWO:
                    speed2ButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.THREE:
                    speed3ButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.FOUR:
                    speed4ButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.FIVE:
                    speed4ButtonSwitcher.GradientOn();
                    break;
                case TimeController.TimeSpeeds.MANAGEMENT:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(speed), speed, null);
            }
        }

        /// <summary>
        /// Each frame the bar gets elapsed over total duty time, so 45 of 60 gives 0.75. Past 1,
        /// such as 66 of 60, the overtime pulse starts once; dropping back to 1 or below stops it
        /// and restores the start colours.
        /// </summary>
        private void Update()
        {
            timeFillBar.fillAmount = TimeController.TimeSinceDutyStart / TimeController.DutyTime;

            if ( TimeController.TimeSinceDutyStart / TimeController.DutyTime > 1f )
            {
                if ( corutineOvertime == null )
                {
                    corutineOvertime = StartCoroutine( OvertimeCorutineFunction() );
                }
            }
            else
            {
                if ( corutineOvertime != null )
                {
                    StopCoroutine( corutineOvertime );
                    // A Lerp factor of 0 yields the start colour exactly.
                    imageToChangeColor.color = Color.Lerp( colorStart , colorEnd , 0 );
                    textToChangeColor.color = Color.Lerp( colorStartText , colorEndText , 0 );
                    corutineOvertime = null;
                }
            }
        }

        /// <summary>
        /// Waits one frame, then loops forever. It blends start to end colours over timeLerpColor
        /// seconds, snaps to the end colour, blends back and snaps to the start colour, then waits
        /// a frame. With timeLerpColor 1 at 60 frames per second each half takes about 60 frames.
        /// Within this class only Update and OnDisable stop it.
        /// </summary>
        public IEnumerator OvertimeCorutineFunction()
        {
            yield return null;
            var time = 0f;
            while ( true )
            {
                imageToChangeColor.color = Color.Lerp( colorStart , colorEnd , 0 );
                textToChangeColor.color = Color.Lerp( colorStartText , colorEndText , 0 );
                time = 0;
                while ( time < timeLerpColor )
                {
                    time += Time.deltaTime;
                    imageToChangeColor.color = Color.Lerp( colorStart , colorEnd , time / timeLerpColor );
                    textToChangeColor.color = Color.Lerp( colorStartText , colorEndText , time / timeLerpColor );
                    yield return null;
                }
                imageToChangeColor.color = Color.Lerp( colorStart , colorEnd , 1 );
                textToChangeColor.color = Color.Lerp( colorStartText , colorEndText , 1 );

                time = 0;
                while ( time < timeLerpColor )
                {
                    time += Time.deltaTime;
                    imageToChangeColor.color = Color.Lerp( colorEnd , colorStart , time / timeLerpColor );
                    textToChangeColor.color = Color.Lerp( colorEndText , colorStartText , time / timeLerpColor );
                    yield return null;
                }
                imageToChangeColor.color = Color.Lerp( colorEnd , colorStart , 1 );
                textToChangeColor.color = Color.Lerp( colorEndText , colorStartText , 1 );
                yield return null;
            }
        }

        #region UNITIES METODS
        /// <summary>
        /// Clears the handle after stopping so Update can start a fresh pulse when the component is
        /// enabled again; the null check skips the colour reset when the image reference is
        /// missing.
        /// </summary>
        private void OnDisable()
        {
            if ( corutineOvertime != null )
            {
                StopCoroutine( corutineOvertime );
                if ( imageToChangeColor != null )
                {
                    imageToChangeColor.color = Color.Lerp( colorStart , colorEnd , 0 );
                    textToChangeColor.color = Color.Lerp( colorStartText , colorEndText , 0 );
                }
                corutineOvertime = null;
            }
        }
        #endregion UNITIES METODS

        /// <summary>
        /// Fills the units list through SetData; UpdateUnitsList later replaces that data through
        /// the same call.
        /// </summary>
        public void InitInGameUI(List<Unit> units)
        {
            ShowInGameUI();
            unitsList.SetData(units);
            reinforcementsList.Init();
            LevelDataHelper.AddReputation(0, ReputationInfo.Reason.debug);
        }

        public void ShowInGameUI()
        {
            // The Animator's showUI bool drives showing and hiding; CloseInGameUI clears it and
            // also hides the reinforcements cursor.
            gameUI.SetBool("showUI", true);
        }

        public void CloseInGameUI()
        {
            reinforcementsCursor.Hide();
            gameUI.SetBool("showUI", false);
        }

        public void UpdateUnitsList(List<Unit> units)
        {
            unitsList.SetData(units);
        }

        /// <summary>
        /// Cycles WIND to WEATHER to RAIN and back, hiding the current panel and showing the next,
        /// so one panel stays visible as long as only the wind panel was visible at start.
        /// </summary>
        private void ToggleWeatherUI()
        {
            switch (currentMode)
            {
                case WeatherBarModes.WIND:
                    weatherInfo.SetActive(true);
                    windInfo.SetActive(false);
                    currentMode = WeatherBarModes.WEATHER;
                    break;
                case WeatherBarModes.WEATHER:
                    weatherInfo.SetActive(false);
                    rainInfo.SetActive(true);
                    currentMode = WeatherBarModes.RAIN;
                    break;
                case WeatherBarModes.RAIN:
                    rainInfo.SetActive(false);
                    windInfo.SetActive(true);
                    currentMode = WeatherBarModes.WIND;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A camera switches the canvas to screen-space camera mode rendered by that camera; null
        /// switches to overlay mode and leaves worldCamera as it was.
        /// </summary>
        public void SetCamera(Camera cam)
        {
            Canvas canvas = gameUICanvas;

            if (cam != null)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = cam;
            }
            else
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }
    }
}
