using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
	/// <summary>
	/// A team member or suspect that can fight on site. The implementers are LogicObjects, which
	/// supply the position, game object and task executer.
	/// </summary>
	public interface IFightable
	{
		Vector3 Position { get; }
		Vector3 LocalPosition { get; }
		bool Active { get; }
		bool IsTeamMember { get; }
		GameObject GO { get; }
		string Id { get; }
		string Faction { get; }
		float HitPoints { get; }
		PersonDetails PersonDetails { get; }
		Squad Squad { get; }
		List<string> BlockedBy { get; }

		string Weapon(bool useHeavyWeapon = false);
		Sprite WeaponIcon();
		float GetFireRateBonus();
		float GetVehicleStunBonus();
		float HitChance(FightTask.FightWeapon weapon);
		TaskExecuter GetTaskExecuter();
		void TakeDamage(float damage, DamageType damageType, IFightable attacker);
		void Stun(float stunAmount);
	}
}
