/*
 * Scores every pairing of a dispatchable unit with a matching incident scene, plus scene-less "go
 * to assigned position" and "go to base" options, and returns a copy of the single highest-scoring
 * option, or null when none scores above zero. FindBestAction rebuilds the candidate list from
 * pooled objects, refreshes each scene's DispatcherInfo, and runs each scene pairing through a
 * fixed chain of additive and subtractive modifiers driven by DispatcherConfig. It then appends
 * the scene-less options and drops every option of a busy unit whose top choice matches its first
 * recorded last order. Because the pool is static and reset on each call, results must be copied
 * before the next call reuses them.
 */
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static com.drarezo.utilities.math.Math3d;
using static com.drarezo.operator112.gamelogic.dispatchers.DispatcherController;

namespace com.drarezo.operator112.gamelogic.dispatchers
{
    /// <summary>
    /// Stateful scorer: the candidate list is owned by the instance and overwritten on every
    /// FindBestAction call, while the pooled score objects are shared by all instances through the
    /// static pool.
    /// </summary>
    public class DispatcherAI
    {
        /// <summary>
        /// Read once from the config singleton when the type initializes, so later config changes
        /// are not seen here; every threshold and modifier below comes from it.
        /// </summary>
        public static readonly DispatcherConfig config = Singleton<Config>.instance.devConfig.game.dispatcherConfig;
        public static readonly DispatcherStats stats = Singleton<Config>.instance.devConfig.game.dispatcherStats;
        /// <summary>
        /// Candidates for the current call only; entries are pool objects, so they stay valid only
        /// until the next ResetCounter.
        /// </summary>
        private List<UnitSceneScore> unitSceneScores = new List<UnitSceneScore>();

        private float minModifier = 1f;
        private float maxModifier = 1f;

        // Ezzel a függvénnyel keresi a helyzetjelentés adatai alapján a legjobb bevetési célt az egységek számára.
        public UnitSceneScore FindBestAction(DispatcherResources resources)
        {
            // Rewinding the pool lets this call reuse last call's score objects, which is why the
            // winner is returned as a copy.
            UnitSceneScorePool.ResetCounter();
            GetUnitSceneTuples(resources);
            if (unitSceneScores.Count > 0)
            {
                foreach (Scene scene in resources.scenes)
                {
                    // Modifiers read counts such as going and onsite units, injured and suspects
                    // from DispatcherInfo, so these are refreshed before any scoring.
                    scene.DispatcherInfo.Recalculate();
                }
                // Runs only on a non-empty list because the loop starts with Max over the list,
                // which would throw on an empty sequence.
                IterateTroughModifiers();
            }

            // Scene-less options are appended after the modifier loop, so every entry that loop
            // reads was built with a scene; these options keep their base score untouched.
            AddScoresWithoutScenes(resources);
            // Pruning runs after all scoring because it compares each busy unit's highest final
            // score against its last order.
            RemoveUnitsThatShouldntBeTouched(resources);

            if (unitSceneScores.Count > 0)
            {
                // A tie keeps list order: scene pairings were added first, in unit then scene
                // order, so they beat scene-less options with the same score.
                float maxValue = unitSceneScores.Max(u => u.Score);
                if (maxValue > 0)
                {
                    // Copy detaches the result from the shared pool so the next FindBestAction
                    // call cannot overwrite it.
                    return unitSceneScores.ToList().Where(p => p.Score == maxValue).First().Copy();
                }
            }
            // Null means nothing is worth doing: no candidates at all, or every score is zero or
            // negative.
            return null;
        }

        public void IterateTroughModifiers()
        {
            // The longest-waiting scene over all candidates is the reference for ApplyOlderScenes,
            // so the oldest scene gets the full olderModifier and others a fraction of it.
            float oldest = unitSceneScores.Max(u => u.Scene.DispatcherInfo.WaitingTime);
            
            // Modifier order matters: ApplyNeedPoliceTransport and ApplyDistance clamp relative to
            // the score built up so far, and SendUnitsTogheter runs last because it changes only
            // the order type, not the score.
            for (int i = 0; i < unitSceneScores.Count; i++)
            {
                ApplyUrgentScenes(unitSceneScores[i], config.urgencyModifier);
                ApplyOlderScenes(unitSceneScores[i], oldest, config.olderModifier);
                ApplyDontNeedMoreFireUnits(unitSceneScores[i], config.firemansConfig);
                ApplyDontNeedMoreMedicUnits(unitSceneScores[i], config.medicsConfig);
                ApplyDontNeedMorePoliceUnits(unitSceneScores[i], config.policemansConfig);
                ApplyAlreadyGoingThere(unitSceneScores[i], config.alreadyGoing);
                ApplyAlreadyThere(unitSceneScores[i], config.alreadyThere);
                ApplyAlreadyThereButDoingNothing(unitSceneScores[i], config.alreadyThereDoingNothing);
                ApplyNothingToDo(unitSceneScores[i], config.nothingToDo);
                ApplyBusyUnits(unitSceneScores[i], config.busyUnit);
                // Placed before ApplyDistance so its clamp against defaultAssignedToPlaceScore
                // sees the score after the need-based bonuses and penalties above.
                ApplyNeedPoliceTransport(unitSceneScores[i], config.policemansConfig.needTransportModifier, config.policemansConfig.noSeatsModifier, config.defaultAssignedToPlaceScore);
                ApplyHasBomb(unitSceneScores[i], config.policemansConfig.bombModifier);
                ApplyFastUnitsForChase(unitSceneScores[i], config.policemansConfig.baseChaseSpeed, config.policemansConfig.speedModifier, config.cantChasePenalty);
                ApplyRoadBlock(unitSceneScores[i], config.roadBlock);
                ApplyNeedMedicTransport(unitSceneScores[i], config.medicsConfig.needTransportModifier);
                ApplyNeedWeaponPower(unitSceneScores[i], config.policemansConfig.suspectPowerToPolicePowerRatio, config.policemansConfig.weaponPowerModifier);
                ApplyNeedDoctor(unitSceneScores[i], config.medicsConfig.needDoctorModifier);
                ApplyHasMoreWater(unitSceneScores[i], config.firemansConfig.waterAmoutModifier);
                // Distance is applied after all earlier modifiers so its clamp protects a pairing
                // that already beat the assigned-position score; the three modifiers below run
                // after it and are not clamped.
                ApplyDistance(unitSceneScores[i], config.distanceModifier, config.defaultAssignedToPlaceScore);

                ApplyBlockedByInjured(unitSceneScores[i], config.medicsConfig.sceneBlockedByInjured);
                ApplyThreatenMembers(unitSceneScores[i], config.policemansConfig.threatenMember);
                ApplySearchScene(unitSceneScores[i], config.searchModifier, config.searchFull);

                SendUnitsTogheter(unitSceneScores[i]);
            }
        }

        /// <summary>
        /// Keeps a unit on its current order: if the unit has a task and a recorded order list, and
        /// its best-scoring option equals the first recorded order, all of that unit's options are
        /// removed so nothing can reassign it this round.
        /// </summary>
        public void RemoveUnitsThatShouldntBeTouched(DispatcherResources resources)
        {
            foreach (Unit unit in resources.units)
            {
                // Idle units, and units with no recorded orders, are never pruned here.
                if (unit.CurrentTask != null && resources.lastUnitsOrders.ContainsKey(unit))
                {
                    // Local copy of this unit's entries; removing from the field list while
                    // iterating the copy avoids changing the list being walked.
                    List<UnitSceneScore> unitSceneScores = this.unitSceneScores.Where(uss => uss.Unit == unit).ToList();
                    if (unitSceneScores != null && unitSceneScores.Count() > 0)
                    {
                        float maxValue = unitSceneScores.Max(u => u.Score);
                        for (int i = unitSceneScores.Count - 1; i >= 0; i--)
                        {
                            // Only a top-scoring entry can match; if the best option differs from
                            // the last order, the unit stays a candidate and may be redirected.
                            if (unitSceneScores[i].Score == maxValue && resources.lastUnitsOrders[unit].First != null && resources.lastUnitsOrders[unit].First.Equals(unitSceneScores[i]))
                            {
                                // Removes every entry of the unit, not just the matching one, so
                                // scene-less options cannot win for it either.
                                for (int j = unitSceneScores.Count - 1; j >= 0; j--)
                                {
                                    this.unitSceneScores.Remove(unitSceneScores[j]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds scene pairings only; the unit's squad type picks which scene flag it may serve,
        /// and units of any other squad type produce no pairings.
        /// </summary>
        private void GetUnitSceneTuples(DispatcherResources resources)
        {
            // Clearing here drops last call's entries, whose pool objects are about to be reused.
            unitSceneScores.Clear();

            foreach (Unit unit in resources.units)
            {
                if (!CanTouchUnit(unit))
                {
                    continue;
                }

                switch (unit.Squad.Type)
                {
                    case ManagementObject.ObjectType.POLICE:
                        GetTuplesForType(unit, Scene.SceneType.POLICE, resources);
                        break;
                    case ManagementObject.ObjectType.MEDICAL:
                        GetTuplesForType(unit, Scene.SceneType.MEDICAL, resources);
                        break;
                    case ManagementObject.ObjectType.FIRE:
                        GetTuplesForType(unit, Scene.SceneType.FIRE, resources);
                        break;
                }
            }
        }

        /// <summary>
        /// A unit is dispatchable when it exists, is either not on site or on a site that lets its
        /// squad be interrupted, and is not extinguishing grid fire; such firefighters are never
        /// reassigned.
        /// </summary>
        private bool CanTouchUnit(Unit unit)
        {
            return
                 unit != null
                && (unit.atOnsite == null || unit.atOnsite.CanInterruptScene(unit.Squad, false))
                && !(unit.CurrentTask is ExtinguishAnyGridFireTask || unit.CurrentTask is ExtinguishGridFireTask);
        }

        /// <summary>
        /// Adds options that need no scene for every dispatchable unit; a unit may get both, either
        /// or neither.
        /// </summary>
        private void AddScoresWithoutScenes(DispatcherResources resources)
        {
            foreach (Unit unit in resources.units)
            {
                if (!CanTouchUnit(unit))
                {
                    continue;
                }

                AddGoToAssignedPosScore(unit);
                AddGoToBaseScore(unit);
            }
        }

        /// <summary>
        /// Offers a return to the dispatcher-assigned spot once the unit has strayed from it.
        /// </summary>
        private void AddGoToAssignedPosScore(Unit unit)
        {
            // A zero vector marks a squad with no assigned place, so no option is added.
            if (unit.Squad.DispatcherAssignedToPlace == vectorZero)
            {
                return;
            }

            // Compares squared distance, so goBackToStartingPosDistance acts as a squared length:
            // a value of 400 means 20 world units.
            if ((unit.transform.position - unit.Squad.DispatcherAssignedToPlace).sqrMagnitude
                > DispatcherAI.config.goBackToStartingPosDistance)
            {
                unitSceneScores.Add(UnitSceneScorePool.GetNext().Init(
                    unit,
                    UnitSceneScore.OrderType.GO_TO_ASSIGNED_POS,
                    DispatcherAI.config.defaultAssignedToPlaceScore));
            }
        }

        /// <summary>
        /// Scores a return to base by need: police and medics by how full their transport seats
        /// are, firefighters by how empty their tank is; only a positive score becomes an option.
        /// </summary>
        private void AddGoToBaseScore(Unit unit)
        {
            float score = 0;
            if (unit.Squad.Type == ManagementObject.ObjectType.POLICE)
            {
                // Vehicles without transport seats have no reason to go back, so no option is
                // made.
                if (unit.Squad.VehicleType.TransportSeats == 0)
                {
                    return;
                }
                // A vehicle with no free seats gets the fixed noFreeSeats score.
                if (unit.Squad.FreeSeats == 0)
                {
                    score = config.policemansConfig.noFreeSeats;
                }
                else
                {
                    // Grows with seat usage, for example 2 transported in 4 seats with a modifier
                    // of 10 gives 2 * 10 / 4 = 5.
                    score = (unit.Squad.TransportCount * config.policemansConfig.freeSeatsModifier) / unit.Squad.VehicleType.TransportSeats;
                }
            }
            else if (unit.Squad.Type == ManagementObject.ObjectType.MEDICAL)
            {
                if (unit.Squad.VehicleType.TransportSeats == 0)
                {
                    return;
                }
                if (unit.Squad.FreeSeats == 0)
                {
                    score = config.medicsConfig.noFreeSeats;
                }
                else
                {
                    score = (unit.Squad.TransportCount * config.medicsConfig.freeSeatsModifier) / unit.Squad.VehicleType.TransportSeats;
                }
            }
            else if (unit.Squad.Type == ManagementObject.ObjectType.FIRE)
            {
                // A firefighter on site is sent back only once its water runs out; with water
                // left, score stays 0 and no option is added.
                if (unit.atOnsite != null)
                {
                    if (unit.Squad.WaterAmount <= 0)
                    {
                        score = config.firemansConfig.waterAmountZero;
                    }
                }
                else
                {
                    // Off site, score rises as the tank empties and the base bonus is added only
                    // on top of a positive fill score; a full tank gives 0 and no option.
                    score = (1f - (unit.Squad.WaterAmount / unit.Squad.VehicleType.WaterCapacity)) * config.firemansConfig.waterFillModifier;
                    if (score > 0f)
                    {
                        score += config.firemansConfig.waterAmountBaseModifier;
                    }
                }
            }
            
            // Zero or negative scores add nothing, so units that have no need to return get no
            // base option.
            if (score > 0)
            {
                unitSceneScores.Add(UnitSceneScorePool.GetNext().Init(unit, UnitSceneScore.OrderType.GO_TO_BASE, score));
            }
        }

        /// <summary>
        /// Pairs the unit with each scene it could serve, starting every pairing at
        /// defaultSceneScore.
        /// </summary>
        private void GetTuplesForType(Unit unit, Scene.SceneType type, DispatcherResources resources)
        {
            foreach (Scene scene in resources.scenes)
            {
                // Scenes without an incident scene and horde scenes are never offered to the
                // dispatcher.
                if (scene == null || scene.IncidentScene == null || scene.IncidentScene.horde)
                {
                    continue;
                }

                // A unit outside the scene's district, or with either district unknown, may still
                // take it when within maxDistanceFromOtherDistrict, again compared as a squared
                // distance.
                if (unit.District == null || scene.MyDistrict == null || unit.District.DistrictBounds.id != scene.MyDistrict.DistrictBounds.id)
                {
                    if ((unit.transform.position - scene.transform.position).sqrMagnitude > config.maxDistanceFromOtherDistrict)
                    {
                        continue;
                    }
                }

                // sceneType is a bit set: a scene matches when it carries the unit's type bit, and
                // a scene with the SEARCH bit matches units of all three types.
                if ((scene.sceneType & type) == type || (scene.sceneType & Scene.SceneType.SEARCH) == Scene.SceneType.SEARCH)
                {
                    UnitSceneScore newUss = UnitSceneScorePool.GetNext().Init(unit, scene, config.defaultSceneScore);

                    // A unit-scene pair whose earlier order is marked Failed is not offered again.
                    if (resources.lastUnitsOrders.ContainsKey(unit))
                    {
                        UnitSceneScore uss = resources.lastUnitsOrders[unit].FirstOrDefault(u => u.Equals(newUss));
                        if (uss != null && uss.Failed)
                        {
                            continue;
                        }
                    }

                    unitSceneScores.Add(newUss);
                }
            }
        }

        /// <summary>
        /// Static object pool shared by all DispatcherAI instances: GetNext hands out objects in
        /// order and grows the list only when the counter passes its end, so objects are reused
        /// across calls.
        /// </summary>
        private static class UnitSceneScorePool
        {
            /// <summary>
            /// Grows to the largest number of candidates any single call has needed and is never
            /// shrunk.
            /// </summary>
            private static List<UnitSceneScore> unitSceneScores = new List<UnitSceneScore>();
            private static int i = 0;

            public static void ResetCounter()
            {
                i = 0;
            }

            /// <summary>
            /// Callers must Init the returned object, because a reused one still holds the values
            /// of its last use.
            /// </summary>
            public static UnitSceneScore GetNext()
            {
                if (i >= unitSceneScores.Count)
                {
                    unitSceneScores.Add(new UnitSceneScore());
                }
                return unitSceneScores[i++];
            }
        }

        private void ApplyDispatcherTypeModifier()
        {
            if (minModifier == 1 && maxModifier == 1)
            {
                return;
            }
            for (int i = 0; i < unitSceneScores.Count; i++)
            {
                unitSceneScores[i].Score *= UnityEngine.Random.Range(minModifier, maxModifier);
            }
        }

        /// <summary>
        /// Flat bonus for scenes that DispatcherInfo marks urgent.
        /// </summary>
        private void ApplyUrgentScenes(UnitSceneScore uss, float urgencyModifier)
        {
            if (uss.Scene.DispatcherInfo.IsUrgent)
            {
                uss.Score += urgencyModifier;
            }
        }
        
        /// <summary>
        /// Adds a share of olderModifier proportional to waiting time, for example 30 waited of an
        /// oldest 60 with a modifier of 10 adds 5.
        /// </summary>
        private void ApplyOlderScenes(UnitSceneScore uss, float oldest, float olderModifier)
        {
            // Guards the division below when no scene has waited yet.
            if (oldest == 0)
            {
                return;
            }
            // Once the player has reacted to a scene, its age gives no further bonus.
            if (uss.Scene.playerReacted) return;
            
            uss.Score += uss.Scene.DispatcherInfo.WaitingTime / oldest * olderModifier;
        }

        /// <summary>
        /// Penalises sending another medic where enough are already covered; units already heading
        /// to or on this scene are skipped so they are not pushed off it.
        /// </summary>
        private void ApplyDontNeedMoreMedicUnits(UnitSceneScore uss, DispatcherMedicsConfig medicsConfig)
        {
            // skip, if current scene not contains this squad type
            if ((uss.Scene.sceneType & Scene.SceneType.MEDICAL) != Scene.SceneType.MEDICAL
                || uss.Unit.Squad.Type != ManagementObject.ObjectType.MEDICAL
                || uss.Scene.unitsOnWay.Contains(uss.Unit)
                 || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
                return;

            // After the player reacted, coverage is judged by actual workload; before that, only
            // by injured count against going medics.
            if (uss.Scene.playerReacted)
            {
                CheckOnsiteForMedicalUnits(uss, medicsConfig.dontNeedMoreMedicsModifier, medicsConfig.injuredsForMedicOnsite, medicsConfig.medicalWorkForMedicOnsite);
            } else
            {
                CheckGoingMedicalUnits(uss, medicsConfig.dontNeedMoreMedicsModifier, medicsConfig.medicsForOneInjured, medicsConfig.medicsForFewInjured, medicsConfig.medicsForGroupInjured);
            }
        }

        /// <summary>
        /// Demand is injured / injuredsForMedic plus medical work / medicalWorkForMedic; when
        /// onsite plus going medics meet it, the penalty grows with that count.
        /// </summary>
        private void CheckOnsiteForMedicalUnits(UnitSceneScore uss, float dontNeedMoreMedicsModifier, float injuredsForMedic, float medicalWorkForMedic)
        {
            // For example 4 injured at 2 per medic plus 30 work at 30 per medic needs 3; with 2
            // onsite and 1 going the condition holds and 3 * modifier is subtracted.
            if (uss.Scene.DispatcherInfo.InjuredCount / injuredsForMedic + uss.Scene.DispatcherInfo.MedicsWorkSum / medicalWorkForMedic <= uss.Scene.DispatcherInfo.OnsiteMedics + uss.Scene.DispatcherInfo.GoingMedics)
            {
                uss.Score -= (uss.Scene.DispatcherInfo.GoingMedics + uss.Scene.DispatcherInfo.OnsiteMedics) * dontNeedMoreMedicsModifier;
            }
        }

        /// <summary>
        /// Before the player reacts, compares going medics with the threshold for the injured-count
        /// band; any matching condition applies the penalty.
        /// </summary>
        private void CheckGoingMedicalUnits(UnitSceneScore uss, float dontNeedMoreMedicsModifier, float medicsForOneInjured, float medicsForFewInjured, float medicsForGroupInjured)
        {
            // The bands overlap: a single injured satisfies both the one-injured and under-five
            // tests, and an empty scene is penalised as soon as any medic is going.
            if (       (uss.Scene.DispatcherInfo.InjuredCount == 1 && uss.Scene.DispatcherInfo.GoingMedics >= medicsForOneInjured)
                    || (uss.Scene.DispatcherInfo.InjuredCount < 5 && uss.Scene.DispatcherInfo.GoingMedics >= medicsForFewInjured)
                    || (uss.Scene.DispatcherInfo.InjuredCount >= 5 && uss.Scene.DispatcherInfo.GoingMedics >= medicsForGroupInjured)
                    || (uss.Scene.DispatcherInfo.InjuredCount == 0 && uss.Scene.DispatcherInfo.GoingMedics > 0))
            {
                uss.Score -= uss.Scene.DispatcherInfo.GoingMedics * dontNeedMoreMedicsModifier;
            }
        }

        /// <summary>
        /// Same scheme as for medics, for firefighters on fire scenes, judged by fire and technical
        /// work instead of injured.
        /// </summary>
        private void ApplyDontNeedMoreFireUnits(UnitSceneScore uss, DispatcherFiremansConfig firemansConfig)
        {
            // skip, if current scene not contains this squad type
            if ((uss.Scene.sceneType & Scene.SceneType.FIRE) != Scene.SceneType.FIRE
                || uss.Unit.Squad.Type != ManagementObject.ObjectType.FIRE
                || uss.Scene.unitsOnWay.Contains(uss.Unit)
                 || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
                return;
            if (uss.Scene.playerReacted)
            {
                CheckOnsiteForFireUnits(uss, firemansConfig.dontNeedMoreFiremansModifier, firemansConfig.fireForFiremanOnsite, firemansConfig.techWorkForFiremanOnsite);
            }
            else
            {
                CheckGoingFireUnits(uss, firemansConfig.dontNeedMoreFiremansModifier, firemansConfig.firemanForFire, firemansConfig.firemanForLargeFire, firemansConfig.firemanForTech, firemansConfig.firemanForLargeTech);
            }
        }

        /// <summary>
        /// Demand is tech work / techWorkForFireman plus fire work / fireForFireman, measured
        /// against onsite plus going firefighters.
        /// </summary>
        private void CheckOnsiteForFireUnits(UnitSceneScore uss, float dontNeedMoreFiremansModifier, float fireForFireman, float techWorkForFireman)
        {
            if (uss.Scene.DispatcherInfo.TechWorkSum / techWorkForFireman + uss.Scene.DispatcherInfo.FireWorkSum / fireForFireman <= uss.Scene.DispatcherInfo.OnsiteFiremans + uss.Scene.DispatcherInfo.GoingFiremans)
            {
                uss.Score -= (uss.Scene.DispatcherInfo.GoingFiremans + uss.Scene.DispatcherInfo.OnsiteFiremans) * dontNeedMoreFiremansModifier;
            }
        }

        /// <summary>
        /// Fire and technical bands are tested independently and joined by OR, so meeting the
        /// going-firefighter threshold of any one band applies the penalty.
        /// </summary>
        private void CheckGoingFireUnits(UnitSceneScore uss, float dontNeedMoreFiremansModifier, float firemanForFire, float firemanForLargeFire, float firemanForTech, float firemanForLargeTech)
        {
            if (   (uss.Scene.DispatcherInfo.FireWorkSum < 100 && uss.Scene.DispatcherInfo.GoingFiremans >= firemanForFire)
                || (uss.Scene.DispatcherInfo.FireWorkSum >= 100 && uss.Scene.DispatcherInfo.GoingFiremans >= firemanForLargeFire)
                || (uss.Scene.DispatcherInfo.TechWorkSum < 120 && uss.Scene.DispatcherInfo.GoingFiremans >= firemanForTech)
                || (uss.Scene.DispatcherInfo.TechWorkSum >= 120 && uss.Scene.DispatcherInfo.GoingFiremans >= firemanForLargeTech))
            {
                uss.Score -= uss.Scene.DispatcherInfo.GoingFiremans * dontNeedMoreFiremansModifier;
            }
        }

        /// <summary>
        /// Same scheme for police, judged by suspects and police work.
        /// </summary>
        private void ApplyDontNeedMorePoliceUnits(UnitSceneScore uss, DispatcherPolicemansConfig policemansConfig)
        {
            // skip, if current scene not contains this squad type
            if ((uss.Scene.sceneType & Scene.SceneType.POLICE) != Scene.SceneType.POLICE
                || uss.Unit.Squad.Type != ManagementObject.ObjectType.POLICE
                || uss.Scene.unitsOnWay.Contains(uss.Unit)
                 || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
                return;
            if (uss.Scene.playerReacted)
            {
                CheckOnsiteForPoliceUnits(uss, policemansConfig.dontNeedMorePolicemansModifier, policemansConfig.suspectForPolicemanOnsite, policemansConfig.policeWorkForPoliceman);
            }
            else
            {
                CheckGoingPoliceUnits(uss, policemansConfig.dontNeedMorePolicemansModifier, policemansConfig.policemanForSuspect, policemansConfig.policemanForFewSuspects, policemansConfig.policemanForGroupSuspects);
            }
        }

        /// <summary>
        /// Demand is suspects / suspectForPoliceman plus police work / policeWorkForPoliceman,
        /// measured against onsite plus going police.
        /// </summary>
        private void CheckOnsiteForPoliceUnits(UnitSceneScore uss, float dontNeedMorePolicemansModifier, float suspectForPoliceman, float policeWorkForPoliceman)
        {
            if (uss.Scene.DispatcherInfo.SuspectsCount / suspectForPoliceman + uss.Scene.DispatcherInfo.PoliceWorkSum / policeWorkForPoliceman <= uss.Scene.DispatcherInfo.OnsitePolicemans + uss.Scene.DispatcherInfo.GoingPolicemans)
            {
                uss.Score -= (uss.Scene.DispatcherInfo.GoingPolicemans + uss.Scene.DispatcherInfo.OnsitePolicemans) * dontNeedMorePolicemansModifier;
            }
        }

        /// <summary>
        /// Suspect-count bands mirror the medic check; a scene with no suspects is penalised as
        /// soon as any police are going.
        /// </summary>
        private void CheckGoingPoliceUnits(UnitSceneScore uss, float dontNeedMorePolicemansModifier, float policemanForSuspect, float policemanForFewSuspects, float policemanForGroupSuspects)
        {
            if (  (uss.Scene.DispatcherInfo.SuspectsCount == 1 && uss.Scene.DispatcherInfo.GoingPolicemans >= policemanForSuspect)
                || (uss.Scene.DispatcherInfo.SuspectsCount < 5 && uss.Scene.DispatcherInfo.GoingPolicemans >= policemanForFewSuspects)
                || (uss.Scene.DispatcherInfo.SuspectsCount >= 5 && uss.Scene.DispatcherInfo.GoingPolicemans >= policemanForGroupSuspects)
                || (uss.Scene.DispatcherInfo.SuspectsCount == 0 && uss.Scene.DispatcherInfo.GoingPolicemans > 0))
            {
                uss.Score -= uss.Scene.DispatcherInfo.GoingPolicemans * dontNeedMorePolicemansModifier;
            }
        }

        /// <summary>
        /// Bonus that favours keeping a unit on the scene it is already driving to.
        /// </summary>
        private void ApplyAlreadyGoingThere(UnitSceneScore uss, float alreadyGoingModifier)
        {
            if (uss.Scene.unitsOnWay.Contains(uss.Unit))
            {
                uss.Score += alreadyGoingModifier;
            }
        }

        private void ApplyAlreadyThere(UnitSceneScore uss, float alreadyThereModifier)
        {
            if (uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
            {
                uss.Score += alreadyThereModifier;
            }
        }

        /// <summary>
        /// Penalises a squad that is on site but whose CheckForNewTasks task reports it is doing
        /// nothing, making it easier to send elsewhere.
        /// </summary>
        private void ApplyAlreadyThereButDoingNothing(UnitSceneScore uss, float alreadyThereDoingNothingModifier)
        {
            if (uss.Scene.Onsite.GetSquads().ContainsBy(u => u.squad == uss.Unit.Squad)
                && uss.Scene.Onsite.GetSquads().First(s => s.squad == uss.Unit.Squad).CurrentTask is CheckForNewTasks
                && (uss.Scene.Onsite.GetSquads().First(s => s.squad == uss.Unit.Squad).CurrentTask as CheckForNewTasks).DoingNothing)
            {
                uss.Score -= alreadyThereDoingNothingModifier;
            }
        }

        /// <summary>
        /// Applies only after the player reacted, when DispatcherInfo reports no work left on the
        /// scene.
        /// </summary>
        private void ApplyNothingToDo(UnitSceneScore uss, float nothingToDoModifier)
        {
            if (uss.Scene.playerReacted && uss.Scene.DispatcherInfo.NothingToDo)
            {
                uss.Score -= nothingToDoModifier;
            }
        }

        /// <summary>
        /// Any current task except patrolling counts as busy.
        /// </summary>
        private void ApplyBusyUnits(UnitSceneScore uss, float busyUnitModifier)
        {
            if (uss.Unit.CurrentTask != null && !(uss.Unit.CurrentTask is PatrolTask))
            {
                uss.Score -= busyUnitModifier;
            }
        }

        /// <summary>
        /// Police only. A full vehicle is penalised where transport is needed; otherwise free seats
        /// earn a bonus up to the seats still lacking.
        /// </summary>
        private void ApplyNeedPoliceTransport(UnitSceneScore uss, float policeTransportModifier, float noSeatsModifier, float defaultAssignedToPlaceScore)
        {
            if (uss.Unit.Squad.Type != ManagementObject.ObjectType.POLICE) return;

            // Penalty is clamped like ApplyDistance, so a pairing already above
            // defaultAssignedToPlaceScore ends just above it instead of falling below.
            if (uss.Scene.DispatcherInfo.NeedPoliceTransport > 0 && uss.Unit.Squad.FreeSeats == 0)
            {
                if (uss.Score > defaultAssignedToPlaceScore && uss.Score - noSeatsModifier <= defaultAssignedToPlaceScore)
                {
                    uss.Score = defaultAssignedToPlaceScore + 0.01f;
                }
                else
                {
                    uss.Score -= noSeatsModifier;
                }
            }
            else if (uss.Scene.DispatcherInfo.NeedPoliceTransport > uss.Scene.DispatcherInfo.HasPoliceTransport)
            {
                // With no transport at the scene yet, a negative score is first raised to zero so
                // the seat bonus can lift it.
                if (uss.Scene.DispatcherInfo.HasPoliceTransport == 0)
                {
                    uss.Score = Mathf.Max(0, uss.Score);
                }
                // For example need 3, has 1, unit with 4 free seats gives min(2, 4) = 2 seats of
                // bonus.
                int lackOfSeats = uss.Scene.DispatcherInfo.NeedPoliceTransport - uss.Scene.DispatcherInfo.HasPoliceTransport;
                lackOfSeats = Mathf.Min(lackOfSeats, uss.Unit.Squad.FreeSeats);
                uss.Score += lackOfSeats * policeTransportModifier;
            }
            else if (uss.Scene.unitsOnWay.Contains(uss.Unit) || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
            {
                // The unit's own seats are already counted in HasPoliceTransport, so they are
                // removed first; need 2, has 4, own 3 free gives 2 - 1 = 1 seat of bonus, so an
                // assigned carrier keeps its place.
                int lackOfSeats = uss.Scene.DispatcherInfo.NeedPoliceTransport - (uss.Scene.DispatcherInfo.HasPoliceTransport - uss.Unit.Squad.FreeSeats);
                lackOfSeats = Mathf.Min(Mathf.Max(lackOfSeats, 0), uss.Unit.Squad.FreeSeats); // To avoid minus values after repeated Iterate looping
                uss.Score += lackOfSeats * policeTransportModifier;
            }
        }


        /// <summary>
        /// Bonus for a squad that can defuse, through a DefuseRobot member or gear with the BOMB
        /// bonus; by &amp;&amp; binding tighter than ||, it applies when no defusers are counted
        /// yet, or when this squad is on site and CanLeaveScene allows it.
        /// </summary>
        private void ApplyHasBomb(UnitSceneScore uss, float bombModifier)
        {
            if (uss.Scene.DispatcherInfo.HasBomb && (uss.Unit.Squad.members.ContainsBy(m => m is DefuseRobot) || uss.Unit.Squad.members.ContainsBy(m => m.equippedGear.GearType.EquipmentList.ContainsBy(e => e.EquipmentType.bonuses.ContainsKey((int)EquipmentBonus.BOMB))))
                && (uss.Scene.DispatcherInfo.BombDefusers == 0 || uss.Scene.Onsite.GetUnitsList().ContainsBy(u => u.Squad == uss.Unit.Squad) && uss.Scene.Onsite.CanLeaveScene(uss.Unit.Squad)))
            {
                uss.Score += bombModifier;
            }
        }

        /// <summary>
        /// On a chase scene, police vehicles able to chase gain by top speed above baseSpeed
        /// (negative when slower); every other unit takes cantChasePenalty.
        /// </summary>
        private void ApplyFastUnitsForChase(UnitSceneScore uss, float baseSpeed, float speedModifier, float cantChasePenalty)
        {
            if (uss.Scene.DispatcherInfo.IsChase)
            {
                if (uss.Unit.Squad.Type == ManagementObject.ObjectType.POLICE && uss.Unit.Squad.VehicleType.ChaseProficiency > 0)
                {
                    // For example MaxSpeed 40, baseSpeed 30, speedModifier 0.5 adds 5.
                    uss.Score += (uss.Unit.Squad.VehicleType.MaxSpeed - baseSpeed) * speedModifier;
                } else
                {
                    uss.Score -= cantChasePenalty;
                }
            }
        }

        /// <summary>
        /// Applies to every unit type, scaled by the incident's roadBlock value.
        /// </summary>
        private void ApplyRoadBlock(UnitSceneScore uss, float roadBlockModifier)
        {
            if (uss.Scene.IncidentScene.roadBlock > 0)
            {
                uss.Score += uss.Scene.IncidentScene.roadBlock * roadBlockModifier;
            }
        }

        /// <summary>
        /// Medics only; bonus for free seats up to the number of patients still lacking a seat.
        /// </summary>
        private void ApplyNeedMedicTransport(UnitSceneScore uss, float medicTransportModifier)
        {
            if (uss.Unit.Squad.Type != ManagementObject.ObjectType.MEDICAL) return;

            // Starts as the scene's available medic seats; for a unit already going or on site its
            // own free seats are taken out, leaving the seats of other units.
            int lackOfSeats = uss.Scene.DispatcherInfo.HasMedicTransport;
            if (uss.Scene.unitsOnWay.Contains(uss.Unit) || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
            {
                lackOfSeats -= uss.Unit.Squad.FreeSeats;
            }

            // For example need 3, has 2, this unit assigned with 2 free: other seats are 0, and
            // since 3 > 2 the score is first raised to at least 0, then min(3, 2) = 2 seats of
            // bonus are added.
            if (uss.Scene.DispatcherInfo.NeedMedicTransport > lackOfSeats)
            {
                if (uss.Scene.DispatcherInfo.NeedMedicTransport > uss.Scene.DispatcherInfo.HasMedicTransport)
                {
                    uss.Score = Mathf.Max(0, uss.Score);
                }
                lackOfSeats = uss.Scene.DispatcherInfo.NeedMedicTransport - lackOfSeats;
                lackOfSeats = Mathf.Min(lackOfSeats, uss.Unit.Squad.FreeSeats);
                uss.Score += lackOfSeats * medicTransportModifier;
            }
        }

        /// <summary>
        /// Police only, and only once police are already going to or on the scene: adds this
        /// squad's weapon power when suspects outgun the other police by more than the safety
        /// ratio.
        /// </summary>
        private void ApplyNeedWeaponPower(UnitSceneScore uss, float suspectPowerToPolicePowerSafetyRatio, float weaponPowerModifier)
        {
            // Squad power is the sum of every member's weaponPower.
            if (uss.Unit.Squad.Type == ManagementObject.ObjectType.POLICE && (uss.Scene.unitsOnWay.ContainsBy(u => u.Squad.Type == ManagementObject.ObjectType.POLICE) || uss.Scene.Onsite.GetUnitsList().ContainsBy(u => u.Squad.Type == ManagementObject.ObjectType.POLICE)))
            {
                float unitPower = 0;
                float ssSum = uss.Scene.DispatcherInfo.PoliceWeaponSum;
                for (int i = 0; i < uss.Unit.Squad.members.Count; i++)
                {
                    unitPower += uss.Unit.Squad.members[i].weaponPower;
                }

                // The scene total already includes an assigned unit's power, so it is removed to
                // compare against the other police only.
                if (uss.Scene.unitsOnWay.Contains(uss.Unit) || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
                {
                    ssSum -= unitPower;
                }

                // For example suspects 60 against other police 30 gives 2, which exceeds a ratio
                // of 1.5; with other police at 0 and any suspect power, float division gives
                // infinity and the bonus applies.
                if (uss.Scene.DispatcherInfo.SuspectsWeaponSum / ssSum > suspectPowerToPolicePowerSafetyRatio)
                {
                    uss.Score += unitPower * weaponPowerModifier;
                }
            }
        }

        /// <summary>
        /// Bonus for a squad with a Doctor member, with the same precedence as ApplyHasBomb: either
        /// no doctors are counted at the scene, or this squad is on site and may leave.
        /// </summary>
        private void ApplyNeedDoctor(UnitSceneScore uss, float needDoctorModifier)
        {
            if (uss.Scene.DispatcherInfo.NeedDoctor)
            {
                if (uss.Unit.Squad.members.ContainsBy(m => m is Doctor) && (uss.Scene.DispatcherInfo.DoctorsCount == 0 || uss.Scene.Onsite.GetUnitsList().ContainsBy(u => u.Squad == uss.Unit.Squad) && uss.Scene.Onsite.CanLeaveScene(uss.Unit.Squad)))
                {
                    uss.Score += needDoctorModifier;
                }
            }
        }

        /// <summary>
        /// Fire units on a scene with fire work gain in proportion to the water they carry.
        /// </summary>
        private void ApplyHasMoreWater(UnitSceneScore uss, float waterModifier)
        {
            if (uss.Scene.DispatcherInfo.FireWorkSum > 0f && uss.Unit.Squad.Type == ManagementObject.ObjectType.FIRE)
            {
                uss.Score += uss.Unit.Squad.WaterAmount * waterModifier;
            }
        }

        /// <summary>
        /// Penalises travel cost, then clamps like ApplyNeedPoliceTransport so a pairing that beat
        /// defaultAssignedToPlaceScore stays 0.01 above it.
        /// </summary>
        private void ApplyDistance(UnitSceneScore uss, float distanceModifier, float defaultAssignedToPlaceScore)
        {
            // Uses squared distance over maxSpeed: 100 units away at speed 20 gives 10000 / 20 =
            // 500 before distanceModifier, so far scenes are penalised steeply.
            float timeModifier = (uss.Unit.transform.position - uss.Scene.transform.position).sqrMagnitude / uss.Unit.GetTaskExecuter().maxSpeed * distanceModifier;
            // For example defaultAssignedToPlaceScore 5, score 8, penalty 4: 8 - 4 = 4 falls to or
            // below 5, so the score becomes 5.01; a score of 20 would simply drop to 16.
            if (uss.Score > defaultAssignedToPlaceScore && uss.Score - timeModifier <= defaultAssignedToPlaceScore)
            {
                uss.Score = defaultAssignedToPlaceScore + 0.01f;
            }
            else
            {
                uss.Score -= timeModifier;
            }
        }

        /// <summary>
        /// Medics not yet on site get a bonus when a squad there wants to leave but injured people
        /// are blocking it.
        /// </summary>
        private void ApplyBlockedByInjured(UnitSceneScore uss, float blockedByInjured)
        {
            if (uss.Unit.Squad.Type != ManagementObject.ObjectType.MEDICAL)
            {
                return;
            }
            if (!uss.Scene.Onsite.GetUnitsList().Contains(uss.Unit) && uss.Scene.DispatcherInfo.HasSquadThatWantToLeave && uss.Scene.DispatcherInfo.HasBlockingInjured)
            {
                uss.Score += blockedByInjured;
            }
        }

        /// <summary>
        /// Flat bonus for police when DispatcherInfo reports threatened members on the scene.
        /// </summary>
        private void ApplyThreatenMembers(UnitSceneScore uss, float threatenMember)
        {
            if (uss.Unit.Squad.Type == ManagementObject.ObjectType.POLICE && uss.Scene.DispatcherInfo.HasThreatenMembers)
            {
                uss.Score += threatenMember;
            }
        }

        /// <summary>
        /// On search scenes, units add their search work reduction while the scene has fewer
        /// assigned units of all types than the search work limit; units already going or on site
        /// keep the bonus, and others take searchFull once it is full.
        /// </summary>
        private void ApplySearchScene(UnitSceneScore uss, float searchModifier, float searchFull)
        {
            if ((uss.Scene.sceneType & Scene.SceneType.SEARCH) == Scene.SceneType.SEARCH)
            {
                // Counts going and onsite units of all three types against Priorities.WorkLimit
                // for SEARCH.
                if ((uss.Scene.DispatcherInfo.GoingFiremans + uss.Scene.DispatcherInfo.GoingMedics + uss.Scene.DispatcherInfo.GoingPolicemans + uss.Scene.DispatcherInfo.OnsiteFiremans + uss.Scene.DispatcherInfo.OnsiteMedics + uss.Scene.DispatcherInfo.OnsitePolicemans < Priorities.WorkLimit[OnsiteItemType.SEARCH]) || uss.Scene.unitsOnWay.Contains(uss.Unit) || uss.Scene.Onsite.GetUnits().Contains(uss.Unit))
                {
                    uss.Score += searchModifier * uss.Unit.Squad.members.Sum(m => OnsiteLogic.GetWorkReduction(m, OnsiteItemType.SEARCH));
                }
                else
                {
                    uss.Score -= searchFull;
                }
            }
        }

        /// <summary>
        /// Police are told to go and wait instead of engaging when suspect weapon power exceeds 50;
        /// the score is left unchanged.
        /// </summary>
        private void SendUnitsTogheter(UnitSceneScore uss)
        {
            if (uss.Scene.DispatcherInfo.SuspectsWeaponSum > 50 && uss.Unit.Squad.Type == ManagementObject.ObjectType.POLICE)
            {
                uss.ChangeOrder(UnitSceneScore.OrderType.GO_TO_SCENE_AND_WAIT);
            }
        }
    }
}
