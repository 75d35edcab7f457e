/*
 * Declares plain serializable data holders used for tuning: incident ids for special cases,
 * integer ranges carrying a value, dispatcher stat bounds, and dispatcher scoring weights. The
 * scoring weights are split into a general part and one nested part per service. No method here
 * computes anything, and each nested config is created by its field initializer, so it is present
 * unless something assigns over it.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class SpecialIncidents
    {
        public string incidentOccuringWhenUnitBurredInSnow = "rep_buried_in_snow";
        public string incidentOccuringWhenSuspectRunAway = "rep_run_away";
        public string incidentOccuringWhenSuspectRunAwayFromFinalChase = "final_chase";
    }
    /// <summary>
    /// Range record read by CareerPointsConfig, which treats start and end as inclusive bounds and
    /// returns value for the range that matches.
    /// </summary>
    [Serializable]
    public class Limits
    {
        public int start;
        public int end;
        public int value;
        /// <summary>
        /// Declaring the three-argument constructor removes the implicit parameterless one, so this
        /// empty constructor keeps a no-argument construction available.
        /// </summary>
        public Limits() { }
        public Limits(int _start, int _end, int _value)
        {
            start = _start;
            end = _end;
            value = _value;
        }
    }
    [Serializable]
    public class DispatcherStats
    {
        /// <summary>
        /// In these defaults, minAPM and maxAPM and each Min/Max modifier pair keep the minimum
        /// below the maximum: 2 to 5, 0.6 to 1.4 and 0.8 to 1.2.
        /// </summary>
        public int minAPM = 2;
        public int maxAPM = 5;
        public float juniorMinModifier = 0.6f;
        public float juniorMaxModifier = 1.4f;
        public float midMinModifier = 0.8f;
        public float midMaxModifier = 1.2f;
    }
    [Serializable]
    public class DispatcherConfig
    {
        public float defaultSceneScore = 3;
        public float defaultAssignedToPlaceScore = 0.5f;
        public float urgencyModifier = 3;
        public float olderModifier = 2;
        public float alreadyGoing = 2;
        public float alreadyThere = 5;
        public float alreadyThereDoingNothing = 5;
        public float nothingToDo = 10;
        public float busyUnit = 2;
        public float cantChasePenalty = 100;
        public float roadBlock = 1;
        public float goBackToStartingPosDistance = 1;
        public float distanceModifier = 0.001f;
        public float searchModifier = 10;
        public float searchFull = 200;
        public float maxDistanceFromOtherDistrict = 8;
        /// <summary>
        /// The three service configs are separate nested objects, so each service's weights sit
        /// under their own field and can be tuned independently of the general weights above.
        /// </summary>
        public DispatcherMedicsConfig medicsConfig = new DispatcherMedicsConfig();
        public DispatcherFiremansConfig firemansConfig = new DispatcherFiremansConfig();
        public DispatcherPolicemansConfig policemansConfig = new DispatcherPolicemansConfig();
    }
    [Serializable]
    public class DispatcherMedicsConfig
    {
        public float dontNeedMoreMedicsModifier = 1.5f;
        public float injuredsForMedicOnsite = 2;
        public float medicalWorkForMedicOnsite = 50f;
        public float medicsForOneInjured = 1;
        public float medicsForFewInjured = 2;
        public float medicsForGroupInjured = 4;
        public float needTransportModifier = 7;
        public float needDoctorModifier = 2;
        public float sceneBlockedByInjured = 5;
        public float freeSeatsModifier = 40;   
        public float noFreeSeats = 200;
    }
    [Serializable]
    public class DispatcherFiremansConfig
    {
        public float dontNeedMoreFiremansModifier = 1.5f;
        public float fireForFiremanOnsite = 50.0f;
        public float techWorkForFiremanOnsite = 50.0f;
        public float firemanForFire = 2;
        public float firemanForLargeFire = 4;
        public float firemanForTech = 2;
        public float firemanForLargeTech = 4;
        public float waterFillModifier = 10.0f;
        public float waterAmoutModifier = 0.05f;
        public float waterAmountBaseModifier = 0.51f;
        public float waterAmountZero = 10.0f;
    }
    [Serializable]
    public class DispatcherPolicemansConfig
    {
        public float dontNeedMorePolicemansModifier = 1.0f;
        public float suspectForPolicemanOnsite = 3.0f;
        public float policeWorkForPoliceman = 50.0f;
        /// <summary>
        /// The three police counts rise 1, 2, 3 by default. The comparable counts rise 1, 2, 4 in
        /// the medics config and 2, 4 in the firemen config.
        /// </summary>
        public float policemanForSuspect = 1;
        public float policemanForFewSuspects = 2;
        public float policemanForGroupSuspects = 3;
        public float needTransportModifier = 6;
        public float bombModifier = 10;
        public float baseChaseSpeed = 100.0f;
        public float speedModifier = 0.01f;
        public float suspectPowerToPolicePowerRatio = 0.8f;
        public float weaponPowerModifier = 0.5f;
        public float weaponPossibilityPower = 20.0f;
        public float weaponPowerArmedSuspect = 20;
        public float weaponPowerFewArmedSuspects = 60;
        public float weaponPowerGroupArmedSuspects = 100;
        public float freeSeatsModifier = 40;
        public float noSeatsModifier = 2;
        public float threatenMember = 2;
        public float noFreeSeats = 200;
    }
}
