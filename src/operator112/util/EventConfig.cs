/*
 * Collects the per-event tuning objects behind one root. EventConfig has one field per event kind,
 * and each field is created by its own initializer, so all of them are present by default. Apart
 * from those objects, the root holds only the printIncidentsWhichEventWillSpawn flag. The four
 * event classes defined here each open with a work group (a call-scheduling flag, a delay and a
 * call id) followed by event-specific details.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class EventConfig
    {
        public bool printIncidentsWhichEventWillSpawn;
        public BackupEventConfig backupEventConfig = new BackupEventConfig();
        public BigFireEventConfig bigFireConfig = new BigFireEventConfig();
        public BlackoutEventConfig blackoutEventConfig = new BlackoutEventConfig();
        public BusEventConfig busEventConfig = new BusEventConfig();
        public ConcertEventConfig concertEventConfig = new ConcertEventConfig();
        public EarthquakeEventConfig earthquakeEventConfig = new EarthquakeEventConfig();
        public GunfightEventConfig gunfightEventConfig = new GunfightEventConfig();
        public NuclearwasteEventConfig nuclearwasteEventConfig = new NuclearwasteEventConfig();
        public PlaneCrashEventConfig planeCrashEventConfig = new PlaneCrashEventConfig();
        public ProtestEventConfig protestEventConfig = new ProtestEventConfig();
        public SpillEventConfig spillEventConfig = new SpillEventConfig();
        public TornadoEventConfig tornadoEventConfig = new TornadoEventConfig();
        public TrafficEventConfig trafficEventConfig = new TrafficEventConfig();
        public TrainCrashEventConfig trainCrashEventConfig = new TrainCrashEventConfig();
        public ConstructionEventConfig constructionEventConfig = new ConstructionEventConfig();
        public EvacuationEventConfig evacuationEventConfig = new EvacuationEventConfig();
        public VipEventConfig vipEventConfig = new VipEventConfig();
        public FinalChaseEventConfig finalChaseEventConfig = new FinalChaseEventConfig();
        public WaterLandingEventConfig waterLandingEventConfig = new WaterLandingEventConfig();
        public SinkingShipEventConfig sinkingShipEventConfig = new SinkingShipEventConfig();
        public FloodEventConfig floodEventConfig = new FloodEventConfig();
        public TsunamiEventConfig tsunamiEventConfig = new TsunamiEventConfig();
        public HeavyRainEventConfig heavyRainEventConfig = new HeavyRainEventConfig();
        public FullHospitalEventConfig fullHospitalEventConfig = new FullHospitalEventConfig();
        public ArrivalEventEventConfig arrivalEventEventConfig = new ArrivalEventEventConfig();
        public HordeEventConfig hordeEventConfig = new HordeEventConfig();
        public LastAttackEventConfig lastAttackEventConfig = new LastAttackEventConfig();
        public EventZoneConfig eventZoneEventConfig = new EventZoneConfig();
    }

    #region normal

    [Serializable]
    public class BackupEventConfig
    {
        // work
        public bool useCallScheduling;
        public float delayBeforeCallStarts = 0.0f;
        public string callId = "c_op_backup";

        // details
        public float timeToSendUnit = 1250;
        public float basePenalty = -10.0f;
        public float squadPenalty = -11.0f;
    }
    [Serializable]
    public class BigFireEventConfig
    {
        // work
        public bool useCallScheduling;
        public float delayBeforeCallStarts = 0.0f;
        public string callId = "c_op_areafire";

        // details
        public int CELL_OFFSET = 4;
        /// <summary>
        /// Two plain integers, 4 and 1 by default; nothing in this class ties them together.
        /// </summary>
        public int baseBigFireSize = 1;
    }
    [Serializable]
    public class BlackoutEventConfig
    {
        // work
        public bool useCallScheduling;
        public string callId = "c_op_blackout";
        /// <summary>
        /// The expression evaluates to 290 (4 × 60 + 50), in whatever time unit the code that reads
        /// this delay uses.
        /// </summary>
        public float delayBeforeEventStarts = 4.0f * 60.0f + 50.0f;

        // details
        public string searchIncidentId = "rep_blackout_search";
        public string incidentId = "rep_blackout_line";
        public string carIncidentId = "rep_caraccident";
        /// <summary>
        /// Tag lists for the two halves of a duty. Each default holds a single tag, but the arrays
        /// accept any number.
        /// </summary>
        public string[] tagsToIncreaseInFirstHalfOfDuty = {
            "event_blackout_1"
        };
        public string[] tagsToIncreaseInSecondHalfOfDuty = {
            "event_blackout_2"
        };

        /// <summary>
        /// Together with maxDistrictAmountAffected, this bounds a count of districts, 1 to 3 by
        /// default, with the minimum below the maximum.
        /// </summary>
        public int minDistrictAmountAffected = 1;
        public int maxDistrictAmountAffected = 3;

        /// <summary>
        /// A fixed count of 6 by default, unlike the min/max pairs around it.
        /// </summary>
        public int amountOfIncidentToSpawnAtStart = 6;

        /// <summary>
        /// Together with the field below, this bounds the delay before the first incidents, 20 to
        /// 100 by default.
        /// </summary>
        public float minDelayBeforeFirstIncidentsShowUp = 20.0f;
        public float maxDelayBeforeFirstIncidentsShowUp = 100.0f;

        public float popularityModifierValue = 1.2f;
    }
    [Serializable]
    public class BusEventConfig
    {
        // work
        public bool useCallScheduling;
        public float delayBeforeCallStart;
        public string callId = "c_op_bus";
        // OP2-729 - let designers and balancers handle some data that so far was done in code and thus was hard to change
        public bool useSceneParametersFromConfig = false;
        /// <summary>
        /// Each set below is a BusEventSceneParameters object built with an object initializer. In
        /// every set the minimum injured count is at most the maximum (2-5, 10-15, 6-10, 10-15,
        /// 10-15), and techAmount runs 1 through 5 across the five sets.
        /// </summary>
        public BusEventSceneParameters SceneParametersOption_What_Bus = new BusEventSceneParameters()
        {
            injuredConversationId = "injured_some",
            minAmountOfInjured = 2,
            maxAmountOfInjured = 5,
            onSiteBackgroundElementsIdToDeactivate = new string[] { "Bus2", "Car", "Truck" },
            techAmount = 1
        };
        /// <summary>
        /// The onSiteBackgroundElementsIdToDeactivate arrays draw ids from the same small pool
        /// (Bus, Bus2, Car, Car2, Truck), in a different order and count for each set.
        /// </summary>
        public BusEventSceneParameters SceneParametersOption_What_Busa = new BusEventSceneParameters()
        {
            injuredConversationId = "injured_small",
            minAmountOfInjured = 10,
            maxAmountOfInjured = 15,
            onSiteBackgroundElementsIdToDeactivate = new string[] { "Car", "Bus2", "Car2", "Truck" },
            techAmount = 2
        };
        public BusEventSceneParameters SceneParametersOption_What_Cars = new BusEventSceneParameters()
        {
            injuredConversationId = "injured_small",
            minAmountOfInjured = 6,
            maxAmountOfInjured = 10,
            onSiteBackgroundElementsIdToDeactivate = new string[] { "Bus", "Bus2", "Truck" },
            techAmount = 3
        };
        public BusEventSceneParameters SceneParametersOption_What_2Bus = new BusEventSceneParameters()
        {
            injuredConversationId = "injured_medium",
            minAmountOfInjured = 10,
            maxAmountOfInjured = 15,
            onSiteBackgroundElementsIdToDeactivate = new string[] { "Car", "Truck", "Car2" },
            techAmount = 4
        };
        public BusEventSceneParameters SceneParametersOption_What_Truck = new BusEventSceneParameters()
        {
            injuredConversationId = "injured_medium",
            minAmountOfInjured = 10,
            maxAmountOfInjured = 15,
            onSiteBackgroundElementsIdToDeactivate = new string[] { "Car", "Car2", "Bus", "Bus2" },
            techAmount = 5
        };
    }
    #endregion
}
