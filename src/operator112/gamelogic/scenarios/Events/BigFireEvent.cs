using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using UnityEngine;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.storyModules;
using System;
using com.drarezo.operator112.debugging;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.scenarios.Events {
    public class BigFireEvent : ScenarioEvent {
        private int CELL_OFFSET = Config.instance.devConfig.eventConfig.bigFireConfig.CELL_OFFSET;
        private int baseBigFireSize = Config.instance.devConfig.eventConfig.bigFireConfig.baseBigFireSize;

        private BigFireGrid fireGrid;
        private int weatherTime;
        private NiceDictionary<string, int> fire_range;
        private IEnumerable<Vector2Int> cells;
        private KeyValuePair<string, int> randomFireRange;
        private string callId = Config.instance.devConfig.eventConfig.bigFireConfig.callId;
        private bool failed;
        private bool fireSpawned;

        public BigFireEvent(string eventId, string callId, EventParam[] answers) : base(eventId, callId) {
            this.answers = answers;
            fire_range = new NiceDictionary<string, int>()
            {
                {"size_small",  baseBigFireSize},
                {"size_medium", baseBigFireSize * 2},
                {"size_large",  baseBigFireSize * 3},
            };
            if(!answers.IsNullOrEmpty() && answers.ContainsBy(a => a.name == "size")){
                var paramForScenario = answers.First(a => a.name == "size");
                randomFireRange = new KeyValuePair<string, int>(paramForScenario.value, fire_range[paramForScenario.value]);
            }else{
                randomFireRange = fire_range.RandomElement();    
            }
            planedAnswered = new NiceDictionary<string, string>()
            {
                { "size",   randomFireRange.Key },
                { "spread", SpreadSpeedBaseOnWeather() }
            };

            fireGrid = GameManager.instance.GridsParent.FireGrid;
            FindPositions();
        }

        static private event Action SpawnFire;

        public override void FindPositions(){
            SpawnFire = null;

            SpawnFire += EnqueueSpawnFire;

            var position = BigParksFinder.GetPositionForBigFire(GameManager.instance.CityArea.GetPoisOfType(PoiType.PARK), fireGrid);
            if(position == Vector2Int.zero){
                failed = true;
                return;
            }
            cells = fireGrid.FireGridCellsInRange(position, randomFireRange.Value);


            SetConversationLocationCluster();
        }

        public override void StartEvent() {
            LevelDataHelper.WeatherTimeChanged += UpdateWeatherTime;
            if (answerCalls && !string.IsNullOrEmpty(callId)){
                CallWindow.CallEnded += EnqueueSpawnFire;
                EnqueueEvent(
                    new StartCallEventAction(callId, planedAnswered, "1", Config.instance.devConfig.eventConfig.bigFireConfig.delayBeforeCallStarts, false, Config.instance.devConfig.eventConfig.bigFireConfig.useCallScheduling)
                );

                if (GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat == null) GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat = new com.drarezo.utilities.templates.CoroutineResponse<com.drarezo.operator112.gamelogic.incidents.Incident>();

                EnqueueEvent(
                    new WaitUntilEventAction(
                        () => GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat != null 
                        && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject != null 
                        && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes != null
                        && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes.Count > 0,
                        () => {
                            var temp = GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat;
                            if(temp.responseObject.scenes != null && temp.responseObject.scenes.Count > 0)
                            {
                                GameManager.instance.incidentInfo.CallWindow.SpecialCaseSetCallLocationPanel(temp.responseObject.scenes[0]);
                            }
                            else
                            {
                                Debug.LogError("113 StartEvent");
                            }
                        }
                        , true
                    )
                );
            }
            else{
                fireSpawned = true;
                EnqueueEvent(new SpawnAreaFireEventAction(cells));
            }
        }

        void EnqueueSpawnFire(){
            CallWindow.CallEnded -= EnqueueSpawnFire;

            if(fireSpawned)
                return;
            fireSpawned = true;
            EnqueueEvent(new SpawnAreaFireEventAction(cells));
            StartScenarioEventCoroutine();
        }

        private IEnumerable<Vector2Int> RandomizeCellsPosition() {
            var cellsList = new List<Vector2Int>();
            foreach (var cell in cells) {
                cellsList.Add(new Vector2Int(UnityEngine.Random.Range(cell.x - CELL_OFFSET, cell.x + CELL_OFFSET), UnityEngine.Random.Range(cell.y - CELL_OFFSET, cell.y + CELL_OFFSET)));
            }

            return cellsList;
        }

        public override ScenarioEvent InitParams(EventParam[] customParams) {
            IEnumerable<EventParam> parameters = customParams.Where(e => e.name == "cell");
            if(parameters != null && parameters.Count() > 0){
                var cells = parameters.Select(c => new Vector2Int((int)c.x, (int)c.y));
                this.cells = GridLocationProvider.FireCellsInMapRange(cells).ToList();

                SetConversationLocationCluster();
            }

            StartEvent();
            return base.InitParams(customParams);
        }

        private void SetConversationLocationCluster() {
            var randomCell = RandomizeCellsPosition();
            var clusterPos = GridFunctions.GetCellCenter(randomCell.First().x, randomCell.First().y, GameManager.instance.GridsParent.FireGrid.CellSize);
            var district = GameManager.instance.CityArea.GetDistrictForPoint(clusterPos.ToVector2WithoutY()) ?? GameManager.instance.CityArea.Districts[0];

            AddPlanedAnsweredWhere(clusterPos);
  
            var location = new Location(district, clusterPos);
            if (callId != null) GameManager.instance.IncidentSpawner.locationCluster[callId] = location;
        }

        public override bool CheckPrerequisites() {
            if(failed 
                || (!(String.IsNullOrEmpty(callId)) && !GameManager.instance.ScenarioConversations.CanSpawnCall(callId))
            ) return false;

            return base.CheckPrerequisites();
        }

        void UpdateWeatherTime(int time) {
            weatherTime = time;
            planedAnswered["spread"] = SpreadSpeedBaseOnWeather();
        }

        string SpreadSpeedBaseOnWeather() {
            if(GameManager.instance.Weather.precipitation[weatherTime] > 5f || GameManager.instance.Weather.windSpeed[weatherTime] < 5f) return "spread_none";
            if(GameManager.instance.Weather.windSpeed[weatherTime] > 0f && GameManager.instance.Weather.precipitation[weatherTime] == 0f) return "spread_quick";
            return "spread_slow";
        }

        private void AddPlanedAnsweredWhere(Vector3 position) {
            if(planedAnswered.ContainsKey("where")) planedAnswered.Remove("where");
            planedAnswered.Add("where", GetPlanedAnsweredWhereBaseOnPosition(position));
        }

        private string GetPlanedAnsweredWhereBaseOnPosition(Vector3 position) {
            return "w_" + GameManager.instance.CityArea.GetDirectionBaseOnPosition(position, false);
        }

        protected override void OnStopScenario() {
            CallWindow.CallEnded -= EnqueueSpawnFire;
            LevelDataHelper.WeatherTimeChanged -= UpdateWeatherTime;

            SpawnFire = null;
        }

        public override void UnhookFromStaticEvents(){
            CallWindow.CallEnded -= EnqueueSpawnFire;
            LevelDataHelper.WeatherTimeChanged -= UpdateWeatherTime;

            SpawnFire = null;

            base.UnhookFromStaticEvents();
        }

        public static void InvokeSpawnFire(){
            SpawnFire?.Invoke();
        }
        #if UNITY_EDITOR
        [UnityEditor.MenuItem("Tools/BigFireEvent/VerifyUnhooked")]
        #endif
        public static void VerifyUnhooked(){
            VerifyEventHandlers.VerifyUnhooked(SpawnFire, nameof(SpawnFire));
        }
        public override int GetCallCount(){
            return 1;
        }
    }
}
