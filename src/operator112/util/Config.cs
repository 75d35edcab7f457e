/*
 * Defines the serializable settings tree the game reads at runtime, and the singleton that loads
 * it from JSON files and saves it back. Constructing Config runs Load, which reads the developer
 * and player settings from the persistent data folder and falls back to fresh defaults when a file
 * is missing; the constructor then applies the player's graphics options. Every file read through
 * LoadConfigFile is written straight back, so after a load the file on disk matches the object in
 * use, and an unreadable file is overwritten with defaults. The nested settings classes set their
 * defaults in field initializers, and TimeCampaneConfig maps a duty number onto a calendar date by
 * interpolating inside configured duty ranges.
 */
using UnityEngine;

using System.IO;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities;
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;
using com.drarezo.worldmaker;

namespace com.drarezo.operator112.util
{
    /// <summary>
    /// City generation and display settings. After reading the developer file, Load raises
    /// cellsPerTile to at least 1, so a 0 or negative value read from disk becomes 1. The other
    /// fields are used as read.
    /// </summary>
    [System.Serializable]
    public class CityGeometryConfig
    {
        public bool debugNormal;
        public bool noBuildingLod;
        public bool sceneMergeEnabled;
        public bool isStatic = true;
        public int quadSize = 4;
        public int maxObjectsInGroup;
        public float tallBuildingHeight = 20;
        public float poiIconScale = 0.005f;
        public float poiMinDistanceScale = 0.02f;
        public float offsetInSearchingPoiWithDistanceFromAnotherPoi = 2.0f;
        public float mergedScenesHeightFactor = 5;
        public int cellsPerTile = 4;
        public bool debugSpawn;
        public bool debugSpawnBuilding;
        public float generationFrameTime = 0.03f;
        public float scaleBuildingsHeight = 1.0f;
        public int daughterPoiSeed = 23;
        public int minRoadsCount = 300;
        public float minPoiToCareerPointsRatio = 0.25f;
        public float maxSqrKmWithoutPoi = 50;
        public bool showOffroad = false;
        /// <summary>
        /// Created with its own defaults, so a freshly constructed CityGeometryConfig never has a
        /// null districtTypes section.
        /// </summary>
        public DistrictTypes districtTypes = new DistrictTypes();
        public bool trafficDebugging = false;
        public float offroadCostMultiplayer = 3.0f;
        public bool noDistrictBounds = false;
    }

    /// <summary>
    /// Four thresholds, one per district kind. They are floats, so fractional values read from JSON
    /// are kept as written.
    /// </summary>
    [System.Serializable]
    public class DistrictTypes
    {
        public float buisnessThreshold   = 7;
        public float industrialThreshold = 9;
        public float parkThreshold       = 50;
        public float residentialThreshold = 25;
    }

    /// <summary>
    /// Big fire tuning, grouped as switches, float thresholds and distances, double rates, integer
    /// grid ranges, and opinion values bounded by minOpinion and maxOpinion.
    /// </summary>
    [System.Serializable]
    public class BigFireConfig
    {
        public bool spawnDebugGrid;
        public bool considerMaxFireSize;
        public bool burnIncidents       = true;
        public bool burnUnits           = true;
        public bool unitMoveToNextFire  = true;
        public bool affectRoadGraph     = true;

        public float spawnChance        = 0.1f;
        public float startAreaFireThreshold = 2500f;
        public float minPercentageValueOfFireThreshold = 10.0f;
        public float maxPercentageValueOfFireThreshold = 80.0f;
        public float maxFireSize        = 36.0f;
        public float burnedOutThreshold = 0.5f;
        public float extinctionThreshold= 0.001f;
        public float sceneSplitDistance = 2.5f;
        public float sceneMergeDistance = 1f;

        /// <summary>
        /// These doubles are initialized from float literals, so each stores the float nearest the
        /// written value, widened to double. For example, 0.8f becomes about 0.800000011920929
        /// rather than exactly 0.8, while 40 and 100 are exact.
        /// </summary>
        public double transmissionPerSec= 0.8f;
        public double energyEmissionFactor= 0.09f;
        public double slowdownCap= 1.2f;
        public double energyPerFuelUnit = 40;
        public double propagationThreshold = 100;

        public int amountOfGridToCheckPotential = 10;
        public int rangeOfMarkBigFire = 3;

        public int opinionOnBurned      = -20;
        public int bigFireBasicOpinion = 20;
        public int sourceOfBigFire = 1;
        public int extraSourceBigFireOpinion = 10;
        public string evacuationIncidentId = "rep_evacfire";

        /// <summary>
        /// The bounds are floats while the opinion changes above are ints. The defaults give a
        /// range of -40 to 20, and bigFireBasicOpinion equals the upper bound.
        /// </summary>
        public float minOpinion = -40.0f;
        public float maxOpinion = 20.0f;
    }

    /// <summary>
    /// Traffic settings. roadBlockMinLength (300) and roadBlockMaxLength (2500) form a range whose
    /// defaults keep the minimum below the maximum.
    /// </summary>
    [System.Serializable]
    public class TrafficConfig
    {
        public bool changePropertyBlock = false;
        public long updateBatchSize = 1000;
        public float unitTrafficSpeed = 20;
        public float unitTrafficSpeedWithSiren = 30;
        public WayCongestionDisplayMode DisplayMode = WayCongestionDisplayMode.LIT_JAMS;
        /// <summary>
        /// The congestion increase and ignore decrease share the same default of 0.15.
        /// </summary>
        public float roadBlockCongestionIncrease = 0.15f;
        public float roadBlockIgnoreDecrease = 0.15f;
        public int roadBlockMaxLength = 2500;
        public int roadBlockMinLength = 300;
        public float multiplayerDecreasJam = 1.3f;
    }

    /// <summary>
    /// Network endpoints and request limits. Each cdn and storage element is built at construction
    /// by appending Vars.MAPS_VERSION to a base string, so the version is fixed into the string
    /// once per instance.
    /// </summary>
    [System.Serializable]
    public class WebServiceConfig
    {
        public bool skipCache;
        public bool skipBuiltin;
        public int timeout = 60;
        /// <summary>
        /// Data and graphics requests have separate concurrency caps, 3 and 25 by default.
        /// </summary>
        public int maxDataConcurrentRequests = 3;
        public int maxGraphicConcurrentRequests = 25;
        public string[] cdnAdresses = { "cdn.tiles.example/112/v" + Vars.MAPS_VERSION };
        public string[] storageAddresses = {
            "1.maps.example/tiles/v" + Vars.MAPS_VERSION, 
            "2.maps.example/tiles/v" + Vars.MAPS_VERSION,
            "3.maps.example/tiles/v" + Vars.MAPS_VERSION,
            "4.maps.example/tiles/v" + Vars.MAPS_VERSION,
            "5.maps.example/tiles/v" + Vars.MAPS_VERSION,
            "6.maps.example/tiles/v" + Vars.MAPS_VERSION
        };
        public string dataTileFilters = string.Empty;
        
        /// <summary>
        /// Twelve base strings that, unlike the cdn and storage lists, carry no version suffix.
        /// </summary>
        public string[] generateAddresses = {
            "1.maps.example/112-webserver",
            "2.maps.example/112-webserver",
            "3.maps.example/112-webserver",
            "4.maps.example/112-webserver",
            "5.maps.example/112-webserver",
            "6.maps.example/112-webserver",
            "7.maps.example/112-webserver",
            "8.maps.example/112-webserver",
            "9.maps.example/112-webserver",
            "10.maps.example/112-webserver",
            "11.maps.example/112-webserver",
            "12.maps.example/112-webserver",
        };
        public string viewStarsOnEndCallwwwRequestAdres = "1.maps.example/112-webserver/RateCall";
        public string votesApiAddress = "https://votes-api.example/default/Operator112";
        public string errorReportAddress = string.Empty;
        public string googleClientID = string.Empty;
        public string googleSecret = string.Empty;
        public string googleRefresh = string.Empty;
    }

    /// <summary>
    /// Incident and call generation settings. The DB fields hold data set names as plain strings,
    /// and seed defaults to 0.
    /// </summary>
    [Serializable]
    public class IncidentsConfig
    {
        public string callsImportSpreadSheetId = string.Empty;
        public int seed;
        public bool instantIncidents;
        public bool generateIncidents       = true;
        public bool generateCalls           = true;
        public float timeBetweenReminders   = 6.0f;
        public string incidentsDB           = "Incidents";
        public string genericScenesIncidentId   = "generic_scenes";
        public string callsDB               = "Calls";
        public string calls911DB            = "Calls_911";
        public float delayForCallerCaptionSec = 0.0f;
        public bool generateAAROverview     = false;
        public bool showAARInIncidentTooltip = false;
        public string testConversation      = string.Empty;
        public bool showIncidentTooltip     = true;
        public float defaultSearchWorkAmount = 120;
        public int bigSearchArea            = 7;
        public float searchSpaceBetweanSearch = 0.05f;
        public float maxDistanceFromCityCenterForBigSearch = 0.2f;
        /// <summary>
        /// The default range runs from 12 to 21, with the minimum below the maximum.
        /// </summary>
        public int incidentTimesMin         = 12;
        public int incidentTimesMax         = 21;
        public float reducingIncidents      = 1.0f;
        public float deltaIncidents         = 0.1f;
        public float incidentMovementSpeedModifier = 0.8f;
        public int callTimeoutPenalty       = -10;
        /// <summary>
        /// Written as 2 * 60, so the default is 120.
        /// </summary>
        public float dutyTimeStopGeneratingIncidentsOffset = 2 * 60;
        public float breakPoint             = 20;
        public float basicAmountOfIncidents = 12;
        /// <summary>
        /// The two line multipliers default to 0.8 and 0.84.
        /// </summary>
        public float firstLineMultipier     = 0.8f;
        public float secondLineMultipier    = 0.84f;
        public bool calculateAmountOfIncidentByEarnedCP = false;
        public float timeToIncidentDeviation = 0.4f;
        public float timeStartWarningTimeOut = 200;
        public float minIncidentDistanceFromUnits = 2.5f;
        public float minCallDistanceFromUnits = 3.5f;
        public float distanceToDetectPolice = 4;
        /// <summary>
        /// Ten category names make up the default set.
        /// </summary>
        public string[] categories = { "technical", "crime", "search", "medical", "road", "terrorist", "fire", "vandalism", "drugs", "infected" };
        /// <summary>
        /// The Min and Max pair defaults to 0.5 to 1.5.
        /// </summary>
        public float nearByRoadVersion2Min  = 0.5f;
        public float nearByRoadVersion2Max  = 1.5f;
        public float nearByRoadVersion2SquareToSearchRoad = 10.0f;
        public float skipSpeed              = 4f;
    }

    /// <summary>
    /// Per service, an area figure and a unit cap. All three services share the same defaults, 1500
    /// and 8.
    /// </summary>
    [Serializable]
    public class InitialSquadConfig
    {
        public float areaPerPolice          = 1500;
        public float areaPerMedic           = 1500;
        public float areaPerFirebrigade     = 1500;
        public int maxPoliceUnits           = 8;
        public int maxMedicalUnits          = 8;
        public int maxFireUnits             = 8;
    }

    /// <summary>
    /// Root of the gameplay settings. Each nested section starts as its own default instance, so a
    /// new GameConfig never has a null section. Config.Load replaces dispatcherConfig after reading
    /// the developer file, so whatever that file held for it is discarded in favour of the
    /// streaming assets file.
    /// </summary>
    [Serializable]
    public class GameConfig
    {
        public InitialSquadConfig initalSquads  = new InitialSquadConfig();
        public ShopTeamMembersAvailability membersAvailability  = new ShopTeamMembersAvailability();
        public UnitsConfig units                = new UnitsConfig();  
        public EconomyConfig economy            = new EconomyConfig();  
        public VehicleAssigmentPerCareerPoints vehicleAssigmentPerCareerPoints = new VehicleAssigmentPerCareerPoints();
        public CareerPointsConfig careerPointsConfig = new CareerPointsConfig();
        public DificultysConfig dificultyConfig = new DificultysConfig();
        public SpecialIncidents specialIncidents = new SpecialIncidents();
        public PeopleConfig peoples             = new PeopleConfig();
        public DispatcherConfig dispatcherConfig     = new DispatcherConfig();
        public DispatcherStats dispatcherStats  = new DispatcherStats();
        public FacilitiesConfig facilities      = new FacilitiesConfig();
        public WaterConfig waterConfig          = new WaterConfig();
        public PandemicConfig pandemicConfig    = new PandemicConfig();


        /// <summary>
        /// Default duty length of 2400.
        /// </summary>
        public float dutyTime                   = 2400;
        public float difficulty                 = 1.5f;
        /// <summary>
        /// Load resets month to 6 when a value read from disk falls outside 1..12, so this default
        /// and that fallback match. For example, 0 or 13 becomes 6.
        /// </summary>
        public int month                        = 6;


        public float healAmount                 = 10;
        public float minHpChangeWhenOnSiteItemBecameInjuredFromDamage = -0.05f;
        public float maxHpChangeWhenOnSiteItemBecameInjuredFromDamage = -0.15f;
        public bool fightHandicap               = false;
        /// <summary>
        /// How much work points take to treat holdingPerson, should be defined from Serious Incidnet
        /// </summary>
        public float injuryBaseWorkAmount       = 300;

        /// <summary>
        /// Work amount need to perform to properly ticket suspect
        /// </summary>
        public float ticketWorkAmount           = 200;

        /// <summary>
        /// Limit of OnSiteItem the same time on scene
        /// </summary>
        public int OnSiteUnitLimit              = 29;

        /// <summary>
        /// Work amount need to perform to 'clear' suspect - return rights, cuff, patdown
        /// </summary>
        public float cuffsWorkAmount            = 1500;

        /// <summary>
        /// Warning related work amount
        /// </summary>
        public float reprimandWorkAmount        = 100;

        /// <summary>
        /// Amount of experience points needed to reach next characters rank
        /// </summary>
        public float experienceThreshold          = 1000;
        /// <summary>
        /// What bonus get character for crossed next stage
        /// </summary>
        public float bonusEfficiencyForOneRankLevel = 0.15f;
        /// <summary>
        /// Ranks are capped at 6, with experienceThreshold and bonusEfficiencyForOneRankLevel above
        /// setting the cost and reward of each step.
        /// </summary>
        public int maxRank = 6;

        public bool showCallsRating = false;
        public bool noGameOver = false;

        public bool radioChatter = true;
        

        public float managementSpeed            = 100;
        public bool drawTaskQueue               = true;
        public bool drawLineImpulse             = false;

        public float maxDistanceFromTargetToFindPath = 0.4f;

                 /// <summary>
        /// From wich we start to change width of path
        /// </summary>
        public float cameraDistanceToChangeWidthOfPath = 30;
        /// <summary>
        /// Real width of path
        /// </summary>
        public float smallWidthOfPath = 10;
        /// <summary>
        /// Linerenderer width
        /// </summary>
        public float pathWidth = 16;

        public bool radioMessages = true;
        /// <summary>
        /// Written in capitals like constants, but these are ordinary public instance fields, so
        /// each config instance holds its own value and it can be changed at runtime.
        /// </summary>
        public float POLICE_NEED_NOTIFY_DELAY = 1000;
        public float MED_NEED_NOTIFY_DELAY = 1000;

        public bool useTutorialVO = true;
        public float TAG_MOVE_DURATION = 0.5f;

        public bool GlobeSelection = true;
        public bool finishGameAfterDuty = false;
        public float deadExpGain = 0;
        public float radioHowOffenSayTellOnRadioCantInj = 30f;

        public float baseOnSiteItemExpGain = 350;
        public float suspectExpGain = 200;
        public float injuredExpGain = 310;
        public float tooltipDelayUI = 0.2f;
        /// <summary>
        /// Nested section created with defaults, like the others in GameConfig.
        /// </summary>
        public BurryInZombiesConfig burryInZombiesConfig = new BurryInZombiesConfig();
    }

    /// <summary>
    /// Integer pairs for the start (700..1000) and delay (433..633) windows, plus a chance held as
    /// a float with a default of 50.
    /// </summary>
    [System.Serializable]
    public class BurryInZombiesConfig
    {
        public int minStart = 700;
        public int maxStart = 1000;
        public float chance = 50;
        public int minDelay = 433;
        public int maxDelay = 633;
        public int nextCheckDelay = 50;
        public int minLastStage = 4;
    }

    /// <summary>
    /// Mail triggers that pair duty counts with efficiency levels: 5 duties at 0.9 for a good job
    /// and 3 duties at 0.4 for a bad job. Every efficiency default lies between 0 and 1.
    /// </summary>
    [System.Serializable]
    public class MailConfig
    {
        public bool sendAlwaysMails             = false;
        public int sendVehicleUnlockMailsFromDutyNumber = 1;
        public int goodJobDuties                = 5;
        public float goodJobEfficiency          = 0.9f;
        public int badJobDuties                 = 3;
        public float badJobEfficiency           = 0.4f;
        public float beerEfficiency             = 0.95f;
        public int injuredmanDaysAtHospital     = 3;
        public float outnumberedEfficiency      = 0.15f;
        public int boredDays                    = 5;

    }

    /// <summary>
    /// Maps a duty number to an in-game date through two ordered lists of duty ranges. The pandemic
    /// list is used when the current level data has its pandemic flag set; the normal list is used
    /// otherwise.
    /// </summary>
    [System.Serializable]
    public class TimeCampaneConfig
    {
        /// <summary>
        /// Entries are scanned in list order and the first range containing the duty wins, so order
        /// matters where two ranges share a boundary duty.
        /// </summary>
        public List<TimeToDuty> listTimeToDuty;
        public List<TimeToDuty> listTimeToDutyPandemic;

        /// <summary>
        /// Finds the first range with dutyStart &lt;= dutyNumber &lt;= dutyEnd and computes how far
        /// the duty sits through it as (dutyNumber - dutyStart) / max(1, dutyEnd - dutyStart). It
        /// returns the date that far between the range's start and end dates. For duty 4 in range
        /// 0..8 the factor is 4 / 8 = 0.5, the midpoint of the two dates; duty 8 gives 1.0, the end
        /// date.
        /// </summary>
        public DateTime GetDayFromDuty(int dutyNumber)
        {
            // Both ends default to the current time, so when no range matches, the interpolation
            // returns the current time rather than a zero DateTime.
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            bool isFin = false;
            // Only matters when a range matches. With no match, start equals end and any factor
            // gives the same result.
            float lerpTimeBetween = 1f;
            bool dlcPandemicClicked = false;
            // If GetLevelData returns null the flag stays false, and the normal list is used.
            LevelData levelData = LevelDataHelper.GetLevelData();

            if (levelData != null)
            {
                dlcPandemicClicked = levelData.dlcPandemic;
            }

            if (!dlcPandemicClicked)
            {
                for (int i = 0; i < listTimeToDuty.Count; i++)
                {
                    if (listTimeToDuty[i].dutyStart <= dutyNumber && dutyNumber <= listTimeToDuty[i].dutyEnd)
                    {
                        // The cast makes this a float division; without it, 4 / 8 would be the
                        // integer 0. Mathf.Max keeps the divisor at least 1, so a single-duty
                        // range gives 0 / 1 = 0, which is that range's start date.
                        lerpTimeBetween = (float)(dutyNumber - listTimeToDuty[i].dutyStart) / Mathf.Max(1, (listTimeToDuty[i].dutyEnd - listTimeToDuty[i].dutyStart));
                        // DateTime's constructor throws for an impossible month or day, so every
                        // list entry must hold valid dates or the call fails here.
                        start = new DateTime(listTimeToDuty[i].startYear, listTimeToDuty[i].startMonth, listTimeToDuty[i].startDay);
                        end = new DateTime(listTimeToDuty[i].endYear, listTimeToDuty[i].endMonth, listTimeToDuty[i].endDay);
                        isFin = true;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < listTimeToDutyPandemic.Count; i++)
                {
                    // The pandemic list shares a boundary: duty 27 lies in both 23..27 and 27..37.
                    // Because the loop breaks on the first match, duty 27 resolves to the end of
                    // 23..27 (factor 4 / 4 = 1), while duty 28 falls in 27..37 with factor 1 / 10.
                    if (listTimeToDutyPandemic[i].dutyStart <= dutyNumber && dutyNumber <= listTimeToDutyPandemic[i].dutyEnd)
                    {
                        lerpTimeBetween = (float)(dutyNumber - listTimeToDutyPandemic[i].dutyStart) / Mathf.Max(1, (listTimeToDutyPandemic[i].dutyEnd - listTimeToDutyPandemic[i].dutyStart));
                        start = new DateTime(listTimeToDutyPandemic[i].startYear, listTimeToDutyPandemic[i].startMonth, listTimeToDutyPandemic[i].startDay);
                        end = new DateTime(listTimeToDutyPandemic[i].endYear, listTimeToDutyPandemic[i].endMonth, listTimeToDutyPandemic[i].endDay);
                        isFin = true;
                        break;
                    }
                }
            }

            // Only a warning is logged. Execution continues and the current time is returned.
            if (!isFin)
            {
                Debug.LogWarning("not fin go time for this duty");
            }

            // The factor is clamped to 0..1 and applied to the tick difference, so the result lands
            // on or between the range's start and end. If no range matched, start and end are both the
            // current time, so the current time is returned.
            return new DateTime(start.Ticks + (long)((end.Ticks - start.Ticks) * (double)Mathf.Clamp01(lerpTimeBetween)));
        }

        /// <summary>
        /// Builds the default tables. The normal list holds four back-to-back ranges, 0..8, 9..16,
        /// 17..24 and 25..32, each starting on the date the previous one ends, with the last
        /// crossing into the following year.
        /// </summary>
        public TimeCampaneConfig()
        {
            listTimeToDuty = new List<TimeToDuty>();

            TimeToDuty df0 = new TimeToDuty() { dutyStart = 0, dutyEnd = 8, startYear = 2020, endYear = 2020, startMonth = 3, startDay = 20, endMonth = 6, endDay = 21 };
            TimeToDuty df1 = new TimeToDuty() { dutyStart = 9, dutyEnd = 16, startYear = 2020, endYear = 2020, startMonth = 6, startDay = 21, endMonth = 9, endDay = 22 };
            TimeToDuty df2 = new TimeToDuty() { dutyStart = 17, dutyEnd = 24, startYear = 2020, endYear = 2020, startMonth = 9, startDay = 22, endMonth = 12, endDay = 21 };
            TimeToDuty df3 = new TimeToDuty() { dutyStart = 25, dutyEnd = 32, startYear = 2020, endYear = 2021, startMonth = 12, startDay = 21, endMonth = 3, endDay = 20 };

            listTimeToDuty.Add(df0);
            listTimeToDuty.Add(df1);
            listTimeToDuty.Add(df2);
            listTimeToDuty.Add(df3);


            listTimeToDutyPandemic = new List<TimeToDuty>();

            TimeToDuty pdf0 = new TimeToDuty() { dutyStart = 0, dutyEnd = 8, startYear = 2020, endYear = 2020, startMonth = 3, startDay = 20, endMonth = 6, endDay = 21 };

            listTimeToDutyPandemic.Add(pdf0);

            // Offset added to the duty numbers of the next ranges. At 0, the ranges below keep
            // their plain numbers 9..16 and 17..22.
            int normalDays = 0;

            // Starts later in the month than the matching normal range, but ends on the same date.
            TimeToDuty pdf5 = new TimeToDuty() { dutyStart = 9 + normalDays, dutyEnd = 16 + normalDays, startYear = 2020, endYear = 2020, startMonth = 06, startDay = 30, endMonth = 9, endDay = 22 };
            listTimeToDutyPandemic.Add(pdf5);
            // dutyEnd is a fixed 22 rather than an offset, so this range ends early and the next
            // ones can begin at duty 23.
            TimeToDuty pdf6 = new TimeToDuty() { dutyStart = 17 + normalDays, dutyEnd = 22, startYear = 2020, endYear = 2020, startMonth = 9, startDay = 22, endMonth = 10, endDay = 31 };
            listTimeToDutyPandemic.Add(pdf6);

            // With normalDays at 5, the next range covers 23..27 (23 + 4) and the last covers
            // 27..37 (23 + 4 to 32 + 5). The pandemic campaign therefore runs to duty 37 instead
            // of 32.
            normalDays = 5;

            TimeToDuty pdf7 = new TimeToDuty() { dutyStart = 23, dutyEnd = 23 + (normalDays -1), startYear = 2020, endYear = 2020, startMonth = 11, startDay = 01, endMonth = 11, endDay = 30 };
            listTimeToDutyPandemic.Add(pdf7);
            // The last range crosses into the following year, like the final normal range.
            TimeToDuty pdf8 = new TimeToDuty() { dutyStart = 23 + (normalDays - 1), dutyEnd = 32 + normalDays, startYear = 2020, endYear = 2021, startMonth = 12, startDay = 01, endMonth = 03, endDay = 20 };
            listTimeToDutyPandemic.Add(pdf8);
        }
    }

    /// <summary>
    /// One duty range. dutyStart and dutyEnd are inclusive bounds, and the two dates are the ends
    /// the duty factor interpolates between. Unset fields are 0, which DateTime rejects as a month
    /// or day, so each entry needs all six date fields set.
    /// </summary>
    [System.Serializable]
    public class TimeToDuty
    {
        public int startYear;
        public int startMonth;
        public int startDay;
        public int endYear;
        public int endMonth;
        public int endDay;
        public int dutyStart;
        public int dutyEnd;
    }

    /// <summary>
    /// Facility settings: drone speed, and search-solving efficiencies of 0.8 for drones and 0.3
    /// for cameras.
    /// </summary>
    [System.Serializable]
    public class FacilitiesConfig
    {
        public float droneSpeed = 0.1f;
        public float droneSearchSolvingEfficiency = 0.8f;
        public float cctvSearchSolvingEfficiency = 0.3f;
    }

    /// <summary>
    /// Water settings. initialWaterUnits holds three tiers of vehicle id strings in ascending
    /// minArea order (0, 50, 1500), each with six ids.
    /// </summary>
    [System.Serializable]
    public class WaterConfig
    {
        public WaterGeometry waterGeometry              = new WaterGeometry();
        public WaterIncidents waterIncidents            = new WaterIncidents();
        public InitialWaterUnits[] initialWaterUnits    = new InitialWaterUnits[]
        {
            new InitialWaterUnits
            {
                minArea = 0,
                units = new List<string>
                {
                    "ve_med_pontoon",
                    "ve_med_jetski",
                    "ve_pol_pontoon",
                    "ve_pol_jetski",
                    "ve_fire_pontoon",
                    "ve_fire_pontoon",
                }
            },
            new InitialWaterUnits
            {
                minArea = 50,
                units = new List<string>
                {
                    "ve_med_boat",
                    "ve_pol_boat",
                    "ve_fire_boat",
                    "ve_med_jetski",
                    "ve_pol_jetski",
                    "ve_fire_boat",
                }
            },
            new InitialWaterUnits
            {
                minArea = 1500,
                units = new List<string>
                {
                    "ve_med_boat",
                    "ve_pol_boat",
                    "ve_fire_boat",
                    "ve_med_boathuge",
                    "ve_pol_boathuge",
                    "ve_fire_boathuge",
                }
            }
        };
        public float distanceBetweenPorts               = 60;
        public float maxDistanceFromPatrolingPoint      = 16;

    }
    /// <summary>
    /// Pandemic settings. District ids are stored as long, so values beyond the int range still
    /// fit.
    /// </summary>
    [System.Serializable]
    public class PandemicConfig
    {
        public float dlcCharityProtection = 0.15f;
        public int dutySikness = 3;
        public bool createFakeBuilding = true;
        public int howMuchRoadChangeToBuilding = 5;
        public List<long> listIdDistrictToCreateFakeBuilding = new List<long>() { 855558, 855559, 200354, 200342, 882193, 800839, 800845, 199056, 199057, 198814, 198815, 198816, 198813, 198805, 800846, 202006, 800837, 202011, 800836, 202013, 197635, 199041 };
    }

    /// <summary>
    /// Horde display and spawn settings. offsetMin and offsetMax default to 0 and 0.08, and the
    /// destroy size threshold (0.3) sits below the small-dots threshold (0.6).
    /// </summary>
    [System.Serializable]
    public class HordeConfig
    {
        public HordeFightScene fightScene = new HordeFightScene();
        public float offsetMin = 0.0f;
        public string dotsPrefabName = "HordeAnimation";
        public float spawnDistanceSqr = 0.034f;
        public float offsetMax = 0.08f;
        public bool scaleDots = true;
        public float mainDotScale = 1.2f;
        public float newDotsScale = 0.8f;
        public int baseHordeHP = 20;
        public float scaleSpeed = 0.5f;
        public float sizeSmallDotsTreshold = 0.6f;
        public float sizeDestroyTreshold = 0.3f;
        public float stopDistanceSqr = 0.025f;
    }

    [System.Serializable]
    public class CitizenEventZoneDef
    {
        public string anserCitizen;
        public int reputationSucess;
        public int reputationFail;
    }

    /// <summary>
    /// The object initializer overrides only the fight scene's timeout, to 9999999. Every other
    /// HordeFightScene default is kept, and this scene uses that timeout in place of 50.
    /// </summary>
    [System.Serializable]
    public class IncidentEventZoneDef
    {
        public int howManyIncidents = 0;
        public int howManyInfected = 0;
        public HordeFightScene hordeFightScene = new HordeFightScene()
        {
            timeout = 9999999f
        };
    }

    [System.Serializable]
    public class HordeFightScene
    {
        public string fightIncident = "rep_horde_fight";
        public float timeout = 50;
        public float spawnDelayGTS = 20;
        public int maxInfected = 7;
        public float minFightScenesDistanceSqr = 0.03f;
        /// <summary>
        /// Pair built with x = 1 and y = 3.
        /// </summary>
        public ConfigVector2Int minMaxForSingleSpawn = new ConfigVector2Int(1, 3);
        public float destroyDelayGTS = 130;
        public float damageToInjuredGTS = 0.02f;
        public bool logKilledInfecteds;
    }

    /// <summary>
    /// One tier of the water unit table. units starts as an empty list, so an entry built without
    /// ids is never null.
    /// </summary>
    [Serializable]
    public class InitialWaterUnits
    {
        public int minArea;
        public List<string> units = new List<string>();
    }

    /// <summary>
    /// Water polygon settings. The coast, deep water and sea offsets default to negative values,
    /// growing from -0.1 to -1.5.
    /// </summary>
    [Serializable]
    public class WaterGeometry
    {
        public float coastPointsOffset = -0.1f;
        public float deepWaterOffset = -0.3f;
        public float minDeepWaterArea = 1f;
        public float seaOffset = -1.5f;
        public float minWaterArea = 5f;
        public float polygonSimplification = 0.015f;
        public float minWaterDistanceToDistricts = 0.5f;
        public float beachMaxDistance = 0.2f;
        public float smallWaterArea = 50f;
        public float smallWaterIncidentsPercent = 30f;
    }

    /// <summary>
    /// Settings for water incident counts: a constant count of 0, plus a logarithm base and minimum
    /// numerator.
    /// </summary>
    [Serializable]
    public class WaterIncidents
    {
        public bool logInfo;
        public int constIncidentsNumber = 0;
        public float logarithmBase = 1.5f;
        public float minNumerator = 30f;
    }

    /// <summary>
    /// Each role gets an x, y pair of ints. In every default pair x is no larger than y, ranging
    /// from (1, 1) for robot to (2, 6) for fire.
    /// </summary>
    [System.Serializable]
    public class ShopTeamMembersAvailability
    {
        public int populationForScaleOne = 10000;
        public ConfigVector2Int police = new ConfigVector2Int(3, 6);
        public ConfigVector2Int medic = new ConfigVector2Int(3, 5);
        public ConfigVector2Int fire = new ConfigVector2Int(2, 6);
        public ConfigVector2Int polSerg = new ConfigVector2Int(1, 2);
        public ConfigVector2Int fireSerg = new ConfigVector2Int(1, 2);
        public ConfigVector2Int doc = new ConfigVector2Int(2, 3);
        public ConfigVector2Int dog = new ConfigVector2Int(1, 2);
        public ConfigVector2Int robot = new ConfigVector2Int(1, 1);
        public ConfigVector2Int dispatcher = new ConfigVector2Int(2, 3);
    }

    /// <summary>
    /// A plain serializable pair of ints. As a struct it is copied by value, so changing x or y on
    /// a copy taken from a config field leaves the field itself unchanged.
    /// </summary>
    [System.Serializable]
    public struct ConfigVector2Int
    {
        public ConfigVector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int x;
        public int y;
    }

    /// <summary>
    /// Unit movement and navigation settings, including a speed multiplier of 1.1 and a navigation
    /// connection cost cap of 1500.
    /// </summary>
    [System.Serializable]
    public class UnitsConfig
    {
        public float unitSpeedMultiplier            = 1.1f;
        public bool roadsUnityDistance              = false;
        public int navConnectionMaxCost             = 1500;
        public float maxDistanceFromAssignedPositionWhilePatrolling = 1;
        public float roadClassAffinity              = 10f;
        public float additionalAirUnitLinesOffset   = 0.03f;
        public float autoPickSceneDistance          = 1.0f;
        public float autoPickSceneOffset            = 1.0f;
    }

    /// <summary>
    /// Money settings. All amounts are ints except dispatcherAPMUpkeepCost, and the two nested
    /// sections start as default instances.
    /// </summary>
    [System.Serializable]
    public class EconomyConfig
    {
        public int initialMoney                     = 50000;
        public int emergencyAwardThreshold          = 40000;
        public int emergencyAwardValue              = 70000;
        public int baseIncome                       = 7000;
        public int DogUpkeep                        = 100;
        public int DogPrice                         = 5000;
        public int RobotUpeek                       = 50;
        public int RobotPrice                       = 7000;
        public int baseTeamMemberUpkeep             = 100;
        public int teamMemberSkillPrice             = 100;
        public int teamMemberDrivePrice             = 100;
        public int teamMemberRankPrice              = 10;
        /// <summary>
        /// These two are internal rather than public, so only code in the same assembly can read or
        /// change them.
        /// </summary>
        internal int moneyForOneCareerPoint         = 4130;
        internal int maxIncomePerDuty               = 200000;
        public int baseTeamMemberPrice              = 1500;
        public int baseDispatcherPrice              = 5000;
        public int baseJuniorDispatcherUpkeep       = 500;
        public int baseMidDispatcherUpkeep          = 750;
        public int baseSeniorDispatcherUpkeep       = 1000;
        public float dispatcherAPMUpkeepCost        = 650;
        public int dispatcherMaxRandomUpkeep        = 150;
        public OvertimePenaltyConfig OvertimePenaltyConfig = new OvertimePenaltyConfig();
        public FacilityEconomy facilityEconomy = new FacilityEconomy();
    }


    /// <summary>
    /// Facility purchase prices as ints, from 2000 for a camera up to 80000 for a port.
    /// </summary>
    [System.Serializable]
    public class FacilityEconomy
    {
        public int dronePrice = 4000;
        public int cctvPrice = 2000;
        public int speedCameraPrice = 12000;
        public int poiPolPrice = 55000;
        public int poiMedPrice = 45000;
        public int poiFirePrice = 25000;
        public int poiPortPrice = 80000;
    }

    /// <summary>
    /// Overtime penalty logging switch and the interval between penalties.
    /// </summary>
    [System.Serializable]
    public class OvertimePenaltyConfig
    {
        public bool showPenaltyLogs = false;
        public float overtimePenaltyInterval = 200;
    }

    /// <summary>
    /// Process-wide settings holder reached through Singleton&lt;Config&gt;. Construction performs
    /// a full Load, so the first access reads the files from disk and applies the graphics options.
    /// </summary>
    public class Config : Singleton<Config>
    {
        /// <summary>
        /// Path fragments are joined by plain concatenation, so each keeps its leading slash. The
        /// developer file ends up at persistentDataPath + /Config/devConfig.json.
        /// </summary>
        private string configDirectory = "/Config";
        private string devConfigPath = "/devConfig.json";
        private string playerConfigPath = "/playerConfig.json";
        /// <summary>
        /// Unlike the other fragments, this one already includes /Config, and Load joins it to
        /// streamingAssetsPath rather than persistentDataPath.
        /// </summary>
        private string dispatcherConfigPath = "/Config/dispatchers.json";
        public DevConfig devConfig;
        public PlayerConfig playerConfig;

        public Config()
        {
            // Load must run first, because it is what assigns playerConfig before options.graphics
            // is read.
            Load();
            DisplaySettings.ApplySettings(playerConfig.options.graphics);
        }

        private string FullDevConfigPath
        {
            get { return Application.persistentDataPath + configDirectory + devConfigPath; }
        }
        private string FullPlayerConfigPath
        {
            get { return Application.persistentDataPath + configDirectory + playerConfigPath; }
        }

        /// <summary>
        /// Repeats the whole Load sequence, replacing both config objects with freshly read ones.
        /// </summary>
        public void Reload()
        {
            Load();
        }

        /// <summary>
        /// Replaces both configs with defaults and saves them. LoadDefaultPlayerConfig already
        /// writes the player file, so that file is written twice here.
        /// </summary>
        public void Reset()
        {
            LoadDefaultDevConfig();
            LoadDefaultPlayerConfig();
            Save__DeveloperUseOnly();
        }

        /// <summary>
        /// Resets only the options, tutorials to skip and call ratings, keeping the rest of
        /// playerConfig such as preferredLanguage. Only the player file is saved.
        /// </summary>
        public void ResetPlayerOptions()
        {
            playerConfig.options = new OptionsConfig();
            playerConfig.tutorialsToSkip = new string[0];
            playerConfig.idCallsRatingStars = new List<string>();
            SavePlayerConfig();
        }

        /// <summary>
        /// Order matters here. The developer config is read or defaulted first, then its dispatcher
        /// section is replaced from streaming assets, then the player config is read or defaulted,
        /// and finally runInBackground and the Maps folder are applied. Each file read goes through
        /// LoadConfigFile, which also writes the file back.
        /// </summary>
        public void Load()
        {
            Debug.Log("Config.cs Load 72");
            if (File.Exists(FullDevConfigPath))
            {
                devConfig = LoadConfigFile<DevConfig>(FullDevConfigPath);
                // Month values outside 1..12 read from disk fall back to 6.
                if (devConfig.game.month < 1 || devConfig.game.month > 12)
                {
                    devConfig.game.month = 6;
                }
                // A 0 or negative cellsPerTile read from disk becomes 1.
                devConfig.cityGeometry.cellsPerTile = Mathf.Max(1, devConfig.cityGeometry.cellsPerTile);

                // A file saved under a different version is replaced in memory by defaults. The
                // file itself has already been rewritten by LoadConfigFile and stays on disk.
                if (devConfig.overrideProdConfigVersion != DevConfig.curentVersionConfig)
                {
                    Debug.Log("devConfig.overrideProdConfigVersion != DevConfig.curentVersionConfig");
                    devConfig = new DevConfig();
                }
                else
                {
                    Debug.Log("devConfig.overrideProdConfigVersion == DevConfig.curentVersionConfig");
                }
            }
            else
            {
                LoadDefaultDevConfig();
            }

            // Replaces dispatcherConfig after the developer config is settled, so this streaming
            // assets file wins over any dispatcher values in the developer file.
            devConfig.game.dispatcherConfig = Serializer.LoadObjectGraph<DispatcherConfig>(Application.streamingAssetsPath + dispatcherConfigPath);

            if (File.Exists(FullPlayerConfigPath))
            {
                // The path exists at this point, so LoadConfigFile either parses it or falls back
                // to a new PlayerConfig, and writes the result back in both cases.
                playerConfig = LoadConfigFile<PlayerConfig>(FullPlayerConfigPath);
            }
            else
            {
                LoadDefaultPlayerConfig();
            }

            // Runs after the developer config is settled, so a rejected file's value is not
            // applied.
            Application.runInBackground = devConfig.runInBackground;

            // Creates the Maps folder under persistent data if needed, so later writes there find
            // the directory.
            if (!Directory.Exists(Application.persistentDataPath + "/Maps"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/Maps");
            }
        }

        /// <summary>
        /// Stamps the current version into the developer config before saving, so the next Load
        /// accepts the file instead of discarding it.
        /// </summary>
        public void Save__DeveloperUseOnly()
        {
            if (devConfig != null)
            {
                devConfig.overrideProdConfigVersion = DevConfig.curentVersionConfig;
            }
            SaveConfigFile(devConfig, FullDevConfigPath);
            SaveConfigFile(playerConfig, FullPlayerConfigPath);
        }

        public void SavePlayerConfig()
        {
            SaveConfigFile(playerConfig, FullPlayerConfigPath);
        }

        /// <summary>
        /// Stamps the current version as well, so a later save writes a file that Load keeps.
        /// </summary>
        private void LoadDefaultDevConfig()
        {
            devConfig = new DevConfig();
            if (devConfig != null)
            {
                devConfig.overrideProdConfigVersion = DevConfig.curentVersionConfig;
            }
        }

        /// <summary>
        /// Fills in the default language and graphics options, then saves at once so the next Load
        /// finds a player file.
        /// </summary>
        private void LoadDefaultPlayerConfig()
        {
            playerConfig = new PlayerConfig();
            playerConfig.preferredLanguage = Lang.GetDefaultLanguage();
            GraphicsOptionsPanel.SetDefaultGraphicOptions(playerConfig.options.graphics);
            SaveConfigFile(playerConfig, FullPlayerConfigPath);
        }

        /// <summary>
        /// Reads and parses the JSON at the path. Any exception from reading or parsing is logged
        /// with its stack trace and replaced by new T(), so the caller always gets an object.
        /// </summary>
        public T LoadConfigFile<T>( string jsonFilePath ) where T:new()
        {
            T returnObject;

            try
            {
                string json = File.ReadAllText( jsonFilePath );
                returnObject = Serializer.ParseJsonFast<T>( json );
            }
            catch (Exception e)
            {
                Debug.LogError("Error when loading config " + typeof(T) + ": " + e.StackTrace);
                returnObject = new T();
            }

            // Writes the result back to the same path in both cases, so an unreadable file is
            // overwritten by the defaults that replaced it.
            SaveConfigFile(returnObject, jsonFilePath);
            return returnObject;
        }

        public void SaveConfigFile<T>( T configObject, string jsonFilePath )
        {
            Debug.Log("SaveConfigFile");
            Debug.Log("jsonFilePath: " + jsonFilePath);
            Debug.Log("persistenData: " + Application.persistentDataPath + configDirectory);
            // Creates only the Config folder under persistent data before writing. Paths passed in
            // are expected to sit inside that folder.
            if (!Directory.Exists(Application.persistentDataPath + configDirectory))
            {
                Directory.CreateDirectory(Application.persistentDataPath + configDirectory);
            }

            string json = Serializer.ObjectToJson(configObject, true);
            File.WriteAllText(jsonFilePath, json);
        }
    }
}
