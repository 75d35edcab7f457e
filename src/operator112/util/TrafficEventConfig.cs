/*
 * Defaults for the traffic event: scheduling, a call id, per-site parameters, injured ranges, and
 * traffic amounts for three road kinds. Each on-site entry sets a police work amount, a randomWhat
 * key, the ids of tech work to activate and the ids of background elements to deactivate. All
 * entries and their arrays are built separately for each instance by field initializers.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class TrafficEventConfig
    {
        public bool useCallScheduling;
        public string callId = "c_op_traffic";
        public TrafficEventOnSiteConfig OnSiteConfig = new TrafficEventOnSiteConfig();
        public TrafficEventInjuredConfig InjuredConfig = new TrafficEventInjuredConfig();
        /// <summary>
        /// The defaults rise 1, 2, 3 from cross to roadhuge to roadmedium.
        /// </summary>
        public float trafficAmount_traffic_cross = 1f;
        public float trafficAmount_traffic_roadhuge = 2f;
        public float trafficAmount_traffic_roadmedium = 3f;
    }

    [Serializable]
    public class TrafficEventOnSiteConfig
    {
        /// <summary>
        /// onSite_lights and onSite_roadworks do not set techWorkToActivate, so it stays null for
        /// them, while the other four list one to three tech ids. Police work ranges from 200 for
        /// the tram to 700 for road works.
        /// </summary>
        public TrafficEventOnSiteParametersConfig onSite_lights = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 400, randomWhat = "whatPol", onSiteBackgroundElementsToDeactivate = new string[] { "Car1", "Car2", "Car3", "RoadCrack" } };
        public TrafficEventOnSiteParametersConfig onSite_tram = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 200, randomWhat = "whatPol", techWorkToActivate = new string[] { "tech2" }, onSiteBackgroundElementsToDeactivate = new string[] { "Car1", "Car2", "Car3", "RoadCrack" } };
        public TrafficEventOnSiteParametersConfig onSite_roadworks = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 700, randomWhat = "whatPol", onSiteBackgroundElementsToDeactivate = new string[] { "Car1", "Car2", "Car3" } };
        public TrafficEventOnSiteParametersConfig onSite_sewers = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 400, randomWhat = "whatfirepol", techWorkToActivate = new string[] { "tech1" }, onSiteBackgroundElementsToDeactivate = new string[] { "Car1", "Car2", "Car3" } };
        public TrafficEventOnSiteParametersConfig onSite_crash = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 300, randomWhat = "whatmedpol", techWorkToActivate = new string[] { "tech2", "tech3" }, onSiteBackgroundElementsToDeactivate = new string[] { "Car3", "RoadCrack" } };
        public TrafficEventOnSiteParametersConfig onSite_collision = new TrafficEventOnSiteParametersConfig() { policeWorkAmount = 400, randomWhat = "whatmedpol", techWorkToActivate = new string[] { "tech2", "tech3", "tech4" }, onSiteBackgroundElementsToDeactivate = new string[] { "RoadCrack" } };
    }

    [Serializable]
    public class TrafficEventOnSiteParametersConfig
    {
        public int policeWorkAmount;
        public string randomWhat;
        /// <summary>
        /// This array is null unless an initializer sets it.
        /// </summary>
        public string[] techWorkToActivate;
        public string[] onSiteBackgroundElementsToDeactivate;
    }

    [Serializable]
    public class TrafficEventInjuredConfig
    {
        /// <summary>
        /// The few range spans 0 to 4 and the several range spans 6 to 10, given as minAmount and
        /// maxAmount.
        /// </summary>
        public TrafficEventInjuredAmountConfig injured_few = new TrafficEventInjuredAmountConfig() { minAmount = 0, maxAmount = 4 };
        public TrafficEventInjuredAmountConfig injured_several = new TrafficEventInjuredAmountConfig() { minAmount = 6, maxAmount = 10 };
    }

    [Serializable]
    public class TrafficEventInjuredAmountConfig
    {
        public int minAmount;
        public int maxAmount;
    }
}
