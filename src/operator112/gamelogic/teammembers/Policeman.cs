/*
 * Police team member: rolls accuracy between 0.5 and 1, uses the police priority and efficiency
 * tables and starts with basic gear. Accuracy counts as skill only against suspects who fight;
 * every other onsite item type gets 0.
 */
using System;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
    [Serializable]
    public class Policeman : TeamMember
    {
        public Policeman()
        {
            type = ManagementObject.ObjectType.POLICE;
            // Same 0.5..1 range as the medic's first-aid roll; for example, Random.value 0.2 gives
            // 0.6.
            accuracy = 0.5f + (UnityEngine.Random.value*0.5f);
        }

        public override string DefaultGear
        {
            get { return "ge_basic"; }
        }

        public override string OccupationName
        {
            get { return "POLICEMAN"; }
        }

        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            personDetailsBuilder.SetHatIfNull(HatType.POLICE);
            base.InitNew(personDetailsBuilder);
        }

        public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
        {
            // Throws KeyNotFoundException if policePriorities has no entry for the item type's
            // integer value.
            return GetValue(onsiteItem.onsiteItemType, MembersSettings.policePriorities);
        }

        public override float GetBaseEfficiency(OnsiteItemType type)
        {
            return GetValue(type, MembersSettings.policeEfficiencies);
        }

        public override float GetSkillValue(OnsiteItemType onsiteItem)
        {
            switch (onsiteItem)
            {
                case OnsiteItemType.SUSPECT_FIGHTING:
                    // return resiliance in fighting
                    return accuracy;

                default:
                    return 0f;
            }
        }
    }
}
