/*
 * Defines the defuse robot team member. It is a police unit that cannot be alone, use gear or
 * drive, has no skills, and takes its efficiency and priority from the robot tables in
 * MembersSettings. InitNew gives it either a rare fixed name or a generated serial-style name, a
 * robot photo and no hat or surname, then hands on to the base initialization. Its price and
 * salary come from the economy config.
 */
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.util;
using UnityEngine;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.teammembers
{
	public class DefuseRobot : TeamMember
	{
		private const string ROBOT_PHOTO_ID = "robot";
		public override string OccupationName { get { return "ROBOT"; } }
		public override string DefaultGear { get { return "ge_robot"; } }
		public DefuseRobot()
		{
		}
		public override void InitNew(PersonDetails.Builder personDetailsBuilder)
		{
			type = ManagementObject.ObjectType.POLICE;
			// Random.Range with int bounds returns 0 to 199, so the fixed name appears in one of
			// 200 new robots.
			if (Random.Range(0, 200) == 42)
			{
				personDetailsBuilder.SetName("R2-D2");
			}
			else
			{
				// The first number is 0 to 99 padded to three digits and the second is 0 to 9
				// padded to two. For example, 7 and 3 give "TWSFTS-007/03".
				personDetailsBuilder.SetName(
					string.Format("TWSFTS-{0:000}/{1:00}", Random.Range(0, 100), Random.Range(0, 10)));
			}
			personDetailsBuilder.SetPhoto(ROBOT_PHOTO_ID).SetMaskName("none").WithoutHat().WithoutSurname();

			// These flags are set before base.InitNew runs.
			canBeAlone = false;
			canUseGear = false;
			isHuman = false;
			drivingSkill = 0;
			base.InitNew(personDetailsBuilder);
		}
		public override float GetBaseEfficiency(OnsiteItemType type)
		{
			return GetValue(type, MembersSettings.defuseRobotEfficiencies);
		}
		public override float GetBasePriority(incidents.IncidentOnsiteItem onsiteItem)
		{
			return GetValue(onsiteItem.onsiteItemType, MembersSettings.defuseRobotPriorities);
		}
		protected override int GetPersonPrice()
		{
			return Config.instance.devConfig.game.economy.RobotPrice;
		}
		/// <summary>
		/// Without gear the price is just the person price, since robots cannot use gear.
		/// </summary>
		public override int GetPriceWithoutGear()
		{
			return GetPersonPrice();
		}
		public override int GetSalary()
		{
			return Config.instance.devConfig.game.economy.RobotUpeek;
		}
		public override bool HasSkills
		{
			get
			{
				return false;
			}
		}
	}
}
