/*
 * Solves an incident scene automatically by spawning generated squads at the scene, queueing a
 * solve task on each, and removing them when the scene finishes. Solve records the scene in
 * scenesBeingSolved and sets running. The OnSceneFinished handler logs the elapsed duty time,
 * drops the scene through SolvingEnded and removes the squads, so running goes false only once
 * every scene started here has ended. A coroutine on the incident calls AutoFail on it once 600
 * units of TimeSinceDutyStart have passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;

using UnityEngine;

namespace com.drarezo.utilities
{
    public class CallIncidentSolver : MonoBehaviourSingleton<CallIncidentSolver>
    {
        /// <summary>
        /// True while at least one scene passed to Solve has not finished.
        /// </summary>
        public bool running;
        InitialSquadGenerator gen = new InitialSquadGenerator();
        public List<Scene> scenesBeingSolved = new List<Scene>();
        public float WaitTime = 30;

        public void Solve(Scene scene, params string[] squads)
        {
            List<Squad> volatileSquads = new List<Squad>();

            scenesBeingSolved.Add(scene);

            foreach (string squad in squads)
            {
                // Each name in squads yields one new randomly generated squad, registered in the
                // level data.
                var s = gen.GenerateRandom(GameManager.instance.levelData, squad);
                LevelDataHelper.AddSquad(s);

                var unit = s.unit;

                // The executer's node, the assigned place and the transform are all set to the
                // scene position, so the squad is placed at the scene before its solve task is
                // queued.
                var execut = unit.GetComponent<TaskExecuter>();
                execut.AttachedToNode = scene.transform.position;
                s.AssignedToPlace = scene.transform.position;

                unit.transform.position = scene.transform.position;
                unit.EnqueueSolveIncidentTask(scene, false, true);

                volatileSquads.Add(s);
            }

            running = true;

            //on scene solved, remove the squads we've added
            float startTime = TimeController.TimeSinceDutyStart;

            // The handler captures this call's volatileSquads and startTime, so each Solve call
            // removes only its own squads; solving the same scene twice attaches two handlers.
            scene.OnSceneFinished += (i) =>
            {
                // Duration is in TimeSinceDutyStart units, e.g. a start at 120 and a finish at 185
                // logs 65.
                float endTime = TimeController.TimeSinceDutyStart;
                string teamName = string.Join(",", volatileSquads.Select(v => v.Name).ToArray());

                Debug.LogFormat("Incident {0} ended in {1} by {2} with result {3}", scene.IncidentInstance.Type.id, endTime - startTime, teamName, i.ToString());
                SolvingEnded(scene);
                RemoveAllSquads(volatileSquads);
            };

            // The coroutine runs on the incident's own component, so it is tied to that object
            // rather than to this singleton.
            scene.incident.StartCoroutine(DestroyIfStuck(scene.incident));
        }

        private IEnumerator DestroyIfStuck(Incident incident)
        {
            // The deadline is fixed once at start; yield return null re-checks it once per frame.
            float gtsLimit = TimeController.TimeSinceDutyStart + 600;
            while (TimeController.TimeSinceDutyStart <= gtsLimit)
            {
                yield return null;
            }

            // Only the first scene's solvability decides whether the error is logged; AutoFail is
            // called either way.
            if (!incident.scenes[0].IncidentScene.isSolvable)
            {
                Debug.LogError("Unable to solve incident " + incident.incidentInstance.Type.id + " within " + WaitTime + " seconds.");
            }

            incident.AutoFail();
        }

        private void RemoveAllSquads(List<Squad> volatileSquads)
        {
            foreach (Squad v in volatileSquads)
            {
                LevelDataHelper.RemoveSquad(v, true);
            }
        }

        private void SolvingEnded(Scene scene)
        {
            // Remove drops one occurrence of the scene; running clears only when the list is
            // empty.
            scenesBeingSolved.Remove(scene);
            if (scenesBeingSolved.Count == 0)
            {
                running = false;
            }
        }

    }
}
