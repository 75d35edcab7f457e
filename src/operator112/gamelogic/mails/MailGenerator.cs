/*
 * Builds outgoing mail from localized templates whose placeholders are double-brace expressions.
 * NewMailToSend pairs a mail type from game content with MailData filled from the current level.
 * GenerateMailInstance then picks a sender and evaluates every placeholder of the from, to, title
 * and body sections into ordered property lists. GetMailSection or GetMailMessageData later
 * substitutes those stored values back into the template in the same order. The placeholder count
 * and order of a section must match between the two passes, or values land in the wrong place.
 */
namespace com.drarezo.operator112.gamelogic.mails
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using com.drarezo.operator112.gamelogic.expressions;
    using com.drarezo.operator112.gamelogic.teammembers;
    using com.drarezo.operator112.managers;
    using LevelDataHelper = gamelogic.LevelDataHelper;
    using System.Text.RegularExpressions;
    using com.drarezo.operator112.gamelogic.people;
    using com.drarezo.utilities.extensions;
    using LocalizationEditor;
    using com.drarezo.operator112.gamelogic.content;

    public class MailGenerator
    {
        /// <summary>
        /// Shared expression evaluator, used both for placeholders and for send actions.
        /// </summary>
        private OperatorExpressions exp = new OperatorExpressions();

        public MailGenerator()
        {
        }

        private MailData MailDataFromLevelData(LevelData levelData)
        {
            MailData md = new MailData()
            {
                campaign = levelData.campaignData
            };
            return md;
        }

        public MailToSend NewMailToSend(string id, LevelData levelData)
        {
            return NewMailToSend(id, MailDataFromLevelData(levelData));
        }

        /// <summary>
        /// Returns null when game content has no mail of this type. Player, boss and article sender
        /// always come from the current level data, while the campaign is overwritten only during
        /// campaign play.
        /// </summary>
        public MailToSend NewMailToSend(string id, MailData mailData)
        {
            var mail = GameContent.instance.GetMailOfType(id);
            if (mail != null)
            {
                LevelData ld = LevelDataHelper.GetLevelData();
                if (ld.campaignData.isCampaignPlay)
                {
                    mailData.campaign = ld.campaignData;
                }
                mailData.player = ld.player;
                
                mailData.boss = ld.boss;
                mailData.articleSender = ld.articleSender;
                return new MailToSend(mail, mailData);
            }
            return null;
        }

        public MailInstance GenerateMailInstance(MailToSend mailToSend, int dutyNr, int monthNr)
        {
            if (mailToSend != null && mailToSend.mail != null)
            {
                // Must run before the boss check below, because the sender may only be assigned
                // here from the template.
                SetSender(mailToSend);
                
                // Mail whose sender is the boss is suppressed once the boss has died, and the
                // caller gets null.
                if (mailToSend.data.sender == mailToSend.data.boss && LevelDataHelper.GetLevelData().bossDied)
                    return null;
                
                return new MailInstance()
                {
                    id = mailToSend.mail.id,
                    fromProperties = PropsFor(mailToSend, "from"),
                    toProperties = PropsFor(mailToSend, "to"),
                    subjectProperties = PropsFor(mailToSend, "title"),
                    bodyProperties = PropsFor(mailToSend, "body"),
                    mailData = mailToSend.data,
                    inReplyTo = mailToSend.inReplyTo,
                    important = mailToSend.mail.important,
                    version = mailToSend.version,
                    dutyNr = dutyNr,
                    monthNr = monthNr,
                    attachments = GetAttachments(mailToSend)
                };
            }

            UnityEngine.Debug.LogError("Mail Generator mailToSend is null or mailToSend.mail is null");
            return null;
        }

        private void SetSender(MailToSend mailToSend)
        {
            // An already assigned sender is kept, and the "from" template is not inspected. The
            // placeholder checks run in order, so a template containing both "$boss" and "$sender"
            // resolves to the boss.
            if (mailToSend.data.sender == null)
            {
                string from = GetTemplate(mailToSend, "from");
                if (from.Contains("$boss"))
                {
                    mailToSend.data.sender = mailToSend.data.boss;
                }
                else if (from.Contains("$sender"))
                {
                    mailToSend.data.sender = new PersonDetails.Builder()
                        .SetAge(PeopleEnums.Age.ADULT)
                        .SetGender(PeopleEnums.Sex.MALE)
                        .Build();
                }
                else if (from.Contains("$randomTeamMember"))
                {
                    // Picks a random human male team member. If the lookup throws, a generic adult
                    // male stands in, so the mail still gets a sender.
                    try
                    {
                        mailToSend.data.randomTeamMember = MonoBehaviourSingleton<GameManager>.instance.levelData.members.Where(m => m.isHuman && m.appearance.appearance.Sex == PeopleEnums.Sex.MALE).RandomElement().appearance;
                    }
                    catch (Exception)
                    {
                        mailToSend.data.randomTeamMember = new PersonDetails.Builder()
                            .SetAge(PeopleEnums.Age.ADULT)
                            .SetGender(PeopleEnums.Sex.MALE)
                            .Build();
                    }
                    mailToSend.data.sender = mailToSend.data.randomTeamMember;
                }
            }
        }

        private string[] PropsFor(MailToSend mailToSend, string section)
        {
            List<string> properties = GenerateMailPropertiesData(mailToSend.mail.id, GetTemplate(mailToSend, section), mailToSend.data);
            return properties.ToArray();
        }

        /// <summary>
        /// Builds the localization key. For example, id "welcome", version "b" and section "title"
        /// give "mailTypes.welcome.b.title", and an empty version gives "mailTypes.welcome.title".
        /// </summary>
        private string GetTemplate(MailToSend mailToSend, string section)
        {
            string version = !string.IsNullOrEmpty(mailToSend.version) ? "." + mailToSend.version : string.Empty;
            return LEManager.Get(string.Format("{0}.{1}{2}.{3}", "mailTypes", mailToSend.mail.id, version, section));
        }

        /// <summary>
        /// The lazy match keeps each placeholder separate, so "{{a}} and {{b}}" yields two matches
        /// instead of one spanning both.
        /// </summary>
        private static Regex rg = new Regex(@"\{\{.*?\}\}");

        /// <summary>
        /// Replace is used only to visit each match in order. Its result is discarded, and the list
        /// receives one evaluated value per placeholder.
        /// </summary>
        public List<string> GenerateMailPropertiesData(string id, string mailTemplateText, object data)
        {
            List<string> properties = new List<string>();
            rg.Replace(mailTemplateText, m => ExecExprSave(id, m, data, properties));
            return properties;
        }

        public string GetMailSection(string mailId, string section, List<string> properties, string version)
        {
            string versionSuffix = !string.IsNullOrEmpty(version) ? "." + version : string.Empty;
            string mailTemplateText = LEManager.Get(string.Format("{0}.{1}{2}.{3}", "mailTypes", mailId, versionSuffix, section));
            return GetMailMessageData(mailTemplateText, properties);
        }

        public string GetMailMessageData(string mailTemplateText, List<string> properties)
        {
            ExprEvalData eed = new ExprEvalData();
            // A fresh ExprEvalData holds the running index, so each call starts at the first
            // stored property.
            return rg.Replace(mailTemplateText, m => ExecExprProps(m, properties, eed));
        }

        public void ExecActionOnSend(MailInstance sendReply, MailOption sendOption)
        {
            exp.Run(new object[] { sendReply }, sendOption.actionOnSend, true);
        }

        private string ExecExprProps(Match match, List<string> properties, ExprEvalData eed)
        {
            // Placeholders beyond the stored count become empty text and log an error.
            if (eed.index < properties.Count)
            {
                return properties[eed.index++];
            }
            else
            {
                UnityEngine.Debug.LogError("No replacement for expr " + match.Value);
                return string.Empty;
            }
        }

        private string ExecExprSave(string id, Match match, object data, List<string> properties)
        {
            try
            {
                // The expression is evaluated against the mail data and the mail function library.
                string value = exp.Run(new object[] { data, new MailFuncLibrary() }, match.Value, true).ToString();
                properties.Add(value);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("Invalid expression: {0} in mail {1}", match.Value, id));
                UnityEngine.Debug.LogException(e);
                // A marked value is still added on failure, so the following placeholders keep
                // their positions.
                properties.Add(string.Format("!!{0}!!", match.Value));
            }
            // Returning the match unchanged leaves the template text as it was.
            return match.Value;
        }

        public MailAttachment[] GetAttachments(MailToSend mailToSend)
        {
            // With base attachments, a version entry whose id matches is appended to them. For
            // example, base [A] plus version entry [B] gives [A, B].
            if (!mailToSend.mail.attachments.IsNullOrEmpty())
            {
                // no version
                if (string.IsNullOrEmpty(mailToSend.version)) return mailToSend.mail.attachments;
                // find override 
                for (int i = 0; i < mailToSend.mail.content.Length; i++)
                {
                    if (mailToSend.mail.content[i].id == mailToSend.version)
                    {
                        if (mailToSend.mail.content[i].attachments.IsNullOrEmpty())
                        {
                            return mailToSend.mail.attachments;
                        }
                        return mailToSend.mail.attachments.Concat(mailToSend.mail.content[i].attachments).ToArray();
                    }
                }
                return mailToSend.mail.attachments;
            }
            else
            {
                // no version
                if (string.IsNullOrEmpty(mailToSend.version)) return mailToSend.mail.attachments;
                // find override 
                for (int i = 0; i < mailToSend.mail.content.Length; i++)
                {
                    if (mailToSend.mail.content[i].id == mailToSend.version)
                    {
                        if (mailToSend.mail.content[i].attachments.IsNullOrEmpty()) return null;
                        return mailToSend.mail.content[i].attachments;
                    }
                }
                return null;
            }
        }
    }
}
