/*
 * Evaluates story objectives scripted in XML against the level's statistics. On first use,
 * GenericObjective turns its progress and goal expression strings into assignments to currentValue
 * and targetValue and runs them through an ObjectiveExecutor. That executor hands
 * OperatorExpressions the function library, the invoking object and itself. Activate records the
 * starting duty and computes targetValue. CheckSuccess then recomputes currentValue, turns it into
 * a progress ratio and chooses Complete, Fail or waiting, based on the duties elapsed and the
 * early-finish and early-fail flags. The ScriptCallable methods of ObjectiveFuncLibrary mostly
 * read statistics gathered since the objective started. ObjectiveInfo derives localized texts and
 * remaining duties from an objective's Id and duty counts.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.util;
using LocalizationEditor;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using System.Xml.Serialization;
using System.Linq;
using System;

namespace com.drarezo.operator112.gamelogic.objectives {
    public class ObjectiveExecutor {
	    private object funcLib;
	    private OperatorExpressions expressions = new OperatorExpressions ();
	    
	    public ObjectiveExecutor(GenericObjective objective) {
		    funcLib = new ObjectiveFuncLibrary (objective);
	    }

	    /// <summary>
	    /// Never lets a script failure escape. An ERROR result and any thrown exception are logged
	    /// with the expression text, and the caller continues.
	    /// </summary>
	    public void Exec(string id, object invoker, string expr) {
		    try {

			    // The context array always holds, in this order, the objective's function library,
			    // the object the script runs for, and this executor.
			    object result = expressions.Run (new object[] { funcLib, invoker, this }, expr, true);
			    if(result == OperatorExpressions.ERROR) {
				    Debug.LogErrorFormat ( "Script execution error in: {0}", expr );
			    }
		    }
		    catch(Exception e) {
			    Debug.LogException (e);
			    Debug.LogErrorFormat( "Script exception at objective of id: {0}, for object of type {1}, offending expression {2}", id, invoker.GetType(), expr );
		    }
	    }
    }


	public class GenericObjective : IGameObjective, IComparer<GenericObjective>,IRuntimeChangingSortingOrder {


		[XmlAttribute]
		public bool hasProgressBar = true;

		[XmlAttribute]
		public string properties;

		[XmlAttribute]
		public string id;

		[XmlAttribute][Obsolete("We don't use priority in objectives anymore")]
		public Priority priority;

		[XmlAttribute]
		public string dutiesToComplete;

		[XmlAttribute]
		public string actionOnComplete;

		[XmlAttribute]
		public string actionOnFail;

		[XmlAttribute]
		public bool isHidden;

		[XmlAttribute]
		public bool showAfterComplete;

		/// <summary>
		/// Holds only the right-hand side of an expression. SetupExecutorIfNeeded prefixes it with
		/// "currentValue = ", and goalDefinition likewise gets "targetValue = ".
		/// </summary>
		[XmlAttribute]
		public string progressCheckFunction;

		[XmlAttribute]
		public string goalDefinition;

		/// <summary>
		/// Runs after the goal expression, so it can adjust a targetValue that is already set.
		/// </summary>
		[XmlAttribute]
		public string goalModifier;

		[XmlAttribute]
		public bool possibleToFailEarly;

		[XmlAttribute]
		public bool possibleToFinishEarly;

		/// <summary>
		/// Inverts the progress ratio to targetValue / currentValue, so staying at or below the
		/// goal counts as success.
		/// </summary>
		[XmlAttribute]
		public bool lessThanGoalToComplete;

		[XmlAttribute]
		public int startDutyNumber;

		/// <summary>
		/// Built once by SetupExecutorIfNeeded from progressCheckFunction and goalDefinition. They
		/// stay null until then.
		/// </summary>
		private string progressCheck;
		private string goal;

		public bool seen = false;

		[XmlIgnore]
		public float currentValue;

		/// <summary>
		/// Kept as a public serialized field while the property below is XmlIgnore, so the start
		/// duty is stored only once.
		/// </summary>
		public int startedOnDutyNumber;

		[XmlIgnore]
		public float targetValue;
    
		private ObjectiveExecutor expressionRunner;

		public string Id {
			get {
				return id;
			}
		}

		[Obsolete("We don't use priority in objectives anymore")]
		public Priority Priority {
			get {
				return priority;
			}
		}

		/// <summary>
		/// Parsed again on every read. A non-numeric value throws FormatException and a null one
		/// throws ArgumentNullException.
		/// </summary>
		public int DutiesToComplete {
			get {
				return int.Parse (dutiesToComplete);
			}
		}

		public ObjectiveCompletionState CompletionState {
			get;
			set;
		}

		public bool IsHidden {
			get {
				return isHidden;
			}
		}

		public bool HasProgressBar {
			get {
			    return hasProgressBar;
		    }
		}

		[XmlIgnore]
		public int StartedOnDutyNumber
		{
			get { return startedOnDutyNumber; }
			private set { startedOnDutyNumber = value; }
		}

		/// <summary>
		/// Example: the current duty is 7 and the objective started on duty 5, so 2 duties have
		/// passed.
		/// </summary>
		public int DutiesSinceStart {
			get {
				return LevelDataHelper.DutyNumber - startedOnDutyNumber;
			}
		}

		/// <summary>
		/// Example: DutiesToComplete 3 minus 2 duties since start leaves 1. The value goes negative
		/// once the deadline has passed.
		/// </summary>
		public int DutyLeftToComplete {
			get {
				return DutiesToComplete - DutiesSinceStart;
			}
		}

		/// <summary>
		/// Runs the progress script to refresh currentValue, then returns a ratio where 1 or more
		/// means the goal is reached. Exec logs script failures itself, and the ratio is then
		/// computed from whatever currentValue already holds.
		/// </summary>
		public float CalculateProgress (bool uiProgress)
		{
			SetupExecutorIfNeeded ();
			try {
				expressionRunner.Exec (id, this, progressCheck);
			}
			catch(Exception e) {
				Debug.LogErrorFormat ( "Script exception for objective, offending expression: {0}", progressCheck );
				Debug.LogException (e);
				return 0;
			}

			if (lessThanGoalToComplete) {
				// Example: a goal of 5 with a current value of 4 gives 1.25, a success, while 10
				// gives 0.5.
				return (targetValue / currentValue);
			}
			// With a goal of 0, only an exact current value of 0 succeeds. The UI then shows
			// elapsed duties against the total, for example 1 of 4 is 0.25, and checks get 1.
			if (targetValue == 0) {
				if (currentValue != targetValue) {
					return 0;
				}
				return uiProgress ? (float)DutiesSinceStart / (float)DutiesToComplete : 1;
			} else {
				// Example: a current value of 3 against a goal of 4 gives 0.75.
				return (currentValue / targetValue);
			}
		}

		/// <summary>
		/// Runs once per objective. Example: progressCheckFunction "CheckBudget()" becomes the
		/// script "currentValue = CheckBudget()".
		/// </summary>
		private void SetupExecutorIfNeeded() {
			if (expressionRunner == null) {
			    expressionRunner = new ObjectiveExecutor(this);
				progressCheck = string.Format ("currentValue = {0}", progressCheckFunction);
				goal = string.Format ("targetValue = {0}", goalDefinition);
			}
		}

		/// <summary>
		/// Starting an objective that is not in NOT_YET only logs an error. Execution continues, so
		/// the state and start duty are reset anyway.
		/// </summary>
		public void Activate ()
		{
			if (CompletionState != ObjectiveCompletionState.NOT_YET) {
				Debug.LogErrorFormat ( "Story module '{0}' was already started", id );
			}
			if (!IsHidden) {
				MonoBehaviourSingleton<Notifications>.instance.Show (string.Format(LEManager.Get ("text.descriptions.notif_new_mission"), LEManager.Get (string.Format ("text.names.{0}", id))), NotificationType.INFO, 3f);
			}
			CompletionState = ObjectiveCompletionState.IN_PROGRESS;
			// Set before SetTargetValue, so goal scripts that use DutiesSinceStart see 0 duties
			// elapsed.
			startedOnDutyNumber = LevelDataHelper.DutyNumber;
			SetTargetValue ();
		}

		public void CheckSuccess ()
		{
			// Progress is computed even for the forced-success case below, so currentValue is
			// refreshed and logged first.
			float progress = CalculateProgress (false);
			Debug.Log(this.Id+" progress = "+progress);
			if (CompletionState == ObjectiveCompletionState.WILL_FINISH_WITH_SUCCESS) {
				Complete ();
				return;
			}
			if (progress >= 1) {
				// Example: DutiesToComplete 3, started on duty 5, current duty 6. Only 1 duty has
				// passed, so a reached goal waits unless possibleToFinishEarly is set.
				if (!possibleToFinishEarly && DutiesSinceStart < DutiesToComplete) {
					return;
				}
				Complete();
			} else {
				// The same duty rule applies to failing. Unless possibleToFailEarly is set, a
				// missed goal is only failed once the full number of duties has passed.
				if (!possibleToFailEarly && DutiesSinceStart < DutiesToComplete) {
					return;
				}
				Fail();
			}
		}

		public void Fail ()
		{
			// A hidden objective with showAfterComplete becomes visible before the notification
			// check, so the player sees how it ended.
			if (isHidden && showAfterComplete)
			{
				isHidden = false;
			}
			Debug.Log(" OBJECTIVE " + Id + " FAILED");
			CompletionState = ObjectiveCompletionState.FAILED;
			if (!IsHidden) {
				MonoBehaviourSingleton<Notifications>.instance.Show (string.Format(LEManager.Get ("text.descriptions.notif_mission_fail"), LEManager.Get (string.Format ("text.names.{0}", id))), NotificationType.FAILURE, 3f);
			}
			// expressionRunner must already exist here, which Activate or CalculateProgress
			// ensure. The script runs with the level's first story module as invoker, not with
			// this objective.
			if(actionOnFail != null) {
				expressionRunner.Exec (Id, MonoBehaviourSingleton<GameManager>.instance.levelData.storyModulesList [0], actionOnFail);
			}
		}
    
		public void Complete ()
		{
			// Same reveal rule as Fail: the objective is unhidden before the success notification
			// is decided.
			if (isHidden && showAfterComplete)
			{
				isHidden = false;
			}
			Debug.Log(" OBJECTIVE " + Id + " COMPLETED");
			CompletionState = ObjectiveCompletionState.COMPLETED;
			if (!IsHidden) {
				MonoBehaviourSingleton<Notifications>.instance.Show (string.Format(LEManager.Get ("text.descriptions.notif_mission_success"), LEManager.Get (string.Format ("text.names.{0}", id))), NotificationType.SUCCESS, 3f);
			}
			// As in Fail, this needs an existing expressionRunner and uses the first story module
			// as invoker.
			if (actionOnComplete != null) {
			    expressionRunner.Exec(id, MonoBehaviourSingleton<GameManager>.instance.levelData.storyModulesList[0], actionOnComplete);
			}
		}
    
		public void Action(string action) {
		}

		/// <summary>
		/// The goal expression sets targetValue first, and only then can the optional modifier
		/// adjust it.
		/// </summary>
		private void SetTargetValue() {
			SetupExecutorIfNeeded ();
			expressionRunner.Exec (id, this, goal);
			if (goalModifier != null) {
    			expressionRunner.Exec (id, this, goalModifier);
			}
		}

		/// <summary>
		/// Sorts in-progress objectives first, then completed, then failed, then any other state.
		/// Within one state, fewer duties left comes first. Two objectives in none of these states
		/// are ordered by longer running first: x with 1 duty since start against y with 3 returns
		/// 2, so y comes first.
		/// </summary>
		public int Compare(GenericObjective x, GenericObjective y)
		{
			var xyInProgressResult = CompareObjective (x, y, ObjectiveCompletionState.IN_PROGRESS);
			if (xyInProgressResult != null) {
				return (int) xyInProgressResult;
			}
			var xyCompleteResult = CompareObjective (x, y, ObjectiveCompletionState.COMPLETED);
			if (xyCompleteResult != null) {
				return (int) xyCompleteResult;
			}
			var xyFailedResult = CompareObjective (x, y, ObjectiveCompletionState.FAILED);
			if (xyFailedResult != null) {
				return (int) xyFailedResult;
			}
			return (y.DutiesSinceStart - x.DutiesSinceStart);
		}

		/// <summary>
		/// Returns null when neither objective is in the given state, so Compare moves on to the
		/// next state.
		/// </summary>
		private int? CompareObjective(GenericObjective x, GenericObjective y, ObjectiveCompletionState objectiveCompletionState ) {
			if (x.CompletionState == objectiveCompletionState && y.CompletionState == objectiveCompletionState) {
				// Both objectives are in the state, so the one with fewer duties left sorts first.
				// Example: 1 left against 3 left gives -2.
				return (x.DutyLeftToComplete - y.DutyLeftToComplete);
			} else if (x.CompletionState == objectiveCompletionState) {
				return -1;
			} else if (y.CompletionState == objectiveCompletionState) {
				return 1;
			}
			return null;
		}

		public event Action SetSortingOrderChange;
	}

	/// <summary>
	/// Functions that objective scripts may call. Most read statistics over
	/// objective.DutiesSinceStart duties. String arguments are parsed with Enum.Parse, which is
	/// case-sensitive and throws ArgumentException for an unknown name, so "POLICE" works and
	/// "police" does not.
	/// </summary>
	public class ObjectiveFuncLibrary {
		private GenericObjective objective;

		public ObjectiveFuncLibrary(GenericObjective objective) {
			this.objective = objective;
		}

		[ScriptCallable]
		public float CheckGearCount(string gearType) {
			// The gear type is parsed again for every gear in the list.
			return LevelDataHelper.GetLevelData().gears.Count(g => g.GearType == (GearType)Enum.Parse(typeof(GearType), gearType));
		}

		[ScriptCallable]
		public float CheckGearCountEquipped(string gearType) {
			var gear = (GearType) Enum.Parse(typeof(GearType) , gearType);;
			return LevelDataHelper.EquippedGearCount(gear);
		}

        [ScriptCallable]
        public float CheckEffectivenessOfType(string incidentType)
        {
            var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
            return statisctic.GetTypeEffectiveness(incidentType);
        }

	    [ScriptCallable]
	    public float CheckEffectivenessOfCategory(string incidentCategory)
	    {
		    var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
		    return statisctic.GetCategoryEffectiveness(incidentCategory);
	    }
        [ScriptCallable]
        public float CheckEffectiveness()
        {
	        // Looks at the last duty only, regardless of when the objective started.
	        var statistic = LevelDataHelper.GetStatsFromLastDuties(1, true);
	        return statistic.OverallEfficiency();
        }

        [ScriptCallable]
        public float CheckEffectivenessOfIncident(string incidentId)
        {
	        var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
	        Debug.LogFormat("CheckingReputation of Incident From FuncLibrary: {0}",statisctic.GetIncidentEffectiveness(incidentId));
	        return statisctic.GetIncidentEffectiveness(incidentId);
        }

        [ScriptCallable]
        public float CheckBigFireEffectiveness()
        {
            var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
            Debug.LogError($"BIG FIRE EFF: {statisctic.GetBigFireEffectivness()}");
            return statisctic.GetBigFireEffectivness();
        }

        [ScriptCallable]
		public float CheckSolvedIncidentCount(string incidentId)
		{
		    var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
		    return statisctic.GetIncidentSolvedCount(incidentId);
		}
		
        [ScriptCallable]
        public float IncidentCount(string incidentId)
        {
            var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
            return statisctic.GetIncidentCount(incidentId);
        }

        [ScriptCallable]
        public float FinalChaseEffectiveness()
        {
            // Returns only 0 or 1. A dead president gives 0. No run-away occurrences counts as
            // full efficiency. Otherwise every occurrence must be solved (for example 2 of 3 gives
            // 0.67, hence 0), and the configured final chase call must also have been solved at
            // least once.
            float efficiencyResult = 0;
            if (FinalChaseEvent.isPresidentDead) {
                Debug.Log("President is dead, that why player lost the game");
                return 0;
            }
            
            if (FinalChaseEvent.runAwayFinalChaseOccurence == 0) {
                efficiencyResult = 1;
            } else {
                efficiencyResult= (float)FinalChaseEvent.runAwayFinalChaseSolved / (float)FinalChaseEvent.runAwayFinalChaseOccurence;
            }
            if (efficiencyResult >= 1 && CheckSolvedIncidentCount(Config.instance.devConfig.eventConfig.finalChaseEventConfig.callId) >= 1) {
                return 1;
            } else {
                return 0;
            }
        }

	    [ScriptCallable]
	    public float CheckNegativeReputationInCategory(string incidentCategory)
	    {
		    // Counts every incident removed from the map whose opinionEffect is below zero.
		    var wrongIncidents = MonoBehaviourSingleton<GameManager>.instance.levelData.activeStatistics.incidentsRemovedFromMap;
		    var wrongIncidentsOfType = wrongIncidents.Where(i => i.opinionEffect < 0);
		    return wrongIncidentsOfType.Count();
	    }

        [ScriptCallable]
		public float CheckBudget() {
			return LevelDataHelper.GetLevelData().Money;
		}

		[ScriptCallable]
		public float CheckIncome(string incomeType) {
			return LevelDataHelper.GetIncomes();
		}

		[ScriptCallable]
		public float CheckSquadCount(string squadType) {
			return LevelDataHelper.Squads.Count(s => s.Type == (ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType),squadType) );
		}

		[ScriptCallable]
		public float CheckWounded(string teamMemberType) {
			return LevelDataHelper.GetLevelData().injuredMembers.Count(m => m.type == (ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType),teamMemberType));
		}

		[ScriptCallable]
		public float CheckTeamMemberCount(string teamMemberType) {
			var count = 0;
			foreach (var squad in LevelDataHelper.Squads) {
				// Counts members across all squads. Enum.Parse runs again for each member.
				foreach (var member in squad.members) {
					if (member.type == (ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType),teamMemberType)) {
						count++;
					}
				}
			}
			return count;
		}

		[ScriptCallable]
		public float CheckUnitCount(string unitType) {
			return LevelDataHelper.GetLevelData().vehicles.Count (s => s.Type == (ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType),unitType));
		}

		[ScriptCallable]
		public float CheckUnitWithBonusCount(string bonusType) {
			// The bonus name is parsed to a VehicleBonus and converted to its int value, which is
			// used as the dictionary key.
			return LevelDataHelper.GetLevelData().vehicles.Count (s => s.VehicleType.Bonuses.ContainsKey( (int) (VehicleBonus)Enum.Parse (typeof(VehicleBonus), bonusType) ));
		}

        [ScriptCallable]
        public float CheckCountOfCorrectAnswerInCall(string callId)
        {
            // A call that was not played during this duty counts as 0 correct answers.
            if( !MonoBehaviourSingleton<GameManager>.instance.conversationsPlayedThisDuty.ContainsKey(callId) )
            {
                return 0;
            }
            return MonoBehaviourSingleton<GameManager>.instance.conversationsPlayedThisDuty[callId].amountOfCorrectAnswer;
        }

		[ScriptCallable]
		public float CheckTimedOut()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.NumberOfIncidentsTimedOut();
		}

		[ScriptCallable]
		public float CheckReputation()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			Debug.Log("CheckingReputation From FuncLibrary");
			return statisctic.GetOpinion;
		}

		[ScriptCallable]
		public float CheckLastReputation()
		{
			// Uses only the last duty, unlike CheckReputation, which spans every duty since the
			// objective started.
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(1, true);
			Debug.Log("CheckingReputation From FuncLibrary");
			return statisctic.GetOpinion;
		}

		[ScriptCallable]
		public float CheckReputationOfCategory(string incidentCategory)
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetCategoryOpinion(incidentCategory);
		}

		[ScriptCallable]
		public float CheckUnitBoughtType(string unitType)
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetBoughtUnitsOfTypeCount( (ManagementObject.ObjectType) Enum.Parse(typeof(ManagementObject.ObjectType),unitType ));
		}

		[ScriptCallable]
		public float CheckUnitBought(string id)
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetBoughtUnitsCount( id );
		}

		[ScriptCallable]
		public float CheckNoGuns()
		{
			if(LevelDataHelper.PoliceHasGuns) {
				return 1;
			}
			return 0;
		}

		[ScriptCallable]
		public int CheckMembersDeaths()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetDeathMembersCount;
		}

		[ScriptCallable]
		public float CheckDispatcherBought()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetBoughtDispatcherCount;
		}

		[ScriptCallable]
		public float CheckCivilDeaths()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetCiviliansDeathCount;
		}

		[ScriptCallable]
		public float CheckTicketsCash()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetTicketsGivenValue;
		}

		[ScriptCallable]
		public  float CheckInjuredMembers()
		{
			var statisctic = LevelDataHelper.GetStatsFromLastDuties(objective.DutiesSinceStart, true);
			return statisctic.GetInjuredMembersCount;
		}
	}

    /// <summary>
    /// Derives display data from an objective's Id and duty counts. The title and description come
    /// from the "text.names." and "text.descriptions." keys for that Id.
    /// </summary>
    public static class ObjectiveInfo
    {
        public static string GetTitle(IGameObjective objective)
        {
            return LEManager.Get(string.Format("text.names.{0}", objective.Id));
        }

		public static string GetDescription ( IGameObjective objective ) {
			return LEManager.Get( string.Format ( "text.descriptions.{0}", objective.Id));
		}
		

		public static int GetDutiesLeft ( IGameObjective objective ) {
			// Same formula as GenericObjective.DutyLeftToComplete, but usable on any
			// IGameObjective. Example: 3 duties to complete, started on duty 5, now duty 6 gives
			// 2.
			return objective.DutiesToComplete - (LevelDataHelper.DutyNumber - objective.StartedOnDutyNumber );
		}
	}
}
