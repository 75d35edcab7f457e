/*
 * An attacker repeatedly closes in on a target onsite item and strikes it, lowering the target's
 * HpBarque until it is deactivated. The constructor subscribes to the scene's VehicleEnterOnSite
 * event. If a vehicle arrives while a police or army squad is on the scene, the task aborts and
 * queues a WaitForTargetTask on the attacker. Execute loops while the target is active: it follows
 * toward the target when out of striking range, attacks once the cooldown runs out, and stops as
 * soon as the attacker's hit points change. When GetTargetsBarque reports none left, the scene is
 * made ignorable, a failure AAR line is added, and the event zone's fail handler runs.
 */
using System.Collections;
using UnityEngine;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class DestroyBarqua : GenericTask
    {
        OnsiteFollowTask follow;
        IEnumerator following;
        OnsiteItemObject target;
        TaskExecuter taskExecuter;
        FightTask.FightWeapon weapon;
        public float cooldown;
        OnsiteScene onsiteScene = null;
        IFightable attacker = null;

        bool vehicleEnterOnSiteAbort = false;

        /// <summary>
        /// Attack only lands closer than this distance, whatever the weapon's own range. Execute
        /// uses the same value to decide whether to follow first.
        /// </summary>
        const float zombiweaponRange = 2.6f;

        public DestroyBarqua(IFightable _attacker, OnsiteItemObject _target, OnsiteScene _onsiteScene)
        {
            attacker = _attacker;
            target = _target;
            onsiteScene = _onsiteScene;
            taskExecuter = attacker.GetTaskExecuter();
            SetWeapon(attacker.Weapon());
            // The handler is removed in Abort and at the normal end of Execute.
            _onsiteScene.VehicleEnterOnSite += VehicleEnterOnSite;
        }

        void VehicleEnterOnSite()
        {
            // A single ARMY or POLICE squad on the scene is enough to end the attack.
            bool find = false;
            foreach (var s in onsiteScene.squads)
            {
                if(s.squad.Type== ManagementObject.ObjectType.ARMY || s.squad.Type == ManagementObject.ObjectType.POLICE)
                {
                    find = true;
                    break;
                }
            }

            if (find)
            {
                // The flag is set before Abort so Execute, on its next check, ends without queuing
                // a second reset.
                vehicleEnterOnSiteAbort = true;
                Abort();
                SuspectReset();
            }
        }

        void SuspectReset()
        {
            // The executer's object must carry an OnsiteSuspect component.
            SuspectObject sus = taskExecuter.GetComponent<OnsiteSuspect>().suspectObject;
            taskExecuter.EnqueueTask(new WaitForTargetTask(sus, onsiteScene.IncidentScene));
        }

        public override void Abort()
        {
            if (onsiteScene != null)
                onsiteScene.VehicleEnterOnSite -= VehicleEnterOnSite;

            if (follow != null)
            {
                follow.Abort();
            }

            taskExecuter.OnTaskAbort();
        }

        public override IEnumerator Execute()
        {
            // Snapshot of the attacker's hit points, so any change, up or down, ends the task
            // after the next frame.
            float hp = attacker.HitPoints;

            while (target.Active)
            {
                if (Distance >= zombiweaponRange)
                {
                    var spoot = target.GetSpotForInfected(attacker);

                    follow = new OnsiteFollowTask(taskExecuter, spoot, onsiteScene, (LogicObject)attacker, false);

                    follow.TaskStarted();
                    following = follow.Execute();
                    while (following.MoveNext())
                    {
                        // Following is cut short once the target is within weapon range and in the
                        // same area; TaskEnded is still called on the follow task.
                        if (Distance < weapon.weaponRange && onsiteScene.SameArea(taskExecuter.transform.position, target.Position))
                        {
                            break;
                        }
                        yield return following.Current;
                    }

                    follow.TaskEnded();
                }

                // The cooldown counts down by game time each loop pass and only allows an attack
                // once it is at or below zero.
                if (cooldown <= 0)
                {
                    Attack();
                }
                else
                {
                    cooldown -= TimeController.GameTimeDelta;
                }
                yield return null;

                if (hp != attacker.HitPoints || vehicleEnterOnSiteAbort)
                {

                    Abort();

                    // VehicleEnterOnSite has already queued the reset when it set the flag.
                    if (!vehicleEnterOnSiteAbort)
                        SuspectReset();
                    yield break;
                }
            }

            if (onsiteScene != null)
                onsiteScene.VehicleEnterOnSite -= VehicleEnterOnSite;

            // Reached only when the target became inactive; the attacker then goes back to waiting
            // for a target.
            if (attacker != null && onsiteScene != null && attacker is SuspectObject)
            {
                (attacker as SuspectObject).EnqueueTask(new WaitForTargetTask((attacker as SuspectObject), onsiteScene.IncidentScene));
            }


        }

        float Distance
        {
            get
            {
                return Vector3.Distance(attacker.Position, target.Position);
            }
        }
        public void SetWeapon(string weaponType)
        {

            // An empty weapon id falls back to the "e_fist" equipment type.
            if (string.IsNullOrEmpty(weaponType))
                weapon = new FightTask.FightWeapon(GameContent.instance.GetEquipmentTypeById("e_fist"), true);
            else
                weapon = new FightTask.FightWeapon(GameContent.instance.GetEquipmentTypeById(weaponType), true);
        }

        void Attack()
        {

            // Returning here skips the cooldown reset, so an out-of-range attacker tries again on
            // the next pass.
            if (Distance >= zombiweaponRange)
            {
                return;
            }


            var chance = attacker.HitChance(weapon);
            var rand= Random.value;
            // A hit happens when a uniform random value falls below the hit chance, for example
            // 0.4 against a chance of 0.6.
            if (rand < chance)
            {
                // Each hit removes one point, and any work indicator's progress is moved by -1 to
                // match.
                target.HpBarque -= 1;
                if (target.onsiteItem.onsiteWork != null)
                {
                    target.onsiteItem.onsiteWork.UpdateProgress(-1f);
                }

                if (target.HpBarque <= 0)
                {
                    Debug.Log("BarquadDestroy");
                    target.SetActive(false);
                    if (target.onsiteItem.onsiteWork != null) target.onsiteItem.onsiteWork.gameObject.SetActive(false);

                    // The scene-wide failure only runs when this destruction left no targets in
                    // GetTargetsBarque.
                    if (OnsiteLogic.GetTargetsBarque(onsiteScene).Count == 0)
                    {
                        Debug.Log("Barque destroy");
                        var scene = onsiteScene.sceneMarker;

                        scene.IncidentScene.ignorable = true;
                        scene.scenrioEnableToSolveFromUpdateOnsiteItems = true;

                        onsiteScene.UpdateOnsiteItems();
                        GameManager.instance.incidentInfo.UpdateIgnorableButtonIfNeed(scene);

                        scene.IgnoresceneFromEvent();
                        scene.IncidentScene.AddAarFormat("incident.c_op_last_defend.aar.fail");

                        scene.eventZone?.OnFailIncydentEndGame();
                    }
                }

                if (!target.Active)
                {
                    Abort();
                }
            }

            // The cooldown resets after hits and misses alike, as fire rate times (1 − min(1,
            // bonus)). For example, a rate of 2 with a 0.25 bonus gives 1.5, and a bonus of 1 or
            // more gives 0.
            cooldown = weapon.weaponFireRate * (1f - Mathf.Min(1, attacker.GetFireRateBonus()));
        }
    }
}
