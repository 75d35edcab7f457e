/*
 * Tops up the shop's list of buyable team members so each role has at least a randomly rolled,
 * population-scaled count. Base roles always refill, while sergeants and doctors, dogs and robots
 * are added only when the matching progress flags are unlocked. Existing members are counted and
 * only the shortfall is created; a surplus is never removed.
 */
namespace com.drarezo.operator112.gamelogic.squads
{
	using System;
	using System.Collections.Generic;
	using com.drarezo.operator112.gamelogic.dispatchers;
	using com.drarezo.operator112.gamelogic.people;
	using com.drarezo.operator112.gamelogic.teammembers;
	using com.drarezo.operator112.util;
	using UnityEngine;

	public class TeamMemebersShopRefiller
	{
        public void Refill(List<PersonResource> buyableMembers, int population, ShopTeamMembersAvailability availability)
		{
			this.CreateMembers<Policeman>(() => new Policeman(), availability.police, buyableMembers, population);
			this.CreateMembers<Medic>(() => new Medic(), availability.medic, buyableMembers, population);
			this.CreateMembers<Fireman>(() => new Fireman(), availability.fire, buyableMembers, population);
			ProgressData progressData = LevelDataHelper.GetProgressData();
			if (progressData.advancedMembersUnlock) {
				this.CreateMembers<PoliceSergeant>(() => new PoliceSergeant(), availability.polSerg, buyableMembers, population);
				this.CreateMembers<Doctor>(() => new Doctor(), availability.doc, buyableMembers, population);
				this.CreateMembers<FireSergeant>(() => new FireSergeant(), availability.fireSerg, buyableMembers, population);
			}
			if (progressData.dogUnlock) {
				this.CreateMembers<Dog>(() => new Dog(), availability.dog, buyableMembers, population);
			}
			if (progressData.defuseRobotUnlock) {
				this.CreateMembers<DefuseRobot>(() => new DefuseRobot(), availability.robot, buyableMembers, population);
			}
			this.CreateMembers<Dispatcher>(() => new Dispatcher(), availability.dispatcher, buyableMembers, population);
		}

		private void CreateMembers<T>(Func<T> provider, ConfigVector2Int minMax, List<PersonResource> buyableMembers, int population) where T : PersonResource
		{
			// Random.Range with ints excludes the maximum, so the +1 makes y inclusive.
			int num = UnityEngine.Random.Range(minMax.x, minMax.y + 1);
			// Integer division scales in whole steps: roll 2, population 25000,
			// populationForScaleOne 10000 gives 2 + 2 * 2 = 6; a population below one step adds
			// nothing.
			num += num * (population / Singleton<Config>.instance.devConfig.game.membersAvailability.populationForScaleOne);
			// When the list already holds this many or more, the difference is zero or negative
			// and the loop adds nothing.
			int num2 = num - this.CountAvailable<T>(buyableMembers);
			for (int i = 0; i < num2; i++) {
				PersonResource personResource = provider();
				personResource.InitNew(new PersonDetails.Builder());
				buyableMembers.Add(personResource);
			}
		}

		private int CountAvailable<T>(List<PersonResource> buyableMembers) where T : PersonResource
		{
			int num = 0;
			for (int i = 0; i < buyableMembers.Count; i++) {
				// The "is" check also counts instances of types derived from T.
				if (buyableMembers[i] is T) {
					num++;
				}
			}
			return num;
		}
	}
}
