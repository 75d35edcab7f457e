/*
 * Bundles the people, campaign, title, attachment path and vehicle and gear lists a mail instance
 * carries for its content.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class MailData
    {
        public LevelData.CampaignData campaign;
        public PersonDetails player;
        public PersonDetails boss;
        public PersonDetails articleSender;
        public PersonDetails sender;
        public PersonDetails person1;
        public PersonDetails randomTeamMember;
        public string title;
        public string attachmentFilePath;
        /// <summary>
        /// GetMailsForPriority treats a null list here as a mail not tied to vehicles when blocking
        /// same-id duplicates.
        /// </summary>
        public List<VehicleInstance> vehicleInstance;
        public List<GearType> gearTypes;
    }
}
