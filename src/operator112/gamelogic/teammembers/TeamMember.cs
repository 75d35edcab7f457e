/*
 * Base for every team member. It rolls skills, rank and a salary modifier when a member is
 * created, derives price and salary from gear, skills and rank, and keeps squad and gear links
 * consistent on both sides. Gear changes flow through AssignGear, which also updates weapon stats,
 * hat, mask and price. SetEmtyGear swaps in "ge_empty" while remembering the old gear id, and
 * RestoreGear, called from SetAsHealed, takes gear back. Experience drives rank, and healing and
 * sickness days come from config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using FullSerializer;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
    [Serializable]
    public class TeamMember : PersonResource, IAssignableToSquad
    {
        public const int howLongSiknestToHeal = 5;

        public bool canBeAlone = true;
        public bool canUseGear = true;

        /// <summary>
        /// Random factor of 0.8..1.2, rounded to two decimals in InitNew; it scales only the skill,
        /// driving and rank part of salary, not MemberBaseSalary.
        /// </summary>
        public float teamMemberSalaryModifier;

        public GearInstance equippedGear;
        [XmlIgnore, fsIgnore]
        public OnsiteItemObject ThreatenBy { get; set; }
        public bool isHuman = true;

        public float hp;

        /// <summary>
        /// Set from the gear's best weapon when that weapon has a Range above 0; cleared together
        /// with weaponPower when gear is removed.
        /// </summary>
        public string weapon; // id equiped weapon
        public float weaponPower;

        public float firstAid;
        public float accuracy;
        public float drivingSkill;
        public float technicalSkill;

        // if someone is injure we set to true
        public bool injured;
        public byte injuredOnDutyNumber;

        public bool sickness;
        public int sickenstDutyNumber;

        /// <summary>
        /// Gear type id remembered by SetEmtyGear; RestoreGear reads it and resets it to empty,
        /// except for Dog and DefuseRobot.
        /// </summary>
        public string idGearBeforeEmty = string.Empty;

        /// <summary>
        /// Runtime link kept in step with the squad's members list by AssignSquad and
        /// ReplaceMember.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public Squad assignedSquad;
        public int daysAtHospital = 0;
        public int daysAtReserve = 0;
        /// <summary>
        /// Cached so that repeated AssignDefaultGear calls reassign the same instance instead of
        /// creating a new one.
        /// </summary>
        private GearInstance defaultGearInstance;


        /// <summary>
        /// Null here means AssignDefaultGear and the default-gear branch of RestoreGear do nothing.
        /// </summary>
        public virtual string DefaultGear
        {
            get { return null;}
        }

        public override bool HasSkills
        {
            get { return true; }
        }
        
        /// <summary>
        /// Driving skill is rolled (0.5..1) only when it is still 0 and the member can act alone.
        /// The integer Range gives rank 0..3, and experience is set exactly at that rank's
        /// threshold, e.g. rank 2 with threshold 100 gives 200, so AddExperience promotes after one
        /// more full threshold. Default gear is assigned before base.InitNew.
        /// </summary>
        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            hp = 100;
            drivingSkill = drivingSkill == 0 && canBeAlone ? 0.5f + (UnityEngine.Random.value*0.5f) : drivingSkill;

            int rank = UnityEngine.Random.Range(0,4);
            experience = rank * Singleton<Config>.instance.devConfig.game.experienceThreshold;
            teamMemberSalaryModifier = (float)Math.Round(UnityEngine.Random.Range(0.8f, 1.2f), 2);
            personDetailsBuilder
                .SetRank(rank)
                .SetAge(PeopleEnums.Age.ADULT);

            AssignDefaultGear();

            base.InitNew(personDetailsBuilder);
        }

        protected override int GetPersonPrice()
        {
            // Rounded down to a multiple of 50; for example, base 1000 plus gear 235 gives 1235,
            // then 1200.
            int res = equippedGear == null ? MemberBasePrice: MemberBasePrice + equippedGear.GearType.Price;
            res = res - res % 50;
            return res;
        }

        protected override float GetDrivingSkill()
        {
            return drivingSkill;
        }

        public override int GetPriceWithoutGear()
        {
            return MemberBasePrice;
        }

        protected override float GetAccuracySkill()
        {
            return accuracy;
        }

        protected override float GetSuspectSkill()
        {
            return OnsiteLogic.GetWorkReduction(this,OnsiteItemType.SUSPECT);
        }

        protected override float GetInjuredSkill()
        {
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.INJURED);
        }

        protected override float GetDyingSkill()
        {     
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.DYING);
        }

        protected override float GetFireSkill()
        {
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.FIRE);
        }

        protected override float GetTechSkill()
        {
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.TECH);
        }

        protected override float GetSearchSkill()
        {
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.SEARCH);
        }

        protected override float GetBombSkill()
        {
            return OnsiteLogic.GetWorkReduction(this, OnsiteItemType.BOMB);
        }

        private float GetSalaryOfTeamMember(float skills, float drive, float rank)
        {
            return MemberBaseSalary + (skills * SkillValue + drive * DriveValue + rank * RankValue) * teamMemberSalaryModifier;
        }

        /// <summary>
        /// Counts heal steps until hp reaches 100, including the step that crosses it; for example,
        /// hp 40 with healAmount 25 goes 65, 90, 115, giving 3 days. healAmount must be positive
        /// for the loop to end.
        /// </summary>
        public int GetDaysToHeal()
        {
            if (hp >= 100) return 0;

            ushort daysToHeal = 1;
            float _hp = hp;

            while (_hp < 100)
            {
                _hp += Singleton<Config>.instance.devConfig.game.healAmount;
                if (_hp < 100)
                    daysToHeal++;
            }

            return daysToHeal;
        }

        /// <summary>
        /// One more than the configured sickness length minus the duties elapsed since falling
        /// sick; for example, dutySikness 3, sick on duty 5, now duty 6 gives 1+3-1 = 3. Requires
        /// level data to exist, and the result drops to 0 or below once enough duties pass.
        /// </summary>
        public int GetDaysToHealFroomSinkness()
        {
            var levelData = LevelDataHelper.GetLevelData();
            return 1 + Singleton<Config>.instance.devConfig.game.pandemicConfig.dutySikness - (levelData.dutyNumber - sickenstDutyNumber);
        }

        /// <summary>
        /// Leaves the old squad before joining the new one, so the member does not stay in the old
        /// squad's list; null just detaches. Reassigning to the same squad moves the member to the
        /// end of its list.
        /// </summary>
        public void AssignSquad(Squad squad)
        {
            if(assignedSquad != null)
                assignedSquad.RemoveTeamMember(this);

            assignedSquad = squad;

            if(squad != null)
                squad.members.Add(this);
        }

        /// <summary>
        /// Takes over other's slot: this member leaves its own squad first, is inserted at other's
        /// index, and then other is detached. other must be in its squad's members list, since
        /// Insert with index -1 throws. If other has no squad, this member ends up unassigned.
        /// </summary>
        public void ReplaceMember(TeamMember other)
        {
            if(assignedSquad != null)
                assignedSquad.RemoveTeamMember(this);
            
            assignedSquad = other.assignedSquad;
            
            if(assignedSquad != null)
            {
                int idx = assignedSquad.members.IndexOf(other);
                
                assignedSquad.members.Insert(idx, this);
                
                other.AssignSquad(null);
            }
        }

        /// <summary>
        /// The previous gear's back link is cleared before the new gear is linked. Weapon fields
        /// are overwritten only when the best weapon has a Range above 0, and null gear clears
        /// them. Hat and mask are updated only when appearance exists, and the price is recomputed
        /// last.
        /// </summary>
        public void AssignGear( GearInstance gear)
        {
            if (equippedGear != null)
            {
                equippedGear.assignedTo = null;    
            }

            equippedGear = gear;
            if (gear != null)
            {
                gear.assignedTo = this;

                var newWeapon = gear.GetBestWeapon();

                if (newWeapon != null && newWeapon.EquipmentType.Range > 0f)
                {
                    weapon        = newWeapon.ofTypeId;
                    weaponPower   = OnsiteLogic.WeaponStat(newWeapon.EquipmentType);
                }
            }
            else
            {
                weapon = null;
                weaponPower = 0f;
            }

            if (appearance != null && equippedGear != null)
            {
                FindSuitableHat();
            }

            if (appearance != null && equippedGear != null)
            {
                FindSuitableMask();
            }

            UpdatePrice();
        }

        /// <summary>
        /// Soldiers are skipped. oldGear is captured before AssignGear replaces equippedGear, and
        /// its id is saved for RestoreGear; any exception is logged and swallowed.
        /// </summary>
        public void SetEmtyGear()
        {
            try
            {
                if(this is Soldier)
                    return;

                var newGear = new GearInstance("ge_empty");
                var oldGear = equippedGear;
                AssignGear(newGear);
                idGearBeforeEmty = oldGear.GearType.Id;
                oldGear.assignedTo = null;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("try catch problem is in ge_empty");
            }
        }

        private void FindSuitableHat()
        {
            if (equippedGear != null)
            {
                if (equippedGear.GearType.HatType != HatType.NONE)
                {
                    appearance.SetGearHat(equippedGear.GearType.HatType);
                }
                else
                {
                    appearance.TryToSetPreviousHat();
                }   
            }
            else
            {
                Debug.LogWarning("FindSuitableHat equippedGear == null");
            }
        }

        /// <summary>
        /// The gear's own mask wins; otherwise the last equipment item in the list that has a mask
        /// is used, and if none has one the mask is reset to none.
        /// </summary>
        private void FindSuitableMask()
        {
            if (equippedGear != null)
            {
                if (equippedGear.GearType.MaskType != MaskType.none)
                {
                    appearance.SetGearMask(equippedGear.GearType.MaskType);
                }
                else
                {
                    MaskType type = MaskType.none;

                    foreach (EquipmentInstance equipInstance in equippedGear.GearType.EquipmentList)
                    {
                        if (equipInstance != null && equipInstance.EquipmentType.MaskType != MaskType.none)
                        {
                            type = equipInstance.EquipmentType.MaskType;
                        }
                    }

                    appearance.SetGearMask(type);
                }   
            }
            else
            {
                Debug.LogWarning("FindSuitableMask equippedGear == null");
            }
        }

        public virtual float GetBasePriority(IncidentOnsiteItem onsiteItem)
        {
            return 0f;
        }

        /// <summary>
        /// Rank is recomputed as experience divided by the threshold and can jump several levels;
        /// for example, threshold 100, rank 1, experience 180 plus 50 gives 230 and rank 2, with a
        /// promotion mail. A computed rank at or above maxRank is clamped to maxRank without a
        /// mail, and the statistics event fires in both cases.
        /// </summary>
        public void AddExperience(float value)
        {
            experience += value;

            if (appearance.Rank < Singleton<Config>.instance.devConfig.game.maxRank)
            {
                int requiredRank = (int)(experience / Singleton<Config>.instance.devConfig.game.experienceThreshold);

                if (requiredRank > appearance.Rank)
                {
                    if (requiredRank < Singleton<Config>.instance.devConfig.game.maxRank)
                    {
                        appearance.SetRank(requiredRank);

                        //# PROMOTION MAIL
                        LevelDataHelper.AddMail(Mails.PromotedTeamMember(this));
                    }
                    else
                    {
                        Debug.LogFormat("Team Member: {0} achieved max rank", appearance.fullName);
                        appearance.SetRank(Singleton<Config>.instance.devConfig.game.maxRank);
                    }

                    GameManager.instance.levelData.activeStatistics.NotifyTeamMemberEvent(this, TeamMemberEvent.TeamMemberEventType.NEW_LEVEL);
                }
            }
        }

        [Obsolete("Idea with different hats for leveled up team member was dropped")]
        private void SetMaxRankHat()
        {
        }

        public float GetBaseEfficiency(IncidentOnsiteItem onsiteItem)
        {
            return GetBaseEfficiency(onsiteItem.onsiteItemType);
        }

        public virtual float GetBaseEfficiency(OnsiteItemType type)
        {
            return 0f;
        }

        public float GetSkillValue(IncidentOnsiteItem onsiteItem)
        {
            return GetSkillValue(onsiteItem.onsiteItemType);
        }

        public virtual float GetSkillValue(OnsiteItemType onsiteItem)
        {
            return 0f;
        }

        /// <summary>
        /// Item types without an equipment bonus, or a member without gear, give 0.
        /// </summary>
        public float GetEquipmentBonusEfficiency(IncidentOnsiteItem onsiteItem)
        {
            EquipmentBonus? bonus = onsiteItem.onsiteItemType.GetEquimentBonus();

            if (bonus.HasValue && equippedGear != null)
            {
                return
                    equippedGear.SumBonus(bonus.Value);
            }

            return 0f;
        }


        public float GetEquipmentBonusEfficiency(OnsiteItemType onsiteItem)
        {
            if (equippedGear != null)
            {

                return equippedGear.GearType.GetEquipmentBonusEfficiency(onsiteItem);

            }           

            return 0f;
        }

        public float GetVehicleBonusEfficiency(OnsiteItemType onsiteItem)
        {
            if (assignedSquad != null && assignedSquad.vehicle != null
                && assignedSquad.vehicle.VehicleType != null)
            {
                return assignedSquad.vehicle.VehicleType.GetVehicleBonusEfficiency(onsiteItem);
            }

            return 0f;
        }
        
        /// <summary>
        /// Throws KeyNotFoundException when the table has no entry for the type's integer value.
        /// </summary>
        protected float GetValue( OnsiteItemType workType, Dictionary<int, float> dict)
        {
            return dict[(int) workType];
        }

        public Sprite GetRankSprite()
        {
            if (!isHuman)
            {
                return null;
            }

            return FacesDatabase.instance.GetRankSprite(appearance.Rank);
        }

        public void AssignDefaultGear()
        {
            if(!string.IsNullOrEmpty(DefaultGear))
            {
                if (defaultGearInstance == null)
                {
                    defaultGearInstance = new GearInstance(DefaultGear);
                }
                
                AssignGear(defaultGearInstance);
            }
        }

        /// <summary>
        /// The skill term uses the best of accuracy, technicalSkill and firstAid. The result is
        /// truncated to int and then rounded down to a multiple of AllValue.TEN.
        /// </summary>
        public override int GetSalary()
        {
            float mult = 1f;
            int salary = (int)GetSalaryOfTeamMember(Mathf.Max(new float[]{accuracy, technicalSkill, firstAid}), drivingSkill, appearance.Rank);
            salary = salary - salary % AllValue.TEN;
            return (int)(salary * mult);
        }

        /// <summary>
        /// Clears injury state and hospital days, then tries to give back the gear that SetEmtyGear
        /// took away.
        /// </summary>
        public void SetAsHealed()
        {
            injured = false;
            injuredOnDutyNumber = 0;
            daysAtHospital = 0;

            RestoreGear();
        }

        /// <summary>
        /// Dog and DefuseRobot with a saved id return early and keep it. Otherwise the saved gear
        /// is looked up with LevelDataHelper.GetGearNotAssign and assigned if found. If the member
        /// still wears "ge_empty", the default gear type is tried next. The saved id is cleared
        /// whether or not anything was restored.
        /// </summary>
        public void RestoreGear()
        {
            try
            {
                if(this is Dog || this is DefuseRobot)
                {
                    if (!string.IsNullOrEmpty(idGearBeforeEmty))
                    {
                        Debug.Log("RestoreGear member is Dog || member is DefuseRobot not remove gear");
                        return;
                    }
                }

                bool gearRestore = false;

                if (!string.IsNullOrEmpty(idGearBeforeEmty))
                {
                    var gearNotAssign = LevelDataHelper.GetGearNotAssign(idGearBeforeEmty);

                    if (gearNotAssign != null)
                    {
                        AssignGear(gearNotAssign);
                        gearRestore = true;
                    }
                }

                if (equippedGear != null
                    && equippedGear.GearType != null
                    && equippedGear.GearType.Id == "ge_empty" && !string.IsNullOrEmpty(DefaultGear))
                {
                    var gearNotAssign = LevelDataHelper.GetGearNotAssign(DefaultGear);

                    if (gearNotAssign != null)
                    {
                        AssignGear(gearNotAssign);
                        gearRestore = true;
                    }
                }

                idGearBeforeEmty = string.Empty;
                Debug.Log("SetAsHealed gearRestore=" + gearRestore);
            }
            catch (Exception e)
            {
                Debug.LogError("try catch Restore Gear");
                Debug.LogException(e);
            }
        }
    }


}
