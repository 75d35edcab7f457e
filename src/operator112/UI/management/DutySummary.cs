/*
 * Runs the end-of-duty summary screen. When GameManager raises DutyEnded, GetStatistics builds two
 * parallel text columns, labels and values, for the last duty and for the whole game. It caches
 * both, and the two statistics buttons swap them into the same pair of text fields. Show then
 * picks which buttons, medals and animator state match the outcome. Closing the summary either
 * opens the district panel, when a campaign promotion is pending, or returns to management
 * deployment. Confirming districts rewrites the level's areas, round-trips the level data through
 * the serializer and restarts the management state with the copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LocalizationEditor;
using com.drarezo.operator112.credits;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios;
using Scenarios = com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.drarezo.worldmaker.data;
using UnityEngine.Events;
using System.Drawing.Text;
using com.drarezo.operator112.UI.management;

namespace com.drarezo.operator112.UI.management {
public class DutySummary : MonoBehaviourSingleton<DutySummary> {
    public Canvas dutySummaryCanvas;
    public Animator animator;
    public GameObject overlay;
    public IncidentLabelList incidentList;

    public Button nextDutyButton;
    public Button generalStatisticsButton;
    public Button lastDutyStatisticsButton;
    public Button exitButton;
    /// <summary>
    /// Every button in this array is wired to SeeSummary in Start.
    /// </summary>
    public Button[] seeSummaryButton;
    /// <summary>
    /// Every button in this array is wired to RedoLastDuty, and Show makes them visible only on
    /// game over when an autosave file exists.
    /// </summary>
    public Button[] redoButton;
    public TextMeshProUGUI detailsText;
    public TextMeshProUGUI statisticsText;

    private DistrictsViewAddPanel addDistrictsPanel;

    /// <summary>
    /// The four strings are cached by GetStatistics as label and value columns, one pair per view,
    /// so the view buttons only reassign text and never rebuild it.
    /// </summary>
    private string lastDutyDetails;
    private string lastDutyStatistics;
    private string generalDetails;
    private string generalStatistics;
    /// <summary>
    /// Set up in Awake from en-US with zero decimals and a space as the group separator.
    /// </summary>
    private NumberFormatInfo numberFormatInfo;

    public GameObject bronze;
    public GameObject silver;
    public GameObject gold;
    public GameObject lostBronze;
    public GameObject lostSilver;
    public GameObject lostGold;

    private DutySummaryState summaryState;

    [SerializeField]
    private RectTransform incidentsLayoutRectTransform;
    /// <summary>
    /// Static copy of the serialized field above, assigned in Awake, so code can reach the layout
    /// transform through the type instead of an instance.
    /// </summary>
    public static RectTransform IncidentsLayoutRectTransform;

    public MemberEventsList memberEventsList;

    public TextMeshProUGUI gameOverExplanationText;
    public TextMeshProUGUI congratulationsText;

    /// <summary>
    /// Statistics of the last single duty, kept by GetStatistics so CloseSummary can turn its
    /// efficiency into career points; it stays null until the first DutyEnded, and then
    /// CloseSummary skips the points.
    /// </summary>
    private Statistics getStatsFromLastDuties;

    public Action DutySummaryShown;
    public Action AddDistrictPanelShown;

    /// <summary>
    /// With these settings the standard "N" format renders 1234567.8 as "1 234 568": no decimals
    /// and a space between groups.
    /// </summary>
    void Awake() {
        base.Awake();
        IncidentsLayoutRectTransform = this.incidentsLayoutRectTransform;

        numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;
        numberFormatInfo.NumberDecimalDigits = 0;
        numberFormatInfo.NumberGroupSeparator = " ";
    }

    void Start() {
        ButtonAssignment.Assign(nextDutyButton, CloseSummary);
        foreach (var button in seeSummaryButton) {
            ButtonAssignment.Assign(button, SeeSummary);
        }
        ButtonAssignment.Assign(exitButton, Exit);
        foreach (var button in redoButton) {
            ButtonAssignment.Assign(button, RedoLastDuty);
        }
        // Takes the first DistrictsViewAddPanel found under this object's parent. Confirming in
        // the panel calls AddDistricts, and cancelling calls CancelPromotion.
        addDistrictsPanel = transform.parent.GetComponentInChildren<DistrictsViewAddPanel>();
        addDistrictsPanel.Init(AddDistricts);
        addDistrictsPanel.AssignCancelBtn(CancelPromotion);

        // Subscribes to DutyEnded so the summary text is rebuilt at the end of each duty.
        GameManager.instance.DutyEnded += GetStatistics;
        ButtonAssignment.Assign(lastDutyStatisticsButton, LastDutyBtn);
        ButtonAssignment.Assign(generalStatisticsButton, GeneralStatsBtn);
    }

    /// <summary>
    /// Both fields are swapped together, because each label line in detailsText lines up with the
    /// value line at the same position in statisticsText.
    /// </summary>
    private void LastDutyBtn() {
        detailsText.text = lastDutyDetails;
        statisticsText.text = lastDutyStatistics;
    }

    private void GeneralStatsBtn() {
        detailsText.text = generalDetails;
        statisticsText.text = generalStatistics;
    }

    /// <summary>
    /// Reloads the autosave that belongs to the current level data and restarts the management
    /// state from it, discarding the duty that just ended.
    /// </summary>
    private void RedoLastDuty() {
        LevelData oldLevelData = GameManager.instance.levelData;
        LevelData levelData = Serializer.LoadObjectGraph<LevelData>(GameSaves.GetAutosavePath(oldLevelData));
        GameStateManager.instance.SetState(new ManagementState(new StartWithSavedGame(levelData), true, "GameplayTest"));
    }

    /// <summary>
    /// Drives the same integer animator parameter that Show sets from the summary state, here to 1,
    /// and then notifies listeners.
    /// </summary>
    private void SeeSummary() {
        animator.SetInteger("state", 1);
        if (DutySummaryShown != null) {
            DutySummaryShown();
        }
    }

    /// <summary>
    /// GAMEOVER and CONGRATS end the run, so Show offers Exit instead of the next-duty button for
    /// them.
    /// </summary>
    bool TerminalState(DutySummaryState state) {
        return (state == DutySummaryState.GAMEOVER || state == DutySummaryState.CONGRATS);
    }

    private void Exit() {
        // On a campaign CONGRATS exit, the credits handler is hooked to sceneLoaded before
        // ExitToMainMenu, so it is already registered when the menu scene finishes loading.
        if (summaryState == DutySummaryState.CONGRATS && GameManager.instance != null && GameManager.instance.levelData != null && GameManager.instance.levelData.campaignData != null && GameManager.instance.levelData.campaignData.isCampaignPlay && CreditsManager.instance != null)
        {
            SceneManager.sceneLoaded += CreditsManager.instance.ShowCreditsOnSceneLoaded;
        }
        GameManager.instance.ExitToMainMenu();
    }

    /// <summary>
    /// The state is stored before the NONE check, so Exit sees the new value even when nothing is
    /// shown.
    /// </summary>
    public void Show(DutySummaryState summaryState, string explanation) {
        this.summaryState = summaryState;

        if (summaryState == DutySummaryState.NONE) {
            Debug.LogErrorFormat("Unexpected summary state - {0}", summaryState);
            return;
        }

        nextDutyButton.gameObject.SetActive(!TerminalState(summaryState));
        exitButton.gameObject.SetActive(this.TerminalState(summaryState));

        SetMedals(summaryState);

        LevelData levelData = GameManager.instance.levelData;
        // Redo is offered only when both hold: the outcome is GAMEOVER and the autosave file for
        // this level is on disk, since RedoLastDuty loads that file.
        bool autoSaveExists = File.Exists(GameSaves.GetAutosavePath(levelData));
        bool gameOver = (summaryState == DutySummaryState.GAMEOVER);
        foreach (var button in redoButton) {
            button.gameObject.SetActive(autoSaveExists && gameOver);
        }

        // The enum's numeric value is passed to the animator directly, so the DutySummaryState
        // values must match the animator's transitions.
        animator.SetInteger("state", (int)summaryState);

        // Both explanation texts get the same string whatever the state.
        congratulationsText.text = explanation;
        gameOverExplanationText.text = explanation;
        // Only REGULAR raises DutySummaryShown here; the other states raise it through SeeSummary.
        if (summaryState == DutySummaryState.REGULAR && DutySummaryShown != null) {
            DutySummaryShown();
        }
    }
   

    /// <summary>
    /// Has an effect only for scenario levels: it hides all six medal objects first. On CONGRATS
    /// the medal for the scenario difficulty is shown and saved. Otherwise, only on EXPERT,
    /// awardedMedal values 1, 2 and 3 map to EASY, NORMAL and HARD in the "lost" slots. For
    /// example, awardedMedal 2 on game over shows lostSilver and saves NORMAL. On REGULAR it saves
    /// NORMAL but shows nothing, because activate is false.
    /// </summary>
    public void SetMedals(DutySummaryState state) {
        if (GameManager.instance != null && GameManager.instance.levelData != null && GameManager.instance.levelData.isScenario) {
            this.bronze.SetActive(false);
            this.silver.SetActive(false);
            this.gold.SetActive(false);
            this.lostBronze.SetActive(false);
            this.lostSilver.SetActive(false);
            this.lostGold.SetActive(false);
            if (state == DutySummaryState.CONGRATS) {
                this.SetMedal(GameManager.instance.levelData.scenarioDifficulty, this.bronze, this.silver, this.gold, true);
            }
            else if (GameManager.instance.levelData.scenarioDifficulty == LevelData.Dificulty.EXPERT) {
                switch (GameManager.instance.levelData.awardedMedal) {
                    case 1:
                        this.SetMedal(LevelData.Dificulty.EASY, this.lostBronze, this.lostSilver, this.lostGold, state == DutySummaryState.GAMEOVER);
                        return;
                    case 2:
                        this.SetMedal(LevelData.Dificulty.NORMAL, this.lostBronze, this.lostSilver, this.lostGold, state == DutySummaryState.GAMEOVER);
                        return;
                    case 3:
                        this.SetMedal(LevelData.Dificulty.HARD, this.lostBronze, this.lostSilver, this.lostGold, state == DutySummaryState.GAMEOVER);
                        return;
                    default:
                        return;
                }
            }
        }
    }

    /// <summary>
    /// SaveMedal runs before the activate check, so the medal is recorded even when nothing is
    /// shown. HARD, EXPERT and any other value fall through to the gold slot and also call the
    /// scenario achievement grant.
    /// </summary>
    public void SetMedal(LevelData.Dificulty diff, GameObject bronzeMedal, GameObject silverMedal, GameObject goldMedal, bool activate) {
        this.SaveMedal(diff);
        if (activate) {
            switch (diff) {
                case LevelData.Dificulty.EASY:
                    bronzeMedal.SetActive(true);
                    return;
                case LevelData.Dificulty.NORMAL:
                    silverMedal.SetActive(true);
                    return;
                case LevelData.Dificulty.HARD:
                case LevelData.Dificulty.EXPERT:
                default:
                    goldMedal.SetActive(true);
                    AchievementsGranter.GrantScenarioAchievement(GameManager.instance.levelData.scenarioId);
                    return;
            }
        }
    }

    /// <summary>
    /// Does nothing when the scenario id is null or empty. An existing entry for the id is raised
    /// only when its stored difficulty compares lower than the new one, so a medal never drops to a
    /// lesser difficulty. The loop updates every entry with that id; a new id gets one appended
    /// entry. The whole progress object is then saved back.
    /// </summary>
    public void SaveMedal(LevelData.Dificulty diff) {
        string scenarioId = GameManager.instance.levelData.scenarioId;
        if (string.IsNullOrEmpty(scenarioId)) {
            return;
        }
        Scenarios.ScenariosProgress scenariosProgress = GameSaves.LoadScenarioProgress();
        if (scenariosProgress.medals.ContainsBy((Scenarios.ScenarioMedal p) => p.id == scenarioId)) {
            foreach (Scenarios.ScenarioMedal previousMedal in scenariosProgress.medals) {
                if (previousMedal.id == scenarioId && previousMedal.difficulty < diff) {
                    previousMedal.difficulty = diff;
                }
            }
        }
        else {
            scenariosProgress.medals.Add(new Scenarios.ScenarioMedal {
                id = scenarioId,
                difficulty = diff
            });
        }
        GameSaves.SaveScenarioProgress(scenariosProgress);
    }

    /// <summary>
    /// Re-enables the animator's object, which may have been disabled by DisplayMailbox,
    /// CloseSummary or CancelPromotion, and drives the separate overlayState parameter from the
    /// same enum.
    /// </summary>
    public void ActivateOverlay(DutySummaryState summaryState) {
        animator.gameObject.SetActive(true);
        animator.SetInteger("overlayState", (int)summaryState);
    }

    /// <summary>
    /// A non-null camera switches the canvas to camera space rendered through it. Null switches it
    /// to overlay mode and leaves worldCamera as it was.
    /// </summary>
    public void SetCamera(Camera cam) {
        var canvas = this.dutySummaryCanvas;
        if (cam != null) {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = cam;
        }
        else {
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }
    }

    public void DisplayMailbox() {
        animator.gameObject.SetActive(false);
    }

    public void FillIncidentList() {
        Debug.Log("INCIDENTS REMOVED FROM MAP " + GameManager.instance.levelData.activeStatistics.incidentsRemovedFromMap.Count.ToString());
        // Drops incidents whose first scene was solved as MERGED and keeps incidents with no
        // scenes. Recalculate runs after UpdateList so the layout reflects the new rows.
        incidentList.UpdateList(GameManager.instance.levelData.activeStatistics.incidentsRemovedFromMap.Where(i => i.Scenes.Count == 0 || (i.Scenes.Count > 0 && !(i.Scenes[0].solveType==IncidentScene.SolveType.MERGED))) );
        incidentList.Recalculate();
    }

    public void DisplayIncidentDetails(IncidentInstance incident) {
    }

    public void CloseSummary() {
        Debug.Log("CloseSumary");
        if (this.getStatsFromLastDuties != null) {
            // Efficiency is a fraction, scaled and truncated to a whole percent, so 0.876 gives
            // 87. The value is not clamped here, unlike the displayed figure.
            int careerPointsFromLastDuty = LevelDataHelper.GetCareerPointsFromEfficincy((int)(this.getStatsFromLastDuties.OverallEfficiency() * 100f));
            if (!GameManager.instance.stopAddingCarrerPointsOnSumary) {
                LevelDataHelper.AddCareerPoints(careerPointsFromLastDuty);
            }
        }
        LevelData levelData = GameManager.instance.levelData;

        // A pending promotion in campaign play opens the district panel instead of returning to
        // deployment; AddDistricts or CancelPromotion then finishes the flow.
        if (levelData.readyToPromotion && levelData.campaignData.isCampaignPlay)
        {
            Debug.Log("CloseSumary215");
            // Set here and again in AddDistricts just before the management state is restarted.
            DataLoaderAsync.IsReloading = true;


            // Passes the ids of the districts the level currently holds, together with neighbours
            // and stage, to the panel.
            long[] areaIds = levelData.districtsData.areas.Select(a => a.id).ToArray();
            addDistrictsPanel.Activate(levelData.campaignData.isCampaignPlay, levelData.neighboursData, levelData.stage, areaIds);

            if (AddDistrictPanelShown != null) {
                AddDistrictPanelShown();
            }
        }
        else
        {
            Debug.Log("CloseSumary226");
            // Hides the summary visuals, shows the management UI and starts the next deployment
            // phase.
            animator.gameObject.SetActive(false);
            ManagementController.instance.ShowManagementUI();
            GameManager.instance.StartInManagementDeployment();
        }

        // Both branches end by emptying the incident list with a fresh empty list.
        List<IncidentInstance> incidents = new List<IncidentInstance>();
        this.incidentList.UpdateList(incidents);
    }

    /// <summary>
    /// Opens the district panel the same way as the promotion branch of CloseSummary, but without
    /// checking readiness or setting the reloading flag.
    /// </summary>
    public void ShowAddDistrictPanel() {
        LevelData levelData = GameManager.instance.levelData;
        long[] areaIds = levelData.districtsData.areas.Select(a => a.id).ToArray();
        addDistrictsPanel.Activate(levelData.campaignData.isCampaignPlay, levelData.neighboursData, levelData.stage, areaIds);
        if (AddDistrictPanelShown != null) {
            AddDistrictPanelShown();
        }
    }

    public void AddDistricts()
    {
        LevelData levelData = GameManager.instance.levelData;
        // Outside campaign play, choosing as many districts as the panel started with counts as no
        // change and goes through CancelPromotion. The check compares counts only.
        if (!levelData.campaignData.isCampaignPlay && this.addDistrictsPanel.ChosenDistricts.Count == this.addDistrictsPanel.InitialDistrictsCount) {
            CancelPromotion();
            return;
        }
        this.addDistrictsPanel.DestroyAreas();
        levelData.readyToPromotion = false;

        // Campaign play checks for new mails and logs any exception, so a failure there does not
        // stop the promotion. Other play pays the panel's career-point cost instead.
        if (levelData.campaignData.isCampaignPlay) {
            levelData.spawnNewSquads = true;
            try {
                LevelDataHelper.CheckNewMails();
            }
            catch (Exception ex) {
                Debug.LogError("error in CheckNewMails");
                Debug.LogException(ex);
            }
        }
        else {
            levelData.spawnNewSquads = true;
            LevelDataHelper.RemoveCareerPoints(this.addDistrictsPanel.CostInCareerPoints);
        }

        // The chosen districts replace the level's area list. If any entry is null, the method
        // logs and returns before the reload, after the panel's areas are destroyed and
        // readyToPromotion is cleared.
        levelData.districtsData.areas = (from a in this.addDistrictsPanel.ChosenDistricts select a.DistrictsData).ToArray();
        if (levelData.districtsData.areas != null) {
            bool DevErrorDistrictTag = false;
            foreach (var area in levelData.districtsData.areas)
            {
                if (area == null)
                {
                    DevErrorDistrictTag = true;
                    break;
                }
            }
           
            if (DevErrorDistrictTag)
            {
                Debug.LogError("this is error why DistrictBounds is null DutySumary !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                return;
            }
           
        }

        DataLoaderAsync.IsReloading = true;

        // Serializing to a string and parsing it back yields a separate LevelData object, which
        // becomes the starting data of the new management state.
        string gameData = Serializer.SaveObjectGraphToString(levelData);
        LevelData convertedData = Serializer.ParseObjectGraph<LevelData>(gameData);

        GameStateManager.instance.SetState(new ManagementState(new StartWithSavedGame(convertedData), true, "GameplayTest"));
    }

    /// <summary>
    /// Hides the summary and the panel and shows the management UI. Unlike CloseSummary it does not
    /// start deployment, and it leaves readyToPromotion as it is.
    /// </summary>
    public void CancelPromotion() {
        animator.gameObject.SetActive(false);
        addDistrictsPanel.Deactivate();
        ManagementController.instance.ShowManagementUI();
    }
    

    private void GetStatistics() {
        // Pays the emergency award once per level, when the stored profit is below minus the
        // threshold's absolute value. With a threshold of 500 or -500, a profit of -600 pays and
        // -400 does not. prevDutyProfit is read before CreateStatisticsSummary overwrites it, so
        // it still holds the figure stored at the previous duty end.
        if (LevelDataHelper.GetLevelData().prevDutyProfit < -Mathf.Abs(Config.instance.devConfig.game.economy.emergencyAwardThreshold) && !LevelDataHelper.GetLevelData().emergencyAward) {
            LevelDataHelper.AddMoneyReward(Config.instance.devConfig.game.economy.emergencyAwardValue);
            LevelDataHelper.GetLevelData().emergencyAward = true;
        }

        // The last-duty summary is built first and shown by default. Its non-general pass also
        // calculates financial awards and stores the new total profit.
        getStatsFromLastDuties = LevelDataHelper.GetStatsFromLastDuties(1, false);
        var lastDutyData = CreateStatisticsSummary(getStatsFromLastDuties, false);
        lastDutyDetails = lastDutyData[0];
        lastDutyStatistics = lastDutyData[1];

        var generalData = CreateStatisticsSummary(LevelDataHelper.GetGlobalStats(), true);
        generalDetails = generalData[0];
        generalStatistics = generalData[1];

        detailsText.text = lastDutyDetails;
        statisticsText.text = lastDutyStatistics;
    }

    /// <summary>
    /// Returns two strings, labels and values, built line for line, so every append to details must
    /// be matched by one to statisticsSB or the columns drift apart. Rows marked general appear
    /// only in the whole-game view, and the finance rows marked not general appear only in the
    /// last-duty view.
    /// </summary>
    private string[] CreateStatisticsSummary(Statistics statistics, bool general) {
        StringBuilder details = new StringBuilder();
        StringBuilder statisticsSB = new StringBuilder();

        string headerTitle = string.Empty;
        try {
            // If the lookup or format throws, the header becomes empty, but the paired value line
            // is still appended below it.
            headerTitle = string.Format("{0}{1}", LEManager.Get("text.descriptions.Total incidents"), "\n");
        } catch {
            Debug.LogError("LEManager.Get string.Format");
        }
        details.Append(headerTitle);
        statisticsSB.Append(FormatStatsLine(statistics.NumberOfIncidentsResolved()));

        if (general) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Unresolved incidents")));
            statisticsSB.Append(FormatStatsLine(statistics.NumberOfIncidentsUnresolved()));

            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Duties")));
            statisticsSB.Append(FormatStatsLine(LevelDataHelper.DutyNumber));
        }

        StatisticInfo statisticInfo = statistics.GetStatisticInfo();

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.In jail")));
        statisticsSB.Append(FormatStatsLine(statisticInfo.imprisoned.Value));

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Billed")));
        statisticsSB.Append(FormatStatsLine(statisticInfo.billed.Value));

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Hospitalized")));
        statisticsSB.Append(FormatStatsLine(statisticInfo.hospitalized.Value));

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Preventable deaths")));
        statisticsSB.Append(FormatStatsLine(statisticInfo.dead.Value));

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Healed / Assisted")));
        statisticsSB.Append(FormatStatsLine(statisticInfo.healed.Value));

        // Only the label changes with publicOrder; the value row is the same opinion figure either
        // way.
        if (LevelDataHelper.GetLevelData().publicOrder) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.PublicOrder")));
        } else {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Reputation")));
        }
        statisticsSB.Append(FormatStatsLine(statistics.GetOpinion));

        // In the general view this adds a second unresolved-incidents row after the one added
        // above.
        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Unresolved incidents"), true));
        statisticsSB.Append(FormatStatsLine(statistics.NumberOfIncidentsUnresolved()));

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Efficiency"), true));

        LogErrorIfEfficiencyOver9000(statistics);
        // The displayed figure is clamped to 0–100. A raw 1.05 becomes 105, which logs an error
        // and shows "100.00%".
        var efficiency = Mathf.Clamp(statistics.OverallEfficiency() * 100, 0, 100);

        statisticsSB.Append(FormatStatsLine(string.Format("{0:0.00}%", efficiency)));

        // Uses the clamped value truncated to an int, so 87.6 gives 87.
        int careerPointsFromLastDuty = LevelDataHelper.GetCareerPointsFromEfficincy((int)efficiency);
        LevelData levelData = LevelDataHelper.GetLevelData();
        
        // The career-points row, with a "+" and an accent colour, appears only outside campaign
        // play.
        if (levelData != null && !levelData.campaignData.isCampaignPlay) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.DutySummaryCareerPoints"), true));
            statisticsSB.Append(FormatStatsLine(careerPointsFromLastDuty,"#0feabb","+"));
        }

        if (general) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Expected efficiency")));
            statisticsSB.Append(FormatStatsLine("0"));
        }

        // The label side adds a blank line and a bold header line, so the value side adds two
        // newlines to stay aligned.
        details.Append("\n<b>" + LEManager.Get("text.descriptions.Finances") + "</b>\n");
        statisticsSB.Append("\n\n");

        if (!general) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Base income")));
            // Must run before GetFinancialAwards is read on the next line, which adds those awards
            // into the base income figure.
            statistics.CalculateFinancialAwards();
            statisticsSB.Append(FormatStatsLine(LevelDataHelper.GetLevelData().baseIncome + statistics.GetFinancialAwards, "#FFFFFF", string.Empty, true));

            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Rewards")));
            statisticsSB.Append(FormatStatsLine(statistics.GetMissionRewards, "#FFFFFF", string.Empty, true));
        }

        details.Append(FormatTextLine(LEManager.Get("text.descriptions.Fines")));
        statisticsSB.Append(FormatStatsLine(statistics.GetTicketsGivenValue, "#FFFFFF", string.Empty, true));

        if (!general) {
            details.Append(FormatTextLine(LEManager.Get("text.descriptions.DutySummaryUpkeep")));
            // The cost rows pass positive amounts with a "-" prefix added as text.
            statisticsSB.Append(FormatStatsLine(LevelDataHelper.GetMembersSalaries(false), "#FFFFFF", "-", true));

            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Vehicle maintenance")));
            statisticsSB.Append(FormatStatsLine(LevelDataHelper.GetVehiclesMaintenance(false), "#FFFFFF", "-", true));

            if (levelData != null) {
                // The overtime penalty row exists only on HARD and EXPERT difficulty.
                if (levelData.dificulty == LevelData.Dificulty.HARD || levelData.dificulty == LevelData.Dificulty.EXPERT) {
                    details.Append(FormatTextLine(LEManager.Get("text.descriptions.OvertimePenalty")));
                    statisticsSB.Append(FormatStatsLine(statistics.OvertimePenalty, "#FFFFFF", "-", true));
                }
            }

            details.Append(FormatTextLine(LEManager.Get("text.descriptions.Total profit")));
            int totalProfit = LevelDataHelper.GetTotalProfit();
            // Stored for GetStatistics, which reads it at the next duty end to decide on the
            // emergency award.
            levelData.prevDutyProfit = totalProfit;
            // A "+" is added only for positive profit; zero and negative values get no added sign.
            statisticsSB.Append(FormatStatsLine(totalProfit, "#0feabb", totalProfit <= 0 ? string.Empty : "+", true));
        }
        return new string[] { details.ToString(), statisticsSB.ToString() };
    }

    private void LogErrorIfEfficiencyOver9000(Statistics statistics) {
        // Logs when raw efficiency exceeds 100%, with the duty number, or -1 when there is no
        // level data.
        if (statistics.OverallEfficiency() * 100f > 100) {
            Debug.LogErrorFormat("Efficiency was over 100, DutyNumber {0}", (LevelDataHelper.GetLevelData() != null) ? LevelDataHelper.GetLevelData().dutyNumber : -1);
        }
    }

    /// <summary>
    /// Indents by ten spaces unless withoutPadLeft is set, so "Billed" becomes "
    /// Billed\n". If formatting throws, it returns an empty string.
    /// </summary>
    private string FormatTextLine(string text, bool withoutPadLeft = false) {
        try {
            return string.Format("{0}{1}\n", (!withoutPadLeft ? string.Empty.PadLeft(10) : string.Empty), text);
        }
        catch {
            Debug.LogError("LEManager.Get string.Format");
        }
        return string.Empty;
    }

    /// <summary>
    /// Wraps the value in a TextMeshPro colour tag with the sign in front. With number formatting,
    /// only a boxed int is formatted as its amount, and any other value is formatted as 0. For
    /// example, (250, "#FFFFFF", "-", true) yields "&lt;color=#FFFFFF&gt;-" plus the formatted 250
    /// plus "&lt;/color&gt;\n".
    /// </summary>
    private string FormatStatsLine(object value, string customColor = "#FFFFFF", string sign = "", bool useNumberFormatting = false) {
        int? amount = value as int?;
        object formattedValue = !useNumberFormatting ? value : CurrencyCharacters.GetFormattedAmount(amount.HasValue ? amount.Value : 0);
        return string.Format("<color={1}>{2}{0}</color>\n", formattedValue, customColor, sign);
    }

    internal void FillMemberEvents() {
        // Shows the team member events recorded for the last duty in the member events list.
        List<TeamMemberEvent> events = GameManager.instance.levelData.activeStatistics.lastDutyMemberEvents;
        memberEventsList.UpdateList(events);
    }
}
}
