/*
 * Decides, after a duty ends, which follow-up mails to queue, using the level's duty statistics,
 * unlocked gear, team members and injured members. CheckMails runs every check in a fixed order.
 * Each check reads LevelData and, when its condition holds, hands a mail built by Mails to
 * LevelDataHelper.AddMail, so one duty can queue several mails. Thresholds come from the dev mail
 * configuration held in a static field. Besides queuing mails, Bored also advances each member's
 * daysAtReserve counter, so calling CheckMails more than once per duty advances that counter more
 * than once.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class AfterDutyMails
    {
        /// <summary>
        /// Captured when the class is first initialized, so a MailConfig object assigned to
        /// devConfig later is not picked up here.
        /// </summary>
        public static readonly MailConfig mailConfig = Singleton<Config>.instance.devConfig.mailConfig;

        /// <summary>
        /// The checks are independent, so for example GoodJob and Beer can both queue a mail from
        /// the same duty.
        /// </summary>
        public static void CheckMails(LevelData levelData)
        {
            GoodJob(levelData);
            BadJob(levelData);
            Beer(levelData);
            NeedGear(levelData);
            InjuredMan(levelData);
            Outnumbered(levelData);
            Bored(levelData);
        }

        /// <summary>
        /// Queues the mail only when each of the last goodJobDuties duties reached
        /// goodJobEfficiency. With goodJobDuties 3 and 5 recorded duties, indices 4, 3 and 2 are
        /// checked. If goodJobDuties is 0, the loop never runs and result stays true, so the mail
        /// is queued.
        /// </summary>
        public static void GoodJob(LevelData levelData)
        {
            if (levelData.dutiesStatistics.Count >= mailConfig.goodJobDuties)
            {
                var result = true;
                for (var i = 0;i < mailConfig.goodJobDuties;i++)
                {
                    var stats = levelData.dutiesStatistics[levelData.dutiesStatistics.Count - 1 - i];
                    // The &= keeps result false once any checked duty falls short.
                    result &= stats.OverallEfficiency() >= mailConfig.goodJobEfficiency ? true : false;
                }
                if (result)
                {
                    LevelDataHelper.AddMail(Mails.Goodjob(levelData));
                }
            }
        }

        /// <summary>
        /// Mirrors GoodJob, but every one of the last badJobDuties duties must be at or below
        /// badJobEfficiency.
        /// </summary>
        public static void BadJob(LevelData levelData)
        {
            if (levelData.dutiesStatistics.Count >= mailConfig.badJobDuties)
            {
                var result = true;
                for (var i = 0;i < mailConfig.badJobDuties;i++)
                {
                    var stats = levelData.dutiesStatistics[levelData.dutiesStatistics.Count - 1 - i];
                    result &= stats.OverallEfficiency() <= mailConfig.badJobEfficiency ? true : false;
                }
                if (result)
                {
                    LevelDataHelper.AddMail(Mails.Badjob(levelData));
                }
            }
        }

        public static void Beer(LevelData levelData)
        {
            // The Count guard is needed because Last() throws on an empty list. Only the most
            // recent duty is judged.
            if (levelData.dutiesStatistics.Count > 0 && levelData.dutiesStatistics.Last().OverallEfficiency() >= mailConfig.beerEfficiency)
            {
                LevelDataHelper.AddMail(Mails.Beer(levelData));
            }
        }

        /// <summary>
        /// Fires only when gear swapping is unlocked, "ge_protected" or "ge_swat" is unlocked, and
        /// no human police member carries gear other than "ge_basic" or "ge_unarmed".
        /// </summary>
        public static void NeedGear(LevelData levelData)
        {
            if (levelData.progressData.gearSwapUnlocked)
            {
                var unlockedGears = levelData.progressData.unlockedGears;

                if (unlockedGears.ContainsBy(g => g.Id == "ge_protected" || g.Id == "ge_swat"))
                {
                    var members = levelData.members;

                    if (members.ContainsBy(m => m.type == ManagementObject.ObjectType.POLICE && m.isHuman && m.equippedGear.GearType.Id != "ge_basic" && m.equippedGear.GearType.Id != "ge_unarmed") == false)
                    {
                        // Candidates are the human male police members still on those two basic
                        // gears. One of them is picked at random as the mail's subject.
                        var policeMaleMembers = levelData.members.Where(m => m.type == ManagementObject.ObjectType.POLICE && m.isHuman && (m.equippedGear.GearType.Id == "ge_basic" || m.equippedGear.GearType.Id == "ge_unarmed") &&
                            m.appearance.appearance.Sex == people.PeopleEnums.Sex.MALE
                        );
                        // Where never yields null. The Count check is what skips the mail when no
                        // member is male.
                        if (policeMaleMembers != null && policeMaleMembers.Count() > 0)
                        {
                            LevelDataHelper.AddMail(Mails.NeedGear(policeMaleMembers.RandomElement()));
                        }
                    }
                }
            }
        }

        public static void InjuredMan(LevelData levelData)
        {


            // The filter checks humanity, sex and a strict daysAtHospital threshold, but not
            // member type.
            var deadPoliceMales = levelData.injuredMembers.ContainsBy(m => m.isHuman && m.daysAtHospital > mailConfig.injuredmanDaysAtHospital &&
                    m.appearance.appearance.Sex == people.PeopleEnums.Sex.MALE
                );

            if (deadPoliceMales)
            {
                // Uses the same predicate as above, so the selection comes from a non-empty set.
                // Keep both predicates identical when changing one.
                var selectedMember = levelData.injuredMembers.Where(m => m.isHuman && m.daysAtHospital > mailConfig.injuredmanDaysAtHospital &&
                    m.appearance.appearance.Sex == people.PeopleEnums.Sex.MALE
                ).RandomElement();
                // Random.value lies in [0, 1], so each of the two mails is chosen about half the
                // time.
                if (UnityEngine.Random.value < 0.5f)
                {
                    LevelDataHelper.AddMail(Mails.InjuredMan(selectedMember));
                }
                else 
                {
                    LevelDataHelper.AddMail(Mails.HospitalBored(selectedMember));
                }
            }
        }

        /// <summary>
        /// Queues a mail when the share of incidents that timed out in the latest duty reaches
        /// outnumberedEfficiency. For example, 6 timed out of 10 removed gives 0.6.
        /// </summary>
        public static void Outnumbered(LevelData levelData)
        {
            if (levelData.dutiesStatistics.Count == 0)
            {
                return;
            }
            var stats = levelData.dutiesStatistics.Last();
            
            // The Count check avoids dividing by zero. Multiplying by 1f forces float division;
            // integer division would give 0 for any ratio below 1.
            if (stats.incidentsRemovedFromMap.Count > 0 && stats.NumberOfIncidentsTimedOut() / (stats.incidentsRemovedFromMap.Count * 1f) >= mailConfig.outnumberedEfficiency)
            {
                LevelDataHelper.AddMail(Mails.Outnumbered(levelData));
            }
        }

        /// <summary>
        /// Members in a squad have their counter reset. Unassigned members, non-human ones
        /// included, count up by one per call. Once a human reaches boredDays, a mail is queued on
        /// every later call while they stay unassigned, because the counter is not reset after
        /// sending.
        /// </summary>
        public static void Bored(LevelData levelData)
        {
            foreach(var member in levelData.members)
            {
                if (member.assignedSquad != null)
                {
                    member.daysAtReserve = 0;
                }
                else
                {
                    member.daysAtReserve++;
                    if (member.daysAtReserve >= mailConfig.boredDays && member.isHuman)
                    {
                        LevelDataHelper.AddMail(Mails.Bored(member));
                    }
                }
            }
        }

    }


}
