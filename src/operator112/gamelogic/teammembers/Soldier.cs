/*
 * Army team member: uses the POLICE object type with a tighter accuracy roll of 0.9 to 1, army
 * gear and hat, and the soldier tables. Accuracy counts only against fighting suspects.
 */
using System;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
    /// <summary>
    /// TeamMember.SetEmtyGear returns early for this type, so soldiers keep their gear.
    /// </summary>
    [Serializable]
    public class Soldier : TeamMember
    {
        public Soldier()
        {
            type = ManagementObject.ObjectType.POLICE;
            // Range with float bounds returns a value from 0.9 to 1 inclusive, well above the
            // police minimum of 0.5.
            accuracy = UnityEngine.Random.Range(0.9f, 1f);
        }

        public override string OccupationName
        {
            get { return "SOLDIER"; }
        }

        public override string DefaultGear
        {
            get { return "ge_army"; }
        }

        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            personDetailsBuilder.SetHatIfNull(HatType.ARMY);
            base.InitNew(personDetailsBuilder);
        }

        public override float GetBaseEfficiency(OnsiteItemType type)
        {
            return GetValue(type, MembersSettings.soldierEfficiencies);
        }

        public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
        {
            return GetValue(onsiteItem.onsiteItemType, MembersSettings.soldierPriorities);
        }

        public override float GetSkillValue(OnsiteItemType onsiteItem)
        {
            switch (onsiteItem)
            {
                case OnsiteItemType.SUSPECT_FIGHTING:
                    // resiliance in fighting
                    return accuracy;

                default:
                    return 0f;
            }
        }
    }
}
