/*
 * Builds in-game mail messages and loads the mail type definitions they draw on. Static factory
 * methods in Mails, Mails.Campaign and Mails.Incidents pick a mail type id and fill a MailData
 * with a sender, other people, a campaign or a title. They pass these to one shared MailGenerator,
 * which returns a MailToSend. Many factories return null when no fitting sender can be found, so
 * callers must expect no mail. MailListData reads the XML definitions into MailType objects, and
 * MailInstance keeps a received mail's state and can queue a reply through Mails.ReplyTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class Mails
    {

        public const string MAIL_LOC_ROOT = "mailTypes";
        /// <summary>
        /// One generator is shared by every factory, including the nested Campaign and Incidents
        /// classes, which read this private field through their enclosing class.
        /// </summary>
        private static MailGenerator mailGen = new MailGenerator();

        // upgrades

        public static MailToSend VehicleUnlocked(List<VehicleInstance> vehicleInstance)
        {
            // The plural and single variants take the same list and differ only in the mail type
            // id, so the caller chooses between them.
            return mailGen.NewMailToSend("mail_vehicle_unlocked",
                        new MailData { vehicleInstance = vehicleInstance });
        }
        public static MailToSend VehicleUnlockedSingle(List<VehicleInstance> vehicleInstance)
        {
            return mailGen.NewMailToSend("mail_vehicle_unlocked_single",
                        new MailData { vehicleInstance = vehicleInstance });
        }
        public static MailToSend GearUnlocked(List<GearType> gears)
        {
            return mailGen.NewMailToSend("mail_gear_unlocked",
                        new MailData { gearTypes = gears });
        }
        public static MailToSend GearUnlockedSingle(List<GearType> gears)
        {
            return mailGen.NewMailToSend("mail_gear_unlocked_single",
                        new MailData { gearTypes = gears });
        }

        // system

        public static MailToSend MailNewMailAccount()
        {
            // The sender is generated here as an adult male, and nothing else is set on the
            // builder, so it is not tied to any team member.
            var pd = new
                PersonDetails
                .Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.MALE).Build();
            return mailGen.NewMailToSend("mail_placeholder",
                        new MailData { sender = pd });
        }

        public static MailToSend WelcomeMail(LevelData levelData)
        {
            // Identical to Campaign.WelcomeMail; both read campaignData and boss from the level.
            return mailGen.NewMailToSend("mail_start",
                        new MailData { campaign = levelData.campaignData, sender = levelData.boss });
        }

        public static MailToSend MailFromId(string id, LevelData levelData)
        {
            // Passes the LevelData itself to the generator overload instead of a MailData, so the
            // generator decides which level data fills the mail.
            return mailGen.NewMailToSend(id, levelData);
        }

        public static MailToSend Joke(LevelData levelData)
        {
            // Only human police members qualify, and at least two are needed so that person1 can
            // differ from the sender.
            var allHumanPolice = levelData.members.Where(m => m.isHuman && m.type == ManagementObject.ObjectType.POLICE);
            if (allHumanPolice != null && allHumanPolice.Count() >= 2)
            {
                TeamMember sender = (TeamMember)allHumanPolice.RandomElement();
                // Excluding the sender by reference leaves at least one candidate because of the
                // count check. For example, with police A, B and C and sender B, person1 is A or
                // C.
                TeamMember person1 = (TeamMember)allHumanPolice.Where(p => p != sender).RandomElement();
                return mailGen.NewMailToSend("mail_joke",
                     new MailData { sender = sender.appearance, person1 = person1.appearance });
            }
            return null;
        }

        public static MailToSend Skynet(LevelData levelData)
        {
            // Despite the variable name, this collects non-human members that are DefuseRobot
            // instances, and the sender is a robot's appearance.
            var allHumanPolice = levelData.members.Where(m => m.isHuman == false && m is DefuseRobot);
            if (allHumanPolice != null && allHumanPolice.Count() > 0)
            {
                return mailGen.NewMailToSend("mail_skynet",
                        new MailData { sender = allHumanPolice.RandomElement().appearance });
            }
            return null;
        }

        public static MailToSend Beer(LevelData levelData)
        {
            // Beer, BeerRE, EmptyUnits and Outnumbered all delegate here, so they return null when
            // the level has no male human member.
            return MailFromRandomTeamMember("mail_beer", levelData);
        }

        public static MailToSend BeerRE(LevelData levelData)
        {
            return MailFromRandomTeamMember("mail_beer2", levelData);
        }

        public static MailToSend ReplyTo(MailInstance mail, string replyId)
        {
            // The reply reuses the original mail's MailData, so it keeps the same sender and
            // people. Setting inReplyTo links the reply to the mail it answers.
            MailToSend replyMailToSend = mailGen.NewMailToSend(replyId, mail.mailData);
            replyMailToSend.inReplyTo = mail;
            return replyMailToSend;
        }

        public static MailToSend Hired(TeamMember teamMember, LevelData levelData)
        {
            // Gives null for a non-human member, or for one not yet in the level's member list, so
            // the call must come after the member is added.
            if (!teamMember.isHuman || !levelData.members.Contains(teamMember)) return null;

            return mailGen.NewMailToSend("mail_hired",
                    new MailData { sender = teamMember.appearance });
        }

        public static MailToSend Goodjob(LevelData levelData)
        {
            // Goodjob and Badjob, like MailFromId, leave data selection to the generator's
            // LevelData overload.
            return mailGen.NewMailToSend("mail_goodjob", levelData);
        }
        public static MailToSend Badjob(LevelData levelData)
        {
            return mailGen.NewMailToSend("mail_badjob", levelData);
        }

        public static MailToSend FakeBomb()
        {
            // These fixed mails carry an empty MailData with no sender or people.
            return mailGen.NewMailToSend("mail_fakebomb", new MailData());
        }

        public static MailToSend FireItCrowd()
        {
            return mailGen.NewMailToSend("mail_fire_it_crowd", new MailData());
        }

        public static MailToSend Tip()
        {
            return mailGen.NewMailToSend("mail_tip", new MailData());
        }

        public static MailToSend PlaceHolder()
        {
            return mailGen.NewMailToSend("mail_placeHolder", new MailData());
        }

        public static MailToSend ForCheat(string id)
        {
            // Any mail type id can be sent here with empty data, with no filtering by type.
            return mailGen.NewMailToSend(id, new MailData());
        }

        public static MailToSend EmptyUnits(LevelData levelData)
        {
            return MailFromRandomTeamMember("mail_emptyunits", levelData);
        }

        public static MailToSend DeathIncident(IncidentScene scene)
        {
            // Returns null unless at least one squad that visited the scene was not
            // reinforcements.
            if (scene.allSquadsWhichVisitedOnSite.IsNullOrEmpty() ||
                            scene.allSquadsWhichVisitedOnSite.Count(s => s.reinforcements == false) == 0) return null;

            // One non-reinforcement squad is chosen at random, and only its members are
            // considered. If that squad has no human member, the result is null even when another
            // squad has one.
            var members = scene
                        .allSquadsWhichVisitedOnSite
                        .Where(s => s.reinforcements == false)
                        .RandomElement()
                        .members;

            var sender = members.Where(m => m.isHuman).RandomElement();
            return sender != null
                        ? mailGen.NewMailToSend("mail_deathincident",
                           new MailData { sender = sender.appearance, title = scene.Name })
                        : null;
        }

        public static MailToSend PromotedTeamMember(TeamMember teamMember)
        {
            // Gives null for a missing or non-human member. The member appears as person1, not as
            // the sender.
            return teamMember != null && teamMember.isHuman
                        ? mailGen.NewMailToSend("mail_promote", new MailData { person1 = teamMember.appearance })
                        : null;
        }

        public static MailToSend NeedGear(TeamMember teamMember)
        {
            // Unlike Hired or InjuredMan, this does no null or human check on the member.
            return mailGen.NewMailToSend("mail_needgear", new MailData { sender = teamMember.appearance });
        }

        public static MailToSend InjuredMan(TeamMember teamMember)
        {
            if (!teamMember.isHuman) return null;

            // Builds an adult female sender who shares the injured member's race and surname. The
            // member goes in as person1.
            var sender =
                new PersonDetails
                .Builder()
                    .SetAge(PeopleEnums.Age.ADULT)
                    .SetGender(PeopleEnums.Sex.FEMALE)
                    .SetRace(teamMember.appearance.appearance.Race)
                    .SetSurame(teamMember.appearance.surname).Build();
            return mailGen.NewMailToSend("mail_injuredman", new MailData
            {
                sender = sender,
                person1 = teamMember.appearance
            });
        }

        public static MailToSend MailFromRandomTeamMember(string id, LevelData levelData)
        {
            // Only human members whose appearance is male are eligible. When none exist, the null
            // check turns the empty pick into a null mail.
            var prospects = levelData
                                .members
                                .Where(m => m.isHuman && m.appearance.appearance.Sex == PeopleEnums.Sex.MALE);
            var tm = prospects.RandomElement();
            return tm != null
                        ? mailGen.NewMailToSend(id, new MailData { sender = tm.appearance })
                        : null;
        }
        public static MailToSend MailFromRandomDispatcher(string id, LevelData levelData)
        {
            // Dispatchers are checked for null or empty before picking, and a null pick also
            // yields no mail.
            if (!levelData.dispatchers.IsNullOrEmpty())
            {
                var tm = levelData.dispatchers.RandomElement();
                if (tm != null)
                    return mailGen.NewMailToSend(id, new MailData { sender = tm.appearance });
            }
            return null;
        }

        public static MailToSend Outnumbered(LevelData levelData)
        {
            return MailFromRandomTeamMember("mail_outnumbered", levelData);
        }

        public static MailToSend Bored(TeamMember teamMember)
        {
            // Bored and HospitalBored send from the given member with no further checks.
            return mailGen.NewMailToSend("mail_bored", new MailData { sender = teamMember.appearance });
        }

        public static MailToSend HospitalBored(TeamMember teamMember)
        {
            return mailGen.NewMailToSend("mail_hospitalbored", new MailData { sender = teamMember.appearance });
        }

        public static MailToSend CitizenMad(PersonDetails sender)
        {
            // The caller supplies the sender, unlike CitizenBrutal, which generates an adult male.
            return mailGen.NewMailToSend("mail_citizenmad", new MailData { sender = sender });
        }
        public static MailToSend CitizenBrutal()
        {
            return mailGen.NewMailToSend("mail_citizenbrutal",
                        new MailData { sender = new PersonDetails.Builder().SetAge(PeopleEnums.Age.ADULT).SetGender(PeopleEnums.Sex.MALE).Build() });
        }

        public static MailToSend KiaFamily(TeamMember teamMember)
        {
            // The generated adult sender takes the fallen member's surname. No gender is set on
            // the builder here.
            return mailGen.NewMailToSend("mail_kiafamily", new MailData
            {
                sender = new PersonDetails.Builder().SetAge(PeopleEnums.Age.ADULT).SetSurame(teamMember.appearance.surname).Build()
            });
        }

        public static MailToSend WeatherRain()
        {
            // The weather mails, like the fixed system mails, carry empty data.
            return mailGen.NewMailToSend("mail_weatherrain", new MailData());
        }
        public static MailToSend WeatherHeat()
        {
            return mailGen.NewMailToSend("mail_weatherheat", new MailData());
        }

        // campaign

        public class Campaign
        {
            public static MailToSend WelcomeMail(LevelData levelData)
            {
                return mailGen.NewMailToSend("mail_start",
                            new MailData { campaign = levelData.campaignData, sender = levelData.boss });
            }
            public static MailToSend WifeSchoolVisitMail(LevelData levelData)
            {
                // The sender is the campaign's wife, so levelData.campaignData must be set.
                return mailGen.NewMailToSend("mail_wife",
                            new MailData { campaign = levelData.campaignData, sender = levelData.campaignData.wife });
            }
        }

        // incidents

        public class Incidents
        {
            /// <summary>
            /// Ids with a custom builder are listed here. Any other id goes through MailById to
            /// FromIncidentPerson.
            /// </summary>
            private static Dictionary<string, Func<IncidentElementBase, MailToSend>> incidentMails = new Dictionary<string, Func<IncidentElementBase, MailToSend>>
            {
                {"mail_mother",    Mother},
                {"mail_threats",    Threats},
                {"mail_foundold",    FoundOld},
                {"mail_ignore",    SolvedIgnorable},
            };

            public Incidents()
            {
            }

            public static MailToSend MailById(string id, IncidentElementBase incidentElement)
            {
                // For example, "mail_threats" runs Threats. An unlisted id such as "mail_other"
                // goes to FromIncidentPerson, which returns null unless the element is an
                // IncidentPerson.
                return incidentMails.ContainsKey(id)
                          ? incidentMails[id](incidentElement)
                          : FromIncidentPerson(id, incidentElement);
            }

            public static MailToSend FromIncidentPerson(string id, IncidentElementBase incidentElement)
            {
                var element = incidentElement as IncidentPerson;
                // The incident person becomes the sender directly.
                return element != null
                        ? mailGen.NewMailToSend(id, new MailData { sender = element.personDetails })
                        : null;
            }

            public static MailToSend Mother(IncidentElementBase element)
            {
                var incPerson = element as IncidentPerson;
                if (incPerson != null)
                {
                    // Builds an adult female sender who shares the incident person's surname.
                    var sender = new
                        PersonDetails
                        .Builder()
                            .SetAge(PeopleEnums.Age.ADULT)
                            .SetSurame(incPerson.personDetails.surname)
                            .SetGender(PeopleEnums.Sex.FEMALE).Build();

                    return mailGen.NewMailToSend("mail_mother", new MailData { sender = sender });
                }
                return null;
            }

            public static MailToSend Threats(IncidentElementBase element)
            {
                var suspect = element as IncidentSuspect;
                // Needs a suspect resolved by a human whose assigned squad is not reinforcements.
                // A non-suspect element or an unresolved one gives null.
                return suspect != null && suspect.resolvedBy != null && suspect.resolvedBy.isHuman && suspect.resolvedBy.assignedSquad.reinforcements == false
                            ? mailGen.NewMailToSend("mail_threats", new MailData
                            { sender = suspect.resolvedBy.appearance })
                            : null;
            }

            public static MailToSend FoundOld(IncidentElementBase element)
            {
                var incPerson = element as IncidentPerson;
                if (incPerson != null)
                {
                    // Like Mother, but the sender is a female child with the found person's
                    // surname.
                    var sender = new
                        PersonDetails.Builder()
                            .SetAge(PeopleEnums.Age.CHILD)
                            .SetSurame(incPerson.personDetails.surname)
                            .SetGender(PeopleEnums.Sex.FEMALE).Build();
                    return mailGen.NewMailToSend("mail_foundold", new MailData { sender = sender });
                }
                return null;
            }

            public static MailToSend SolvedIgnorable(IncidentElementBase element)
            {
                // Uses the same squad and human-sender selection as DeathIncident, reached through
                // the element's scene. It returns null first when the element has no scene.
                var inc = element.myScene;
                if (inc == null) return null;

                if (inc.allSquadsWhichVisitedOnSite.IsNullOrEmpty()
                     || inc.allSquadsWhichVisitedOnSite.Count(s => s.reinforcements == false) == 0) return null;

                var members = inc.allSquadsWhichVisitedOnSite
                                .Where(s => s.reinforcements == false)
                                .RandomElement().members;

                var sender = members.Where(m => m.isHuman).RandomElement();
                return sender != null ? mailGen.NewMailToSend("mail_ignore",
                            new MailData { sender = sender.appearance, title = inc.Name }) : null;
            }
        }
    }

    /// <summary>
    /// The root element "mails" holds repeated "mail" elements, each deserialized into a MailType.
    /// </summary>
    [XmlRootAttribute("mails")]
    public class MailListData
    {
        /// <summary>
        /// Appended to Unity's streaming assets path to form the folder that is read.
        /// </summary>
        private static string filePath = "/Mails/";
        /// <summary>
        /// One expression runner is shared by every Load call.
        /// </summary>
        private static OperatorExpressions exp = new OperatorExpressions();

        [XmlElement("mail")]
        public MailType[] mails;

        public static MailListData LoadAll()
        {
            // GetFiles lists only the folder's top level. The switch below skips anything that is
            // not ".xml".
            var filesToRead = System.IO.Directory.GetFiles(UnityEngine.Application.streamingAssetsPath + filePath);
            Dictionary<string, MailType> mails = new Dictionary<string, MailType>();
            MailListData all = new MailListData();

            foreach (string f in filesToRead)
            {
                string fext = System.IO.Path.GetExtension(f);
                switch (fext)
                {
                    case ".xml":
                        MailType[] loaded = Load(f);
                        foreach (var l in loaded)
                        {
                            // On a duplicate id the first loaded definition is kept and later ones
                            // are only logged. Which one wins depends on the order GetFiles
                            // returns files in.
                            if (mails.ContainsKey(l.id))
                            {
                                UnityEngine.Debug.LogWarningFormat("Duplicate declaration of mail '{0}'", l.id);
                            }
                            else
                                mails[l.id] = l;
                        }
                        break;
                }
            }
            // The result holds one MailType per unique id, taken from the dictionary's values.
            all.mails = mails.Values.ToArray();
            return all;
        }

        public static MailType[] Load(string fullPath)
        {
            // Deserializes one file. Each mail type's properties string is then run as an
            // expression, with the MailType as the only argument object.
            var ml = Serializer.LoadXml<MailListData>(fullPath);
            foreach (var m in ml.mails)
            {
                exp.Run(new object[] { m }, m.properties, true);
            }
            return ml.mails;
        }
    }

    /// <summary>
    /// id and properties are XML attributes. Repeated "content" and "attachment" elements fill the
    /// arrays. Public fields without attributes, such as priority and chance, are serialized by
    /// XmlSerializer as child elements named after the field.
    /// </summary>
    public class MailType
    {
        [XmlAttributeAttribute]
        public string id;
        [XmlAttributeAttribute]
        public string properties;
        [XmlElementAttribute("content")]
        public MailContent[] content;
        public float priority;
        public bool important;
        public float chance;
        public string iconId;
        public bool repeat;
        public bool career;
        [XmlElementAttribute("attachment")]
        public MailAttachment[] attachments;
        /// <summary>
        /// Exactly three option slots are declared; each is read from an element named after its
        /// field.
        /// </summary>
        [XmlElementAttribute]
        public MailOption option1;
        [XmlElementAttribute]
        public MailOption option2;
        [XmlElementAttribute]
        public MailOption option3;
    }

    public class MailAttachment
    {
        [XmlAttributeAttribute]
        public string id;
    }

    public class MailContent
    {
        [XmlAttributeAttribute]
        public string id;
        [XmlElementAttribute("attachment")]
        public MailAttachment[] attachments;
    }

    public class MailOption
    {
        /// <summary>
        /// The action is kept as an unparsed string attribute.
        /// </summary>
        [XmlAttributeAttribute]
        public string actionOnSend;
    }

    public class MailToSend
    {
        /// <summary>
        /// The constructor sets only mail and data; ReplyTo fills inReplyTo afterwards, and version
        /// stays unset unless assigned elsewhere.
        /// </summary>
        public MailType mail;
        public MailData data;
        public MailInstance inReplyTo;
        public string version;

        public MailToSend(MailType mail, MailData data)
        {
            this.mail = mail;
            this.data = data;
        }
    }
    public class MailInstance
    {
        public string id;
        public string[] fromProperties, toProperties, subjectProperties, bodyProperties;
        /// <summary>
        /// Duty and month numbers start at 1, not 0.
        /// </summary>
        public int dutyNr = 1;
        public int monthNr = 1;
        public int usedOption;
        public bool seen, important;
        public string version;
        public MailAttachment[] attachments;
        public bool deleted;
        /// <summary>
        /// Marked fsIgnore, so FullSerializer does not save it, and a loaded instance starts
        /// unopened.
        /// </summary>
        [FullSerializer.fsIgnore]
        public bool isOpened = false;
        public MailData mailData;

        /// <summary>
        /// Links a reply to the instance it answers, forming a chain back to the first mail.
        /// </summary>
        public MailInstance inReplyTo;

        public MailInstance()
        {
        }

        /// <summary>
        /// Exposed to scripts. It builds a reply from this mail's data, hands it to
        /// LevelDataHelper.AddMail and always returns false.
        /// </summary>
        [ScriptCallable]
        public bool SendReply(string id)
        {
            LevelDataHelper.AddMail(Mails.ReplyTo(this, id));
            return false;
        }
    }
}
