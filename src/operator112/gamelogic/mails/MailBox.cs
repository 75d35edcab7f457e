/*
 * Collects candidate mails during play and, in SendMails, turns them into mail instances by
 * priority: mission mails first, then gameplay mails up to a shared cap, then decoration mails
 * only if nothing else was produced. Each candidate passes the cap, campaign, in-batch duplicate,
 * random-block and chance filters. SetMailVersion then picks its least-used content version,
 * WasSentAlready suppresses repeats, and MailGenerator builds the instance. The pending list is
 * shuffled first, so which candidates survive the caps varies between calls. SendNextTip and the
 * unlock helpers are separate entry points.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class MailBox
    {
        /// <summary>
        /// These values are matched against mail.priority to split the pending list into the three
        /// phases.
        /// </summary>
        public const int MISSION_PRIORITY = 3;
        public const int GAMEPLAY_PRIORITY = 2;
        public const int DECORATION_PRIORITY = 1;

        /// <summary>
        /// The gameplay cap includes mission mails, because the remaining allowance is
        /// MAX_GAMEPLAY_MAILS minus the instances already produced.
        /// </summary>
        public const int MAX_GAMEPLAY_MAILS = 3;
        public const int MAX_DECORATION_MAILS = 1;

        /// <summary>
        /// Pending candidates. SendMails shuffles this list and clears it.
        /// </summary>
        List<MailToSend> mailsToSend = new List<MailToSend>();

        MailGenerator mailGenerator = new MailGenerator();

        public void AddMailToSend(MailToSend mailToSend)
        {
            mailsToSend.Add(mailToSend);
        }
    
        /// <summary>
        /// Example: one mission mail leaves a gameplay allowance of 2, so at most 3 mails go out.
        /// With three or more mission mails, the allowance is 0 or negative and every gameplay
        /// candidate is rejected, because the cap check is Count &gt;= max.
        /// </summary>
        public void SendMails(ReadOnlyCollection<MailInstance> currentMails, int dutyNr, int monthNr)
        {
            var mailInstances = new List<MailInstance>();

            ListShuffle.Shuffle(mailsToSend);

            mailInstances.AddRange(GetMailsForPriority(currentMails, MISSION_PRIORITY, dutyNr, monthNr));
            // With fewer than three mission mails, a tip is queued through LevelDataHelper.AddMail
            // before the gameplay phase.
            if(mailInstances.Count < MAX_GAMEPLAY_MAILS)
            {
                LevelDataHelper.AddMail(Mails.Tip());
            }

            mailInstances.AddRange(GetMailsForPriority(currentMails, GAMEPLAY_PRIORITY, dutyNr, monthNr, MAX_GAMEPLAY_MAILS - mailInstances.Count));

            // Decoration runs only when the batch is still empty, unless sendAlwaysMails forces
            // it. In that mode the cap passed below may be zero or negative, but
            // GetMailsForPriority ignores caps then.
            if (mailInstances.Count < 1 || Singleton<Config>.instance.devConfig.mailConfig.sendAlwaysMails)
            {
                AddDecorationMails();

                mailInstances.AddRange(GetMailsForPriority(currentMails, DECORATION_PRIORITY, dutyNr, monthNr, MAX_DECORATION_MAILS - mailInstances.Count));
            }

            // Clearing here stops this batch's candidates from being considered again on the next
            // send.
            mailsToSend.Clear();

            // Shuffling the final list keeps mails from appearing grouped by priority.
            ListShuffle.Shuffle(mailInstances);

            LevelDataHelper.SendMails(mailInstances);
            if(mailInstances.Count > 0)
            {
                MonoBehaviourSingleton<Notifications>.instance.Show(string.Format(
                    LocalizationEditor.LEManager.Get("text.descriptions.notif_new_mail"), mailInstances.Count),
                    NotificationType.INFO, 3f);
            }
        }

        /// <summary>
        /// Sends one tip directly, without chance or caps. The tip goes out only if no existing tip
        /// has no version or the same version. An empty list is still passed to SendMails.
        /// </summary>
        public void SendNextTip(ReadOnlyCollection<MailInstance> currentMails, int dutyNr, int monthNr)
        {
            var mailInstances = new List<MailInstance>();

            var tipMail = Mails.Tip();
            SetMailVersion(tipMail, currentMails);
            if(!WasSentAlready(tipMail, currentMails, mailInstances))
            {
                var mailInstance = mailGenerator.GenerateMailInstance(tipMail, dutyNr, monthNr);
                if(mailInstance != null)
                {
                    mailInstances.Add(mailInstance);
                }
            }

            LevelDataHelper.SendMails(mailInstances);
        }

        /// <summary>
        /// A null max means no cap. When sendAlwaysMails is on, the cap, campaign and duplicate
        /// checks are skipped and the chance roll always passes, but blockRandomMails still drops
        /// mails whose chance is not 100.
        /// </summary>
        public List<MailInstance> GetMailsForPriority(ReadOnlyCollection<MailInstance> currentMails, int priority, int dutyNr, int monthNr, int? max = null)
        {
            var prioredMails = mailsToSend.Where(m => m.mail.priority == priority);
            var mailInstances = new List<MailInstance>();

            foreach(var mail in prioredMails)
            {
                if (!Singleton<Config>.instance.devConfig.mailConfig.sendAlwaysMails)
                {
                    if (max != null && max != null && mailInstances.Count >= max)
                    {
                        UnityEngine.Debug.LogFormat("Rejected mail {0} - too many mails {1}", mail.mail.id, max);
                        continue;   
                    }
                    if (mail.mail.career && !GameManager.instance.levelData.campaignData.isCampaignPlay)
                    {
                        UnityEngine.Debug.LogFormat("Rejected mail {0} - career block", mail.mail.id);
                        continue;
                    }
                    // A second candidate with an id already produced in this batch is rejected
                    // only when that instance has no vehicle list. Vehicle-carrying mails can
                    // therefore appear more than once.
                    if (mailInstances.Where(m => m.id == mail.mail.id && m.mailData.vehicleInstance == null).Count() > 0)
                    {
                        UnityEngine.Debug.LogFormat("Rejected mail {0} - vehicle instance block", mail.mail.id);
                        continue;
                    }
                }
                if (LevelDataHelper.GetLevelData().blockRandomMails && mail.mail.chance != 100)
                {
                    continue;
                }
                // Range(0, 100) on ints returns 0 to 99, so chance 100 always passes, chance 0
                // never passes, and chance 30 passes on rolls 0 to 29.
                if (UnityEngine.Random.Range(0, 100) < mail.mail.chance || Singleton<Config>.instance.devConfig.mailConfig.sendAlwaysMails)
                {
                    SetMailVersion(mail, currentMails);
                    // The repeat flag bypasses the already-sent check. The version must be chosen
                    // first, because WasSentAlready compares versions.
                    if (mail.mail.repeat || !WasSentAlready(mail, currentMails, mailInstances))
                    {
                        // A null result from the generator is dropped silently.
                        var mailInstance = mailGenerator.GenerateMailInstance(mail, dutyNr, monthNr);
                        if (mailInstance != null)
                        {
                            mailInstances.Add(mailInstance);
                        }
                    }
                } 
                else 
                {
                    UnityEngine.Debug.LogFormat("Rejected mail {0} - random chance", mail.mail.id);
                }
            }

            return mailInstances;
        }

        /// <summary>
        /// Against earlier mails, a match needs the same id plus either a missing version on the
        /// earlier mail or the same version. Within the current batch, any same-id instance counts
        /// regardless of version. Example: an earlier tip with "_grouping" does not block a tip
        /// with "_multiselect".
        /// </summary>
        bool WasSentAlready(MailToSend mailToSend, ReadOnlyCollection<MailInstance> currentMails, List<MailInstance> mailsReadyToSend)
        {
            foreach(var mailInstance in currentMails)
            {
                if(mailInstance.id == mailToSend.mail.id)
                {
                    if(string.IsNullOrEmpty(mailInstance.version) || mailInstance.version == mailToSend.version)
                    {
                        return true;
                    }
                }
            }

            foreach (var mailInstance in mailsReadyToSend)
            {
                if (mailInstance.id == mailToSend.mail.id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts how often each content version has already been used by earlier mails with this
        /// id, then picks randomly among the least-used. Counts of 2, 1 and 1 for a, b and c give b
        /// or c. Without content, the version is left as it was. Duplicate version ids in content
        /// make Dictionary.Add throw.
        /// </summary>
        public void SetMailVersion(MailToSend mailToSend, ReadOnlyCollection<MailInstance> currentMails)
        {
            if(mailToSend.mail.content.IsNullOrEmpty())
            {
                return;
            }
            var mailsWithSameId = currentMails.Where(m => m.id == mailToSend.mail.id);
            var versions = new Dictionary<string, int>();
            foreach(var version in mailToSend.mail.content)
            {
                versions.Add(version.id, mailsWithSameId.Where(m => m.version == version.id).Count());
            }

            CheckSelectingBeforGroupingTip(mailToSend, versions);
            mailToSend.version = versions.Where(v => v.Value == versions.Values.Min()).RandomElement().Key;
        }

        /// <summary>
        /// Only when no decoration candidate is pending, a fixed set of decoration mails is queued.
        /// A further one is added when the first district's country ISO is "GB". The null and Count
        /// checks keep Districts[0] from being read on a missing or empty list.
        /// </summary>
        public void AddDecorationMails()
        {
            var decorationMails = mailsToSend.Where(m => m.mail.priority == DECORATION_PRIORITY);
            if (decorationMails.Count() == 0)
            {
                LevelDataHelper.AddMail(Mails.Joke(GameManager.instance.levelData));
                LevelDataHelper.AddMail(Mails.FakeBomb());
                LevelDataHelper.AddMail(Mails.Skynet(GameManager.instance.levelData));
                if (GameManager.instance.CityArea != null && GameManager.instance.CityArea.Districts != null && GameManager.instance.CityArea.Districts.Count > 0 && GameManager.instance.CityArea.Districts[0].CountryIso == "GB")
                {
                    LevelDataHelper.AddMail(Mails.FireItCrowd());
                }
            }
        }

        /// <summary>
        /// For the tip mail, if "_multiselect" has never been used, "_grouping" is given a count of
        /// 1. Counts of {_grouping 0, _multiselect 0} become {1, 0}, so "_multiselect" is chosen
        /// first. This only changes the local tally, not stored mails.
        /// </summary>
        private void CheckSelectingBeforGroupingTip(MailToSend mailToSend, Dictionary<string, int> versions)
        {
            if (mailToSend.mail.id != "mail_tip")
            {
                return;
            }
            if (versions.ContainsKey("_grouping") && versions.ContainsKey("_multiselect") && versions["_multiselect"] == 0)
            {
                versions["_grouping"] = 1;                
            }
        }

        /// <summary>
        /// Mail is queued only when the current duty number strictly exceeds
        /// sendVehicleUnlockMailsFromDutyNumber, the same threshold used for vehicles. An empty
        /// list does nothing.
        /// </summary>
        public void SendGearMails(List<GearType> newGears)
        {
            if (newGears.Count == 1)
            {
                if (LevelDataHelper.DutyNumber > Singleton<Config>.instance.devConfig.mailConfig.sendVehicleUnlockMailsFromDutyNumber)
                {
                    LevelDataHelper.AddMail(Mails.GearUnlockedSingle(newGears));
                }
            }
            else if (newGears.Count > 1)
            {
                if (LevelDataHelper.DutyNumber > Singleton<Config>.instance.devConfig.mailConfig.sendVehicleUnlockMailsFromDutyNumber)
                {
                    LevelDataHelper.AddMail(Mails.GearUnlocked(newGears));
                }
            }

        }

        /// <summary>
        /// Water vehicles are dropped when the city has no water. The notification is shown
        /// whatever the duty number, while the mail waits for the duty threshold. If nothing
        /// remains after filtering, neither is sent.
        /// </summary>
        public void SendMailAboutUnlockedUnit(List<VehicleInstance> vehicles)
        {
            var vehiclesForMails = new List<VehicleInstance>();
            for (var i = 0; i < vehicles.Count; i++)
            {
                if (vehicles[i].VehicleType.IsWaterRoadVehicle() && GameManager.instance.CityArea.HasWater == false)
                {
                    continue;
                }
                vehiclesForMails.Add(vehicles[i]);
            }

            if (vehiclesForMails.Count == 1)
            {
                var name = LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", vehiclesForMails[0].VehicleType.Id));
                MonoBehaviourSingleton<Notifications>.instance.Show(string.Format(LocalizationEditor.LEManager.Get("text.descriptions.notif_new_single_vehicle"), name), NotificationType.INFO, 3f);
                
                if (LevelDataHelper.DutyNumber > Singleton<Config>.instance.devConfig.mailConfig.sendVehicleUnlockMailsFromDutyNumber)
                {
                    LevelDataHelper.AddMail(Mails.VehicleUnlockedSingle(vehiclesForMails));
                }
            }
            else if (vehiclesForMails.Count > 1)
            {
                var count = vehiclesForMails.Count;
                MonoBehaviourSingleton<Notifications>.instance.Show(string.Format(LocalizationEditor.LEManager.Get("text.descriptions.notif_new_multi_vehicles"), count), NotificationType.INFO, 3f);
                
                if (LevelDataHelper.DutyNumber > Singleton<Config>.instance.devConfig.mailConfig.sendVehicleUnlockMailsFromDutyNumber)
                {
                    LevelDataHelper.AddMail(Mails.VehicleUnlocked(vehiclesForMails));
                }
            }
        }
    }

    class ExprEvalData
    {
        public int index = 0;
    }
}
