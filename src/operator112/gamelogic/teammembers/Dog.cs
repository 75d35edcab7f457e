/*
 * Defines the police dog team member. A static constructor loads the "dogs" name database once for
 * all dogs before the first one is used. InitNew marks the dog as a non-human police unit that
 * cannot be alone, drive or use gear, picks a random male name and assigns default gear before the
 * base initialization. Efficiency, priority, price and upkeep come from the dog entries in
 * MembersSettings and the economy config.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.util;
using UnityEngine;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.teammembers
{
	public class Dog : TeamMember
	{
		private const string DOG_PHOTO_ID = "dog";
		private static NamesDatabase names;
		public Dog()
		{
		}
		/// <summary>
		/// Runs once per type, so every dog draws from the same loaded name list.
		/// </summary>
		static Dog()
		{
			names = new NamesDatabase();
			names.Initialize("dogs");
		}

		public override string DefaultGear { get { return "ge_dog"; } }
		public override string OccupationName { get { return "POLICE DOG"; } }

		public override void InitNew(PersonDetails.Builder personDetailsBuilder)
		{
			type = ManagementObject.ObjectType.POLICE;
			canBeAlone = false;
			canUseGear = false;
			isHuman = false;
			personDetailsBuilder.SetName(names.names.maleNames.RandomElement()).SetPhoto(DOG_PHOTO_ID).SetMaskName("none").WithoutHat().WithoutSurname();
            drivingSkill = 0;
            // Default gear is assigned even though canUseGear is false, and this happens before
            // base.InitNew runs.
            AssignDefaultGear();
			base.InitNew(personDetailsBuilder);
		}

		public override float GetBaseEfficiency(OnsiteItemType type)
		{
			return GetValue(type, MembersSettings.dogEfficiencies);
		}

		public override float GetBasePriority(IncidentOnsiteItem onsiteItem)
		{
			return GetValue(onsiteItem.onsiteItemType, MembersSettings.dogPriorities);
		}

		protected override int GetPersonPrice()
		{
			return Config.instance.devConfig.game.economy.DogPrice;
		}
		/// <summary>
		/// The price without gear equals the person price.
		/// </summary>
		public override int GetPriceWithoutGear()
		{
			return GetPersonPrice();
		}
		public override int GetSalary()
		{
			return Config.instance.devConfig.game.economy.DogUpkeep;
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
