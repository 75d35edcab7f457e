/*
 * Builds a city's district map screen: it spawns district areas through a viewport, links them
 * into one connected neighbour graph, applies the starting and campaign-stage selections, and then
 * fades in the controls. Init must run first to bind the buttons and the viewport. Activate then
 * starts the SpawnDistricts coroutine, which runs to the end before DistrictClicked accepts input
 * through the loaded flag. Each click updates ChosenDistricts, the Enabled or Disabled state of
 * the neighbours and the career point totals, which are computed from LevelData when it exists and
 * otherwise from initialCareerPoints. Subclasses supply the start button logic, the unmark rules
 * and the initial tag states through the abstract members.
 */
using UnityEngine.Events;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using UnityEngine.UI;
using System.Collections;
using com.drarezo.operator112.gamelogic;
using System.Linq;
using System;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using System.Collections.Generic;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using LocalizationEditor;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.districtsView
{
    /// <summary>
    /// Base for the select and add district panels. Several methods branch on the concrete subclass
    /// with type checks, so behaviour differs between the two without being overridden.
    /// </summary>
    public abstract class DistrictsViewPanel : MonoBehaviour
    {
        [HideInInspector]
        public string cityFileName;

        [SerializeField]
        protected Button startBtn;

        [SerializeField]
        protected TooltipTrigger startBtnTooltipTriger;

        [SerializeField]
        protected Button continueBtn;

        [SerializeField]
        protected DistrictsViewport districtsViewport;

        [SerializeField]
        protected TextMeshProUGUI chosenDistrictsInfo;

        [SerializeField]
        protected TextMeshProUGUI difficultyCityName;

        [SerializeField]
        protected TooltipTrigger tooltipTrigger;

        [SerializeField]
        protected Transform canvas;

        [SerializeField]
        protected Material districtTagMaterial;

        [SerializeField]
        protected CanvasGroup controls;

        [SerializeField]
        private CanvasGroup careerStageWindowControls;

        [SerializeField]
        protected TextMeshProUGUI carrerPointsText;

        [SerializeField]
        protected TextMeshProUGUI carrerPointsAvailableText;

        [SerializeField]
        protected Image careerPointsAvailableImage;

        [SerializeField]
        protected TextMeshProUGUI carrerPointsUsedText;

        [SerializeField]
        private GameObject[] tabTurnOffWhenChoseDificulty;
        [SerializeField]
        private GameObject[] tabToActivateWhenChoosingDifficultyInCampaign;

        private Image backGroundLeftPanel;

        [SerializeField]
        private RectTransform rectTransformInfo;
        
        [SerializeField]
        protected AreaLeftList areaLeftList;

        /// <summary>
        /// Handle of the running SpawnDistricts coroutine, kept so DestroyAreas can stop a
        /// half-finished spawn; cleared once the spawn ends or is stopped.
        /// </summary>
        private Coroutine spawningDistrictsCoroutine;
        protected RectTransform rect;

        /// <summary>
        /// Reset to false before each spawn and set by CheckMinimalCost when at least one district
        /// costs less than initialCareerPoints.
        /// </summary>
        protected bool existsDistrictToBuy;

        protected List<DistrictDataTag> availableDistricts;

        protected DistrictsData districtData;

        protected bool isCampaing;

        protected UnityAction onStartAction;

        protected TextMeshProUGUI startBtnText;

        protected int costInCareerPoints;
        protected int initialCareerPoints;

        /// <summary>
        /// Real-time budget in seconds, about 20 ms, that CalculateNeighbers may spend in one frame
        /// before it yields.
        /// </summary>
        public const float FREE_FRAME_TIME = 0.02f;

        /// <summary>
        /// Set in Start by casting this; it stays null in panels of any other type, which is why
        /// the top-info code checks it before use.
        /// </summary>
        private DistrictsViewSelectPanel districtsViewSelectPanel;

        /// <summary>
        /// False while districts are spawning; DistrictClicked ignores clicks until SpawnDistricts
        /// sets it to true.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Animator parameter ids are hashed once, so the SetBool and SetTrigger calls avoid a
        /// string lookup each time.
        /// </summary>
        private static readonly int IsShown = Animator.StringToHash("isShown");
        private static readonly int PopUp = Animator.StringToHash("PopUp");

        protected int distictNeighberCostMinBase;
        protected int distictNeighberCostMaxBase;
        /// <summary>
        /// Static copies of the frontier cost range, shared by all panels and stored only when
        /// LevelData exists; CleanStatic returns them to null.
        /// </summary>
        public static int? distictNeighberCostMinBase2 = null;
        public static int? distictNeighberCostMaxBase2 = null;

        private bool notShowToolTip;

        protected abstract void SetStartButton();
        public abstract Vector2 GetCameraOffset();
        public abstract void UnmarkDistrict(DistrictDataTag district);
        protected abstract void DistrictsStartingState();
        public abstract DistrictTagState DistrictStartState(DistrictDataTag districtTag, bool isInCurrentDistricts = false);

        /// <summary>
        /// Showing the info rect always works, but hiding it only happens on screens wider than
        /// 16:9; null info rect is a no-op.
        /// </summary>
        public void RectTransformInfoActiveDeactive(bool active)
        {
            if (rectTransformInfo == null)
            {
                return;
            }
            try
            {
                // For example, 2560x1080 gives about 2.37, which is above 1.78, so the rect is
                // hidden; 1920x1080 equals 16/9 exactly and is not greater, so it stays visible.
                if (!active && (float)Screen.width / Screen.height > (16f / 9f))
                {
                    rectTransformInfo.gameObject.SetActive(active);
                }
                else if (active)
                {
                    rectTransformInfo.gameObject.SetActive(active);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public bool IsActive
        {
            get
            {
                // Uses activeInHierarchy, so this is false when any parent of the canvas is
                // inactive, even if the canvas itself is active.
                return canvas.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Sets every listed object to the given state; the array must not contain null entries.
        /// </summary>
        public void TabToggleWhenChoseDifficulty(bool state)
        {
            foreach (GameObject obj in tabTurnOffWhenChoseDificulty)
            {
                obj.SetActive(state);
            }
        }
        
        public void ActivateTabWhenLeavingChoosingDifficultyInCampaign()
        {
            Debug.Log("ActivateTabWhenLeavingChoosingDifficultyInCampaign");
            foreach (GameObject obj in tabToActivateWhenChoosingDifficultyInCampaign)
            {
                obj.SetActive(true);
            }
        }

        public RectTransform Rect
        {
            get
            {
                return rect;
            }
        }

        public Material DistrictTagMaterial
        {
            get
            {
                return districtTagMaterial;
            }
        }

        public int ViewportLayer
        {
            get
            {
                return districtsViewport.ViewportLayer;
            }
        }

        public int BloomLayer
        {
            get
            {
                return districtsViewport.BloomLayer;
            }
        }

        /// <summary>
        /// Replaced with a new empty list at the start of every SpawnDistricts, so selections never
        /// carry over between activations; it is null until the first spawn.
        /// </summary>
        public List<DistrictDataTag> ChosenDistricts { get; private set; }

        public bool IsCampaing
        {
            get
            {
                return isCampaing;
            }
        }

        public int CostInCareerPoints
        {
            get
            {
                return costInCareerPoints;
            }
        }

        /// <summary>
        /// Uses LevelData.CareerPoints when level data exists and initialCareerPoints otherwise,
        /// then subtracts the spent cost. For example, 20 points with a cost of 12 gives 8, and the
        /// result can be negative.
        /// </summary>
        public int AvailableCareerPoints
        {
            get
            {
                LevelData levelData = LevelDataHelper.GetLevelData();
                int restOfPoints = initialCareerPoints;
                if (levelData != null)
                {
                    restOfPoints = levelData.CareerPoints;
                }
                return restOfPoints - costInCareerPoints;
            }
        }
        public string CityName { get; set; }


        private void Awake()
        {
        }

        /// <summary>
        /// Fills the three career point labels with the same arithmetic as AvailableCareerPoints.
        /// The total label is hidden in campaign mode.
        /// </summary>
        protected virtual void Start()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            int restOfPoints = initialCareerPoints;
            if (levelData != null)
            {
                restOfPoints = levelData.CareerPoints;
            }
            string careerPointsText = string.Format(LEManager.Get("text.descriptions.CareerPoints"), restOfPoints);
            string careerPointsAvailableText = string.Format(LEManager.Get("text.descriptions.CareerPointsAvailableSpecial"), restOfPoints - costInCareerPoints);
            string careerPointsUsedText = string.Format(LEManager.Get("text.descriptions.CareerPointsUsedSpecial"), costInCareerPoints);
            this.carrerPointsText.gameObject.SetActive(!isCampaing);
            this.carrerPointsText.text = careerPointsText;
            this.carrerPointsAvailableText.text = careerPointsAvailableText;
            this.carrerPointsUsedText.text = careerPointsUsedText;

            // Activate, SpawnDistricts and the top-info helpers rely on this cast having run, so
            // Start must come before the first Activate.
            districtsViewSelectPanel = this as DistrictsViewSelectPanel;
        }

        public void InvokeStartActionStartBtn()
        {
            OnStartActionStartBtn2();
        }

        /// <summary>
        /// Click handler bound to the start button. Unlike InvokeStartActionStartBtn, it recomputes
        /// the frontier cost range afterwards for the add panel.
        /// </summary>
        protected void OnStartActionStartBtn()
        {
            OnStartActionStartBtn2();
            if (this is DistrictsViewAddPanel)
            {
                CalculateMinMaxCarierPointCost();
            }
        }

        /// <summary>
        /// Runs the callback given to Init, if there is one, and then publishes the remaining
        /// career points to DistrictsViewSelectPanel.AvailablePointsStatic for later screens.
        /// </summary>
        protected void OnStartActionStartBtn2()
        {
            if (onStartAction != null)
            {
                onStartAction();
            }

            DistrictsViewSelectPanel.AvailablePointsStatic = AvailableCareerPoints;
        }

        /// <summary>
        /// Must be called before Activate and Deactivate. It caches rect and startBtnText, and
        /// DisableContinueFunctionality later writes to startBtnText.
        /// </summary>
        public void Init(UnityAction onStart)
        {
            onStartAction = onStart;
            rect = GetComponent<RectTransform>();

            districtsViewport.Init(this);

            ButtonAssignment.Assign(startBtn, new UnityAction(OnStartActionStartBtn), ClickType.NORMAL);
            startBtnText = startBtn.transform.GetComponentInChildren<TextMeshProUGUI>();

            if (continueBtn != null)
            {
                ButtonAssignment.Assign(continueBtn, new UnityAction(ContinueBtn), ClickType.NORMAL);
            }
        }

        /// <summary>
        /// Resets loaded and hides and locks the controls, then starts the spawn coroutine, which
        /// finishes the setup over later frames. stage is 1-based, and currentDistricts lists
        /// district ids to preselect.
        /// </summary>
        public virtual void Activate(bool isCampaing, DistrictsData districtData, int stage = 1, long[] currentDistricts = null)
        {
            loaded = false;
            this.districtData = districtData;
            this.isCampaing = isCampaing;

            // Only the add panel resizes its viewport: it uses the full size in campaign mode and
            // fixed offsets otherwise.
            if (this is DistrictsViewAddPanel)
            {
                if (this.isCampaing)
                {
                    districtsViewport.RectTransform.sizeDelta = Vector2.zero;
                    districtsViewport.RectTransform.anchoredPosition = Vector2.zero;
                }
                else
                {
                    districtsViewport.RectTransform.sizeDelta = new Vector2(-728.68f, 0);
                    districtsViewport.RectTransform.anchoredPosition = new Vector2(-364.34f, 0);
                }
            }


            if (carrerPointsText != null)
            {
                carrerPointsText.gameObject.SetActive(!isCampaing);
            }

            if (backGroundLeftPanel != null)
            {
                backGroundLeftPanel.gameObject.SetActive(!isCampaing);
            }

            chosenDistrictsInfo.text = districtData.LocalizedName;
            if (difficultyCityName != null)
            {
                difficultyCityName.text = districtData.LocalizedName;
            }
            CityName = districtData.name;
            // The controls stay invisible and non-interactable until ShowControls fades them in at
            // the end of SpawnDistricts.
            controls.alpha = 0;
            controls.interactable = false;
            if (careerStageWindowControls != null)
            {
                careerStageWindowControls.alpha = 0;
                careerStageWindowControls.interactable = false;
            }

            spawningDistrictsCoroutine = StartCoroutine(SpawnDistricts(stage,currentDistricts));

            // Sets placeholder top text while loading; SpawnDistricts replaces the free-game text
            // when it finishes.
            if (this is DistrictsViewSelectPanel)
            {
                if (isCampaing)
                {
                    districtsViewSelectPanel.topInfoImage.sprite = districtsViewSelectPanel.topInfoCampaignSprite;
                    districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.STARTING DISTRICTS");
                }
                else
                {
                    districtsViewSelectPanel.topInfoImage.sprite = districtsViewSelectPanel.topInfoFreegameSprite;
                    districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.loading");
                    string text = LEManager.Get("text.descriptions.Choose starting area");
                    startBtnTooltipTriger.SetTooltip(new TooltipText(text, "#FFFFFF", 12f, TextAlignmentOptions.Center), "hide");
                }
            }
            
            MonoBehaviourSingleton<CameraManager>.instance.ViewportCamera.SetShowBackGround(false);

            if (areaLeftList != null)
            {
                areaLeftList.gameObject.SetActive(!isCampaing);
            }
        }

        /// <summary>
        /// Walks every available district and calls SetLoadedBool with the preselected ids. It
        /// spreads the work across frames by yielding whenever more than FREE_FRAME_TIME of real
        /// time has passed since the last yield.
        /// </summary>
        public IEnumerator CalculateNeighbers(long[] currentDistricts)
        {
            // The first yield defers the work by one frame, after the areas have spawned.
            yield return null;
            float timer = Time.realtimeSinceStartup;

            foreach (DistrictDataTag td in availableDistricts)
            {
                List<DistrictDataTag> neighbours = td.Neighbours;
                
                if(Time.realtimeSinceStartup - timer > FREE_FRAME_TIME)
                {
                    yield return null;
                    timer = Time.realtimeSinceStartup;
                }
                td.SetLoadedBool(currentDistricts);
            }
            yield return null;
        }

        public void CheckMinimalCost()
        {
            if (availableDistricts != null)
            {
                for (int i = 0; i < availableDistricts.Count; i++)
                {
                    CheckMinimalCost(availableDistricts[i]);
                }
            }
        }

        /// <summary>
        /// Runs the full setup in order: spawn the areas, neighbour pass, island linking, cost
        /// check, states for the current and campaign districts, subclass hook, start button, then
        /// the loaded flag and the fade-in. Changing this order breaks steps that read
        /// availableDistricts or ChosenDistricts.
        /// </summary>
        public IEnumerator SpawnDistricts(int stage, long[] currentDistricts)
        {
            canvas.gameObject.SetActive(true);

            ChosenDistricts = new List<DistrictDataTag>();

            CoroutineResponse<List<DistrictDataTag>> result = new CoroutineResponse<List<DistrictDataTag>>();
            yield return districtsViewport.SpawnAreas(districtData, result);

            availableDistricts = result.responseObject;

            yield return CalculateNeighbers(currentDistricts);
            
            // Repeats island detection and linking until every district sits in island 0. A single
            // pass may not join everything, for example when islands 0 and 1 pick each other as
            // nearest while island 2 stays apart.
            bool needHelp = true;
            int counter = 0;
            while (needHelp)
            {
                CheckAndResolveIlandProblem();
                int indexMax = Int32.MinValue;
                needHelp = NeedHelp(out indexMax);
                Debug.Log("counter=" + counter);
                counter++;
                // counter reaches 11 after eleven passes, so the loop runs at most eleven times
                // before it gives up with an error log.
                if (counter > 10)
                {
                    Debug.LogError("counter is biger than 10 probly error");
                    break;
                }
            }

            // Cleared before CheckMinimalCost because that method only ever sets the flag to true.
            existsDistrictToBuy = false;

            CheckMinimalCost();

            // Converts the 1-based stage to an index into stagesDistricts, so stage 1 reads row 0.
            // Activate with stage 0 gives -1, which skips the campaign selection.
            SetDistrictsStates(districtData.stagesDistricts, stage - 1, currentDistricts);

            AfterSpawnDistrict();
            
            SetStartButton();
            
            // From here on, DistrictClicked starts accepting input.
            loaded = true;

            if (this is DistrictsViewSelectPanel)
            {
                if (isCampaing)
                {
                    districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.STARTING DISTRICTS");
                }
                else
                {
                    districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.Choose starting area");
                }
            }

            // The handle is cleared only after the fade finishes, so DestroyAreas can still stop
            // the coroutine during the fade.
            yield return ShowControls();
            spawningDistrictsCoroutine = null;
        }

        protected virtual void AfterSpawnDistrict()
        {

        }


        /// <summary>
        /// Adds deltaTime to the alpha each frame, so the fade takes about one second at any frame
        /// rate. It then snaps both groups to exactly 1 and makes them interactable.
        /// </summary>
        public virtual IEnumerator ShowControls()
        {
            while (controls.alpha < 1)
            {
                if (careerStageWindowControls != null)
                {
                    careerStageWindowControls.alpha += Time.deltaTime;
                }
                controls.alpha += Time.deltaTime;
                yield return null;
            }

            controls.alpha = 1;
            controls.interactable = true;
            if (careerStageWindowControls != null)
            {
                careerStageWindowControls.alpha = 1;
                careerStageWindowControls.interactable = true;
            }
        }

        /// <summary>
        /// Clears the current areas and then loads the autosave file built from the save directory,
        /// the autosave name for cityFileName and a .json suffix.
        /// </summary>
        private void ContinueBtn()
        {
            DestroyAreas();
            GameSaves.LoadSave(GameSaves.GetSaveDirectory() + "/" + GameSaves.GetAutoSaveName(cityFileName)+".json", gameObject.GetComponentInParent<Canvas>(), false);
        }

        /// <summary>
        /// Hides the canvas, restores the start button to its plain start role, and tears down the
        /// areas together with any running spawn.
        /// </summary>
        public void Deactivate()
        {
            canvas.gameObject.SetActive(false);

            DisableContinueFunctionality();
            DestroyAreas();
        }

        /// <summary>
        /// Runs only when a continue button exists, rebinds the start button to
        /// OnStartActionStartBtn and resets its label to START.
        /// </summary>
        private void DisableContinueFunctionality()
        {
            if (continueBtn != null)
            {
                continueBtn.gameObject.SetActive(false);
                ButtonAssignment.Assign(startBtn, new UnityAction(OnStartActionStartBtn), ClickType.NORMAL);
                startBtnText.text = LEManager.Get("text.descriptions.START");
            }
        }

        /// <summary>
        /// Stops an unfinished SpawnDistricts before the viewport destroys the areas, so the
        /// coroutine does not keep working on districts that no longer exist.
        /// </summary>
        public void DestroyAreas()
        {
            HideTooltip();
            if (spawningDistrictsCoroutine != null)
            {
                StopCoroutine(spawningDistrictsCoroutine);
                spawningDistrictsCoroutine = null;
            }
            
            districtsViewport.DestroyAreas();
        }

        /// <summary>
        /// Toggles a district. A district that is already chosen is passed to UnmarkDistrict;
        /// otherwise it is chosen if the remaining points cover its cost. Clicks before loading
        /// ends, or with a null district, are ignored.
        /// </summary>
        public void DistrictClicked(DistrictDataTag district)
        {
            if (loaded && district != null)
            {
                // In campaign mode clicks do nothing while district validation is on; with
                // validation off they behave as in a free game.
                if (!isCampaing || !Singleton<Config>.instance.devConfig.validation.validateDistricts)
                {
                    if (ChosenDistricts.Contains(district))
                    {
                        UnmarkDistrict(district);
                        MonoBehaviourSingleton<MenuAudio>.instance.ButtonClicked();
                    }
                    else 
                    {
                        // With 5 points left, a district costing 7 gives -2 and is refused with a
                        // pop-up, an error sound and a blink; one costing 5 gives 0 and is
                        // allowed.
                        if (AvailableCareerPoints - district.DistrictsData.CareerPoints < 0)
                        {
                            if (districtsViewSelectPanel != null)
                            {
                                districtsViewSelectPanel.topInfoAnimator.SetTrigger(PopUp);
                                districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.ToLowCareerPoints");
                            }
                            MonoBehaviourSingleton<MenuAudio>.instance.WrongClick();
                            StartCoroutine(DistrictAnimation(district));
                            return;
                        }

                        ChooseDistrict(district);
                        MonoBehaviourSingleton<MenuAudio>.instance.ButtonClicked();
                    }
                    // After every accepted toggle, the select panel refreshes the frontier cost
                    // range.
                    if (this is DistrictsViewSelectPanel)
                    {
                        CalculateMinMaxCarierPointCost();
                    }
                }
            }
        }

        /// <summary>
        /// Blinks the district and the points image four times, 0.2 s each, about 0.8 s in total,
        /// then restores the tag state saved at the start. The image ends at full alpha.
        /// </summary>
        private IEnumerator DistrictAnimation(DistrictDataTag district)
        {
            Color color = careerPointsAvailableImage.color;
            DistrictTagState originalState = district.TagState;
            yield return SetStateOfCareerPointsAvailableImage(false, color, district);
            yield return SetStateOfCareerPointsAvailableImage(true, color, district);
            yield return SetStateOfCareerPointsAvailableImage(false, color, district);
            yield return SetStateOfCareerPointsAvailableImage(true, color, district);
            district.SetState(originalState);
        }

        private IEnumerator SetStateOfCareerPointsAvailableImage(bool state, Color color, DistrictDataTag district)
        {
            district.SetState(state ? DistrictTagState.Enabled : DistrictTagState.Disabled);
            // Only the alpha changes, 1 or 0.5; the RGB values come from the colour captured once
            // in DistrictAnimation.
            color = new Color(color.r, color.g, color.b, (state==true)?1:0.5f);
            careerPointsAvailableImage.color = color;
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Finds the lowest and highest cost among the unchosen neighbours of all chosen districts.
        /// For example, frontier costs of 3, 8 and 5 give a minimum of 3 and a maximum of 8.
        /// </summary>
        protected virtual void CalculateMinMaxCarierPointCost()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            
            int distictNeighberCostMin = int.MaxValue;
            int distictNeighberCostMax = int.MinValue;
            for (int i = 0; i < ChosenDistricts.Count; i++)
            {
                for (int j = 0; j < ChosenDistricts[i].Neighbours.Count; j++)
                {
                    // Neighbours that are already chosen are skipped, so only districts that could
                    // still be added are counted. A neighbour shared by two chosen districts is
                    // simply seen twice.
                    if (!ChosenDistricts.Contains(ChosenDistricts[i].Neighbours[j]))
                    {
                        int currentValue = ChosenDistricts[i].Neighbours[j].DistrictsData.CareerPoints;
                        if (currentValue < distictNeighberCostMin)
                        {
                            distictNeighberCostMin = currentValue;
                        }
                        if (currentValue > distictNeighberCostMax)
                        {
                            distictNeighberCostMax = currentValue;
                        }
                    }
                }
            }

            distictNeighberCostMinBase = distictNeighberCostMin;
            distictNeighberCostMaxBase = distictNeighberCostMax;
            // With no frontier, for example when nothing is chosen, the minimum stays
            // int.MaxValue. The stored maximum never drops below obligationNewDistrictLimit: with
            // a limit of 10 and a maximum of 8, 10 is stored.
            if (levelData != null)
            {
                levelData.DistictNeighberCostMin = distictNeighberCostMin;
                int limit = Singleton<Config>.instance.devConfig.game.careerPointsConfig.obligationNewDistrictLimit;
                levelData.DistictNeighberCostMax = Mathf.Max(limit, distictNeighberCostMax);
            }
            // The static copies mirror the LevelData values, including the limit-adjusted maximum,
            // rather than the raw local ones.
            if (levelData != null)
            {
                distictNeighberCostMinBase2 = levelData.DistictNeighberCostMin;
                distictNeighberCostMaxBase2 = levelData.DistictNeighberCostMax;
            }
        }

        /// <summary>
        /// Adds a district to the selection. A duplicate logs an error and is ignored, so the list
        /// never holds the same tag twice.
        /// </summary>
        public void ChooseDistrict(DistrictDataTag district)
        {
            if (ChosenDistricts.Contains(district))
            {
                Debug.LogError("ChosenDistricts.Contains(district)");
                return;
            }

            // With validation on, only Enabled districts can be chosen. This is why
            // SetDistrictsStates enables each district before choosing it.
            if (district.TagState != DistrictTagState.Enabled && Singleton<Config>.instance.devConfig.validation.validateDistricts)
            {
                return;
            }

            // The first choice under validation disables every district. EnableNeighbours then
            // reopens only those next to the chosen one, which restricts further choices to
            // connected districts.
            if (ChosenDistricts.Count == 0 && Singleton<Config>.instance.devConfig.validation.validateDistricts)
            {
                availableDistricts.ForEach(delegate (DistrictDataTag d)
                {
                    d.SetState(DistrictTagState.Disabled);
                });
            }

            district.SetState(DistrictTagState.Chosen);

            // In campaign mode neighbours are not enabled, so choosing a district does not open
            // the districts around it.
            if (!isCampaing)
            {
                EnableNeighbours(district);
            }
            ChosenDistricts.Add(district);

            SetChosenDistrictsInfo();
            if (areaLeftList != null && areaLeftList.gameObject.activeSelf)
            {
                areaLeftList.UpdateList(availableDistricts);
            }
        }


        /// <summary>
        /// Makes addDistrict passes, each clicking the first unchosen neighbour of the first chosen
        /// district that has one. Because it goes through DistrictClicked, the loaded flag, the
        /// validation and the cost checks all still apply.
        /// </summary>
        public void AddNeighbersCheat(int addDistrict)
        {
            for (int i = 0; i < addDistrict; i++)
            {
                bool finish = false;
                foreach (var item in ChosenDistricts)
                {
                    foreach (var item2 in item.Neighbours)
                    {
                        if (!ChosenDistricts.Contains(item2))
                        {
                            DistrictClicked(item2);
                            finish = true;
                            break;
                        }
                    }
                    if (finish)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Compares against the fixed initialCareerPoints, not LevelData. With 10 initial points a
        /// district costing 9 counts, while one costing 10 does not.
        /// </summary>
        private void CheckMinimalCost(DistrictDataTag district)
        {
            if (district != null && district.DistrictsData != null)
            {
                int initialCostFixed = initialCareerPoints;

                if (district.DistrictsData.CareerPoints < initialCostFixed)
                {
                    existsDistrictToBuy = true;
                }
            }
        }

        /// <summary>
        /// Applies the subclass's starting states, then chooses the preselected districts by id,
        /// then the districts listed for the given campaign stage, and finally fills the left list.
        /// </summary>
        protected void SetDistrictsStates(long[][] campaignDistricts, int stage, long[] currentDistricts)
        {
            DistrictsStartingState();

            if (!currentDistricts.IsNullOrEmpty())
            {
                foreach (long current in currentDistricts)
                {
                    // Each id triggers a linear search of availableDistricts; an id with no
                    // matching district is skipped.
                    DistrictDataTag district = availableDistricts.Where(t => t.DistrictsData.id == current).FirstOrDefault();
                    if (district != null)
                    {
                        // Enabling first lets ChooseDistrict pass its validation check whatever
                        // state DistrictsStartingState assigned.
                        district.SetState(DistrictTagState.Enabled);
                        ChooseDistrict(district);
                    }
                }
            }

            // Stage indexes that are negative are silently skipped; indexes past the end only
            // produce error logs.
            if (!campaignDistricts.IsNullOrEmpty() && stage >= 0)
            {
                if (stage < campaignDistricts.Length)
                {
                    if (campaignDistricts != null && !campaignDistricts.IsNullOrEmpty() &&
                        campaignDistricts[stage] != null && !campaignDistricts[stage].IsNullOrEmpty())
                    {
                        foreach (long campaignDistrictId in campaignDistricts[stage])
                        {
                            DistrictDataTag district = availableDistricts.Where(t => t.DistrictsData.id == campaignDistrictId).FirstOrDefault();
                            if (district != null)
                            {
                                // A district that is already chosen, for example one preselected
                                // by id, is not chosen again, but it still plays the added
                                // animation.
                                if (district.TagState != DistrictTagState.Chosen)
                                {
                                    district.SetState(DistrictTagState.Enabled);
                                    ChooseDistrict(district);
                                }

                                district.ShowAddedAnimation();
                            }
                        }
                    }
                    
                }
                else // To nie powinno się nigdy wydarzyć.
                {
                    Debug.LogError("Error this is error how stage can be stage < campaignDistricts.Length");
                    Debug.LogError("stage=" + stage);
                    Debug.LogError("campaignDistricts.Length=" + campaignDistricts.Length);
                }
            }

            if (areaLeftList != null)
            {
                areaLeftList.FillList(availableDistricts);
            }
        }

        /// <summary>
        /// In free-game mode, shows the top info while nothing is chosen and hides it once a
        /// district is chosen, then refreshes the start button through the subclass.
        /// </summary>
        protected void SetChosenDistrictsInfo()
        {
            if (!isCampaing)
            {
                if (districtsViewSelectPanel != null && ChosenDistricts.Count <= 0)
                {
                    districtsViewSelectPanel.topInfoAnimator.SetBool(IsShown, true);
                }
                else if (districtsViewSelectPanel != null)
                {
                    districtsViewSelectPanel.topInfoAnimator.SetBool(IsShown, false);
                }
            }


            SetStartButton();
        }

        /// <summary>
        /// Ignored in campaign mode. An empty info resets the text to the choose-area prompt and
        /// hides the panel if any district is chosen; a non-empty info shows the panel with that
        /// text.
        /// </summary>
        protected void SetStartInfo(string info)
        {
            if (isCampaing)
            {
                return;
            }

            if (string.IsNullOrEmpty(info))
            {
                if (districtsViewSelectPanel != null)
                {
                    if (ChosenDistricts.Count > 0)
                    {
                        districtsViewSelectPanel.topInfoAnimator.SetBool(IsShown, false);
                    }
                    districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.Choose starting area");
                }
            }
            else
            {
                if (districtsViewSelectPanel != null)
                {
                    if (!districtsViewSelectPanel.topInfoAnimator.GetBool(IsShown))
                    {
                        districtsViewSelectPanel.topInfoAnimator.SetBool(IsShown, true);
                    }
                    districtsViewSelectPanel.textTopInfo.text = info;
                }
            }
        }

        private IEnumerator WaitForAssignedInfoHideAnimationFinish()
        {
            yield return new WaitForSeconds(1f);
            districtsViewSelectPanel.textTopInfo.text = LEManager.Get("text.descriptions.Choose starting area");
        }

        /// <summary>
        /// Only Disabled neighbours become Enabled, so Chosen neighbours keep their state.
        /// </summary>
        private void EnableNeighbours(DistrictDataTag districtDataTag)
        {
            foreach (DistrictDataTag item in districtDataTag.Neighbours.Where(d=>d.TagState == DistrictTagState.Disabled))
            {
                item.SetState(DistrictTagState.Enabled);
            }
        }

        /// <summary>
        /// Each Enabled neighbour is disabled unless it still borders a Chosen district. For
        /// example, if B borders both the district being dropped and a chosen C, B stays Enabled.
        /// </summary>
        protected void DisableNeighbours(DistrictDataTag districtDataTag) 
        {
            foreach (DistrictDataTag item in districtDataTag.Neighbours.Where(d => d.TagState == DistrictTagState.Enabled))
            {
                DisableNeighbour(item);
            }
        }

        private void DisableNeighbour(DistrictDataTag districtDataTag)
        {
            List<DistrictDataTag> neighbours = districtDataTag.Neighbours;
            if (!neighbours.Any(d=>d.TagState == DistrictTagState.Chosen))
            {
                districtDataTag.SetState(DistrictTagState.Disabled);
            }
        }

        /// <summary>
        /// For each chosen neighbour, collects every chosen district reachable from it through
        /// chosen districts. If that branch does not contain ChosenDistricts[0], the neighbour is
        /// unmarked. ChosenDistricts must be non-empty.
        /// </summary>
        protected void CheckNeighboursRootConnection(DistrictDataTag districtDataTag)
        {
            foreach (DistrictDataTag neighbourDistrict in districtDataTag.Neighbours.Where(d=>
                d.TagState == DistrictTagState.Chosen))
            {
                List<DistrictDataTag> districtsInBranch = new List<DistrictDataTag>();
                districtsInBranch.Add(neighbourDistrict);
                
                CheckDistrictsInBranch(neighbourDistrict, districtsInBranch);

                // The first chosen district acts as the root, and branches that can no longer
                // reach it are dropped.
                if (!districtsInBranch.Contains(ChosenDistricts[0]))
                {
                    UnmarkDistrict(neighbourDistrict);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over chosen tags. The shared list acts as the visited set, so each
        /// district is added once and cycles end.
        /// </summary>
        private void CheckDistrictsInBranch(DistrictDataTag districtDataTag, List<DistrictDataTag> districtsInBranch)
        {
            foreach(DistrictDataTag district in districtDataTag.Neighbours.Where(d => d.TagState == DistrictTagState.Chosen && !districtsInBranch.Contains(d)))
            {
                districtsInBranch.Add(district);
                
                CheckDistrictsInBranch(district, districtsInBranch);
            }
        }

        #region neighbours connectors


        /// <summary>
        /// Returns the other available districts whose bounding box overlaps this one and whose
        /// polygon touches this one's polygon after it is grown by the configured offset. A null
        /// tag gives an empty list.
        /// </summary>
        public List<DistrictDataTag> GetNeighbours(DistrictDataTag districtDataTag)
        {
            List<DistrictDataTag> neighbours = new List<DistrictDataTag>();
            neighbours = new List<DistrictDataTag>();
            float v = Singleton<Config>.instance.devConfig.districtDetectionOffsetValue;
            if (districtDataTag == null)
            {
                Debug.LogError("DistrictDataTag is null");
                return neighbours;
            }
            // The offset lets districts count as neighbours across small gaps that a plain
            // intersection would miss.
            EPPZ.Geometry.Model.Polygon polygon1 = districtDataTag.Polygon.OffsetPolygon(v);
            for (int i = 0; i < availableDistricts.Count; i++)
            {
                if (availableDistricts[i] == districtDataTag)
                {
                    continue;
                }

                // The cheap bounding-box test runs first, so the costlier polygon test only runs
                // for nearby districts.
                if (Math2d.BboxBboxIntersection(districtDataTag.DistrictsData.bbox, availableDistricts[i].DistrictsData.bbox))
                {
                    if (Math2d.PolygonPolygonIntersection2(polygon1, availableDistricts[i].Polygon))
                    {
                        neighbours.Add(availableDistricts[i]);
                    }
                }
            }

            return neighbours;
        }

        

        /// <summary>
        /// Returns true when any district has an island index above 0, meaning there is more than
        /// one connected group. indexMax receives the highest index, which is the number of islands
        /// minus one.
        /// </summary>
        private bool NeedHelp(out int indexMax)
        {
            bool needHelp = false;
            indexMax = Int32.MinValue;
            foreach (DistrictDataTag d in availableDistricts)
            {
                if (d.IndexIsland > 0)
                {
                    needHelp = true;
                }
                if (indexMax < d.IndexIsland)
                {
                    indexMax = d.IndexIsland;
                }
            }
            return needHelp;
        }

        /// <summary>
        /// Clears the Stop marks and island indexes, labels each connected group, then links each
        /// group below the highest index to the nearest district outside it. For example, islands
        /// 0, 1 and 2 give indexMax 2 and two links, one for island 0 and one for island 1.
        /// </summary>
        private void CheckAndResolveIlandProblem()
        {
            foreach(DistrictDataTag d in availableDistricts)
            {
                d.Stop = false;
                d.IndexIsland = 0;
            }
            int index = 0;
            CheckAndResolveIslandProblem(index);
            int indexMax = Int32.MinValue;
            bool needHelp = NeedHelp(out indexMax);
            if (needHelp)
            {
                // Islands are numbered 0 to indexMax, so the last island gets no link of its own;
                // the links from the lower islands reach it.
                for (int i = 0; i < indexMax; i++)
                {
                    float minCost = float.MaxValue;
                    DistrictDataTag d1 = null;
                    DistrictDataTag d2 = null;
                    foreach (DistrictDataTag d in availableDistricts)
                    {
                        if (d.IndexIsland == i)
                        {
                            foreach (DistrictDataTag d2_ in availableDistricts)
                            {
                                if (d2_.IndexIsland != i)
                                {
                                    Rect newRect = new Rect();
                                    newRect.xMin = d.DistrictsData.bbox.xMin;
                                    newRect.xMax = d.DistrictsData.bbox.xMax;
                                    newRect.yMin = d.DistrictsData.bbox.yMin;
                                    newRect.yMax = d.DistrictsData.bbox.yMax;
                                    Rect newRect2 = new Rect();
                                    newRect2.xMin = d2_.DistrictsData.bbox.xMin;
                                    newRect2.xMax = d2_.DistrictsData.bbox.xMax;
                                    newRect2.yMin = d2_.DistrictsData.bbox.yMin;
                                    newRect2.yMax = d2_.DistrictsData.bbox.yMax;

                                    // Distance is measured between bounding-box centres, not
                                    // polygon edges. The closest pair across the whole scan is
                                    // kept, and the link is added both ways.
                                    if (minCost > Vector2.Distance(newRect.center, newRect2.center))
                                    {
                                        minCost = Vector2.Distance(newRect.center, newRect2.center);
                                        d1 = d;
                                        d2 = d2_;
                                    }

                                }
                            }

                        }
                    }
                    if (d1 != null && d2 != null)
                    {
                        d1.AddNeighborsIlansCase(d2);
                        d2.AddNeighborsIlansCase(d1);
                    }
                    else
                    {
                        Debug.LogError("708");
                    }
                }
            }
            Debug.Log("EndCheckAndResolveIlandProblem");
        }

        /// <summary>
        /// Takes the last district not yet visited, labels its whole group with index, then
        /// recurses with index + 1 while any district remains unvisited. Each recursion therefore
        /// numbers one group.
        /// </summary>
        private void CheckAndResolveIslandProblem(int index)
        {
            DistrictDataTag d = null;
            // The loop keeps overwriting d, so the seed is the last unvisited district in list
            // order.
            foreach (DistrictDataTag td in availableDistricts)
            {
                if (!td.Stop)
                {
                    d = td;
                }
            }
            if (d != null)
            {
                Rekurencja(d, index);
                bool flaga = false;
                foreach (DistrictDataTag td2 in availableDistricts)
                {
                    if (!td2.Stop)
                    {
                        flaga = true;
                        index++;
                        break;
                    }
                }
                if (flaga)
                {
                    CheckAndResolveIslandProblem(index);
                }
            }
        }

        /// <summary>
        /// Flood fill over Neighbours that sets Stop and IndexIsland. The Stop check at entry ends
        /// the walk at districts already visited, so cycles terminate.
        /// </summary>
        private void Rekurencja(DistrictDataTag startPoint, int index)
        {
            if (startPoint.Stop)
            {
                return;
            }
            startPoint.Stop = true;
            startPoint.IndexIsland = index;
            foreach (DistrictDataTag district in startPoint.Neighbours)
            {
                Rekurencja(district, index);
            }
        }
        #endregion


        /// <summary>
        /// Updates the tooltip name and text on every call but calls ShowTooltip only when it is
        /// not already displayed, so hovering from one district to the next just swaps the content.
        /// </summary>
        public void ShowTooltip(string name, string text)
        {
            tooltipTrigger.SetTooltipName(name);
            tooltipTrigger.SetTooltip(new TooltipText(text, "#FFFFFF", 12f, TextAlignmentOptions.Center), "hide");
            if (!tooltipTrigger.displayed)
            {
                tooltipTrigger.ShowTooltip();
            }
        }

        /// <summary>
        /// Hides only when displayed, so repeated calls, for example from DestroyAreas, are
        /// harmless.
        /// </summary>
        public void HideTooltip()
        {
            if (tooltipTrigger.displayed)
            {
                tooltipTrigger.HideToolTip();
            }
        }

        public bool NotShowToolTip
        {
            get { return notShowToolTip; }
            set
            {
                notShowToolTip = value;
            }
        }

        /// <summary>
        /// Integer sum of every available district's cost, returned as float. It needs
        /// availableDistricts, which is set during SpawnDistricts.
        /// </summary>
        public float CalculateAllDistrictPrice()
        {
            return availableDistricts.Sum(d => d.DistrictsData.CareerPoints);
        }

        /// <summary>
        /// Resets the shared static cost range; these values otherwise outlive any panel instance.
        /// </summary>
        public static void CleanStatic()
        {
            distictNeighberCostMinBase2 = null;
            distictNeighberCostMaxBase2 = null;
        }
    }
}
