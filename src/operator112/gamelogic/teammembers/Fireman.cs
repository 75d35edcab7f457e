/*
 * Defines the fireman: a fire-type member whose technicalSkill is rolled at construction and used
 * as the skill value for FIRE and TECH items. Priority and efficiency come from the fire tables in
 * MembersSettings, and InitNew adds a fire hat when none is set.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
	public class Fireman : TeamMember
	{
		public Fireman()
		{
			type = ManagementObject.ObjectType.FIRE;
			// Random.value lies in 0 to 1, so the skill falls between 0.5 and 1.0. For example, a
			// roll of 0.4 gives 0.7.
			technicalSkill = 0.5f + (UnityEngine.Random.value * 0.5f);
		}
		public override string DefaultGear { get { return "ge_fire"; } }
		public override string OccupationName { get { return "FIREMAN"; } }

		public override void InitNew(PersonDetails.Builder personDetailsBuilder)
		{
			personDetailsBuilder.SetHatIfNull(HatType.FIRE);
			base.InitNew(personDetailsBuilder);
		}
		public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
		{
			return GetValue(onsiteItem.onsiteItemType, MembersSettings.firePriorities);
		}

		public override float GetBaseEfficiency(OnsiteItemType type)
		{
			return GetValue(type, MembersSettings.fireEfficiencies);
		}

		public override float GetSkillValue(OnsiteItemType onsiteItem)
		{
			switch (onsiteItem)
			{
				case OnsiteItemType.FIRE:
				case OnsiteItemType.TECH:
					return technicalSkill;
				default:
					return 0;
			}
		}
	}
}
