/*
 * Runs scripted incident scenarios while the game is in duty mode. Each scenario is an incident id
 * plus a list of squad identifiers. Unless tests was filled beforehand, Start reads the scenarios
 * from ScenarioFile, one per line. Update counts down game time and starts one scenario each time
 * the countdown runs out. The spawn coroutine creates the incident and generates the listed squads
 * on every scene, each with a queued solve task. The solve and fail handlers log the elapsed duty
 * time, set running to false and remove the generated squads, and DestroyIfStuck auto-fails the
 * incident after 600 seconds of duty time.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.utilities.templates;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace com.drarezo.utilities
{
	public class IncidentSolver : MonoBehaviourSingleton<IncidentSolver>
	{
		public string ScenarioFile = string.Empty;
		public string OutFile = string.Empty;
		public float WaitTime = 30;

		public bool RunSpawn = false;
		public bool running = false;

		public List<IncidentSolverScenario> tests = new List<IncidentSolverScenario>();

		/// <summary>
		/// The first scenario starts once this countdown drops below zero, about 2 seconds of game
		/// time in. After that the countdown restarts at WaitTime.
		/// </summary>
		private float timeToNextIncident = 2;
		/// <summary>
		/// Index of the next scenario in tests. Once it reaches tests.Count, Update stops spawning
		/// until SetTest resets it.
		/// </summary>
		private int idx = 0;
		private InitialSquadGenerator gen = new InitialSquadGenerator();

		private void Start()
		{
			if (!string.IsNullOrEmpty(OutFile) && !File.Exists(OutFile))
			{
				File.Create(OutFile);
			}

			// Scenarios assigned in the inspector or through SetTest before Start take precedence
			// over ScenarioFile.
			if (tests.Count == 0)
			{
				var lines = File.ReadAllLines(ScenarioFile);
				// Empty lines come back as null from ReadTestLine and are filtered out here.
				tests = lines.Select(t => ReadTestLine(t)).Where(t => t != null).ToList();
			}
		}

		private void Update()
		{
			if (GameManager.instance.GameMode != GameMode.DUTY)
			{
				return;
			}

			if (!RunSpawn)
			{
				return;
			}

			if (idx >= tests.Count)
			{
				return;
			}

			// The countdown uses game time, so spawns follow the game clock rather than real time.
			timeToNextIncident -= TimeController.GameTimeDelta;

			if (timeToNextIncident < 0)
			{
				timeToNextIncident = WaitTime;
			}
			else
			{
				return;
			}

			IncidentSolverScenario scenario = tests[idx % tests.Count];
			idx++;
			SpawnAndSolve(scenario);
		}

		private IncidentSolverScenario ReadTestLine(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			// Fields are separated by ';': the first is the incident id and the rest are squad
			// identifiers. For example "X;A;B" gives incidentId "X" and squads ["A", "B"], while a
			// trailing ';' adds an empty squad entry.
			var parts = text.Split(new[] { ';' });

			IncidentSolverScenario scenario = new IncidentSolverScenario();
			scenario.incidentId = parts[0];
			scenario.squads = parts.Skip(1).ToArray();

			return scenario;
		}

		private void SpawnAndSolve(IncidentSolverScenario scenario)
		{
			StartCoroutine(SpawnAndSolve(scenario.incidentId, scenario.squads));
		}

		public IEnumerator SpawnAndSolve(string incidentID, IEnumerable<string> squads)
		{
			CoroutineResponse<Incident> resultIncident = new CoroutineResponse<Incident>();
			// Yielding the spawner's coroutine waits until it has filled resultIncident.
			yield return GameManager.instance.IncidentSpawner.SpawnIncident(incidentID, resultIncident);
			Incident incident = resultIncident.responseObject;

			List<Squad> volatileSquads = new List<Squad>();

			// Squads are generated for each scene, so an incident with two scenes and three listed
			// squads gets six squads.
			foreach (Scene scene in incident.GetScenes())
			{
				foreach (string member in squads)
				{
					Squad sq = gen.GenerateRandom(GameManager.instance.levelData, member);
					LevelDataHelper.AddSquad(sq, null);

					Unit unit = sq.unit;

					var executer = unit.GetComponent<TaskExecuter>();
					// The executer node, the assigned place and the unit position are all set to
					// the scene position, so the squad starts on the scene.
					executer.AttachedToNode = scene.transform.position;
					sq.AssignedToPlace = scene.transform.position;
					unit.transform.position = scene.transform.position;

					unit.EnqueueSolveIncidentTask(scene, false, true);
					volatileSquads.Add(sq);
				}
			}

			// Elapsed time is measured in duty time from this point, after all squads have been
			// queued.
			float startTime = TimeController.TimeSinceDutyStart;
			// Both handlers capture volatileSquads, both to log the squad names and to remove
			// exactly the squads generated here.
			incident.OnSolve += i =>
				{
					float endTime = TimeController.TimeSinceDutyStart;
					var squadTypes = string.Join(",", volatileSquads.Select(v => v.Name).ToArray());
					Debug.LogFormat("Incident {0} solved in {1} by {2}", i.incidentInstance.Type.id, endTime - startTime, squadTypes);
					running = false;

					RemoveAllSquads(volatileSquads);
				};

			incident.OnFail += i =>
				{
					float endTime = TimeController.TimeSinceDutyStart;
					var squadTypes = string.Join(",", volatileSquads.Select(v => v.Name).ToArray());
					Debug.LogFormat("Incident {0} failed in {1} by {2}", i.incidentInstance.Type.id, endTime - startTime, squadTypes);
					Debug.LogError("Unable to solve incident, or collective incident opinionEffect < 0");
					running = false;

					RemoveAllSquads(volatileSquads);
				};

			// The watchdog runs as a coroutine on the incident object, so it ends together with
			// that object.
			incident.StartCoroutine(DestroyIfStuck(incident));
		}

		/// <summary>
		/// Only the list position is reset here; the spawn countdown keeps running.
		/// </summary>
		public void SetTest(List<IncidentSolverScenario> testScenario)
		{
			idx = 0;
			tests = testScenario;
		}

		private IEnumerator DestroyIfStuck(Incident incident)
		{
			// The limit is 600 seconds of duty time, checked once per frame.
			float gtsLimit = TimeController.TimeSinceDutyStart + 600;
			while (TimeController.TimeSinceDutyStart <= gtsLimit)
			{
				yield return null;
			}

			Debug.LogError("Unable to solve incident " + incident.incidentInstance.Type.id + " within " + WaitTime + " seconds.");
			incident.AutoFail();
		}

		private void OutputLog(string status, IncidentInstance incidentInstance, float time, List<Squad> volatileSquads)
		{
			// Vehicle type ids are padded with empty strings and cut to four entries, so there are
			// always four columns. For example, two squads give "V1;V2;;", and any squads beyond
			// four are dropped.
			var squads = string.Join(";", volatileSquads.Select(v => v.VehicleType.Id).Concat(new[] { string.Empty, string.Empty, string.Empty, string.Empty }).Take(4).ToArray());

			var members = string.Join(";", GetMemberStats(volatileSquads).ToArray());

			if (!string.IsNullOrEmpty(OutFile))
			{
				// Row layout is status, incident id, time, the four vehicle columns, then the
				// member columns.
				File.AppendAllText(OutFile, string.Format("{0};{1};{2};{3};{4}\n", status, incidentInstance.Type.id, time, squads, members));
			}
		}

		private IEnumerable<string> GetMemberStats(List<Squad> volatileSquads)
		{
			// Squads and members are both padded with nulls to four each, which gives 4 × 4 × 6 =
			// 96 values. Each empty slot yields six empty strings, so the column count stays
			// fixed.
			IEnumerable<Squad> squads = volatileSquads.Concat(new Squad[4]).Take(4);

			foreach (Squad squad in squads)
			{
				var members = squad == null || squad.members == null ? new List<TeamMember>() : squad.members;

				foreach (TeamMember member in members.Concat(new TeamMember[4]).Take(4))
				{
					if (member == null)
					{
						for (int i = 0; i < 6; ++i) yield return string.Empty;
						continue;
					}
					yield return member.GetType().Name;
					yield return string.Empty + member.technicalSkill;
					yield return string.Empty + member.drivingSkill;
					yield return string.Empty + member.experience;
					yield return string.Empty + member.firstAid;
					yield return member.equippedGear != null ? member.equippedGear.ofTypeId : string.Empty;
				}
			}
		}

		private void RemoveAllSquads(List<Squad> volatileSquads)
		{
			foreach (Squad sq in volatileSquads)
			{
				LevelDataHelper.RemoveSquad(sq, true);
			}
		}
	}
}
