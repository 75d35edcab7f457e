/*
 * Makes the doctor a Medic variant with its own priority and efficiency tables and a doctor hat
 * when none is set. Its skill value is firstAid for the injury, dying and medical work item types,
 * and zero for everything else.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.teammembers
{
	public class Doctor : Medic
	{
		public override string OccupationName { get { return "DOCTOR"; } }

		public Doctor()
		{
		}

		public override void InitNew(PersonDetails.Builder? personDetailsBuilder)
		{
			personDetailsBuilder.SetHatIfNull(HatType.MEDIC_DOCTOR);
			base.InitNew(personDetailsBuilder);
		}

		public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
		{
			return GetValue(onsiteItem.onsiteItemType, MembersSettings.doctorPriorities);
		}

		public override float GetBaseEfficiency(OnsiteItemType type)
		{
			return GetValue(type, MembersSettings.doctorEfficiencies);
		}

		public override float GetSkillValue(OnsiteItemType onsiteItem)
		{
			switch (onsiteItem)
			{
				case OnsiteItemType.INJURED:
				case OnsiteItemType.INJURED_HEAVY:
				case OnsiteItemType.INJURED_UNSTABLE:
				case OnsiteItemType.DYING:
				case OnsiteItemType.WORK_MEDICAL:
					return firstAid;
				default:
					return 0;
			}
		}
	}
}
