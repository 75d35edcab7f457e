/*
 * Abstract base for tasks a team member performs on an onsite item. It decides whether the task
 * may run and how much work the member removes. The item, when set, must still be active. During
 * an onsite fight only DealWithSuspectTask or the configured secondary incident scene may proceed.
 * workReductionAmount uses a handcuff-bonus variant of the work reduction when the item is a
 * suspect with the prison flag.
 */
using Pathfinding;

using UnityEngine;

using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public abstract class BaseOnsiteTask : GenericTask
	{
		public float ComputedPriority { get; protected set; }

		protected TeamMemberObject teamMemberObject;
		public OnsiteItemObject onsiteItemObject;

		protected BaseOnsiteTask()
		{
		}

		public override bool CheckExecutionConditions()
		{
			var secondaryIncidentId = Singleton<Config>.instance.devConfig.eventConfig.eventZoneEventConfig.secondarySceneIncidentId;

			// A null onsiteItemObject passes the item check, but teamMemberObject is dereferenced
			// with no null check, so it must be assigned before this is called.
			return (onsiteItemObject == null ||
			        (onsiteItemObject.onsiteItem != null && onsiteItemObject.onsiteItem.isActive)) &&
			       (!teamMemberObject.onsiteScene.onsiteFight || this is DealWithSuspectTask ||
			        teamMemberObject.onsiteScene.IncidentScene.id == secondaryIncidentId);
		}

		protected float workReductionAmount
		{
			get
			{
				var specificPrisonVan = onsiteItemObject.onsiteItem as IncidentSuspect;

				if (specificPrisonVan != null && specificPrisonVan.prison)
				{
					return OnsiteLogic.GetWorkReduction(teamMemberObject.member, onsiteItemObject.onsiteItem.onsiteItemType, (type) =>
						teamMemberObject.member.equippedGear.GearType.SumBonus(EquipmentBonus.HANDCUFFS),
						teamMemberObject.member.GetVehicleBonusEfficiency);
				}

				return OnsiteLogic.GetWorkReduction(teamMemberObject.member, onsiteItemObject.onsiteItem.onsiteItemType);
			}
		}
	}
}
