/*
 * A firefighter team member walks to a fire work item on an onsite scene and then lowers its work
 * amount each frame until it reaches zero. The squad's water is spent when the vehicle carries
 * any, and a land vehicle without water works at a reduced rate. The first 60 units of game time
 * at the fire are free, and after that the member takes fire damage each interval, reduced by fire
 * armour. When the fire is put out, the incident's end action runs, an AAR line is added, the item
 * is marked done, statistics and an achievement counter are updated, and a FindWorkTask is queued.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class ExtinguishFireTask : BaseOnsiteTask
    {
        SquadObject squadObject;
        IncidentScene incidentScene;
        IncidentFireWork work;
        Squad squad;
        VehicleType vehicleType;


        Vector3MoveTask move;
        WorkTask workTask;
        float waterPerWorkAmount;
        bool extinguishWithWater;
        bool dontUseWater;

        /// <summary>
        /// The interval of game time between burn hits while working at the fire.
        /// </summary>
        const float burnTimer = 60f;

        public ExtinguishFireTask(TeamMemberObject teamMemberObject, SquadObject squadObject,
                                  OnsiteItemObject onsiteItemObject, IncidentScene incidentScene, float computedPriority)
        {
            ComputedPriority = computedPriority;
            this.teamMemberObject = teamMemberObject;
            this.squadObject = squadObject;
            this.onsiteItemObject = onsiteItemObject;
            this.incidentScene = incidentScene;
            // The onsite item must hold an IncidentFireWork, or the cast throws.
            work = (IncidentFireWork)onsiteItemObject.onsiteItem;
            squad = squadObject.squad;
            vehicleType = GameContent.instance.GetVehicleTypeById(squad.vehicle.ofTypeId);
            waterPerWorkAmount = Singleton<Config>.instance.devConfig.fireParameters.waterPerFireReduction;
            // Water is used only when the squad's vehicle type has a water capacity above zero.
            extinguishWithWater = squad.vehicle.VehicleType.WaterCapacity > 0;

            if (teamMemberObject != null)
            {
                if (teamMemberObject.onsiteScene != null)
                {
                    if (teamMemberObject.onsiteScene.sceneMarker != null)
                    {
                        // On a fire-safe scene position no water is spent, and the no-water
                        // penalty does not apply either, because the water branch is still taken.
                        dontUseWater = GameManager.instance.GridsParent.FireGrid.IsFireSafe(teamMemberObject.onsiteScene.sceneMarker.transform.position);
                    }
                }
            }
        }

        public override void Abort()
        {
            if (move != null)
            {
                move.Abort();
            }

            if (workTask != null)
            {
                workTask.Abort();
            }
            teamMemberObject.WorkingOn = null;
        }

        public override void TaskEnded()
        {
            teamMemberObject.WorkingOn = null;
        }

        public override IEnumerator Execute()
        {
            var startingWorkAmount = work.workAmount;

            // A done item or one without a game object skips all the work, but experience is still
            // granted below.
            if ((!onsiteItemObject.Done) && onsiteItemObject.GO != null)
            {
                move = new Vector3MoveTask(teamMemberObject.GetTaskExecuter(),
                                          teamMemberObject.onsiteScene.GetPathTo(
                    teamMemberObject.Position,
                    onsiteItemObject.GetSpotForTeamMember(teamMemberObject)),
                                          teamMemberObject, false);
                var moving = move.Execute();
                teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.MOVING);
                move.TaskStarted();
                // Walking stops early if the item turns inactive, yet the work loop below still
                // runs while work remains.
                while (moving.MoveNext() && onsiteItemObject.Active)
                {
                    yield return moving.Current;
                }

                move.TaskEnded();

                var burnCooldown = burnTimer;

                teamMemberObject.StatusChanged(OnsiteUnit.OnsiteStatusType.EXTINGUISHING_FIRE);

                var isIncidentOnWater = incidentScene != null && incidentScene.Location != null && incidentScene.Location.IsOnWater;
                var isWaterRoadUnit = squad.IsWaterRoadUnit();
                var vehicleTypeTerrain = !vehicleType.IsWaterVehicle();

                while (work.workAmount > 0)
                {
                    // Work removed this frame scales with game time, so the reduction rate does
                    // not depend on frame rate.
                    var workReduction = workReductionAmount * TimeController.GameTimeDelta;


                    if (extinguishWithWater && squad.WaterAmount > 0)
                    {
                        if (!dontUseWater)
                        {
                            // Water spent is proportional to the work removed. For example, 2
                            // water per unit of work and a 0.5 reduction cost 1 water. A
                            // water-road unit at an incident on water spends none.
                            if (!isWaterRoadUnit || !isIncidentOnWater)
                                squad.SubstractWater(waterPerWorkAmount * workReduction);
                        }
                    }
                    else if (vehicleTypeTerrain)
                    {
                        // The penalty applies only when water is unavailable and the vehicle is
                        // not a water vehicle; a water vehicle without water keeps full rate.
                        workReduction *= Singleton<Config>.instance.devConfig.fireParameters.noWaterPenalty;
                    }

                    work.workAmount -= workReduction;

                    work.touchedByTeamMember = true;

                    if (work.onsiteWork != null)
                    {
                        work.onsiteWork.UpdateProgress(work.workAmount);
                    }

                    if (burnCooldown > 0)
                    {
                        burnCooldown -= TimeController.GameTimeDelta;
                    }
                    else
                    {
                        var fireProtection = teamMemberObject.member.equippedGear.SumBonus(EquipmentBonus.ARMOR_FIRE);

                        var damage = Singleton<Config>.instance.devConfig.fireParameters.burnDamage;
                        // Damage is burnDamage times (1 − protection), floored at zero. For
                        // example, 10 with 0.3 protection deals 7, and protection of 1 or more
                        // deals none.
                        damage = Mathf.Max(0, damage * (1f-fireProtection));
                        teamMemberObject.TakeDamage(damage, DamageType.FIRE);
                        burnCooldown = burnTimer;
                    }

                    yield return null;
                }
               
            }

            // Experience is added whenever the method gets here, including when the work was
            // skipped.
            this.teamMemberObject.member.AddExperience(onsiteItemObject.onsiteItem.GetExperienceGain());

            teamMemberObject.WorkingOn = null;
            // Completion runs only if this member's work emptied the amount and nobody has marked
            // the item done, so the end action and statistics are not applied twice.
            if (work.workAmount <= 0 && !onsiteItemObject.Done)
            {
                incidentScene.incident.Exec(incidentScene, work.actionOnEnd);
                // The AAR text key joins the incident type id, the scene id (or "scene" for
                // generated ids) and the work id.
                incidentScene.AddAarFormat("aar_fire_ext", LocalizationEditor.LEManager.Get($"incident.{onsiteItemObject.onsiteScene.sceneMarker.IncidentInstance.Type.id}.{(onsiteItemObject.onsiteScene.IncidentScene.isIdGenerated ? "scene" : onsiteItemObject.onsiteScene.IncidentScene.id)}.{onsiteItemObject.work.id}"));

                onsiteItemObject.SetDone(true, "fire extingished");

                if (teamMemberObject.member != null)
                {
                    teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, incidentScene));
                }

                var level = LevelDataHelper.GetLevelData();
                if (level != null)
                {
                    level.activeStatistics.SumFiresSolved(1);
                }

                AchievementsGranter.IncreaseFireCounter();
            }
            else if (onsiteItemObject.Done)
            {
                yield break;
            }

            yield return null;
        }
    }
}
