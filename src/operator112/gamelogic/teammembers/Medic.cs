/*
 * Medical team member: rolls a first-aid skill between 0.5 and 1 at construction and reads its
 * priorities and efficiencies from the medical tables in MembersSettings. First aid counts only
 * for injured people and medical work; every other onsite item type gets skill 0.
 */
using System;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
    [Serializable]
    public class Medic : TeamMember
    {
        public Medic()
        {
            type = ManagementObject.ObjectType.MEDICAL;
            // Random.value lies in 0..1, so firstAid lies in 0.5..1; for example, 0.4 gives 0.7.
            firstAid = 0.5f + (UnityEngine.Random.value*0.5f);
        }

        public override string OccupationName
        {
            get { return "MEDIC"; }
        }

        public override string DefaultGear
        {
            get { return "ge_paramedic"; }
        }
        
        
        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            personDetailsBuilder.SetHatIfNull(HatType.MEDIC);
            base.InitNew(personDetailsBuilder);
        }

        public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
        {
            // GetValue indexes by the item type's integer value and throws if the table lacks that
            // key.
            return GetValue(onsiteItem.onsiteItemType, MembersSettings.medicalPriorities);
        }

        public override float GetBaseEfficiency(OnsiteItemType type)
        {
            return GetValue(type, MembersSettings.medicalEfficiencies);
        }

        public override float GetSkillValue(OnsiteItemType onsiteItem)
        {
            switch (onsiteItem)
            {
                case OnsiteItemType.INJURED:
                case OnsiteItemType.INJURED_HEAVY:
                case OnsiteItemType.INJURED_UNSTABLE:
                case OnsiteItemType.WORK_MEDICAL:
                    return firstAid;

                default:
                    return 0f;
            }
        }
    }
}
