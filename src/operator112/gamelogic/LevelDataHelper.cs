/*
 * Acts as a static facade over the current LevelData and turns game actions into state changes
 * plus UI events. The LevelData is fetched again on every access through a replaceable provider.
 * Setup runs through one of the Init overloads (new game, loaded save, default file) or
 * ScenarioLevelData, then FinishLoadingCityData installs the city and Load broadcasts the whole
 * state to listeners. Shop and squad-editing methods share static selection state (SelectedSquad,
 * SelectedMember, EmptySquad, memberToReplace), which the select and create methods must set
 * before the Assign overloads run. Money, career points, reputation and per-duty statistics change
 * through helpers that also raise the matching events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using LocalizationEditor;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using Debug = UnityEngine.Debug;
using com.drarezo.operator112.UI.menu.playMenu;

namespace com.drarezo.operator112.gamelogic
{
    /// <summary>
    /// Keeps no per-instance data; its members read and write the shared level data and the static
    /// selection state below.
    /// </summary>
    public class LevelDataHelper
    {
        
        
        /// <summary>
        /// Reads the difficulty from the current level data, so it throws NullReferenceException
        /// while no level data is available.
        /// </summary>
        public static LevelData.Dificulty Difficulty => levelData.dificulty;

        /// <summary>
        /// Evaluated on every access, so replacing levelDataProvider redirects all members at once.
        /// It yields null while no GameManager instance exists. DutyNumber, GameModeString,
        /// GetProgressData and the stage getters supply fallbacks for that case, while most other
        /// members dereference it directly.
        /// </summary>
        private static LevelData levelData => levelDataProvider();

        
        /// <summary>
        /// Returned by GetProgressData when there is no level data; it is a single mutable
        /// instance, so anything changed through it persists for later callers.
        /// </summary>
        public static ProgressData DEFAULT_PROGRESS = new ProgressData();
        
        /// <summary>
        /// Replaceable source of level data; the default reads GameManager.instance.levelData each
        /// time it is called.
        /// </summary>
        public static Func<LevelData> levelDataProvider = CreateLevelData;

        /// <summary>
        /// Used as the suffix of a localisation key in FinishLoadingCityData; the localised text,
        /// not this value, ends up in Districts.
        /// </summary>
        public static readonly string NO_DISTRICT_SELECTED_TEXT = "None";
        public static readonly string ALL_DISTRICT_SELECTED_TEXT = "All";

        /// <summary>
        /// Holds mails waiting to be sent. It is not readonly because FinishLoadingCityData swaps
        /// in an empty box for each city, which discards anything still queued.
        /// </summary>
        private static MailBox mailBox = new MailBox();
        private static readonly TeamMemebersShopRefiller shopRefiller = new TeamMemebersShopRefiller();
        private static readonly WebServiceManagerRoutines webServiceManager = new WebServiceManagerRoutines();

        /// <summary>
        /// Set after the first InitializeAddresses call so the web service addresses are set up
        /// once per process rather than on every save load.
        /// </summary>
        private static bool webServiceManagerWasInitializeAddresses;
        /// <summary>
        /// Coroutine most recently started by RunQuery, kept so that a new query can stop it first.
        /// </summary>
        private static IEnumerator runningQuery;

        /// <summary>
        /// Returns null instead of throwing when the GameManager singleton does not exist yet or
        /// has been destroyed.
        /// </summary>
        private static LevelData CreateLevelData()
        {
            return GameManager.instance != null ? GameManager.instance.levelData : null;
        }


        #region LevelData event handlers

        #region LevelData event declaration

        /// <summary>
        /// One-argument event signature shared by most events below; the two-argument form serves
        /// CareerPointsUpdated.
        /// </summary>
        public delegate void UpdateData<T>(T data);

        public delegate void UpdateData<T1, T2>(T1 data1, T2 data2);

        /// <summary>
        /// scrollDown is passed as true only where a squad was just inserted at index 0
        /// (CreateSquad and the predefined squad purchase); other senders pass false.
        /// </summary>
        public delegate void SquadUpdate(List<Squad> squadList, bool scrollDown);

        public delegate void GearUpdate(GearType gear, int count);

        public delegate void GearAssignment(GearInstance gear, TeamMember member, Squad squad, bool assigned);

        /// <summary>
        /// needToStayTillValidation is true for the ValidateSquads warnings and false for the
        /// warnings raised by the Assign overloads.
        /// </summary>
        public delegate void WarningMessage(Squad squad, string message, bool needToStayTillValidation);

        public delegate void DispatcherAssignment(District district, Dispatcher dispatcher, bool assigned);

        #endregion

        public static event UpdateData<int> MoneyUpdated;

        /// <summary>
        /// Carries the campaign flag from campaignData together with the new point total.
        /// </summary>
        public static event UpdateData<bool, int> CareerPointsUpdated;

        public static event SquadUpdate SquadListUpdate;

        public static event UpdateData<Squad> SquadUpdated;

        public static event Action PredefinedSquadListUpdate;

        public static event UpdateData<PredefinedSquad> PredefinedSquadUpdated;

        public static event UpdateData<List<PersonResource>> UpdateTeamMemberShop;

        public static event UpdateData<List<PersonResource>> UpdateTeamMemberReserve;

        public static event UpdateData<List<TeamMember>> UpdateTeamMemberHospitalized;
        public static event UpdateData<List<TeamMember>> UpdateTeamMemberPandemic;

        public static event UpdateData<List<VehicleInstance>> UpdateVehicleReserve;

        public static event UpdateData<List<VehicleInstance>> UpdateVehicleShop;

        public static event UpdateData<Squad> NewUnitCreated;

        public static event UpdateData<Statistics> GeneralStatsListUpdate;
        
        /// <summary>
        /// Null means all districts (ShowAllIncidents); otherwise it carries the district id passed
        /// to ShowIncidentsPerDistrict.
        /// </summary>
        public static event UpdateData<long?> IncidentStatsListUpdate;

        public static event GearUpdate GearUpdated;

        public static event GearAssignment GearAssigned;

        public static event WarningMessage DisplayWarningMessage;

        public static event DispatcherAssignment DispatcherAssigned;

        public static event UpdateData<List<GenericObjective>> GameObjectivesChanged;
        public static event UpdateData<GenericObjective> ObjectiveUpdated;

        public static event UpdateData<CityArea> CityAreaChanged;

        public static event UpdateData<List<MailInstance>> MailsUpdated;

        public static event UpdateData<int> DutyNumberChanged;
        public static event UpdateData<string> ItemBought;

        public static event UpdateData<WeatherForecast> WeatherForecastChanged;

        public static event UpdateData<int> WeatherTimeChanged;

        /// <summary>
        /// Raised by AddReputation after ReputationChanged2, which gets the same value together
        /// with its reason and scene title.
        /// </summary>
        public static event UpdateData<float> ReputationChanged;
        public static event UpdateData<ReputationInfo> ReputationChanged2;

        #endregion

        /// <summary>
        /// Set by FinishLoadingCityData. ValidateSavedSquads, PopulateTeamMemberShop,
        /// GetAvailableVehicles and NewWeather read it without a null check.
        /// </summary>
        public static CityArea CityArea { get; private set; }
        /// <summary>
        /// Area names with the localised 'None' entry at index 0, so the area at position n in the
        /// city sits at n + 1 here.
        /// </summary>
        public static List<string> Districts { get; private set; }
        public static ManagementObject.ObjectType CurrentFilterMode { get; private set; }
        /// <summary>
        /// Squad under construction in the shop. CreateSquad sets it through ResetEmptySquad, and
        /// DeleteCreatedSquad discards it while it still has no vehicle.
        /// </summary>
        public static Squad EmptySquad { get; private set; }
        /// <summary>
        /// Target of the vehicle and team member Assign overloads; set by SelectSquad and by the
        /// predefined-squad Buy.
        /// </summary>
        public static Squad SelectedSquad { get; private set; }
        /// <summary>
        /// Target of Assign(GearType); set by SelectMember and by the predefined-squad Buy.
        /// </summary>
        public static TeamMember SelectedMember { get; private set; }
        /// <summary>
        /// Squad member that the next Assign(TeamMember) replaces instead of taking a free seat.
        /// SelectSquad(squad, member) sets it. SelectSquad(squad), ResetEmptySquad, a completed
        /// replacement and Unassign of that member clear it.
        /// </summary>
        private static TeamMember memberToReplace;
        //Story modules
        public static StoryModule StoryModuleWhichChangedTimeOfDay = null;

        public static List<PersonResource> BuyableMembers
        {
            // Live shop list from the level data; buying a person removes them from it.
            get { return levelData.buyableMembers; }
        }

        /// <summary>
        /// Live list; new squads are inserted at the front, so index 0 is the most recently created
        /// one.
        /// </summary>
        public static List<Squad> Squads
        {
            get { return levelData.squads; }
        }

        public static int DutyNumber
        {
            // Returns -1 while no level data is loaded instead of throwing.
            get { return levelData == null ? -1 : levelData.dutyNumber; }
        }
        public static string GameModeString
        {
            // Returns 'unknown' without level data and treats a missing campaignData as a free
            // game.
            get
            {
                if (levelData == null) return "unknown";
                return (levelData.campaignData == null || levelData.campaignData.isCampaignPlay==false) ? "freegame" : "campaign";
            }
        }
        public static int CallLevel
        {
            get { return levelData.currentCallLevel; }
        }

        /// <summary>
        /// Only squads whose Type is POLICE are checked, and the first gun found returns true. Each
        /// member of those squads needs non-null equipped gear, since GearType is read without a
        /// check.
        /// </summary>
        public static bool PoliceHasGuns
        {
            get
            {
                var policeSquads = Squads.FindAll(s => s.Type.Equals(ManagementObject.ObjectType.POLICE));

                foreach (var squad in policeSquads)
                {
                    foreach (var member in squad.members)
                    {
                        if (member.equippedGear.GearType.ContainsGun)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Resets only the shop selection state to defaults; CityArea, Districts and the level data
        /// itself stay untouched.
        /// </summary>
        public static void ClearShopStaticProperties()
        {
            CurrentFilterMode = ManagementObject.ObjectType.NONE;
            EmptySquad = null;
            SelectedSquad = null;
            SelectedMember = null;
            memberToReplace = null;
            Debug.Log("Static shop properties from LevelDataHelper set to default values");
        }

        public static void UpdateStatistics()
        {
            // Broadcasts the sum over every recorded duty plus the active one, as computed by
            // GetGlobalStats.
            GeneralStatsListUpdate.SafeInvoke(GetGlobalStats());
        }
        
        /// <summary>
        /// Walks backwards over the last dutiesCount entries. With 5 recorded duties and
        /// dutiesCount 3, i takes the values 5, 4 and 3 and reads indices 4, 3 and 2. A count above
        /// the list size covers the whole list, and zero or a negative count reads none. If
        /// activeStatistics is among the entries read, it is not added a second time; otherwise it
        /// is added at the end when includeActiveDutyStatistic is true and it exists.
        /// </summary>
        public static Statistics GetStatsFromLastDuties(int dutiesCount, bool includeActiveDutyStatistic = true)
        {
            var result = new Statistics();
            var dutiesCountInGameLevelData = levelData.dutiesStatistics.Count;
            for (var i = dutiesCountInGameLevelData; i > Mathf.Max(dutiesCountInGameLevelData - dutiesCount, 0); i--)
            {
                Statistics dutyStatistics = levelData.dutiesStatistics[i - 1];
                if (dutyStatistics == levelData.activeStatistics)
                {
                    includeActiveDutyStatistic = false;
                }
                AddDutyStatistics(result, dutyStatistics);
            }

            if (includeActiveDutyStatistic == true  &&  levelData.activeStatistics != null)
            {
                AddDutyStatistics(result, levelData.activeStatistics);   
            }
            
            return result;
        }

        /// <summary>
        /// Adds one duty into the running total field by field. Bought units are summed per broad
        /// type and per vehicle id for every vehicle GameContent knows. Incident entries are
        /// appended as the same objects rather than merged, so the total shares them with the duty.
        /// </summary>
        private static void AddDutyStatistics(Statistics statisticsFromDuties, Statistics dutyStatistics)
        {
            statisticsFromDuties.SumOpinion(dutyStatistics.GetOpinion);
            statisticsFromDuties.SumTicketsGivenValue(dutyStatistics.GetTicketsGivenValue);
            statisticsFromDuties.SumTechworksSolved(dutyStatistics.GetTechworksSolved);
            statisticsFromDuties.SumFiresSolved(dutyStatistics.GetFiresSolved);
            statisticsFromDuties.SumFinancialAwards(dutyStatistics.GetFinancialAwards);
            statisticsFromDuties.SumOvertimePenalty(dutyStatistics.OvertimePenalty);
            statisticsFromDuties.SumMissionRewards(dutyStatistics.GetMissionRewards);
            statisticsFromDuties.SumSpentMoney(dutyStatistics.GetSpentMoney);

            statisticsFromDuties.SumBoughtUnits(ManagementObject.ObjectType.POLICE, dutyStatistics.GetBoughtUnitsOfTypeCount(ManagementObject.ObjectType.POLICE));
            statisticsFromDuties.SumBoughtUnits(ManagementObject.ObjectType.FIRE, dutyStatistics.GetBoughtUnitsOfTypeCount(ManagementObject.ObjectType.FIRE));
            statisticsFromDuties.SumBoughtUnits(ManagementObject.ObjectType.MEDICAL, dutyStatistics.GetBoughtUnitsOfTypeCount(ManagementObject.ObjectType.MEDICAL));
            foreach (var vehicle in GameContent.instance.GetAllVehicles())
            {
                statisticsFromDuties.SumBoughtUnits(vehicle.Id, dutyStatistics.GetBoughtUnitsCount(vehicle.Id));
            }

            statisticsFromDuties.SumBoughtDispatcher(dutyStatistics.GetBoughtDispatcherCount);
            statisticsFromDuties.SumOverallReputationToGet(dutyStatistics.GetMaxRepToGet);
            statisticsFromDuties.SumPositiveReputation(dutyStatistics.GetCollectedPosRep);
            statisticsFromDuties.SumInjuredMember(dutyStatistics.GetInjuredMembersCount);
            statisticsFromDuties.SumDeathMembers(dutyStatistics.GetDeathMembersCount);
            statisticsFromDuties.SumDeathCivilians(dutyStatistics.GetCiviliansDeathCount);
            statisticsFromDuties.SumExtingushedCells(dutyStatistics.GetExtinguishedCells);
            statisticsFromDuties.SumBigfiresOpinion(dutyStatistics.GetBigFireOpinion, dutyStatistics.GetBigFireMaxOpinion);
            foreach (IncidentStats incident in dutyStatistics.incidentsStats)
            {
                statisticsFromDuties.incidentsStats.Add(incident);
            }
        }

        public static Statistics GetGlobalStats()
        {
            // Passing the full count makes GetStatsFromLastDuties cover every recorded duty.
            return GetStatsFromLastDuties(levelData.dutiesStatistics.Count);
        }

        #region public methods

        /// <summary>
        /// The ticket value is recorded in the statistics and credited through AddMoney, which does
        /// not count it as a mission reward or as spending.
        /// </summary>
        public static void GiveTicket(int amount)
        {
            levelData.activeStatistics.SumTicketsGivenValue(amount);
            AddMoney(amount);
        }

        /// <summary>
        /// Increments before notifying, so DutyNumberChanged listeners receive the new number; the
        /// hospital list is then re-broadcast.
        /// </summary>
        public static void NextDuty()
        {
            levelData.dutyNumber++;
            DutyNumberChanged.SafeInvoke(levelData.dutyNumber);
            UpdateTeamMemberHospitalized.SafeInvoke(levelData.injuredMembers);
        }
        
        /// <summary>
        /// Only raises the event; the objective itself is not changed here.
        /// </summary>
        public static void UpdateObjective(GenericObjective objective)
        {
            ObjectiveUpdated.SafeInvoke(objective);
        }

        public static void UpdateWeatherTime(int weatherTime)
        {
            Debug.Log("Weather time changed");
            // Unlike the other notifications, this one is delivered through CoroutinedInvoke with
            // a 0.003 argument rather than SafeInvoke.
            WeatherTimeChanged.CoroutinedInvoke(weatherTime, 0.003f);
        }

        public static void UpdateWeatherForecast(WeatherForecast weatherData)
        {
            Debug.Log("Weather forecast changed");
            // Stored before notifying, so listeners that read the level data already see the new
            // forecast.
            levelData.weatherData = weatherData;
            WeatherForecastChanged.SafeInvoke(weatherData);
        }

        public static Dictionary<IncidentTagType, float> GetCurrentWeatherConditions(int time)
        {
            // Reads the duty conditions straight from the GameManager for the given time; it does
            // not depend on the level data.
            return GameManager.instance.DutyConditions.GetModifiers(time);
        }

        /// <summary>
        /// Rolls weather for the month of the current duty's start date. The second argument is the
        /// negation of isNight.
        /// </summary>
        public static void NewWeather()
        {
            var dutyStartTime = DutyDateUtil.GetDutyStartTime(levelData.dutyNumber, levelData);
            UpdateWeatherForecast(CityArea.GetNewWeather(dutyStartTime.Month, !levelData.isNight));
        }

        internal static void ShowAllIncidents()
        {
            // Passing null to ShowIncidentStats and to the event selects all districts.
            ManagementController.instance.ShowIncidentStats(null, true);
            IncidentStatsListUpdate.SafeInvoke(null);
        }

        internal static void ShowIncidentsPerDistrict(long id, bool withoutSelectingDistrict)
        {
            // The same id goes to the management view and to the event, so both show the same
            // district.
            ManagementController.instance.ShowIncidentStats(id, withoutSelectingDistrict);
            IncidentStatsListUpdate.SafeInvoke(id);
        }

        /// <summary>
        /// Sends ObjectiveUpdated for each objective still IN_PROGRESS, then the full list,
        /// finished objectives included, through GameObjectivesChanged.
        /// </summary>
        public static void UpdateObjectives()
        {
            foreach (var objective in levelData.allObjectives)
            {
                if (objective.CompletionState == ObjectiveCompletionState.IN_PROGRESS)
                {
                    UpdateObjective(objective);
                }
            }

            GameObjectivesChanged.SafeInvoke(levelData.allObjectives);
        }

        /// <summary>
        /// Appends without a duplicate check, so adding an objective twice lists it twice;
        /// listeners are refreshed afterwards.
        /// </summary>
        public static void AddObjectives(IEnumerable<GenericObjective> objectivesToAdd)
        {
            levelData.allObjectives.AddRange(objectivesToAdd);
            UpdateObjectives();
        }

        /// <summary>
        /// Must run before city-dependent calls such as PopulateShops, ValidateSavedSquads or
        /// NewWeather because it sets CityArea. Replacing the mail box drops mails still queued for
        /// the previous city.
        /// </summary>
        public static void FinishLoadingCityData(CityArea selectedCityArea)
        {
            mailBox = new MailBox();
            CityArea = selectedCityArea;
            
            Districts = CityArea.GetAreasNames().ToList();
            // Areas [A, B] become [None, A, B], with None replaced by its localised text.
            Districts.Insert(0, LEManager.Get($"text.descriptions.{NO_DISTRICT_SELECTED_TEXT}"));

            // Each dispatcher re-checks its district assignment against the newly installed city.
            for (var i = 0; i < levelData.dispatchers.Count; i++)
            {
                levelData.dispatchers[i].CheckIfShouldBeAssigned(CityArea);
            }
            
            // Raised with ?.Invoke, so this event needs no listener.
            CityAreaChanged?.Invoke(selectedCityArea);
        }

        /// <summary>
        /// Builds a fresh LevelData for a new game from the chosen districts and the one-shot
        /// values left in static fields by the menu windows. neighboursData may be null.
        /// </summary>
        public static LevelData Init(DistrictsData districtsData, DistrictsData neighboursData)
        {
            {
                Debug.Log("LevelData Init(DistrictsData districtsData, DistrictsData neighboursData)");
                // This block only logs the area counts; null data or a null areas array counts as
                // zero.
                int neighboursDataAreasLength = 0; 
                if (neighboursData != null && neighboursData.areas != null)
                {
                    neighboursDataAreasLength = neighboursData.areas.Length; 
                }
                
                Debug.Log("neighboursDataAreasLength =" + neighboursDataAreasLength);
                
                
                int districtsDataAreasLength = 0; 
                if (districtsData != null && districtsData.areas != null)
                {
                    districtsDataAreasLength = districtsData.areas.Length; 
                }
                
                Debug.Log("districtsDataAreasLength =" + districtsDataAreasLength);
            }

            Debug.Log("<color=orange>LevelDataHelper Init2</color>");
            // Ensures the save directory exists before any save is written.
            var directory = GameSaves.GetSaveDirectory();

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            // Names must be initialised from the districts data before the builders below create
            // the player, boss and article sender.
            PersonDetails.Builder.InitializeNames(districtsData);
            var result = new LevelData
            {
                districtsData = districtsData,
                neighboursData = neighboursData,
                player = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .Build(),
                boss = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .SetHatIfNull(HatType.DISPATCHER)
                    .Build(),
                articleSender = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .Build()
            };
            // Records the state of the pandemic DLC flag at the moment the game is created.
            result.dlcPandemic = DLCInfo.PANDEMIC;
             
             //freeGameCitySugestionOsmId
             if (PlayMenuPanelSearch.freeGameCitySugestionOsmId.HasValue)
             {
                 // Copies the city suggestion id chosen in the play menu into the save. The static
                 // is then cleared so a later new game does not pick it up again.
                 result.freeGameCitySugestionOsmId = PlayMenuPanelSearch.freeGameCitySugestionOsmId.Value;
                 Debug.Log("result.freeGameCitySugestionOsmId =" + result.freeGameCitySugestionOsmId);
                 PlayMenuPanelSearch.freeGameCitySugestionOsmId = null;
             }
             else
             {
                 Debug.Log("com.drarezo.operator112.UI.menu.playMenu.PlayMenuPanelSearch.freeGameCitySugestionOsmId == null");
             }


            // The difficulty comes from the difficulty window's static selection.
            result.dificulty = LevelDificultyWindow.DifficultySelected;
            // Must run before the call generator is built, because it sets are991CallsEnable,
            // which the generator reads.
            GetDataFromCustomizeGameWindow(result);
            // The call ids are requested with are991CallsEnable, so the 911 choice shapes the
            // generated call set.
            result.callGenerator = new ScenarioConversationsGenerationStrategy_AllCallsOnce(ScenarioConversations.GetAllCallsIds(result.are991CallsEnable));

            // A custom player name is used only when first and last name are both non-empty and
            // neither equals its localised placeholder, compared ignoring case; otherwise the
            // generated player from above is kept.
            if (CustomizeGameWindow.LastName != null
                && CustomizeGameWindow.LastName.Length > 0
                && !LEManager.Get("text.descriptions.LastName").Equals(CustomizeGameWindow.LastName, StringComparison.OrdinalIgnoreCase)
                && CustomizeGameWindow.Namee != null
                && CustomizeGameWindow.Namee.Length > 0
                && !LEManager.Get("text.descriptions.Name").Equals(CustomizeGameWindow.Namee, StringComparison.OrdinalIgnoreCase)
            )
            {
                result.player = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .SetSurame(CustomizeGameWindow.LastName)
                    .SetName(CustomizeGameWindow.Namee)
                    .Build();
                // The first name is also stored on its own, and both window fields are emptied so
                // the name is applied only once.
                result.NamePersonFreeGame = CustomizeGameWindow.Namee;
                CustomizeGameWindow.Namee = String.Empty;
                CustomizeGameWindow.LastName = String.Empty;
            }
            Debug.Log("New save generated.");

            return result;
        }

        /// <summary>
        /// Adapts a loaded scenario save in place and returns the same object. The given districts
        /// serve as both districts and neighbours, and a missing player, boss or article sender is
        /// generated. Difficulty is forced to NORMAL and the call generator is rebuilt from
        /// are991CallsEnable.
        /// </summary>
        public static LevelData ScenarioLevelData(DistrictsData districtsData, LevelData loadedData)
        {
            Debug.Log("<color=orange>LevelDataHelper Init for scenario</color>");
            var directory = GameSaves.GetSaveDirectory();

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            PersonDetails.Builder.InitializeNames(districtsData);
            
            loadedData.districtsData = districtsData;
            loadedData.neighboursData = districtsData;
            if (loadedData.player == null)
            {
                loadedData.player = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .Build();
            }
            if (loadedData.boss == null)
            {
                loadedData.boss = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .SetHatIfNull(HatType.DISPATCHER)
                    .Build();
            }
            if (loadedData.articleSender == null)
            {
                loadedData.articleSender = new PersonDetails.Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE)
                    .Build();
            }

            loadedData.dificulty = LevelData.Dificulty.NORMAL;
            loadedData.callGenerator = new ScenarioConversationsGenerationStrategy_AllCallsOnce(ScenarioConversations.GetAllCallsIds(loadedData.are991CallsEnable));

            return loadedData;
        }

        

        /// <summary>
        /// Each customize-window value is copied only if the player set it, and the static is then
        /// reset to null so it is consumed once; values left unset keep the LevelData defaults.
        /// Only month and day are taken from DayTimeCustomize.
        /// </summary>
        private static void GetDataFromCustomizeGameWindow(LevelData result)
        {
            if (CustomizeGameWindow.DayTimeCustomize != null)
            {
                result.monthFreeGameCustomize = CustomizeGameWindow.DayTimeCustomize.Value.Month;
                result.dayFreeGameCustomize = CustomizeGameWindow.DayTimeCustomize.Value.Day;
                CustomizeGameWindow.DayTimeCustomize = null;
            }

            if (CustomizeGameWindow.ForceAreaExpand != null)
            {
                result.forceAreaExpand = (bool)CustomizeGameWindow.ForceAreaExpand;
                CustomizeGameWindow.ForceAreaExpand = null;
            }
            if (CustomizeGameWindow.Enable911Calls != null)
            {
                result.are991CallsEnable = (bool)CustomizeGameWindow.Enable911Calls;
                CustomizeGameWindow.Enable911Calls = null;
            }
            if (CustomizeGameWindow.AnswerCalls != null)
            {
                result.answerCalls = (bool)CustomizeGameWindow.AnswerCalls;
                CustomizeGameWindow.AnswerCalls = null;
            }
            if (CustomizeGameWindow.RepeatCalls != null)
            {
                result.repeatCalls = (bool)CustomizeGameWindow.RepeatCalls;
                CustomizeGameWindow.RepeatCalls = null;
            }
            if (CustomizeGameWindow.IncidentMultiPlayer != null)
            {
                result.incidentsMultiplier = (float)CustomizeGameWindow.IncidentMultiPlayer;
                CustomizeGameWindow.IncidentMultiPlayer = null;
            }
        }

        /// <summary>
        /// Copies the user's deactivation choices onto story modules by matching each entry's key
        /// with a module id; keys with no matching module are only logged. The choices are cleared
        /// after a full pass. An exception is caught and logged, and in that case the choices stay
        /// as they were.
        /// </summary>
        public static void StoryModuleCustomize(LevelData result)
        {
            Debug.Log("StoryModuleCustomizeStart");
            try
            {
                if (CustomizeGameWindow.UserCanDeactivateValues != null)
                {
                    foreach (var item in CustomizeGameWindow.UserCanDeactivateValues)
                    {
                        if (result != null)
                        {
                            if (result.storyModulesList != null)
                            {
                                bool wasAny = false;
                                foreach (var search in result.storyModulesList)
                                {
                                    if (item.Key == search.id)
                                    {
                                        search.freegameSpecification.userHasDeactivated = item.Value;
                                        wasAny = true;
                                        break;
                                    }
                                }
                                if (wasAny == false)
                                {
                                    Debug.Log("shoud not hapend searching story module item.key=" + item.Key);
                                }

                            }
                            else
                            {
                                Debug.LogError("result.storyModulesList==null");
                            }
                        }
                        else
                        {
                            Debug.LogError("result ==null");
                        }
                    }

                    CustomizeGameWindow.UserCanDeactivateValues.Clear();

                }
                else
                {
                    Debug.LogError("UI.menu.playMenu.CustomizeGameWindow.UserCanDeactivateValues == null");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                Debug.LogError("try catch StoryModuleCustomize fail");
            }


            Debug.Log("StoryModuleCustomizeEnd");
        }

        /// <summary>
        /// Prepares a loaded save and hands it out through the out parameter, or null on failure.
        /// Saves flagged createShortsSaveWitchOutBounds get their neighbours data rebuilt: campaign
        /// saves read it synchronously from a JSON file, and free games take it from the cache or
        /// start a download.
        /// </summary>
        public static void Init(LevelData saveGameData, out LevelData levelData)
        {
            Debug.Log("<color=orange>LevelDataHelper Init1</color>");
            if (saveGameData == null)
            {
                levelData = null;
                return;
            }
            PersonDetails.Builder.InitializeNames(saveGameData.districtsData);
            if (saveGameData.createShortsSaveWitchOutBounds == true)
            {
                // Such saves need either a city suggestion id or campaign play; with neither,
                // loading fails with null.
                if (saveGameData.freeGameCitySugestionOsmId.HasValue || saveGameData.campaignData.isCampaignPlay == true)
                {
                    try
                    {
                        if (saveGameData.campaignData.isCampaignPlay == true)
                        {
                            Debug.Log("Load from BuiltinMaps");
                            // Reads
                            // streamingAssetsPath/BuiltinMaps/DistrictsData/<campaignCityName>.json;
                            // a missing file or bad JSON lands in the catch and yields null.
                            var dataFilePath = string.Format("{0}/BuiltinMaps/DistrictsData/{1}.json",
                                                   Application.streamingAssetsPath,
                                                   saveGameData.campaignData.campaignCityName);
                            var json = File.ReadAllText(dataFilePath);
                            var districts = Serializer.ParseJsonFast<DistrictsData>(json);
                            saveGameData.neighboursData = districts;
                        }
                        else
                        {
                            Debug.Log("try load from cache or dowload");
                            DistrictsData neighboursData1 = null;

                            // The cache is bypassed when the dev config says so or when the lookup
                            // fails. The cast to long is safe because this branch is reached only
                            // when the id has a value.
                            if (Config.instance.devConfig.webService.skipCache || !PlayMenuPanelSearch.LoadDistrictsDataFromCacheStatic(
                              (long)saveGameData.freeGameCitySugestionOsmId, out neighboursData1))
                            {
                                if (webServiceManagerWasInitializeAddresses == false)
                                {
                                    webServiceManager.InitializeAddresses();
                                    webServiceManagerWasInitializeAddresses = true;
                                }
                                var Response_5 = new WebServiceManagerRoutines.Response();
                                var districtsFromLocationService5 = webServiceManager.DistrictsFromLocationService(
                                    (long)saveGameData.freeGameCitySugestionOsmId,
                                    Response_5);
                                // The download runs as a coroutine and writes neighboursData into
                                // saveGameData when it finishes, so the caller receives the save
                                // before that data arrives.
                                RunQuery(GetDistrictsData(districtsFromLocationService5, Response_5,
                                    "LocToDistricts", saveGameData));
                            }
                            // Set only when the cache supplied data; the save is handed out below
                            // either way.
                            if (neighboursData1 != null)
                            {
                                saveGameData.neighboursData = neighboursData1;
                                levelData = saveGameData;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.LogError("LevelData Init from save createShortsSaveWitchOutBounds");
                        levelData = null;
                        return;
                    }
                }
                else
                {
                    Debug.LogError("saveGameData.freeGameCitySugestionOsmId is null but shoud not be or saveGameData.freeGameCitySugestionOsmId.HasValue || (saveGameData.freeGameCitySugestionOsmId== null && saveGameData.campaignData.isCampaignPlay==true)");
                    levelData = null;
                    return;
                }
            }

            // Reached by saves that need no rebuild and by every rebuild path that did not throw.
            levelData = saveGameData;
        }

        /// <summary>
        /// Returns true while runningQuery holds a coroutine reference.
        /// </summary>
        public bool GetDistrictsDataCorutineIsActive()
        {
            if (runningQuery == null)
            {
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Waits for the web service coroutine, then parses the downloaded text as districts data
        /// and stores it on the save. On any failure, including a missing response, it logs a
        /// warning and leaves neighboursData as it was.
        /// </summary>
        private static IEnumerator GetDistrictsData(IEnumerator webserviceCoroutine, WebServiceManagerRoutines.Response response, string label, LevelData saveGameData)
        {
            Debug.Log("GetDistrictsDataPart1");
            yield return webserviceCoroutine;
            Debug.Log("GetDistrictsDataPart2");
            DistrictsData districtsData;
            try
            {
                districtsData =
                    Serializer.ParseJsonFast<DistrictsData>(response.request.downloadHandler.text);
                Debug.Log("GetDistrictsDataPart3");
                saveGameData.neighboursData = districtsData;
                Debug.Log("GetDistrictsDataPart4");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogWarningFormat("LevelDataHelper GetDistrictsData {0} service failed: {1}",
                    label,
                    e.Message);

            }

        }

        /// <summary>
        /// Allows one query at a time: a previous one is stopped before the new coroutine starts on
        /// GameStateManager's component.
        /// </summary>
        private static void RunQuery(IEnumerator query)
        {
            if (runningQuery != null)
            {
                GameStateManager.instance.StopCoroutine(runningQuery);
                runningQuery = null;
            }

            GameStateManager.instance.StartCoroutine(query);
            runningQuery = query;
        }

        /// <summary>
        /// When the squad is already spawned, its unit's tooltip and status label are updated as
        /// well. SquadUpdated is checked for null here, and only an error is logged when it has no
        /// listener.
        /// </summary>
        public static void RenameSquad(Squad element, string newName)
        {
            element.Name = newName;

            if (element.unit != null)
            {
                element.unit.statusTooltipTrigger.SetTooltipName(element.Name);
                element.unit.unitNameInStatusInfo.text = newName;
            }

            // Emit the event to update border name in squads list
            if (SquadUpdated != null)
            {
                SquadUpdated(element);
            }
            else
            {
                Debug.LogError("SquadUpdated event is null in RenameSquad");
            }
        }

        /// <summary>
        /// Loads default.json from the save directory; any failure, including a missing file, gives
        /// a new empty LevelData. Names use the 'Default' set rather than districts data.
        /// </summary>
        public static LevelData Init()
        {
            Debug.Log("<color=orange>LevelDataHelper Init3</color>");
            var directory = GameSaves.GetSaveDirectory();
            var path = $"{directory}/default.json";
            
            PersonDetails.Builder.InitializeNames("Default");

            LevelData result = null;

            try
            {
                result = Serializer.LoadObjectGraph<LevelData>(path);
            }
            catch
            {
                result = new LevelData();
                Debug.Log("New save generated.");
            }

            return result;
        }

        public static void Load()
        {
            // Call after the level data and the UI listeners are in place, since it only
            // broadcasts the stored state.
            UpdateGameData();
        }

        /// <summary>
        /// Pushes every part of the loaded state to the UI in a fixed order: squads, reserves,
        /// hospital, shop, vehicles, pandemic, objectives, money, mails and duty number.
        /// </summary>
        private static void UpdateGameData()
        {
            // Emit the event to update squad list with squad from the save
            if (SquadListUpdate != null)
            {
                SquadListUpdate(levelData.squads, false);
            }
            else
            {
                Debug.LogError("SquadListUpdate is null in UpdateGameData");
            }

            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
            UpdateTeamMemberHospitalized.SafeInvoke(levelData.injuredMembers);
            UpdateTeamMemberShop.SafeInvoke(levelData.buyableMembers);
            UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);
            UpdateTeamMemberPandemic.SafeInvoke(levelData.pandemicIllMembers);
            GameObjectivesChanged.SafeInvoke(levelData.allObjectives);
            MoneyUpdated.SafeInvoke(levelData.Money);
            MailsUpdated.SafeInvoke(levelData.mails);
            DutyNumberChanged.SafeInvoke(levelData.dutyNumber);

            levelData.progressData.Unlock(ProgressUnlocks.Nothing);
        }

        /// <summary>
        /// Removes loaded content that the current game can no longer resolve. Loops run backwards
        /// so removing at index i does not skip the next element. Requires CityArea, since water
        /// squads are dropped when the city has no water districts.
        /// </summary>
        public static void ValidateSavedSquads()
        {
            var wasChanged = false;

            //Remove squads with non-existing vehicles
            for (var i = levelData.squads.Count - 1; i >= 0; i--)
            {
                if (levelData.squads[i].VehicleType == null 
                    || (levelData.squads[i].IsWaterUnit() 
                        && CityArea.WaterDistricts.IsNullOrEmpty()))
                {
                    try
                    { 
                        var squad = levelData.squads[i];
                        // Passing false suppresses the per-squad list event; a single
                        // SquadListUpdate follows the loop if anything was removed.
                        RemoveSquad(squad, false);
                        wasChanged = true;
                        Debug.LogWarning("removed squad with non-existing vehicle: " + squad.vehicle.ofTypeId);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("error when removing squad with non-existing vehicle: " + e.Message + e.StackTrace);
                    }
                }
            }

            try
            {
                if (wasChanged == true)
                {
                    SquadListUpdate?.Invoke(levelData.squads, false);
                }
            }
            catch (Exception e)
            {
                Debug.Log("error when trying to update SquadListUpdate: " + e.Message + e.StackTrace);
            }

            //Remove non-existing vehicles
            for (var i = levelData.vehicles.Count - 1; i >= 0; i--)
            {
                // Owned vehicles whose type id no longer resolves to a VehicleType are dropped,
                // and the unlocked list is cleaned the same way below.
                if (levelData.vehicles[i].VehicleType == null)
                {
                    try
                    {
                        Debug.LogWarning("removed non-existing vehicle: " + levelData.vehicles[i].ofTypeId);
                        levelData.vehicles.RemoveAt(i);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("error when removing non-existing vehicle: " + e.Message + e.StackTrace);
                    }
                }
            }

            for (var i = levelData.progressData.unlockedVehicles.Count - 1; i >= 0; i--)
            {
                if (levelData.progressData.unlockedVehicles[i].VehicleType == null)
                {
                    try
                    {
                        Debug.LogWarning("removed non-existing vehicle: " + levelData.progressData.unlockedVehicles[i].ofTypeId);
                        levelData.progressData.unlockedVehicles.RemoveAt(i);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("error when removing non-existing vehicle2: " + e.Message + e.StackTrace);
                    }
                }
            }
        }

        #region mails
        /// <summary>
        /// Queues the mail in the mail box; it reaches levelData.mails only when the box sends it.
        /// Null is rejected with a warning.
        /// </summary>
        public static void AddMail(MailToSend mail)
        {
            if (mail == null)
            {
                Debug.LogWarning("Empty mail will not be added");
                return;
            }

            mailBox.AddMailToSend(mail);
        }

        /// <summary>
        /// Each mail is inserted at index 0, so [a, b, c] leaves the inbox starting c, b, a,
        /// followed by older mails. Null or empty input returns early without an event.
        /// </summary>
        public static void SendMails(List<MailInstance> mails)
        {
            if (mails.IsNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < mails.Count; i++)
            {
                levelData.mails.Insert(0, mails[i]);
            }

            MailsUpdated.SafeInvoke(levelData.mails);
        }

        /// <summary>
        /// Runs the after-duty checks on the level data, then lets the mail box send queued mails.
        /// The box gets a read-only view of the inbox, the duty number plus one and the month of
        /// the current duty's start date.
        /// </summary>
        public static void CheckNewMails()
        {
            AfterDutyMails.CheckMails(levelData);
            mailBox.SendMails(
                new System.Collections.ObjectModel.ReadOnlyCollection<MailInstance>(levelData.mails),
                DutyNumber + 1,
                DutyDateUtil.GetDutyStartTime(DutyNumber, levelData).Month);
        }

        /// <summary>
        /// True once the inbox holds at least as many 'mail_tip' mails as the tip mail type has
        /// content entries; five content entries need five received tips.
        /// </summary>
        public static bool AllTipsSend()
        {
            return levelData.mails.Where(m => m.id == "mail_tip").Count() >= GameContent.instance.GetMailOfType("mail_tip").content.Length;
        }

        public static void SendNewTip()
        {
            // Passes the same inbox view, duty number plus one and month as CheckNewMails, but
            // asks for the next tip only.
            mailBox.SendNextTip(
                new System.Collections.ObjectModel.ReadOnlyCollection<MailInstance>(levelData.mails),
                DutyNumber + 1, DutyDateUtil.GetDutyStartTime(DutyNumber, levelData).Month);
        }

        public static void CheckBeforeDutyMails()
        {
            BeforeDutyMails.CheckMails(levelData);
        }

        public static void SendGearMails(List<GearType> newGears)
        {
            mailBox.SendGearMails(newGears);
        }

        public static void SendVehicleMails(List<VehicleInstance> newVehicles)
        {
            mailBox.SendMailAboutUnlockedUnit(newVehicles);
        }

        /// <summary>
        /// Clears isOpened on every mail first so that exactly this one is marked open; seen stays
        /// set on mails opened earlier.
        /// </summary>
        public static void SetMailSeen(MailInstance mail)
        {
            levelData.mails.ForEach(m => m.isOpened = false);
            mail.isOpened = true;
            mail.seen = true;
            MailsUpdated.SafeInvoke(levelData.mails);
            Debug.LogFormat("Seen mail {0}", mail.id);
        }

        public static void MailDeleted()
        {
            MailsUpdated.SafeInvoke(levelData.mails);
        }

        #endregion
        #region shop refill

        /// <summary>
        /// Refills members, then vehicles, then notifies the predefined-squad list, logging an
        /// error when nobody listens.
        /// </summary>
        public static void PopulateShops()
        {
            PopulateTeamMemberShop();
            PopulateVehicleShop();
            
            // Emit Predefined squad list update event
            if (PredefinedSquadListUpdate != null)
            {
                PredefinedSquadListUpdate();
            }
            else
            {
                Debug.LogError("PredefinedSquadListUpdate event is null in PopulateShops");
            }
        }
    

        /// <summary>
        /// Refill works on the buyable list in place using the city's career points and the stored
        /// availability, so CityArea must be set.
        /// </summary>
        public static void PopulateTeamMemberShop()
        {
            shopRefiller.Refill(
                levelData.buyableMembers,
                CityArea.CareerPoints,
                levelData.membersAvailability);
            
            // Emit team members data update event
            UpdateTeamMemberShop.SafeInvoke(levelData.buyableMembers);
            // Emit team members reserve update event
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
        }

        public static void PopulateVehicleShop()
        {
            // The null checks only guard the broadcasts; the missing-data cases are logged as
            // errors and nothing else happens.
            if (levelData != null && levelData.progressData != null)
            {
                //emit vehicle data update event
                UpdateVehicleShop.SafeInvoke(GetAvailableVehicles());
            }
            else
            {
                Debug.LogError("??? StartWitch MultiDistrict PopulateVehicleShop if (levelData != null && levelData.progressData != null)");
            }

            if (levelData != null)
            {
                //emit vehicle data update event
                UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);
            }
            else
            {
                Debug.LogError("??? StartWitch MultiDistrict  PopulateVehicleShop levelData != null");
            }
        }

        /// <summary>
        /// Returns the progress data's own unlocked list, not a copy. When the water DLC is on and
        /// the city has no water, water road vehicles are removed from that list itself, so they
        /// also disappear from the progress data.
        /// </summary>
        public static List<VehicleInstance> GetAvailableVehicles()
        {
            var vehicles = levelData.progressData.unlockedVehicles;

            if (DLCInfo.WATER && CityArea.HasWater == false)
            {
                for (int i = vehicles.Count - 1; i >= 0; i--)
                {
                    if (vehicles[i].VehicleType.IsWaterRoadVehicle())
                    {
                        vehicles.RemoveAt(i);
                    }
                }
            }

            return vehicles;
        }

        #endregion
        #region validation
        /// <summary>
        /// Returns true at once when the dev config disables squad validation. Otherwise each squad
        /// gets at most one warning, checked in this order: no members and no vehicle, no members,
        /// then for AllDrive vehicles any member with driving skill below 0.01, else every member
        /// unable to go alone. Every squad is checked and any warning makes the result false.
        /// DisplayWarningMessage needs a listener, or invoking it throws NullReferenceException.
        /// </summary>
        public static bool ValidateSquads()
        {
            if (Config.instance.devConfig.validation.validateSquads == false)
            {
                return true;
            }
            var result = true;

            foreach (var squad in levelData.squads)
            {
                if (squad.members.Count == 0 && !squad.HasVehicle)
                {
                    DisplayWarningMessage(squad,
                        LEManager.Get("text.descriptions.No members and no vehicle assigned to squad"), true);
                    result = false;
                }
                else if (squad.members.Count == 0)
                {
                    DisplayWarningMessage(squad, LEManager.Get("text.descriptions.No members assigned"), true);
                    result = false;
                }
                else if ((squad.VehicleType.AllDrive))
                {
                    foreach (var member in squad.members)
                    {
                        if (member.drivingSkill < 0.01)
                        {
                            DisplayWarningMessage(squad,
                                LEManager.Get(
                                    "text.descriptions.Some members of this squad cannot be transported on this type of vehicle."),
                                true);
                            result = false;
                            break;
                        }
                    }
                }
                else
                {
                    // Three members who all have canBeAlone false give 3 == 3 and fail; one member
                    // who can be alone is enough to pass.
                    var unalonable = 0;

                    foreach (var tm in squad.members)
                    {
                        if (!tm.canBeAlone)
                        {
                            unalonable++;
                        }
                    }

                    if (unalonable == squad.members.Count)
                    {
                        DisplayWarningMessage(squad,
                            LEManager.Get("text.descriptions.Members of this squad cannot go on a duty alone."),
                            true);
                        result = false;
                    }
                }
            }

            return result;
        }
        #endregion
        #region squad

        #region remove
        /// <summary>
        /// Sets the squad under construction and drops any pending replacement; by default it also
        /// resets the view filter to NONE.
        /// </summary>
        public static void ResetEmptySquad(Squad squad = null, bool changeFilter = true)
        {
            EmptySquad = squad;
            memberToReplace = null;

            if (changeFilter)
            {
                ViewData.ChangeFilter(false, ManagementObject.ObjectType.NONE);
            }
        }

        /// <summary>
        /// Returns, as text, the smallest positive integer not already used as a squad id: ids 1, 2
        /// and 4 give 3, and an empty list gives 1. Every existing squadId must parse as an int.
        /// </summary>
        public static string GenerateSquadId(LevelData levelData)
        {
            if (levelData.squads.Count == 0)
            {
                return ((levelData.squads.Count) + 1).ToString();
            }

            var id = 1;

            while (levelData.squads.Any(s => int.Parse(s.squadId) == id))
            {
                id += 1;
            }

            return id.ToString();
        }

        /// <summary>
        /// Team members must be in the reserve. Their gear is unequipped but stays in
        /// levelData.gears as unassigned stock, and the gear counts are re-broadcast. Dispatchers
        /// assigned to any district are kept without a message.
        /// </summary>
        public static void RemoveReservedMember(PersonResource member)
        {
            if (member is TeamMember teamMember)
            {
                if (!levelData.ReserveMembers.Contains(member))
                {
                    Debug.LogWarning("Can't remove member, that isn't in reserve");
                    return;
                }

                levelData.members.Remove(teamMember);

                if (teamMember.equippedGear != null)
                {
                    teamMember.equippedGear.assignedTo = null;
                    teamMember.equippedGear = null;
                    UpdateGearTypes();
                }
                UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
                
            }
            else if (member is Dispatcher dispatcher)
            {
                if (dispatcher.Districts.Count > 0)
                {
                    return;
                }
                if (!levelData.dispatchers.Contains(dispatcher))
                {
                    Debug.LogWarning("Can't remove member, that isn't in reserve");
                    return;
                }
                
                levelData.dispatchers.Remove(dispatcher);
                
                UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
            }
        }
        
        /// <summary>
        /// Removes the squad from the scene and returns its members and vehicle to the reserve. It
        /// then drops the squad from the list and from every unit group. Pass updateSquads false to
        /// batch list events, as ValidateSavedSquads does.
        /// </summary>
        public static void RemoveSquad(Squad squad, bool updateSquads = true)
        {
            // Iterates a copy so the loop is unaffected if AssignSquad changes squad.members.
            var members = new List<TeamMember>(squad.members);

            GameManager.instance.RemoveSquad(squad);

            foreach (var teamMember in members)
            {
                teamMember.AssignSquad(null);
                UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
            }

            // A vehicle whose type no longer resolves is not sent back to the reserve.
            if (squad.HasVehicle && squad.vehicle.VehicleType != null)
            {
                squad.vehicle.AssignSquad(null);
                UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);
            }

            levelData.squads.Remove(squad);
            RemoveSquadFromUnitGroup(squad);

            if (SquadListUpdate != null)
            {
                if (updateSquads)
                {
                    SquadListUpdate(levelData.squads, false);
                }
            }
            else
            {
                Debug.LogError("SquadListUpdate is null in RemoveSquad");
            }

            Debug.LogFormat("Squad {0} removed.", squad.Name);

            // Clears EmptySquad and memberToReplace without changing the filter.
            ResetEmptySquad(null, false);

            if (squad.Equals(EmptySquad))
            {
                EmptySquad = null;
            }

            if (squad.Equals(SelectedSquad))
            {
                SelectedSquad = null;
            }
        }

        /// <summary>
        /// unitGroups may hold null slots, which are skipped; the log numbers groups starting from
        /// 1.
        /// </summary>
        private static void RemoveSquadFromUnitGroup(Squad squad)
        {
            for (int j = 0; j < levelData.unitGroups.Length; j++)
            {
                if (levelData.unitGroups[j] == null) continue;
                if (levelData.unitGroups[j].Remove(squad))
                {
                    Debug.LogFormat("Squad {0} deleted from unit group {1}", squad.Name, j + 1);
                }
            }
        }

        #endregion

        #region create

        /// <summary>
        /// The new squad goes to index 0 with scrollDown true and becomes EmptySquad; the filter is
        /// reset and NewUnitCreated announces it.
        /// </summary>
        public static void CreateSquad()
        {
            var squad = new Squad(GenerateSquadId(levelData), false);
            levelData.squads.Insert(0, squad);

            if (SquadListUpdate != null)
            {
                SquadListUpdate(levelData.squads, true);
            }
            else
            {
                Debug.LogError("SquadListUpdate event is null in createSquad");
            }

            ResetEmptySquad(squad);
            UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);
            NewUnitCreated.SafeInvoke(squad);
        }

        /// <summary>
        /// Registers a ready-made squad without charging money. Its members, their equipped gear
        /// and its vehicle are added to the level collections, and it is then spawned with the
        /// given district, which may be null.
        /// </summary>
        public static void AddSquad(Squad squad, District district = null)
        {
            levelData.squads.Insert(0, squad);

            foreach (var member in squad.members)
            {
                levelData.members.Add(member);
                levelData.gears.Add(member.equippedGear);
            }

            levelData.vehicles.Add(squad.vehicle);

            if (SquadListUpdate != null)
            {
                SquadListUpdate(levelData.squads, false);
            }
            else
            {
                Debug.LogError("SquadListUpdate event is null in AddSquad");
            }

            GameManager.instance.SpawnSquad(squad, district);
        }

        /// <summary>
        /// Discards the squad under construction only while it has no vehicle; once one is
        /// assigned, the squad is kept.
        /// </summary>
        public static void DeleteCreatedSquad()
        {
            if (EmptySquad != null && !EmptySquad.HasVehicle)
            {
                levelData.squads.Remove(EmptySquad);

                if (SquadListUpdate != null)
                {
                    SquadListUpdate(levelData.squads, false);
                }
                else
                {
                    Debug.LogError("SquadListUpdate is null in DeleteCreatedSquad");
                }

                ResetEmptySquad();
            }
        }

        public static void UpdateSquadList()
        {
            if (SquadListUpdate != null)
            {
                SquadListUpdate(levelData.squads, false);
            }
        }
        
        /// <summary>
        /// Puts a vehicle into SelectedSquad, buying it first when buy is true. A replacement
        /// vehicle must use the same terrain as the current one and, if the squad has members, the
        /// same object type. Returns true only when the squad had no vehicle and is spawned for the
        /// first time; a swap respawns the squad and returns false, as do all rejections.
        /// </summary>
        public static bool Assign(VehicleInstance vehicle, bool buy = false)
        {
            if (SelectedSquad == null)
            {
                Debug.LogWarning("Cannot assign vehicle if no squad is selected");
                return false;
            }

            if (SelectedSquad.HasVehicle && SelectedSquad.vehicle.GetTerrainInt() != vehicle.GetTerrainInt())
            {
                DisplayWarningMessage(SelectedSquad,
                    LEManager.Get("text.descriptions.cantChangeVehicleType"),
                    false);
                return false;
            }

            var vehicleType = GameContent.instance.GetVehicleTypeById(vehicle.ofTypeId);
            var squadIsFree = false;

            Debug.LogFormat("Assign {0} to selected squad", vehicle.ofTypeId);

            if (SelectedSquad.HasVehicle)
            {
                if (SelectedSquad.members.Count < 1 || SelectedSquad.Type.Equals(vehicleType.Type))
                {
                    if (buy)
                    {
                        levelData.activeStatistics.SumBoughtUnits(vehicle.Type, 1);
                        levelData.activeStatistics.SumBoughtUnits(vehicle.ofTypeId, 1);
                        // Buy returns a new stored instance, so the passed vehicle serves only as
                        // a template for its type id.
                        vehicle = Buy(vehicle);
                    }
                    var oldVehicle = SelectedSquad.vehicle;
                    oldVehicle.AssignSquad(null);
                    UpdateVehicleReserve?.Invoke(levelData.ReserveVehicles);

                    var oldVehicleSeats = GameContent.instance.GetVehicleTypeById(oldVehicle.ofTypeId)
                        .TeammembersSeats;
                    var newVehicleseats = GameContent.instance.GetVehicleTypeById(vehicle.ofTypeId).TeammembersSeats;

                    // When the new vehicle has fewer seats, members are unassigned from the end
                    // until the rest fit: five members moving into three seats lose the last two.
                    // The counter throws on the twelfth pass through the loop.
                    if (oldVehicleSeats > newVehicleseats)
                    {
                        var member = SelectedSquad.members;
                        var f = 10;
                        while (member.Count > newVehicleseats)
                        {
                            member.Last().AssignSquad(null);
                            UpdateTeamMemberReserve?.Invoke(levelData.ReserveMembers);
                            if (f-- < 0)
                            {
                                throw new Exception("fuse Assign(vehicle)");
                            }
                                
                        }
                    }

                    vehicle.AssignSquad(SelectedSquad);
                    UpdateVehicleReserve?.Invoke(levelData.ReserveVehicles);

                    if (SquadUpdated != null)
                    {
                        SquadUpdated(SelectedSquad);
                    }

                    GameManager.instance.RemoveSquad(SelectedSquad);
                    GameManager.instance.SpawnSquad(SelectedSquad);
                }
                else
                {
                    string warningString = string.Empty;
                    try
                    {
                     // If formatting the localised text throws, the warning is shown with an empty
                     // string.
                     warningString = string.Format(LEManager.Get("text.descriptions.Can't assign a {0} vehicle in a {1} squad"),
                        ManagementObject.TranslatedType(vehicle.Type), SelectedSquad.TranslatedType);
                    }
                    catch
                    {
                        Debug.LogError("LEManager.Get string.Format");
                    }
                    DisplayWarningMessage?.Invoke(SelectedSquad, warningString, false);
                }
            }
            else
            {
                if (buy)
                {
                    levelData.activeStatistics.SumBoughtUnits(vehicle.Type, 1);
                    levelData.activeStatistics.SumBoughtUnits(vehicle.ofTypeId, 1);
                    vehicle = Buy(vehicle);
                }

                vehicle.AssignSquad(SelectedSquad);

                UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);

                if (SquadUpdated != null)
                {
                    SquadUpdated(SelectedSquad);
                }
                squadIsFree = true;
                // ViewData.SelectedDistrict is passed when it evaluates true, otherwise null.
                GameManager.instance.SpawnSquad(SelectedSquad, ViewData.SelectedDistrict? ViewData.SelectedDistrict : null);
            }

            return squadIsFree;
        }
        #endregion

        #endregion

        /// <summary>
        /// Takes a member out of action after harm on site; hp of 0 or below counts as death,
        /// anything higher as injury. Dogs and defuse robots keep their gear. Reinforcement squads
        /// skip statistics, death mails and the hospital list. A squad left empty, or with nobody
        /// who can be alone, is made dead and deselected, and when no non-water unit of its type
        /// remains the duty is force-finished.
        /// </summary>
        public static void TeamMemberInjured(TeamMember member, OnsiteScene onsite)
        {
            levelData.members.Remove(member);
            member.injured = true;
            // The byte cast keeps dutyNumber modulo 256, so duty 300 is stored as 44.
            member.injuredOnDutyNumber = (byte) levelData.dutyNumber;
            // The squad is read before AssignSquad(null) clears the member's reference to it.
            var squad = member.assignedSquad;
            member.AssignSquad(null);

            if (member is Dog || member is DefuseRobot)
            {
                Debug.Log("member is Dog || member is DefuseRobot not remove gear");
            }
            else
            {
                member.SetEmtyGear();
            }

            if (squad == null || !squad.reinforcements)
            {
                if (member.hp <= 0f)
                {
                    levelData.activeStatistics.SumDeathMembers(1);
                    levelData.activeStatistics.NotifyTeamMemberEvent(member, TeamMemberEvent.TeamMemberEventType.DEAD);
                    AddMail(Mails.KiaFamily(member));
                }
                else
                {
                    levelData.injuredMembers.Add(member);
                    levelData.activeStatistics.SumInjuredMember(1);
                    levelData.activeStatistics.NotifyTeamMemberEvent(member, TeamMemberEvent.TeamMemberEventType.INJURED);
                }
            }

            if (squad != null)
            {
                squad.RemoveTeamMember(member);

                if (!squad.reinforcements)
                {
                    if (member.hp <= 0f)
                    {
                        squad.deadMembers.Add(member, onsite);
                    }
                    else
                    {
                        squad.injuredMembers.Add(member);
                    }
                }
                
                if (squad.members.Count == 0 ||
                    !squad.members.ContainsBy(m => m.canBeAlone))
                {
                    if (squad.unit != null 
                        && GameManager.instance.selectedUnits.Contains(squad.unit))
                    {
                        GameManager.instance.selectedUnits.Remove(squad.unit);
                    }
                    if (squad.unit != null && squad.unit.atOnsite != null)
                    {
                        squad.unit.killedAtOnSite = squad.unit.atOnsite;
                        squad.unit.atOnsite.SquadKilled(squad);
                    }

                    squad.MakeDead();
                    
                    //is last?
                    if (GameManager.instance.GetFirstNonWaterUnitOfType(squad.Type) == null)
                    {              
                        GameManager.instance.ForceFinishDuty(
                            ForceFinishType.IGNORE_ALL,
                            true,
                            LostAllUnitsKey(squad.Type)
                        );   
                    }
                }

                SquadUpdated.SafeInvoke(squad);
            }
            
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
            UpdateTeamMemberHospitalized.SafeInvoke(levelData.injuredMembers);

            Debug.LogFormat("Teammember {0} from {1} was injured", member.appearance.FullName, squad == null ? "(null)" : squad.Name);
        }

        /// <summary>
        /// Any type other than MEDICAL or FIRE maps to the police key.
        /// </summary>
        public static string LostAllUnitsKey(ManagementObject.ObjectType type)
        {
            switch (type)
            {
                case ManagementObject.ObjectType.MEDICAL: return "lostAllUnitsMedics";
                case ManagementObject.ObjectType.FIRE: return "lostAllUnitsFire";
                default: return "lostAllUnitsPolice";
            }
        }

        /// <summary>
        /// Removes the member from the active list and from their squad. Unlike TeamMemberInjured,
        /// it records no statistics and leaves the hospital and pandemic lists untouched.
        /// </summary>
        public static void TeamMemberSikness(TeamMember member)
        {
            levelData.members.Remove(member);
            var squad = member.assignedSquad;
            member.AssignSquad(null);

            if (squad != null)
            {
                squad.RemoveTeamMember(member);
                SquadUpdated.SafeInvoke(squad);
            }
        }

        public static void InvokeUpdateTeamMemberpandemic()
        {
            UpdateTeamMemberPandemic.SafeInvoke(levelData.pandemicIllMembers);
        }

        /// <summary>
        /// Counts the death only for a non-reinforcement squad whose deadMembers has no entry for
        /// the member yet, so a death already recorded by TeamMemberInjured is not counted twice. A
        /// squad-level injured entry moves to deadMembers. The member always leaves the hospital
        /// list.
        /// </summary>
        public static void TeamMemberDied(TeamMember member, Squad squad, OnsiteScene onsite)
        {
            if (squad != null && !squad.reinforcements && !squad.deadMembers.ContainsKey(member))
            {
                levelData.activeStatistics.SumDeathMembers(1);
                levelData.activeStatistics.NotifyTeamMemberEvent(member, TeamMemberEvent.TeamMemberEventType.DEAD);
                AddMail(Mails.KiaFamily(member));

                if (squad.injuredMembers.Contains(member))
                {
                    squad.injuredMembers.Remove(member);
                }

                squad.deadMembers.Add(member, onsite);
            }

            if (levelData.injuredMembers.Contains(member))
            {
                levelData.injuredMembers.Remove(member);
            }
        }


        public static void UpdateTeamMemberReserveContents()
        {
            // Emit team members reserve update event
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
        }

        /// <summary>
        /// Needs a district selected in ViewData; otherwise it only logs an error. Buying counts
        /// the dispatcher in statistics and charges its price before assignment. Both branches send
        /// the same shop and reserve updates, and the first also clears memberToReplace.
        /// DispatcherAssigned is invoked directly, so it needs a listener.
        /// </summary>
        public static void Assign(Dispatcher dispatcher, bool buy)
        {
            if (ViewData.SelectedDistrict != null)
            {
                if (buy)
                {
                    levelData.activeStatistics.SumBoughtDispatcher(1);
                    Buy(dispatcher);
                }

                dispatcher.AssignToArea(ViewData.SelectedDistrict);

                if (memberToReplace != null)
                {
                    // Emit team members data update event
                    UpdateTeamMemberShop?.Invoke(levelData.buyableMembers);

                    UpdateTeamMemberReserve?.Invoke(levelData.ReserveMembers);

                    memberToReplace = null;
                }
                else
                {
                    UpdateTeamMemberShop.SafeInvoke(levelData.buyableMembers);
                    UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);
                }

                DispatcherAssigned(ViewData.SelectedDistrict, dispatcher, true);

                Debug.LogFormat("Dispatcher {0} assigned to {1}", dispatcher.appearance.FullName, ViewData.SelectedDistrict.DistrictName);
            }
            else
            {
                Debug.LogError("No district selected to assign dispatcher!");
            }
        }

        /// <summary>
        /// Equips SelectedMember with gear of this type; soldiers get a warning instead. The gear
        /// type must match the member's type or be the enum's default value, which passes for any
        /// member. Without buy, an unassigned instance from stock is used, and nothing happens if
        /// none is left. With buy, a new instance is always bought, even when stock exists.
        /// </summary>
        public static void Assign(GearType gear, bool buy)
        {
            if (SelectedMember == null)
            {
                return;
            }

            GearInstance gearInstance = null;

            if (SelectedMember is Soldier)
            {
                var warningString = LEManager.Get("text.descriptions.SoldierGearWarning");
                DisplayWarningMessage(SelectedMember.assignedSquad, warningString, false);
                return;
            }

            if (SelectedMember.type == gear.Type || gear.Type == default(ManagementObject.ObjectType))
            {

                if (UnassignedGearCount(gear) > 0 && !buy)
                {
                    gearInstance = levelData.gears.First(g => g.GearType.Equals(gear) && g.assignedTo == null);
                }
                else if(buy)
                {
                    gearInstance = Buy(gear);
                }
                else
                {
                    return;
                }

                SelectedMember.AssignGear(gearInstance);
                // GearAssigned is invoked directly and needs a listener, or this throws
                // NullReferenceException.
                GearAssigned(gearInstance, SelectedMember, SelectedSquad, true);
                UpdateGearTypes();

                Debug.LogFormat("Gear {0} assigned to {1}", gearInstance.ofTypeId, SelectedMember.appearance.FullName);
            }
            else
            {
                var warningString = LEManager.GetFormat("text.descriptions.Can't assign a {0} gear in a {1} team member",
                    ManagementObject.TranslatedType(gear.Type), ManagementObject.TranslatedType(SelectedMember.type));
                DisplayWarningMessage(SelectedMember.assignedSquad, warningString, false);
            }
        }
        
        /// <summary>
        /// Sends the unassigned count for each gear type that still has an instance in
        /// levelData.gears; types with no instances left get no event.
        /// </summary>
        public static void UpdateGearTypes()
        {
            foreach (var gearType in GetAllGearTypes())
            {
                GearUpdated?.Invoke(gearType, UnassignedGearCount(gearType));
            }
        }
        
        /// <summary>
        /// Also clears SelectedMember and memberToReplace when they point at this member, so later
        /// assignments cannot act on someone who has left the squad.
        /// </summary>
        public static void Unassign(Squad squad, TeamMember member)
        {
            member.AssignSquad(null);

            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            if (SelectedMember != null && SelectedMember.Equals(member))
            {
                SelectedMember = null;
            }

            if (memberToReplace != null && memberToReplace.Equals(member))
            {
                memberToReplace = null;
            }

            SquadUpdated.SafeInvoke(squad);
            Debug.LogFormat("Teammember {0} unassigned from {1}", member.appearance.FullName, squad == null ? "(null)" : squad.Name);
        }

        public static bool UnitIsFull()
        {
            // A full squad still accepts a member while a replacement is pending, because that
            // swaps members rather than adding one.
            return !HasFreeSeats(1) && memberToReplace == null;
        }

        /// <summary>
        /// Checks run in order: the member's type must match the squad's (soldiers are exempt from
        /// this one), soldiers join only ARMY squads, and a seat must be free unless a replacement
        /// is pending. Payment comes before placement, then the member either replaces
        /// memberToReplace or takes a free seat. The final log runs even when a check failed.
        /// </summary>
        public static void Assign(TeamMember member, bool buy = false, bool changeFilterToTeamMemberType = false)
        {
            if (member == null)
            {
                Debug.LogError("Can't assign null member");
                return;
            }

            if (SelectedSquad == null)
            {
                Debug.LogWarningFormat("Can't assign member {0} if vehicle is not selected", member.OccupationName);
                return;
            }
            if (!Equals(SelectedSquad.Type, member.type) && !(member is Soldier))
            {
                EmitMemberTypeError(member);
            }
            else if (member is Soldier && SelectedSquad.Type != ManagementObject.ObjectType.ARMY)
            {
                EmitMemberTypeError(member);
            }
            else if (!HasFreeSeats(1) && memberToReplace == null)
            {
                DisplayWarningMessage(SelectedSquad, LEManager.Get("text.descriptions.This squad is full"), false);
            }
            else
            {
                if (buy)
                {
                    Buy(member);
                }
                if (memberToReplace != null)
                {
                    AssignReplaceMembers(member);
                }
                else
                {
                    AssignToSelectedSquad(member, changeFilterToTeamMemberType);
                }
            }
            var memberFullName = member == null ||  member.appearance == null ? "unnamed" : member.appearance.FullName;
            Debug.LogFormat("Teammember {0} assigned to {1}", memberFullName, SelectedSquad.Name);
        }

        private static bool HasFreeSeats(int seats)
        {
            // Three members with MaxMemberCount 4 give 3 + 1 <= 4, which is true; with four
            // members the result is false.
            return SelectedSquad.members.Count + seats <= SelectedSquad.MaxMemberCount;
        }
        
        /// <summary>
        /// SquadUpdated is invoked directly and needs a listener; when asked, the filter switches
        /// to the member's type.
        /// </summary>
        private static void AssignToSelectedSquad(TeamMember member, bool changeFilter)
        {
            member.AssignSquad(SelectedSquad);

            UpdateTeamMemberShop.SafeInvoke(levelData.buyableMembers);
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            SquadUpdated(SelectedSquad);

            if (changeFilter)
            {
                ViewData.ChangeFilter(false, member.type);
            }
        }
        
        /// <summary>
        /// Always switches the filter to the member's type and clears the replacement target.
        /// </summary>
        private static void AssignReplaceMembers(TeamMember member)
        {
            member.ReplaceMember(memberToReplace);

            UpdateTeamMemberShop.SafeInvoke(levelData.buyableMembers);
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            SquadUpdated(SelectedSquad);
            ViewData.ChangeFilter(false, member.type);
            memberToReplace = null;
        }

        /// <summary>
        /// If formatting the localised text throws, the warning is shown with an empty string.
        /// </summary>
        private static void EmitMemberTypeError(TeamMember member)
        {
            string warningString = string.Empty;
            try
            {
              warningString = string.Format(LEManager.Get("text.descriptions.Can't put a {0} team member in a {1} squad"),
                    ManagementObject.TranslatedType(member.type), SelectedSquad.TranslatedType);
            }
            catch
            {
                Debug.LogError("LEManager.Get string.Format");
            }
            
            DisplayWarningMessage(SelectedSquad, warningString, false);
        }

        #region funds

        public static bool CanBuy(IBuyable item)
        {
            // An exact balance is enough: 500 money buys an item priced at 500.
            return levelData.Money >= item.Price;
        }

        public static bool CanBuy(int price)
        {
            return levelData.Money >= price;
        }

        /// <summary>
        /// The one Buy overload that checks funds; when funds fall short it charges nothing and
        /// returns false.
        /// </summary>
        public static bool Buy(IBuyable item)
        {
            if (!CanBuy(item))
            {
                return false;
            }

            SubtractMoney(item.Price);
            return true;
        }

        /// <summary>
        /// With a member list, builds the squad piece by piece. CreateSquad makes it the selected
        /// squad, then the vehicle, each member and each gear type are bought through the Assign
        /// overloads, so the cost is the sum of their prices. Without a list, only the squad's
        /// price is charged: in reputation for ARMY squads, in money otherwise.
        /// </summary>
        public static void Buy(PredefinedSquad predefinedSquad,
            List<UI.management.PredefinedSquadTeamMember> teamMembers = null)
        {
            if (teamMembers != null)
            {
                CreateSquad();
                SelectedSquad = EmptySquad;
                var vehicle = new VehicleInstance(predefinedSquad.vehicleType);
                Assign(vehicle, true);

                foreach (var item in teamMembers)
                {
                    // Clears the member's current gear; the gear type from the list is then bought
                    // and equipped through SelectedMember.
                    item.teamMember.AssignGear(null);
                    Assign(item.teamMember, true, false);
                    SelectedMember = item.teamMember;
                    Assign(item.gearType, true);
                }

                //Send event for buying predefined squad from the shop
                if (SquadUpdated != null)
                {
                    SquadUpdated(SelectedSquad);
                }
                else
                {
                    Debug.LogError("SquadUpdated event is null in Buy()");
                }

                //Send event for adding bought predefined squad to the squad list
                if (SquadListUpdate != null)
                {
                    SquadListUpdate(levelData.squads, true);
                }
                else
                {
                    Debug.LogError("SquadListUpdate event is null in Buy()");
                }

                //Send event for removing predefinedSquad from the shop
                if (PredefinedSquadUpdated != null)
                {
                    PredefinedSquadUpdated(predefinedSquad);
                }
                else
                {
                    Debug.LogError("PredefinedSquadUpdated event is null in Buy()");
                }

                //Send event for updating the list of predefined squads in the shop
                if (PredefinedSquadListUpdate != null)
                {
                    PredefinedSquadListUpdate();
                }
                else
                {
                    Debug.LogError("PredefinedSquadListUpdate event is null in Buy()");
                }
            }
            else
            {
                if (predefinedSquad.type == ManagementObject.ObjectType.ARMY)
                {
                    AddReputation(-predefinedSquad.Price, ReputationInfo.Reason.army);
                }
                else
                {
                    SubtractMoney(predefinedSquad.Price);
                }
            }

            Debug.LogFormat("Bought predefined squad {0}", predefinedSquad == null ? "(null)" : predefinedSquad.id);
        }

        /// <summary>
        /// Charges the type's price, announces the type id and stores a new instance stamped with
        /// the current duty number. The argument is read only for its type id.
        /// </summary>
        public static VehicleInstance Buy(VehicleInstance vehicle)
        {
            var type = GameContent.instance.GetVehicleTypeById(vehicle.ofTypeId);

            SubtractMoney(type.Price);

            ItemBought.SafeInvoke(type.Id);

            var result = new VehicleInstance(type.Id);
            result.boughtOnDutyNumber = DutyNumber;
            levelData.vehicles.Add(result);

            return result;
        }

        public static void Sell(VehicleInstance vehicle)
        {
            var type = GameContent.instance.GetVehicleTypeById(vehicle.ofTypeId);

            // Refunds half the type price using integer division: a price of 1501 returns 750.
            AddMoney(type.Price / 2);
            levelData.vehicles.Remove(vehicle);
            UpdateVehicleReserve.SafeInvoke(levelData.ReserveVehicles);
            Debug.LogFormat("Sold vehicle {0}", vehicle.ofTypeId);
        }

        public static void Sell(FacilityObject facilityObject)
        {
            // The refund is always given; a stored instance is removed only if one has the same
            // Id.
            AddMoney(facilityObject.Price / 2);

            var instance = levelData.FacilityInstances.FirstOrDefault(i => i.Id == facilityObject.Id);

            if (instance != null)
            {
                levelData.FacilityInstances.Remove(instance);
            }

            facilityObject.OnSold();

            Debug.LogFormat("Sold facility object {0}", facilityObject.name);
        }

        /// <summary>
        /// Requires an unassigned instance of this type in stock, since First throws
        /// InvalidOperationException when none exists.
        /// </summary>
        public static void Sell(GearType gearType)
        {
            AddMoney(gearType.Price / 2);
            levelData.gears.Remove(
                levelData.gears.First(g => g.assignedTo == null && g.ofTypeId.Equals(gearType.Id)));
            UpdateGearTypes();
            Debug.LogFormat("Sold gear {0}", gearType.Id);
        }

        /// <summary>
        /// Charges without a funds check, announces the id and adds the new instance to stock,
        /// unassigned.
        /// </summary>
        public static GearInstance Buy(GearType gear)
        {
            SubtractMoney(gear.Price);
            ItemBought.SafeInvoke(gear.Id);
            var result = new GearInstance(gear.Id);
            levelData.gears.Add(result);

            Debug.LogFormat("Bought new gear {0}", gear.Id);
            return result;
        }

        /// <summary>
        /// Returns the first stored instance with this type id that nobody wears; otherwise, or
        /// without level data, it returns null.
        /// </summary>
        public static GearInstance GetGearNotAssign(string id)
        {
            if (levelData != null)
            {
                foreach (var gear in levelData.gears)
                {
                    if (gear != null && gear.GearType.Id == id && gear.assignedTo == null)
                    {
                        return gear;
                    }
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Charges without a funds check and removes the person from the shop list. Team members
        /// join levelData.members and their equipped gear joins the stock, while dispatchers join
        /// levelData.dispatchers. Only human team members trigger a hiring mail.
        /// </summary>
        public static void Buy(PersonResource person)
        {
            levelData.buyableMembers.Remove(person);
            SubtractMoney(person.Price);

            if (person is TeamMember)
            {
                var member = (TeamMember)person;
                levelData.members.Add(member);

                if (member.equippedGear != null)
                {
                    levelData.gears.Add(member.equippedGear);
                }
            }
            else if (person is Dispatcher)
            {
                levelData.dispatchers.Add((Dispatcher)person);
            }

            if (person is TeamMember && ((TeamMember)person).isHuman)
            {
                AddMail(Mails.Hired((TeamMember)person, levelData));
            }

            if (PredefinedSquadListUpdate != null)
            {
                PredefinedSquadListUpdate();
            }
            
            Debug.LogFormat("Bought new temmember {0} ({1})", person.appearance.FullName, person.GetObjectTypeId());
        }

        /// <summary>
        /// Leaves the statistics unchanged; callers that need income tracked record it themselves,
        /// as GiveTicket does.
        /// </summary>
        public static void AddMoney(int amount)
        {
            levelData.Money += amount;
            MoneyUpdated.SafeInvoke(levelData.Money);
            Debug.LogFormat("Money earned +{0}", amount);
        }

        /// <summary>
        /// Also counted as a mission reward, which GetIncomes adds in.
        /// </summary>
        public static void AddMoneyReward(int amount)
        {
            levelData.Money += amount;
            levelData.activeStatistics.SumMissionRewards(amount);
            MoneyUpdated.SafeInvoke(levelData.Money);
            Debug.LogFormat("Money earned from mission +{0}", amount);
        }

        /// <summary>
        /// Every deduction is also counted as spent money, and no lower bound on the balance is
        /// applied.
        /// </summary>
        public static void SubtractMoney(int amount)
        {
            levelData.Money -= amount;
            levelData.activeStatistics.SumSpentMoney(amount);
            MoneyUpdated.SafeInvoke(levelData.Money);
            Debug.LogFormat("Money spent -{0}", amount);
        }

        /// <summary>
        /// Recalculates the financial awards before reading them. A base income of 1000, awards of
        /// 200 and rewards of 300 give 1500.
        /// </summary>
        public static int GetIncomes()
        {
            levelData.activeStatistics.CalculateFinancialAwards();
            return levelData.baseIncome + levelData.activeStatistics.GetFinancialAwards+ levelData.activeStatistics.GetMissionRewards;
        }
        public static int GetBoughtUnitCount(ManagementObject.ObjectType type)
        {
            return levelData.activeStatistics.GetBoughtUnitsOfTypeCount(type);
        }

        public static int GetBoughtDispatcherCount()
        {
            return levelData.activeStatistics.GetBoughtDispatcherCount;
        }

        public static int GetCosts()
        {
            return GetMembersSalaries() + GetVehiclesMaintenance();
        }

        /// <summary>
        /// The flag limits only squad members and vehicles; injured members and dispatcher salaries
        /// are included in full.
        /// </summary>
        public static int GetCostsOfSquadsInField()
        {
            return GetMembersSalaries(true) + GetVehiclesMaintenance(true);
        }

        /// <summary>
        /// Incomes of 1500, tickets of 50, costs of 900 and an overtime penalty of 100 give 1500 +
        /// 50 - 900 - 100 = 550.
        /// </summary>
        public static int GetTotalProfit()
        {
            return GetIncomes() + levelData.activeStatistics.GetTicketsGivenValue - GetCosts() - levelData.activeStatistics.OvertimePenalty;
        }

        /// <summary>
        /// Adds salaries of squad members, of injured members whose injuredOnDutyNumber equals
        /// dutyNumber - 1, and of dispatchers from the DispatchersManager. The flag restricts only
        /// the squad part.
        /// </summary>
        public static int GetMembersSalaries(bool onlySquadOutSiteBase = false)
        {
            var cost = 0;

            foreach (var squad in levelData.squads)
            {
                if (onlySquadOutSiteBase)
                {
                    if (!squad.isInBase)
                    {
                        cost += squad.members.Sum(member => member.GetSalary());
                    }
                }
                else
                {
                    cost += squad.members.Sum(member => member.GetSalary());
                }
            }

            cost += levelData.injuredMembers.Where(m => m.injuredOnDutyNumber == levelData.dutyNumber - 1)
                .Sum(member => member.GetSalary());
            
            cost += GameManager.instance.DispatchersManager.GetDispatchersSalaries();

            return cost;
        }

        /// <summary>
        /// Each squad counted needs a vehicle, since squad.vehicle is read without a check.
        /// </summary>
        public static int GetVehiclesMaintenance(bool onlySquadsOutSideBase = false)
        {
            var cost = 0;

            foreach (var squad in levelData.squads)
            {
                if(onlySquadsOutSideBase)
                {
                    if(!squad.isInBase)
                    {
                        cost += squad.vehicle.GetMaintenance();
                    }
                }
                else
                {
                    cost += squad.vehicle.GetMaintenance();
                }
            }

            return cost;
        }
        #endregion

        #region career points
        
        internal static int GetCareerPointsFromEfficincy(int efficientPrecent)
        {
            // The mapping from efficiency percent to points lives entirely in the dev config.
            return Config.instance.devConfig.game.careerPointsConfig.GetCareerPointsFromEfficincy(efficientPrecent);
        }

        /// <summary>
        /// Requires campaignData, whose isCampaignPlay flag is sent with every career point event.
        /// </summary>
        public static void AddCareerPoints(int amount)
        {
            levelData.CareerPoints += amount;
            CareerPointsUpdated.SafeInvoke(levelData.campaignData.isCampaignPlay, levelData.CareerPoints);
            Debug.LogFormat("Earned career points +{0}", amount);
        }

        public static void RemoveCareerPoints(int amount)
        {
            // No lower bound is applied, so the total can drop below zero.
            levelData.CareerPoints -= amount;
            CareerPointsUpdated.SafeInvoke(levelData.campaignData.isCampaignPlay, levelData.CareerPoints);
            Debug.LogFormat("Spent career points -{0}", amount);
        }

        public static void SetCareerPoints(int amount)
        {
            levelData.CareerPoints = amount;
            CareerPointsUpdated.SafeInvoke(levelData.campaignData.isCampaignPlay, levelData.CareerPoints);
            Debug.LogFormat("Career points set to {0}", amount);
        }
        #endregion

        #region selection

        public static void SelectMember(TeamMember member)
        {
            SelectedMember = member;
        }

        public static void SelectSquad(Squad squad)
        {
            // Selecting a squad this way cancels any pending replacement.
            SelectedSquad = squad;
            memberToReplace = null;
        }

        public static void SelectSquad(Squad squad, TeamMember member)
        {
            SelectedSquad = squad;
            // Marks member as the one the next Assign(TeamMember) replaces.
            memberToReplace = member;
        }

        #endregion

        #region gear helper methods

        /// <summary>
        /// Counts unworn stored instances whose type, looked up by id, is the same object as
        /// gearType; UnassignedGearCount counts through GearType.Equals instead.
        /// </summary>
        public static int GetGearReserveCount(GearType gearType)
        {
            var result = 0;

            foreach (var gear in levelData.gears)
            {
                var type = GameContent.instance.GetGearTypeById(gear.ofTypeId);

                if (type == gearType && gear.assignedTo == null)
                {
                    result += 1;
                }
            }

            return result;
        }

        public static int UnassignedGearCount(GearType gearType)
        {
            int count = 0;

            foreach (GearInstance gear in levelData.gears)
            {
                if (gear.assignedTo == null && gear.GearType.Equals(gearType))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counterpart of UnassignedGearCount, counting only the instances someone wears.
        /// </summary>
        public static int EquippedGearCount(GearType gearType)
        {
            int count = 0;

            foreach (GearInstance gear in levelData.gears)
            {
                if (gear.assignedTo != null && gear.GearType.Equals(gearType))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Replaces every instance of oldGear, worn or in stock, with a fresh newGear instance and
        /// re-equips wearers. The backward loop never revisits the new instances appended at the
        /// end.
        /// </summary>
        public static void ReplaceAllEquippedGears(GearType oldGear, GearType newGear)
        {
            for (int i = levelData.gears.Count - 1; i >= 0; i--)
            {
                GearInstance gearInstance = levelData.gears[i];

                if (gearInstance.GearType.Equals(oldGear))
                {
                    GearInstance newGearInstance = newGear.MakeInstance();
                    levelData.gears.RemoveAt(i);
                    levelData.gears.Add(newGearInstance);

                    if (gearInstance.assignedTo != null)
                    {
                        gearInstance.assignedTo.AssignGear(newGearInstance);
                    }
                }
            }

            UpdateGearTypes();
        }

        /// <summary>
        /// Calls AssignGear again on every wearer of an instance of this type, then refreshes the
        /// gear counts.
        /// </summary>
        public static void ReAssigneeGear(GearType gearType)
        {
            foreach (GearInstance gear in levelData.gears)
            {
                if (gear.assignedTo != null && gear.GearType.Equals(gearType))
                {
                    gear.assignedTo.AssignGear(gear);
                }
            }

            UpdateGearTypes();
        }


        /// <summary>
        /// Returns the distinct gear types in the order they first appear in stock.
        /// </summary>
        private static List<GearType> GetAllGearTypes()
        {
            var allGearTypes = new List<GearType>();

            foreach (var gearInstance in levelData.gears)
            {
                GearType gearType = GameContent.instance.GetGearTypeById(gearInstance.ofTypeId);

                if (!allGearTypes.Contains(gearType))
                {
                    allGearTypes.Add(gearType);
                }
            }

            return allGearTypes;
        }
        
        /// <summary>
        /// Keeps only types with at least one unassigned instance, in the order GetAllGearTypes
        /// gives.
        /// </summary>
        public static List<GearType> GetReserveGearTypes()
        {
            var reserveGearTypes = GetAllGearTypes();
            var gearTypesInReserveList = new List<GearType>();

            foreach (GearInstance gearInstance in levelData.gears)
            {
                GearType gearType = GameContent.instance.GetGearTypeById(gearInstance.ofTypeId);

                if (gearInstance.assignedTo == null && !gearTypesInReserveList.Contains(gearType))
                {
                    gearTypesInReserveList.Add(gearType);
                }
            }

            for (int i = reserveGearTypes.Count - 1; i >= 0; i--)
            {
                if (!gearTypesInReserveList.Contains(reserveGearTypes[i]))
                {
                    reserveGearTypes.Remove(reserveGearTypes[i]);
                }
            }

            return reserveGearTypes;
        }

        #endregion

        /// <summary>
        /// Adds healAmount to each hospitalised member's hp, clamped to 0..100. For example, 70
        /// plus 40 reaches 100 and discharges the member, while 50 plus 40 gives 90 and adds a
        /// hospital day. Discharges run in a second loop because removing from injuredMembers
        /// during its foreach would throw. Returns without events when nobody is discharged.
        /// </summary>
        public static void HealMembers()
        {
            var healedMembers = new List<TeamMember>();

            foreach (var member in levelData.injuredMembers)
            {
                member.hp = Mathf.Clamp(member.hp + Config.instance.devConfig.game.healAmount, 0f, 100f);

                if (member.hp == 100f)
                {
                    //Add healed member to list
                    healedMembers.Add(member);
                }
                else
                {
                    member.daysAtHospital++;
                    
                }
            }

            //If no one from injured members was healed return
            if (healedMembers.Count == 0)
            {
                return;
            }

            //Notify all healed members
            foreach (var member in healedMembers)
            {
                Notifications.instance.Show(
                    LEManager.GetFormat("text.descriptions.TeamMemberHealed", member.appearance.FullName),
                    NotificationType.INFO, 3f);
                
                levelData.injuredMembers.Remove(member);
                member.SetAsHealed();
                levelData.members.Add(member);
                Debug.LogFormat("Member {0} ({1}) is out of hospital", member.appearance.FullName, member.GetObjectTypeId());
            }

            //Emit teammember reserve update event
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            //Emit teammember hospitalized update event
            UpdateTeamMemberHospitalized.SafeInvoke(levelData.injuredMembers);
        }

        /// <summary>
        /// Members with 0 or fewer sickness days left are cured and returned to the active list,
        /// and their saved gear is restored. No events are sent when nobody is cured.
        /// </summary>
        public static void HealPandemic()
        {
            var healedMembers = new List<TeamMember>();

            foreach (var member in levelData.pandemicIllMembers)
            {
                if (member.GetDaysToHealFroomSinkness() <= 0)
                {
                    member.sickness = false;
                    member.sickenstDutyNumber = 0;
                    healedMembers.Add(member);
                }
            }

            //If no one from ill members was healed return
            if (healedMembers.Count == 0)
            {
                return;
            }

            //Notify all healed members
            foreach (var member in healedMembers)
            {
                Notifications.instance.Show(
                    LEManager.GetFormat("text.descriptions.TeamMemberHealed", member.appearance.FullName),
                    NotificationType.INFO, 3f);
                levelData.pandemicIllMembers.Remove(member);
                levelData.members.Add(member);
                Debug.LogFormat("Member {0} ({1}) is out of Pandemic", member.appearance.FullName, member.GetObjectTypeId());
                member.RestoreGear();
            }

            //Emit teammember reserve update event
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            //Emit teammember pandemic update event
            UpdateTeamMemberPandemic.SafeInvoke(levelData.pandemicIllMembers);
        }
        /// <summary>
        /// Re-sends both lists without changing them.
        /// </summary>
        public static void UpdateInjuredMembersList()
        {
            //Emit teammember reserve update event
            UpdateTeamMemberReserve.SafeInvoke(levelData.ReserveMembers);

            //Emit teammember hospitalized update event
            UpdateTeamMemberHospitalized.SafeInvoke(levelData.injuredMembers);
        }
        #region reputation
        /// <summary>
        /// Records the change in the active statistics when they exist, then raises both reputation
        /// events even without level data.
        /// </summary>
        public static void AddReputation(float value, ReputationInfo.Reason reason, string sceneTitle = null)
        {
            if (levelData != null && levelData.activeStatistics != null)
            {
                levelData.activeStatistics.SumOpinion(value);
            }
            else
            {
                Debug.LogWarning("Active statistics are null");
            }

            ReputationInfo repInfo = new ReputationInfo()
            {
                changeReputation = value,
                sceneTitle = sceneTitle,
                reason = reason
            };
            ReputationChanged2.SafeInvoke(repInfo);
            ReputationChanged.SafeInvoke(value);
            Debug.LogFormat("Earned reputation {0} [{1}]", value, reason);
        }

        /// <summary>
        /// Sums opinion over the last dutyNumber recorded duties, plus the active one when it is
        /// not among them.
        /// </summary>
        public static float GetTotalReputation()
        {
            return GetStatsFromLastDuties(levelData.dutyNumber).GetOpinion;
        }
        #endregion

        #region progress
        public static ProgressData GetProgressData()
        {
            // Without level data, the shared DEFAULT_PROGRESS instance is returned.
            if (levelData == null)
            {
                return DEFAULT_PROGRESS;
            }

            return levelData.progressData;
        }

        public static void UnlockFeature(ProgressUnlocks featureToUnlock)
        {
            levelData.progressData.Unlock(featureToUnlock);
            Debug.LogFormat("Unlocked feature {0}", featureToUnlock);
        }
        #endregion
        #region story modules
        public static LevelData GetLevelData()
        {
            return levelData;
        }

        public static bool ActivateStoryModule(string id)
        {
            // Looks the module up by exact id; when none matches, it logs an error and returns
            // false.
            StoryModule storyModLevel = levelData.storyModulesList.FirstOrDefault(sm => sm.id.Equals(id));

            if (storyModLevel == null)
            {
                Debug.LogErrorFormat("No story module with id = {0}", id);
                return false;
            }

            Debug.LogFormat("Activated story module {0}", id);
            storyModLevel.Activate();

            return true;
        }
        #endregion

        #region stage
        /// <summary>
        /// readyToPromotion acts as a latch: the stage rises by one only on the call that sets it,
        /// and later calls do nothing while it stays true.
        /// </summary>
        public static void Promote()
        {
            if (levelData.readyToPromotion == false)
            {
                levelData.readyToPromotion = true;
                levelData.stage++;
                Debug.Log("Player was promoted");
            }
        }

        /// <summary>
        /// Stores the stage as given, with no range check.
        /// </summary>
        public static void SetStage(int stage)
        {
            levelData.stage = stage;
            Debug.LogFormat("Stage set to {0}", levelData.stage);
        }

        #endregion
        #region calls
        /// <summary>
        /// Falls back to stage 1 without level data.
        /// </summary>
        public static int GetStage()
        {
            if (levelData != null)
            {
                return levelData.stage;
            }

            return 1;
        }

        /// <summary>
        /// Returns lastDutyStage, or 0 without level data.
        /// </summary>
        public static int GetZombieStage()
        {
            if (levelData != null)
            {
                return levelData.lastDutyStage;
            }

            return 0;
        }

        #endregion

        #region squads
        /// <summary>
        /// The generator may return null; then nothing is added and null is returned. Otherwise the
        /// squad is added and spawned through AddSquad without charging money.
        /// </summary>
        public static Squad AddRandomSquad(ManagementObject.ObjectType squadType)
        {
            var initialSquadGenerator = new InitialSquadGenerator();
            var squad = initialSquadGenerator.GenerateRandom(levelData, squadType);

            if (squad != null)
            {
                AddSquad(squad, null);
            }

            Debug.LogFormat("Random squad added of type {0}", squadType);
            return squad;
        }
        #endregion

        internal static int GetCurrentSpending()
        {
            // Money spent so far in the active duty's statistics.
            return levelData.activeStatistics.GetSpentMoney;
        }

        /// <summary>
        /// Marks every objective with this id, not just the first, and raises no event.
        /// </summary>
        public static void FinishMission(string id)
        {
            foreach(var objective in levelData.allObjectives)
            {
                if(objective != null && objective.Id == id)
                {
                    objective.CompletionState = ObjectiveCompletionState.WILL_FINISH_WITH_SUCCESS;
                }
            }
        }

        /// <summary>
        /// Hands each static event and its name to VerifyUnhooked. Static events keep their
        /// handlers across scenes until they are removed.
        /// </summary>
        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(MoneyUpdated, nameof(MoneyUpdated));
            VerifyEventHandlers.VerifyUnhooked(CareerPointsUpdated, nameof(CareerPointsUpdated));
            VerifyEventHandlers.VerifyUnhooked(SquadListUpdate, nameof(SquadListUpdate));
            VerifyEventHandlers.VerifyUnhooked(SquadUpdated, nameof(SquadUpdated));
            VerifyEventHandlers.VerifyUnhooked(PredefinedSquadListUpdate, nameof(PredefinedSquadListUpdate));
            VerifyEventHandlers.VerifyUnhooked(PredefinedSquadUpdated, nameof(PredefinedSquadUpdated));
            VerifyEventHandlers.VerifyUnhooked(UpdateTeamMemberShop, nameof(UpdateTeamMemberShop));
            VerifyEventHandlers.VerifyUnhooked(UpdateTeamMemberReserve, nameof(UpdateTeamMemberReserve));
            VerifyEventHandlers.VerifyUnhooked(UpdateTeamMemberHospitalized, nameof(UpdateTeamMemberHospitalized));
            VerifyEventHandlers.VerifyUnhooked(UpdateTeamMemberPandemic, nameof(UpdateTeamMemberPandemic));
            VerifyEventHandlers.VerifyUnhooked(UpdateVehicleReserve, nameof(UpdateVehicleReserve));
            VerifyEventHandlers.VerifyUnhooked(UpdateVehicleShop, nameof(UpdateVehicleShop));
            VerifyEventHandlers.VerifyUnhooked(GeneralStatsListUpdate, nameof(GeneralStatsListUpdate));
            VerifyEventHandlers.VerifyUnhooked(IncidentStatsListUpdate, nameof(IncidentStatsListUpdate));
            VerifyEventHandlers.VerifyUnhooked(GearUpdated, nameof(GearUpdated));
            VerifyEventHandlers.VerifyUnhooked(GearAssigned, nameof(GearAssigned));
            VerifyEventHandlers.VerifyUnhooked(DisplayWarningMessage, nameof(DisplayWarningMessage));
            VerifyEventHandlers.VerifyUnhooked(DispatcherAssigned, nameof(DispatcherAssigned));
            VerifyEventHandlers.VerifyUnhooked(GameObjectivesChanged, nameof(GameObjectivesChanged));
            VerifyEventHandlers.VerifyUnhooked(ObjectiveUpdated, nameof(ObjectiveUpdated));
            VerifyEventHandlers.VerifyUnhooked(CityAreaChanged, nameof(CityAreaChanged));
            VerifyEventHandlers.VerifyUnhooked(MailsUpdated, nameof(MailsUpdated));
            VerifyEventHandlers.VerifyUnhooked(DutyNumberChanged, nameof(DutyNumberChanged));
            VerifyEventHandlers.VerifyUnhooked(WeatherForecastChanged, nameof(WeatherForecastChanged));
            VerifyEventHandlers.VerifyUnhooked(WeatherTimeChanged, nameof(WeatherTimeChanged));
            VerifyEventHandlers.VerifyUnhooked(ReputationChanged, nameof(ReputationChanged));
            VerifyEventHandlers.VerifyUnhooked(ReputationChanged2, nameof(ReputationChanged2));
        }

        #endregion
    }
}
