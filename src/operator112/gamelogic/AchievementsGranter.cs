/*
 * Unlocks or advances platform achievements in response to game events. Instance handlers are
 * subscribed to GameManager's DutyStarted, ManagementStarted and DutyEnded events in Start and
 * read the current LevelData to test thresholds; static methods are called directly by gameplay
 * code at the moment something happens. Most paths return early when no AchievementsManager
 * instance exists, then call Unlock for one-off achievements or IncrementBy for progress counters.
 * Static fields (extinguished fire cells and counted call reports) persist between calls and are
 * cleared by ResetCounters at each duty start.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities.achievements;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using LocalizationEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
	public class AchievementsGranter : MonoBehaviour
	{
		/// <summary>
		/// Handlers on one event run in subscription order, so on DutyStarted the lead and emmerit
		/// checks run before ResetCounters clears the static counters.
		/// </summary>
		void Start()
		{
			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += CheckAchivLead;
			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += CheckAchivEmmerit;
			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += ResetCounters;
			MonoBehaviourSingleton<GameManager>.instance.ManagementStarted += CheckAchivLocalHero;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckMeritorius;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckAdvanced;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckCommunity;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckMeds;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckValor;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += CheckHeart;
		}

		/// <summary>
		/// Removes exactly the handlers added in Start so later events do not reach a destroyed
		/// component; skipped when no GameManager instance is left to unsubscribe from.
		/// </summary>
		void OnDestroy()
		{
			if(MonoBehaviourSingleton<GameManager>.instance != null)
			{
				MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= CheckAchivLead;
				MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= CheckAchivEmmerit;
				MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= ResetCounters;
				MonoBehaviourSingleton<GameManager>.instance.ManagementStarted -= CheckAchivLocalHero;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckMeritorius;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckAdvanced;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckCommunity;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckMeds;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckValor;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= CheckHeart;
			}
		}

		void CheckAdvanced()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			LevelData levelData = LevelDataHelper.GetLevelData();
			int maxRank = Singleton<Config>.instance.devConfig.game.maxRank;
			// Unlocks when at least one member's appearance rank equals the configured maxRank,
			// checked at each duty end.
			if (levelData != null && levelData.squads != null && levelData.members.Any(m => m.appearance.Rank == maxRank))
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_advanced);
		}

		void CheckAchivEmmerit()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			LevelData levelData = LevelDataHelper.GetLevelData();
			// Checked at duty start: 30 or more squads unlocks, so 29 does not.
			if (levelData != null && levelData.squads != null && levelData.squads.Count >= 30)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_emmerit);
		}

		void CheckMeritorius()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			var levelData = LevelDataHelper.GetLevelData();
			// Runs after a duty ends, so the duty number reached must be 30 or higher.
			if (levelData != null && levelData.dutyNumber >= 30)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_meritorius);
		}

		void CheckAchivLead()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			LevelData levelData = LevelDataHelper.GetLevelData();
			// Needs at least five dispatchers in the level data when a duty starts.
			if (levelData != null && levelData.dispatchers != null && levelData.dispatchers.Count >= 5)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_lead);
		}

		void CheckAchivLocalHero(int duty)
		{
			// Only the management phase with duty value 0 is considered; every other value returns
			// immediately.
			if (duty != 0)
				return;

			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData == null)
				return;

			GeoCoordinates gc = new GeoCoordinates(levelData.districtsData.lat, levelData.districtsData.lon);
			GeoCoordinates playerpc = new GeoCoordinates(Singleton<Config>.instance.playerConfig.lat, Singleton<Config>.instance.playerConfig.lon);
			// Compares the district's coordinates with the player's configured location; any
			// distance of 50 or less in DistanceTo's unit unlocks the achievement.
			double distance = gc.DistanceTo(playerpc);
			if (distance <= 50)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_local);
		}

		public static void GrantAchivField()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_field);
		}

		internal static void CheckHeroism(TeamMemberObject member)
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			if (member == null)
				return;

			// A member with three or more recorded kills unlocks it; two does not.
			if (member.killCountStats >= 3)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_heroism);
		}

		public static void GrantAchivHonor()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_honor);
		}

		public static void GrantAchivLifesaving()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_lifesaving);
		}

		public static void GrantAchivSmile()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_smile);
		}

		public static void GrantAchivZone()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_last_zone);
		}

		public static void IncreaseFireCounter()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_fires, 1);
		}

		/// <summary>
		/// extinguishedCells counts cells put out this duty, reportedExtinguishedCells how many of
		/// them were already sent. Example: 7 extinguished and 4 reported gives a diff of 3 on the
		/// next big-fire resolution, after which both are 7.
		/// </summary>
		private static int extinguishedCells = 0;
		private static int reportedExtinguishedCells = 0;

		/// <summary>
		/// Counts even when no AchievementsManager exists, so cells put out are not lost and are
		/// reported later by NotifyIncidentResolved.
		/// </summary>
		internal static void IncreaseBigFireExtinguishCounter()
		{
			extinguishedCells++;
		}

		public static void GrantAchivIntern()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_intern);
		}

		void CheckCommunity()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData == null)
				return;

			// Requires the active statistics' overall efficiency to reach at least 1.
			if (levelData.activeStatistics.OverallEfficiency() >= 1f)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_community);
		}

		void CheckMeds()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData == null || levelData.activeStatistics == null)
				return;

			StatisticInfo statisticInfo;
			// A failure while building the statistic info is logged and ends this check without
			// incrementing.
			try
			{
				statisticInfo = levelData.activeStatistics.GetStatisticInfo();				
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
				return;
			}

			int hospitalized = statisticInfo.hospitalized.Value;
			// Adds the duty's hospitalized count to the progress achievement; a count of zero
			// still passes the test and adds nothing.
			if (hospitalized >= 0)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_meds, hospitalized);
		}
		void CheckValor()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData == null || levelData.activeStatistics == null)
				return;

			// Counts every stored duty statistic that passes IsValorGrantable; three or more
			// qualifying duties unlock the achievement.
			int valorFitDuties = levelData.dutiesStatistics.Where(ds => IsValorGrantable(ds)).Count();

			if (valorFitDuties >= 3)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_valor);
		}

		/// <summary>
		/// A duty qualifies only with no civilian deaths and no incident opinion at or below -3.
		/// Example: opinions -2 and 0 qualify, while a single -3 disqualifies the duty.
		/// </summary>
		bool IsValorGrantable(Statistics stats)
		{
			if (stats.GetCiviliansDeathCount > 0)
				return false;

			foreach (IncidentStats incidentStats in stats.incidentsStats)
			{
				if (incidentStats.opinion <= -3)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Subscribed to DutyStarted, so the big-fire cell counts and the list of counted call
		/// reports start fresh each duty.
		/// </summary>
		void ResetCounters()
		{
			extinguishedCells = 0;
			reportedExtinguishedCells = 0;
			callReportsCounted.Clear();
		}

		public static void NotifyIncidentResolved(IncidentInstance incidentInstance)
		{
			// Returns early when the incident, its type or the type's type value is missing,
			// because the road test reads that value.
			if (incidentInstance == null || incidentInstance.Type == null || incidentInstance.Type.type == null)
				return;

			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			var tags = incidentInstance.Type.type;
			// Any resolved incident whose type value contains "road" adds one to the driving
			// counter.
			if (tags.Contains("road"))
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_driving, 1);

			// Only the rep_bigfire incident reports cells, and only the cells not already
			// reported, so resolving it twice with no new cells adds nothing.
			if (incidentInstance.Type.id == "rep_bigfire")
			{
				var extinguishedCellsDiff = extinguishedCells - reportedExtinguishedCells;
				if(extinguishedCellsDiff > 0)
				{
					reportedExtinguishedCells = extinguishedCells;

					MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_envmerit, extinguishedCellsDiff);
				}
			}
		}

		public static void NotifySuspectResolved(SuspectObject suspectObject)
		{
			if (suspectObject == null)
				return;

			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			if (Singleton<GameContent>.instance == null)
				return;

			// Both checks read GameContent, which is why its instance is required above.
			CheckAchivBravery(suspectObject);
			CheckAchivVirtuti(suspectObject);
		}

		static void CheckAchivBravery(SuspectObject suspectObject)
		{
			// Bravery needs an attempt to pacify the suspect and an uninjured suspect.
			if (!suspectObject.wasPacifiedAttempt || suspectObject.Injured)
				return;

			string weaponId = suspectObject.Weapon(true);
			if (string.IsNullOrEmpty(weaponId))
				return;

			EquipmentType weaponType = Singleton<GameContent>.instance.GetEquipmentTypeById(weaponId);
			// The suspect's weapon must be both dangerous and have range above 1.5; a dangerous
			// weapon with range 1.5 fails.
			if (weaponType != null && weaponType.IsDangers && weaponType.Range > 1.5f)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_bravery);
		}

		static void CheckAchivVirtuti(SuspectObject suspectObject)
		{
			// Applies to suspects who fought and adds one per qualifying suspect instead of
			// unlocking, using the same weapon test as bravery.
			if (!suspectObject.wasFighting)
				return;

			string weaponId = suspectObject.Weapon(true);
			if (string.IsNullOrEmpty(weaponId))
				return;

			EquipmentType weaponType = Singleton<GameContent>.instance.GetEquipmentTypeById(weaponId);
			if (weaponType != null && weaponType.IsDangers && weaponType.Range > 1.5f)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_virtuti, 1);
		}

		public static void IncrementKilledZombies()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_last_kills, 1);
		}

		/// <summary>
		/// Incident ids already credited toward the form achievement this duty; cleared by
		/// ResetCounters.
		/// </summary>
		static List<string> callReportsCounted = new List<string>();

		public static void NotifyCallReportSaved(IDispatcherReport currentScene)
		{
			if (currentScene == null)
				return;

			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			// Each incident counts at most once per duty, however often its report is saved.
			if (callReportsCounted.Contains(currentScene.GetIncidentId()))
				return;

			bool isCallerScene = false;
			string sceneStr = string.Empty;
			// An IncidentScene is read directly, while a Scene supplies its IncidentScene; any
			// other report type leaves isCallerScene false and is logged and ignored below.
			if (currentScene is IncidentScene)
			{
				IncidentScene incidentScene = (IncidentScene)currentScene;
				isCallerScene = incidentScene.isCallerScene;
				sceneStr = currentScene.GetIncidentId() + "-" + incidentScene.id;
			}
			if (currentScene is Scene)
			{
				IncidentScene incidentScene = ((Scene)currentScene).IncidentScene;
				isCallerScene = incidentScene.isCallerScene;
				sceneStr = currentScene.GetIncidentId() + "-" + incidentScene.id;
			}

			if (!isCallerScene)
			{
				Debug.LogWarningFormat("Scene {0} was edited and is not caller", sceneStr);
				return;
			}

			// The localized placeholder title for unnamed calls; a missing lookup becomes an empty
			// string so StartsWith can still run.
			string un = LEManager.Get("text.descriptions.UnnamedCall");
			if (un == null)
				un = string.Empty;
			string title = currentScene.Title;
			string desc = currentScene.Description;

			// A title counts as edited when it is non-blank and not a prefix of the placeholder.
			// Example: with placeholder "Unnamed call", a title "Unnamed" is unchanged, while
			// "Fire" is changed.
			bool titleChanged = title != null && !string.IsNullOrEmpty(title.Trim()) && !un.StartsWith(title);
			bool descChanged = desc != null && !string.IsNullOrEmpty(desc.Trim());
			if (titleChanged || descChanged)
			{
				// The id is recorded only when credit is given, so a report saved unedited can
				// still count after a later edit.
				callReportsCounted.Add(currentScene.GetIncidentId());
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.IncrementBy(AchievementsConfig.achievement_achiv_form, 1);
			}
		}

		void CheckHeart()
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData != null)
			{
				var injuredMembers = levelData.injuredMembers;
				// Unlocks when any injured member has more than 0 and at most 50 hit points; 0 and
				// 50.5 both fail.
				if (injuredMembers.ContainsBy(m => (m.hp <= 50f && m.hp > 0)))
					MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_heart);
			}
		}

		public static void NotifySquadEnterIncident(Squad squad, OnsiteScene onsiteScene)
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			if (Singleton<GameContent>.instance == null)
				return;

			// Tactical runs before fast for each squad entering an incident scene.
			CheckAchivTactical(squad, onsiteScene);
			CheckAchivFast(squad, onsiteScene);
		}

		/// <summary>
		/// Requires a police squad arriving while the scene is flagged as under fire and at least
		/// one onsite item is a fighting suspect.
		/// </summary>
		static void CheckAchivFast(Squad squad, OnsiteScene onsiteScene)
		{
			if (squad == null)
				return;
			if (onsiteScene == null || onsiteScene.onsiteItems == null)
				return;
			if (!onsiteScene.notifiedUnderFire)
				return;

			if (squad.Type != ManagementObject.ObjectType.POLICE)
				return;

			var onsiteItems = onsiteScene.onsiteItems;
			if (onsiteItems.Any(o => o.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING))
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_fast);
		}

		/// <summary>
		/// Applies only to scenes not flagged under fire that hold at least four onsite items, and
		/// needs three or more police units whose squads are fully armed.
		/// </summary>
		static void CheckAchivTactical(Squad squad, OnsiteScene onsiteScene)
		{
			if (onsiteScene.notifiedUnderFire)
				return;
			if (onsiteScene.onsiteItems.Count < 4)
				return;

			var units = onsiteScene.units;
			var policeUnits = units.Where(u => u.Squad.Type == ManagementObject.ObjectType.POLICE);
			int armedMembersCount = policeUnits.Where(u => IsArmed(u)).Count();

			if (armedMembersCount >= 3)
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_tactical);
		}

		public static bool IsArmed(Unit u)
		{
			var members = u.Squad.members;
			// Every member of the unit's squad must be armed; with LINQ All, a squad with no
			// members counts as armed.
			return members.All(m => IsArmedMember(m));
		}

		static bool IsArmedMember(TeamMember m)
		{
			if (m.weapon == null)
				return false;
			EquipmentType type = Singleton<GameContent>.instance.GetEquipmentTypeById(m.weapon);
			// A member counts as armed when the weapon either has range above 1.5 or is dangerous,
			// a looser test than the bravery and virtuti checks, which need both.
			return type != null && (type.Range > 1.5f || type.IsDangers);
		}

		public static void CheckMemorial(Squad squad)
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;

			if (squad == null || squad.members == null || squad.injuredMembers == null || squad.deadMembers == null)
				return;

			// Needs no injured members, at least one dead member, and every dead member's entry
			// pointing at the same onsite scene as the first one.
			if (squad.injuredMembers.Count == 0 && squad.deadMembers.Count > 0)
			{
				var kvp = squad.deadMembers.First();
				OnsiteScene lastScene = kvp.Value;

				foreach (var kvp2 in squad.deadMembers)
				{
					if (lastScene != kvp2.Value)
						return;
				}
				
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_memorial);
			}
		}

		public static void NotifySceneResolved(IncidentScene incidentScene)
		{
			if (MonoBehaviourSingleton<AchievementsManager>.instance == null)
				return;
			if (incidentScene == null)
				return;
			// The scene must have team members injured in fighting and no escaped suspects, plus
			// at least one suspect jailed or injured in the fight.
			if (incidentScene.teamMembersInjuredInFight > 0 && incidentScene.suspectsEscaped == 0)
			{
				if (incidentScene.suspectsTransportedToJail > 0 || incidentScene.suspectsInjuredInFight > 0)
				{
					MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(AchievementsConfig.achievement_achiv_sacrefice);
				}
			}
		}

		public static void GrantScenarioAchievement(string id)
		{
			// Scenario ids are prefixed to form the achievement id, so id "x" is looked up as
			// "achiv_x"; an id with no matching achievement is only logged.
			string achivId = "achiv_" + id;

			AchievementID achievementID = AchievementsConfig.GetById(achivId);

			if (achievementID != null)
			{
				MonoBehaviourSingleton<AchievementsManager>.instance.Platform.Unlock(achievementID);					
			}
			else
			{
				Debug.Log("no achievement for scenario: " + id);
			}
		}
	}
}
