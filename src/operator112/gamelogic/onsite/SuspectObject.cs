/*
 * The on-site object for an incident suspect, which can fight, be stunned, get hurt or give up.
 * Damage from TakeDamage lowers hit points and can lead to NewInjured, which either kills a zombie
 * outright or disables the suspect, records the injury in the scene and the report, and may send a
 * mail. CalculateFightChance, called after every hit, decides through OnsiteLogic whether the
 * suspect starts a fight task or surrenders into prison. CustomUpdate also injures the suspect if
 * its hit points fall below 50 by some other route. Most fighter properties read straight through
 * to the IncidentSuspect data object.
 */
using System;
using System.Linq;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class SuspectObject : OnsiteItemObject, IFightable
    {
        public IncidentSuspect suspect;
        public bool transportNeededNotified = false;
        /// <summary>
        /// Set by Stun whenever a positive amount is applied, even if aggressiveness was already
        /// zero.
        /// </summary>
        public bool wasPacifiedAttempt = false;
        public bool wasFighting = false;

        private const float SUSPECT_ACCURACY_MODIFIER = 0.3f;

        private bool injured;
        private bool immortal;
        private string faction;
        /// <summary>
        /// Fixed once in the constructor, and HitChance returns it for any weapon; a suspect
        /// without a weapon keeps the default of 0.
        /// </summary>
        private float hitChance;


        public Action DamageTaken = () => { };

        public SuspectObject(IncidentSuspect suspect, OnsiteScene onsiteScene, UnityEngine.GameObject go) : base(suspect, onsiteScene, go)
        {
            this.suspect = suspect;
            // The lookup falls back to 0 accuracy when the weapon id is empty or unknown, so the
            // formula below never dereferences a missing equipment type.
            var weaponAccuracy = !string.IsNullOrEmpty(suspect.weapon) && GameContent.instance.GetEquipmentTypeById(suspect.weapon) != null ? GameContent.instance.GetEquipmentTypeById(suspect.weapon).Accuracy : 0;

            if(!string.IsNullOrEmpty(suspect.weapon))
            {
                // This averages three terms. For example, accuracy 0.6, modifier 0.3 and a random
                // 0.5 give 1.4 / 3 ≈ 0.47, so each suspect gets a different fixed chance.
                this.hitChance = (weaponAccuracy + SUSPECT_ACCURACY_MODIFIER + UnityEngine.Random.value) / 3;
            }


            if (!string.IsNullOrEmpty(suspect.weapon) && GameContent.instance.GetEquipmentTypeById(suspect.weapon) == null)
            {
                Debug.LogError("38 suspect weapon null suspect.weapon=" + suspect.weapon);
                if(this.onsiteScene!=null && this.onsiteScene.IncidentInstance != null && this.onsiteScene.IncidentInstance.Type!=null)
                    Debug.LogError("Suspect can not have weapon   this.onsiteScene.IncidentInstance.Type.id=" + this.onsiteScene.IncidentInstance.Type.id);
            }
        }


        public bool Injured
        {
            get { return injured; }
        }

        /// <summary>
        /// Computed once and cached: a missing faction becomes "__default", and any other faction
        /// is uppercased, so faction comparisons do not depend on letter case.
        /// </summary>
        public string Faction
        {
            get
            {
                if (faction == null)
                {
                    faction = suspect.faction ?? "__default";
                    if (faction != "__default")
                    {
                        faction = faction.ToUpper();
                    }
                }
                return faction;
            }
        }

        public float HitChance(FightTask.FightWeapon weapon)
        {
            return hitChance;
        }

        /// <summary>
        /// A suspect with no prison flag, zero aggressiveness, zero bill and zero reprimand work
        /// has nothing to resolve, so it is marked done as "ignored".
        /// </summary>
        public void CheckCitizen()
        {
            if (this.suspect != null && suspect.prison == false && suspect.aggressiveness == 0 && suspect.bill == 0 && suspect.reprimandWork == 0)
            {
                SetDone(true, "ignored");
            }
        }

        public float HitPoints
        {
            get { return suspect.hp; }
        }

        public string Weapon(bool whenUseNotDangers = false)
        {
            return this.suspect.weapon;
        }

        public string Id
        {
            get { return suspect.id; }
        }

        public PersonDetails PersonDetails
        {
            get { return suspect.personDetails; }
        }

        public bool IsTeamMember
        {
            get { return false; }
        }

        public Squad Squad
        {
            get { return null; }
        }

        public System.Collections.Generic.List<string> BlockedBy
        {
            get { return suspect.blockedBy; }
        }


        /// <summary>
        /// Catches hit points that drop below 50 outside TakeDamage. This path only disables the
        /// suspect: it grants no kill stats, adds no report line and sends no mail.
        /// </summary>
        public override void CustomUpdate()
        {
            base.CustomUpdate();
            if (suspect.hp < 50 && !injured)
            {
                BecomeInjured();
            }
        }

        /// <summary>
        /// DamageTaken and the fight re-evaluation run before hit points are clamped at 0, so
        /// listeners may see a negative value.
        /// </summary>
        public void TakeDamage(float damage, DamageType damageType, IFightable attacker = null)
        {
            if (immortal)
            {
                return;
            }
            suspect.hp -= damage;

            DamageTaken();
            CalculateFightChance(attacker);
            
            if (suspect.hp < 0)
            {
                suspect.hp = 0;
            }

            // There is a damage/100 chance of injury on every hit; for example, 30 damage gives a
            // 30% chance even at full health, and that injury also gets a random hit point change
            // from the dev config range. Otherwise the suspect is injured only once hit points
            // drop below 50.
            if (((UnityEngine.Random.Range(0f, 1f)) <= damage / 100) && !injured)
            {
                var minHp = Config.instance.devConfig.game.minHpChangeWhenOnSiteItemBecameInjuredFromDamage;
                var maxHp = Config.instance.devConfig.game.maxHpChangeWhenOnSiteItemBecameInjuredFromDamage;
                IncreaseKillStats(attacker);
                NewInjured(attacker, damageType, UnityEngine.Random.Range(minHp, maxHp));
            }
            else if (suspect.hp < 50 && !injured)
            {
                IncreaseKillStats(attacker);
                NewInjured(attacker, damageType);
            }
        }

        [Obsolete("Used only for debug purpose")]
        public void SetImmortal()
        {
            immortal = true;
        }

        /// <summary>
        /// Only team member attackers are credited with a kill, and crediting one triggers the
        /// heroism achievement check.
        /// </summary>
        private void IncreaseKillStats(IFightable attacker)
        {
            if(attacker != null && attacker is TeamMemberObject)
            {
                var teamMemberObject = (TeamMemberObject)attacker;
                teamMemberObject.killCountStats++;
                AchievementsGranter.CheckHeroism(teamMemberObject);
            }
        }

        /// <summary>
        /// Zombies are killed and removed instead of injured. All other suspects go through the
        /// full injury chain, and the onsite items are refreshed last.
        /// </summary>
        private void NewInjured(IFightable attacker, DamageType damageType, float newHpChange = 0)
        {
            if (suspect.zombie)
            {
                AchievementsGranter.IncrementKilledZombies();
                KillAndRemove();
                return;
            }

            BecomeInjured(newHpChange);
            InjuredSuspect(attacker);
            AddInjuredSuspectToIncidentScene(damageType);
            CheckCitizenBrutalMail(attacker);
            onsiteScene.UpdateOnsiteItems();
        }

        /// <summary>
        /// Marks the suspect injured and done as "killed", stops the OnsiteSuspect component's
        /// coroutines before its kill animation, and deactivates the item.
        /// </summary>
        private void KillAndRemove()
        {
            GetTaskExecuter().AbortAllTasks();
            injured = true;
            SetDone(true, "killed");
            onsiteScene.UpdateOnsiteItems();
            var onSiteSuspect = GO.GetComponent<OnsiteSuspect>();
            onSiteSuspect.StopAllCoroutines();
            onSiteSuspect.KillZombie();
            onsiteItem.isActive = false;
        }


        /// <summary>
        /// Only fight damage counts toward the scene's suspectsInjuredInFight total and adds a
        /// report line.
        /// </summary>
        private void AddInjuredSuspectToIncidentScene(DamageType damageType)
        {
            if (damageType == DamageType.FIGHT)
            {
                IncidentScene incidentScene = onsiteScene.IncidentScene;
                incidentScene.suspectsInjuredInFight += 1;
                incidentScene.AddAarFormat("aar_onsite_suspect_injured", new string[]
                {
                    suspect.personDetails.FullName
                });
            }
        }

        /// <summary>
        /// Tasks are aborted before the scene records the injury, and the GameObject and suspect
        /// data are then deactivated.
        /// </summary>
        private void BecomeInjured(float newHpChange = 0)
        {
            GetTaskExecuter().AbortAllTasks();
            onsiteScene.AddInjured(this, newHpChange);
            injured = true;
            GO.SetActive(false);
            suspect.isActive = false;
        }

        /// <summary>
        /// When the attacker belongs to a unit on the scene, that unit's squad is told once that a
        /// medical transport is needed.
        /// </summary>
        private void InjuredSuspect(IFightable attacker)
        {
            SetDone(true, "wounded");
            if (attacker != null)
            {
                var unit = onsiteScene.GetUnits().FirstOrDefault((u) => u.Squad == attacker.Squad);
                if (unit != null)
                {
                    onsiteScene.NotifiedMedTransportNeededOnce(unit.Squad);
                }
            }
        }

        /// <summary>
        /// If OnsiteLogic decides to fight, a suspect that is not already fighting queues a
        /// FightTask against the given target, or a FindTargetTask when no target is given, and is
        /// marked as fighting. Otherwise any fight task is aborted, and a suspect that was fighting
        /// gives up: it is marked for prison and logged as having given up.
        /// </summary>
        public void CalculateFightChance(IFightable target = null)
        {
            if (OnsiteLogic.FightDecision(this))
            {
                var iType = this.OnsiteType;
                if (iType.Equals(OnsiteItemType.SUSPECT_FIGHTING))
                {
                    return;
                }
                if (target != null)
                {
                    EnqueueTask(new FightTask(this, target, onsiteScene, onsiteScene.IncidentScene));
                }
                else
                {
                    // Falls back to the suspect's own scene when the onsite scene has no incident
                    // scene.
                    IncidentScene incidentScene = this.onsiteScene.IncidentScene != null ? this.onsiteScene.IncidentScene : suspect.myScene;
                    EnqueueTask(new FindTargetTask(this, incidentScene, false));
                }

                this.wasFighting = true;
                suspect.onsiteItemType = OnsiteItemType.SUSPECT_FIGHTING;
                onsiteScene.OnSceneFightCheck();
            }
            else
            {
                if (CurrentTask is FindTargetTask || CurrentTask is FightTask)
                {
                    AbortAllTasks();
                }
                if (this.OnsiteType.Equals(OnsiteItemType.SUSPECT_FIGHTING))
                {
                    suspect.onsiteItemType = OnsiteItemType.SUSPECT;
                    onsiteScene.IncidentScene.AddAarFormat("aar_gaveup", new string[]
                    {
                        suspect.personDetails.FullName
                    });
                    suspect.prison = true;
                    onsiteScene.UpdateOnsiteItems();
                }
            }
        }

        /// <summary>
        /// Lowers aggressiveness, floored at zero; for example, 0.4 minus a stun of 1 gives 0.
        /// </summary>
        public void Stun(float stunAmount)
        {
            suspect.aggressiveness = Mathf.Max(0, suspect.aggressiveness - stunAmount);
            if (stunAmount > 0)
                this.wasPacifiedAttempt = true;
        }

        /// <summary>
        /// Resolves the icon from game content once and caches it on the suspect data.
        /// </summary>
        public Sprite WeaponIcon()
        {
            if (suspect.weaponIcon == null && !String.IsNullOrEmpty(suspect.weapon))
            {
                var weapon = GameContent.instance.GetEquipmentTypeById(suspect.weapon);
                suspect.weaponIcon = weapon.Icon;
            }
            return suspect.weaponIcon;
        }

        /// <summary>
        /// The pool key comes from the suspect's runtime type, so each suspect subclass needs its
        /// own entry in onsitePrefabs.
        /// </summary>
        public override string GetNameForPool()
        {
            if (OnsiteLogic.onsitePrefabs.ContainsKey(suspect.GetType()))
            {
                return OnsiteLogic.onsitePrefabs[suspect.GetType()];
            }
            Debug.LogErrorFormat("OnSitePrefab ScriptableObject, don't contain: {0}", suspect.GetType());
            return null;
        }

        /// <summary>
        /// A mail is sent only for a male suspect armed with "e_fist" who was injured by a team
        /// member.
        /// </summary>
        public void CheckCitizenBrutalMail(IFightable attacker)
        {
            TeamMemberObject teamMemberObject = attacker as TeamMemberObject;
            if (suspect.personDetails.appearance.Sex == PeopleEnums.Sex.MALE && suspect.weapon == "e_fist" && teamMemberObject != null)
            {
                LevelDataHelper.AddMail(Mails.CitizenBrutal());
            }
        }
        
        public float GetFireRateBonus()
        {
            return 0;
        }

        public float GetVehicleStunBonus()
        {
            return 0; // suspect has no vehicle so no bonus
        }
    }
}
