/*
 * Shows one scenario on the districts map: scenario text, three difficulty widgets, and a district
 * set the player cannot edit by hand. Activate stores the scenario, fills the labels, binds the
 * easy, medium and hard widgets back to this panel and clears any earlier difficulty before
 * passing the districts data to the base panel. ChooseDifficulty writes the chosen level into the
 * shared scenario data and calls SetDistricts. SetDistricts disables every district and then
 * selects the ones listed for that difficulty. The start button becomes usable only once a
 * difficulty is set.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.scenarios;
using Scenarios = com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.districtsView
{
    public class DistrictsViewScenarioPanel : DistrictsViewPanel
    {
        [Header("Scenario labels")]
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI region;
        [SerializeField] private TextMeshProUGUI date;
        [SerializeField] private TextMeshProUGUI desc;
        [SerializeField] private TextMeshProUGUI objectives;
        [SerializeField] private Scenarios.ScenarioDifficulty easy;
        [SerializeField] private Scenarios.ScenarioDifficulty medium;
        [SerializeField] private Scenarios.ScenarioDifficulty hard;
        [SerializeField] private TextMeshProUGUI objectivesTitle;
        
        /// <summary>
        /// Scenario given to Activate; ChooseDifficulty writes the chosen level into this same
        /// object, so the choice travels with it.
        /// </summary>
        private Scenarios.ScenarioData data;
        /// <summary>
        /// Currently selected widget; null means no difficulty is chosen, which keeps the start
        /// button non-interactable.
        /// </summary>
        private Scenarios.ScenarioDifficulty difficulty;

        public string Title => title.text;
        
        public void Activate(Scenarios.ScenarioData data)
        {
            this.data = data;
            FillLabels(data);
            easy.Init(this);
            medium.Init(this);
            hard.Init(this);
            // Cleared so a widget selected for an earlier scenario is not treated as selected for
            // this one.
            difficulty = null;

            Activate(true, data.districtsData, 0);
        }

        protected override void AfterSpawnDistrict()
        {
            base.AfterSpawnDistrict();
            
            // For duty-based scenarios the hard widget is switched only after the base spawn step
            // has run.
            if (data.isDutyBased)
            {
                hard.ChangeToDutyBased();
            }
        }

        public override DistrictTagState DistrictStartState(DistrictDataTag districtTag, bool isInCurrentDistricts = false)
        {
            // Every district starts Disabled whatever its arguments, so districts cannot be picked
            // on the map; they become chosen only through SetDistricts.
            return DistrictTagState.Disabled;
        }

        public override Vector2 GetCameraOffset()
        {
            return DistrictsViewSelectPanel.CAMERA_OFFSET;
        }
        
        public override void UnmarkDistrict(DistrictDataTag district)
        {
            district.SetState(DistrictTagState.Disabled);
            ChosenDistricts.Remove(district);
        }
        
        protected override void DistrictsStartingState()
        {
            // Drops all earlier choices, then puts each available district into the state from
            // DistrictStartState, which is always Disabled here.
            ChosenDistricts.Clear();
            foreach (var district in availableDistricts)
            {
                district.SetState(DistrictStartState(district));
            }
        }

        protected override void SetStartButton()
        {
            // Starting needs a difficulty; no district check applies, since districts follow from
            // the difficulty.
            startBtn.interactable = difficulty != null;
            startBtnTooltipTriger.enabled = false;
            SetStartInfo(string.Empty);
        }
        
        private void FillLabels(Scenarios.ScenarioData data)
        {
            title.text = LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.title");
            region.text = LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.region");
            date.text = $"{DutyDateUtil.FormatMonthLong(data.month)} {data.year}";
            desc.text = LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.desc");
            objectives.text = LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.objective");
            easy.SetText(LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.easy"), 
                data.isDutyBased, 
                LocalizationEditor.LEManager.Get("text.descriptions.Text (1)_Image_EasyLabel_Labels_LevelDificultyWindow_UIRoot (DistrictsView)_DistrictsViewPanel_Canvas"), 
                LocalizationEditor.LEManager.Get("text.descriptions.scenario_bronze"));
            medium.SetText(LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.medium"), 
                data.isDutyBased, 
                LocalizationEditor.LEManager.Get("text.descriptions.Text (1)_Image_NormalLabel (1)_Labels_LevelDificultyWindow_UIRoot (DistrictsView)_DistrictsViewPanel_Canvas"), 
                LocalizationEditor.LEManager.Get("text.descriptions.scenario_silver"));
            hard.SetText(LocalizationEditor.LEManager.Get($"text.descriptions.{data.id}.hard"), 
                data.isDutyBased, 
                LocalizationEditor.LEManager.Get(
                    "text.descriptions.Text (1)_Image_HardLabel (2)_Labels_LevelDificultyWindow_UIRoot (DistrictsView)_DistrictsViewPanel_Canvas"), 
                LocalizationEditor.LEManager.Get("text.descriptions.scenario_gold"));
            // Duty-based scenarios use a different heading above the difficulty widgets.
            objectivesTitle.text = data.isDutyBased
                ? LocalizationEditor.LEManager.Get("text.descriptions.scenarioDutyBasedDifficulty")
                : LocalizationEditor.LEManager.Get(
                "text.descriptions.Title_LevelDificultyWindow_UIRoot (DistrictsView)_DistrictsViewPanel_Canvas");
        }

        public void ChooseDifficulty(Scenarios.ScenarioDifficulty scenarioDifficulty)
        {
            // The old widget is unselected before the new one is stored, so at most one widget
            // shows as selected.
            if (difficulty != null)
            {
                difficulty.Unselect();
            }
            difficulty = scenarioDifficulty;
            if (difficulty != null)
            {
                difficulty.Select();
                data.Dificulty = difficulty.Difficulty;
            }
            else
            {
                // Passing null clears the level in the scenario data, and SetDistricts then leaves
                // every district unmarked.
                data.Dificulty = null;
            }
            SetDistricts();
        }
        
        public void SetDistricts()
        {
            // Starts from an empty selection so districts from the previous difficulty do not stay
            // chosen.
            availableDistricts.ForEach(d => UnmarkDistrict(d));

            if (difficulty != null)
            {
                // The difficulty value indexes the stage list, e.g. a difficulty whose value is 2
                // reads stagesDistricts[2].
                var dif = (int)difficulty.Difficulty;
                var dataIds = data.districtsData.stagesDistricts[dif];
                for (int i = 0; i < dataIds.Length; i++)
                {
                    long campaignDistrictId = dataIds[i];
                    // Ids with no matching tag in availableDistricts are skipped.
                    var tag = availableDistricts.Where(t => t.DistrictsData.id == campaignDistrictId).FirstOrDefault();

                    if (tag != null)
                    {
                        // A tag already in Chosen state, for example from a repeated id, is not
                        // chosen again, but its animation still plays.
                        if (tag.TagState != DistrictTagState.Chosen)
                        {
                            // Every tag is Disabled after the unmark pass, so it is enabled before
                            // ChooseDistrict is called on it.
                            tag.SetState(DistrictTagState.Enabled);
                            ChooseDistrict(tag);
                        }
                        tag.ShowAddedAnimation();    
                    }
                }
            }
        }
    }
}
