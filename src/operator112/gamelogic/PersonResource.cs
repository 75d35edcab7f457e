/*
 * Base for people the player can buy in the management screen. The constructor copies economy
 * pricing values from the config singleton. InitNew builds the person's details and then caches
 * Price, and subclasses supply price, salary and the per-skill values. The same class also serves
 * as a comparer whose ordering is chosen by the panel's static sort order, so any instance can
 * sort a list of persons, and the result changes whenever that static setting changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;
using com.drarezo.operator112.util;
using com.drarezo.operator112.UI.management;


namespace com.drarezo.operator112.gamelogic {
	public abstract class PersonResource : Resource<ManagementObject>, IBuyable, IComparer<PersonResource> {
		protected readonly int MemberBaseSalary;
		protected readonly int SkillValue;
		protected readonly int DriveValue;
		protected readonly int RankValue;
		protected readonly int MemberBasePrice;

		public int Price { get; private set; }

		public virtual string OccupationName {
			get { return String.Empty; }
		}

		public PersonDetails appearance;

		public float experience = 0;
		public ManagementObject.ObjectType type;

		public abstract bool HasSkills { get; }


		protected PersonResource() {
			// Reads the config singleton during construction, so the config must be loaded before
			// any person is created; the fields are readonly, so later config changes don't reach
			// existing instances.
			MemberBaseSalary = Singleton<Config>.instance.devConfig.game.economy.baseTeamMemberUpkeep;
			SkillValue = Singleton<Config>.instance.devConfig.game.economy.teamMemberSkillPrice;
			DriveValue = Singleton<Config>.instance.devConfig.game.economy.teamMemberDrivePrice;
			RankValue = Singleton<Config>.instance.devConfig.game.economy.teamMemberRankPrice;
			MemberBasePrice = Singleton<Config>.instance.devConfig.game.economy.baseTeamMemberPrice;
		}
		protected abstract int GetPersonPrice();

		public virtual void InitNew(PersonDetails.Builder personDetailsBuilder) {
			appearance = personDetailsBuilder.Build();
			// Details are built first and the price is cached afterwards; Price keeps that value
			// until UpdatePrice runs again.
			UpdatePrice();
		}

		protected abstract float GetDrivingSkill();

		public abstract int GetPriceWithoutGear();

		protected abstract float GetAccuracySkill();
		protected abstract float GetSuspectSkill();
		protected abstract float GetInjuredSkill();
		protected abstract float GetDyingSkill();
		protected abstract float GetFireSkill();
		protected abstract float GetTechSkill();
		protected abstract float GetSearchSkill();
		protected abstract float GetBombSkill();

		public int Salary {
			// Unlike Price, Salary is recomputed through GetSalary on every read.
			get { return GetSalary(); }
		}
		// player and team member differ


		public abstract int GetSalary();

		public void UpdatePrice() {
			Price = GetPersonPrice();
		}

		/// <summary>
		/// Only x and y are used, not this instance. Price and Upkeep sort in descending order (x
		/// 300 and y 500 gives 200, so y comes first). The skill orders go through Compere and also
		/// put the higher value first. The default orders by type value ascending, then by price
		/// ascending.
		/// </summary>
		public int Compare(PersonResource x, PersonResource y) {
			if (x == null || y == null) {
				return 1;
			}

			switch (TeamMemberPanel.MembersSortOrder) {
				case TeamMemberPanel.SortOrder.Price:
					return y.Price - x.Price;
				case TeamMemberPanel.SortOrder.Type:
					return (int) x.type - (int) y.type == 0 ? (int) x.type - (int) y.type : (int) x.type - (int) y.type;
				case TeamMemberPanel.SortOrder.Upkeep:
					return y.Salary - x.Salary;
				case TeamMemberPanel.SortOrder.Driving:
					return Compere(x.GetDrivingSkill(), y.GetDrivingSkill());
				case TeamMemberPanel.SortOrder.skillPolice:
					return Compere(x.GetAccuracySkill(), y.GetAccuracySkill());
				case TeamMemberPanel.SortOrder.Suspects:
					return Compere(x.GetSuspectSkill(), y.GetSuspectSkill());
				case TeamMemberPanel.SortOrder.Injured:
					return Compere(x.GetInjuredSkill(), y.GetInjuredSkill());
				case TeamMemberPanel.SortOrder.Critically_injured:
					return Compere(x.GetDyingSkill(), y.GetDyingSkill());
				case TeamMemberPanel.SortOrder.Fire:
					return Compere(x.GetFireSkill(), y.GetFireSkill());
				case TeamMemberPanel.SortOrder.Technical:
					return Compere(x.GetTechSkill(), y.GetTechSkill());
				case TeamMemberPanel.SortOrder.Search:
					return Compere(x.GetSearchSkill(), y.GetSearchSkill());
				case TeamMemberPanel.SortOrder.Bomb:
					return Compere(x.GetBombSkill(), y.GetBombSkill());
				
				default:
					return (int) x.type - (int) y.type == 0 ? x.Price - y.Price : (int) x.type - (int) y.type;
			}
		}

		/// <summary>
		/// Returns -1 when x is larger, so a sort that uses it puts higher skills first; equal
		/// values, such as 0.5 and 0.5, give 0.
		/// </summary>
		private int Compere(float x, float y) {
			if (x > y) {
				return -1;
			}
			if (x < y) {
				return 1;
			}
			return 0;
		}
	}
}
