/*
 * The on-site fighter for one squad member, linking the TeamMember data to its scene GameObject
 * and its SquadObject. It tracks the item the member is working on, its latest status and its kill
 * count, and decides which weapon to use. Incoming damage is reduced by gear and vehicle armour;
 * once hit points drop below 50, or a random roll forces it, the member is injured: tasks stop,
 * the member goes back to the scene's pool and the report gets a line. DespawnFromOnSite and
 * ClearState reset the object for pooling, and StatusChangedSetup has to be called again after a
 * despawn to resume status tracking.
 */
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class TeamMemberObject : LogicObject, IFightable
    {
        public TeamMember member;
        /// <summary>
        /// Null until the first StatusChanged event, and reset to null on despawn.
        /// </summary>
        private OnsiteUnit.OnsiteStatusType? curentStatus = null;
        public SquadObject squadObject;
        private OnsiteItemObject workingOn;
        /// <summary>
        /// Guards against subscribing SetCurentStatus to StatusChanged more than once.
        /// </summary>
        private bool addSetCurentStatus = false;
        public int killCountStats = 0;
        /// <summary>
        /// Holds no position until assigned elsewhere, and is cleared on despawn.
        /// </summary>
        public Vector3? lastPositionBeforeGoingToWork = null;

        public Action<OnsiteUnit.OnsiteStatusType> StatusChanged = (OnsiteUnit.OnsiteStatusType status) => { };

        public Action DamageTaken = () => { };

        public TeamMemberObject(TeamMember member, OnsiteScene onsiteScene, GameObject go, SquadObject squadObject)
          : base(onsiteScene, go)
        {
            this.member = member;
            this.squadObject = squadObject;
            this.StatusChangedSetup();
        }

        public OnsiteUnit.OnsiteStatusType? CurentStatus
        {
            get { return curentStatus; }
        }

        private void SetCurentStatus(OnsiteUnit.OnsiteStatusType _curentStatus)
        {
            curentStatus = _curentStatus;
        }

        /// <summary>
        /// When the target changes, the member is removed from the previous item's worker list.
        /// Assigning the same item again leaves that list alone.
        /// </summary>
        public OnsiteItemObject WorkingOn
        {
            get { return workingOn; }
            set
            {
                if (workingOn != null)
                {
                    if (workingOn != value)
                    {
                        workingOn.RemoveFromWorkingMembers(this);
                    }
                }
                this.workingOn = value;
            }
        }

        /// <summary>
        /// DespawnFromOnSite replaces StatusChanged and clears the flag, so calling this again
        /// after a despawn subscribes once more.
        /// </summary>
        public void StatusChangedSetup()
        {
            if (!addSetCurentStatus)
            {
                addSetCurentStatus = true;
                StatusChanged += SetCurentStatus;
            }
        }

        public float HitPoints
        {
            get { return member.hp; }
        }

        /// <summary>
        /// With heavy weapons, or without gear, the member's main weapon is used. Otherwise the
        /// first gear item with positive range that is not marked dangerous is used, falling back
        /// to the main weapon if none qualifies.
        /// </summary>
        public string Weapon(bool useHeavyWeapon = true)
        {
            if (useHeavyWeapon || member.equippedGear == null)
            {
                return member.weapon;
            }

            var applicableEquipmentTypes = member.equippedGear.GearType.EquipmentList;
            for (var i = 0; i < applicableEquipmentTypes.Count; ++i)
            {
                var equipmentType = applicableEquipmentTypes[i].EquipmentType;
                if (equipmentType.Range <= 0 || equipmentType.IsDangers) continue;
                return equipmentType.Id;
            }


            return member.weapon;
        }

        public string Id
        {
            get { return member.appearance.FullName; }
        }

        public PersonDetails PersonDetails
        {
            get { return member.appearance; }
        }

        public bool IsTeamMember
        {
            get { return true; }
        }

        public Squad Squad
        {
            get { return member.assignedSquad; }
        }

        public string Faction
        {
            get { return null; }
        }

        /// <summary>
        /// Averages weapon accuracy, base fighting efficiency and fighting skill; for example, 0.6,
        /// 0.5 and 0.4 give 0.5.
        /// </summary>
        public float HitChance(FightTask.FightWeapon weapon)
        {
            var o = (weapon.weaponAccuracy + member.GetBaseEfficiency(OnsiteItemType.SUSPECT_FIGHTING) + member.GetSkillValue(OnsiteItemType.SUSPECT_FIGHTING)) / 3;
            return o;
          
        }

        /// <summary>
        /// Does nothing for an already injured member, so one member can only be injured once per
        /// injury state.
        /// </summary>
        public void TakeDamage(float damage, DamageType damageType, IFightable attacker = null)
        {
            if (!member.injured)
            {
                if (member.equippedGear != null)
                    damage = ReduceDamageBaseOnArmor(damage, damageType);

                if (damage > 0)
                {
                    // Any real damage switches the whole scene to heavy weapons, which affects the
                    // weapon choice made by Weapon.
                    this.onsiteScene.UseHeavyWeapons = true;
                    DamageTaken();
                }

                member.hp = Math.Max(0, member.hp - damage);
                bool zombieForce = false;

                // Fight and debug damage carry a damage/100 chance of forcing an injury whatever
                // the hit points; for example, 25 damage gives a 25% chance.
                if ((damageType == DamageType.FIGHT || damageType == DamageType.DEBUG_PUNISHMENT))
                    zombieForce = (((UnityEngine.Random.Range(0f, 1f)) <= damage / 100));

                if (member.hp < 50 || zombieForce)
                {
                    IncidentScene incidentScene = onsiteScene.IncidentScene;
                    // A defuse robot is destroyed outright instead of injured, and gets its own
                    // report line.
                    if (member is DefuseRobot)
                    {
                        member.hp = 0;
                        incidentScene.AddAarFormat("aar_destroyed", new string[]
                        {
                            member.appearance.FullName
                        });
                    }
                    else
                    {
                        switch (damageType)
                        {
                            // Only fight injuries count toward teamMembersInjuredInFight and send
                            // the officer-down radio call.
                            case DamageType.FIGHT:
                                incidentScene.teamMembersInjuredInFight += 1;
                                incidentScene.AddAarFormat("aar_onsite_fight_injured", new string[]
                                {
                                this.member.appearance.FullName
                                });
                                var unit = member.assignedSquad.unit;
                                if (unit != null)
                                {
                                    unit.TellOnRadioOfficerDown();
                                }
                                break;
                            case DamageType.DEBUG_PUNISHMENT:
                                incidentScene.AddAarFormat("aar_onsite_acme", new string[]
                                {
                                member.appearance.FullName
                                });
                                break;
                            case DamageType.EXPLOSION:
                                incidentScene.AddAarFormat("aar_onsite_explosion_injured", new string[]
                                {
                                member.appearance.FullName
                                });
                                break;
                            case DamageType.FIRE:
                                incidentScene.AddAarFormat("aar_onsite_fire_injured", new string[]
                                {
                                member.appearance.FullName
                                });
                                break;
                        }
                    }
                    // An injury caused by a zombie suspect always takes the random hit point
                    // change branch.
                    var attackerSuspectObject = attacker as SuspectObject;
                    if (attackerSuspectObject != null && attackerSuspectObject.suspect.zombie)
                    {
                        zombieForce = true;
                    }
                    if (zombieForce)
                    {
                        var minHp = Config.instance.devConfig.game.minHpChangeWhenOnSiteItemBecameInjuredFromDamage;
                        var maxHp = Config.instance.devConfig.game.maxHpChangeWhenOnSiteItemBecameInjuredFromDamage;

                        BecomeInjured(UnityEngine.Random.Range(minHp, maxHp));
                    }
                    else
                    {
                        BecomeInjured();
                    }
                    onsiteScene.UpdateOnsiteItems();
                }
            }
        }

        /// <summary>
        /// Fire, chemical and explosion damage are scaled by one minus the matching armour bonus;
        /// for example, 40 fire damage with a 0.25 bonus leaves 30, and a bonus of 1 or more leaves
        /// 0. Fight damage can be avoided entirely by a gear armour roll or a vehicle armour roll;
        /// otherwise the light armour bonus is subtracted, so 20 minus 5 gives 15. Unhandled types
        /// are logged and deal no damage.
        /// </summary>
        private float ReduceDamageBaseOnArmor(float damage, DamageType damageType)
        {
            switch (damageType)
            {
                case (DamageType.FIRE):
                    return Mathf.Max(0, damage * (1f - member.equippedGear.SumBonus(EquipmentBonus.ARMOR_FIRE)));
                case (DamageType.CHEM):
                    return Mathf.Max(0, damage * (1f - member.equippedGear.SumBonus(EquipmentBonus.ARMOR_CHEM)));
                case (DamageType.EXPLOSION):
                    return Mathf.Max(0, damage * (1f - member.equippedGear.SumBonus(EquipmentBonus.ARMOR_BOMB)));
                case (DamageType.FIGHT):
                    if (UnityEngine.Random.Range(0f, 1f) < member.equippedGear.SumBonus(EquipmentBonus.ARMOR))
                    {
                        return 0;
                    }
                    if (UnityEngine.Random.value < member.assignedSquad.VehicleType.Armour)
                    {
                        return 0;
                    }
                    return Mathf.Max(0, damage - member.equippedGear.SumBonus(EquipmentBonus.ARMOR_LIGHT));
                case (DamageType.DEBUG_PUNISHMENT):
                    return damage;
                default:
                    Debug.LogErrorFormat("Damage type: {0} is not handel in damage reduce function", damageType);
                    return 0;
            }
        }

        /// <summary>
        /// Tasks are aborted before the scene records the injury, and the member is then sent back
        /// to the pool and recorded in level data.
        /// </summary>
        private void BecomeInjured(float newHpChange = 0)
        {
            GetTaskExecuter().AbortAllTasks();
            onsiteScene.TeamMemberInjured(this, newHpChange);
            StopWorking();
            InjuredMember();
        }

        private void InjuredMember()
        {
            LevelDataHelper.TeamMemberInjured(member, onsiteScene);
        }

        /// <summary>
        /// Returns this object to the scene's pool under the member's id.
        /// </summary>
        public void StopWorking()
        {
            onsiteScene.SendToOnsitePool(OnsiteScene.GetTeamMemberId(member), this);
        }

        public void Stun(float stunAmount)
        {
        }

        public void LeaveOnsite(SquadObject squadObject, Action leaveAction)
        {
            onsiteScene.SquadLeave(squadObject, leaveAction);
        }

        /// <summary>
        /// Unlike the squad object, this checks for a missing GameObject first.
        /// </summary>
        public override bool Active
        {
            get { return GO != null && GO.activeSelf; }
        }

        /// <summary>
        /// Returns a new empty list on each call, so team members are never blocked.
        /// </summary>
        public List<string> BlockedBy
        {
            get { return new List<string>(); }
        }

        public override void SetActive(bool active)
        {
            GO.SetActive(active);
        }

        public Sprite WeaponIcon()
        {
            return member.equippedGear == null ? null : member.equippedGear.GearType.Icon;
        }

        /// <summary>
        /// Replacing StatusChanged drops every subscriber, including SetCurentStatus, and clearing
        /// the flag lets StatusChangedSetup subscribe it again.
        /// </summary>
        public override void DespawnFromOnSite()
        {
            AbortAllTasks();
            ClearTaskEventsState();
            StatusChanged = (OnsiteUnit.OnsiteStatusType status) => { };
            addSetCurentStatus = false;
            curentStatus = null;
            lastPositionBeforeGoingToWork = null;
        }

        /// <summary>
        /// Despawns before member is cleared, then removes the scene and damage listeners so
        /// nothing refers to the old scene.
        /// </summary>
        public override void ClearState()
        {
            base.ClearState();
            DespawnFromOnSite();
            member = null;
            DamageTaken = () => { };
            onsiteScene = null;
        }

        /// <summary>
        /// Uses the member's runtime type, so subclasses such as DefuseRobot can map to their own
        /// prefab.
        /// </summary>
        public override string GetNameForPool()
        {
            if (OnsiteLogic.onsitePrefabs.ContainsKey(member.GetType()))
            {
                return OnsiteLogic.onsitePrefabs[member.GetType()];
            }
            Debug.LogErrorFormat("OnSitePrefab ScriptableObject, don't contain: {0}", member.GetType());
            return null;
        }

        public float GetFireRateBonus()
        {
            // No equipped gear gives no bonus.
            return member.equippedGear == null ? 0 : member.equippedGear.SumBonus(EquipmentBonus.RELOAD_RATE);
        }

        /// <summary>
        /// Every link from member to vehicle type is checked, so a member without a squad or
        /// vehicle gets no bonus.
        /// </summary>
        public float GetVehicleStunBonus()
        {
            if (member != null && member.assignedSquad != null && member.assignedSquad.VehicleType != null)
            {
                return member.assignedSquad.VehicleType.GetStunBonus();
            }
            return 0;
        }
    }
}
