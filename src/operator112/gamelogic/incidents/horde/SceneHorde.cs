/*
 * Drives a moving horde attached to a scene. Init spawns a main dot and starts the scene's
 * wandering task. After that, each CustomUpdate shrinks the dots by the distance travelled, drops
 * trailing dots, and stops or resumes movement when a tracked unit is close. A coroutine turns
 * units that touch dots (registered through AddUnit and RemoveUnit) into fight scenes. Damage
 * scales every dot down, and losing the main dot marks the horde dead, closes its incident and
 * ends its fights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.drarezo.operator112.gamelogic.incidents.horde {
    public class SceneHorde : Updatable, IHord {

        public HordeConfig config;
        private float startScale;

        private Vector3 lastSpawnPosition;
        private Vector3 lastFramePosition;
        /// <summary>
        /// These are the trailing dots only; the main dot is kept apart in mainDot.
        /// </summary>
        private List<HordeDot> dots; 
        private HordeDot mainDot;

        /// <summary>
        /// Maps each unit to the dots currently touching it; a unit stays tracked while the set is
        /// non-empty.
        /// </summary>
        private Dictionary<Unit, HashSet<HordeDot>> units;
        private List<Scene> fightScenes;
        /// <summary>
        /// Collects null units found while enumerating units, so they can be removed after the loop
        /// instead of changing the dictionary mid-enumeration.
        /// </summary>
        private List<Unit> unitsToRemove;

        public SceneMovement movement;
        private float defaultAcceleration;
        private bool isStopped;
        private bool dead;
        /// <summary>
        /// Flips between 1 and -1 so successive dots alternate sides of the path.
        /// </summary>
        private int offsetSign = 1;

        public bool wasCreatEvent;

        /// <summary>
        /// Chooses whether losing the main dot solves the incident or ignores it.
        /// </summary>
        public bool removeMainDotSolve = true;

        public bool ScaleDots {
            get { return config.scaleDots; }
        }

        public float SizeDestroyTreshold {
            get { return config.sizeDestroyTreshold; }
        }

        public float SizeSmallDotsTreshold {
            get { return config.sizeSmallDotsTreshold; }
        }

        public int StartSize { get; set; }
        public int CurrentSize { get; set; }

        public float MainDotScale {
            get { return mainDot.size; }
        }

        /// <summary>
        /// config must be assigned first because SpawnDot reads it. The units and fightScenes
        /// collections must exist before StartCoroutine, since the coroutine runs up to its first
        /// yield at once and enumerates them.
        /// </summary>
        public void Init(Scene parentScene, Vector3? initTarget, HordeConfig config) {
            this.config = config;
            
            transform.SetParent(parentScene.transform);
            isStopped = false;
            dead = false;
            
            // Flagging the parent scene as a horde makes ManageScene skip it.
            parentScene.IncidentScene.horde = true;
            transform.localPosition = Vector3.zero;
            lastSpawnPosition = lastFramePosition = transform.position;
            dots = new List<HordeDot>();

            startScale = config.mainDotScale;
            mainDot = SpawnDot(transform.position,startScale,true);

            var hordeHP = config.baseHordeHP;

            CurrentSize = hordeHP;
            StartSize = hordeHP;

            movement = parentScene.sceneMovement;
            defaultAcceleration = movement.GetTaskExecuter().acceleration;
            
            units = new Dictionary<Unit, HashSet<HordeDot>>();
            fightScenes = new List<Scene>();
            unitsToRemove = new List<Unit>();
            
            StartCoroutine(SpawnFightScenes());

            if (movement.Scene.IncidentScene.sceneHints != null) {
                movement.Scene.IncidentScene.sceneHints.CheckHorde(this);
            }

            // The wandering task needs mainDot.targetSeeker, so it is queued only after the main
            // dot is spawned.
            movement.GetTaskExecuter().AbortAllTasks();
            movement.GetTaskExecuter().EnqueueTask(new CityWanderingTask(movement, initTarget, mainDot.targetSeeker));
        }

        public override void CustomUpdate() {
            if (dead) return;
            // The distance moved since the previous frame, times scaleSpeed. For example, 0.2
            // units moved with scaleSpeed 0.5 gives 0.1 for each dot.
            var speed = (transform.position - lastFramePosition).magnitude *
                        config.scaleSpeed;
            // Iterating backwards keeps indices valid if a dot leaves the list during the loop.
            for (var i = dots.Count - 1; i >= 0; i--) {
                dots[i].Decrease(speed, false);
            }

            // A new dot spawns only after moving past the spawn distance, and only while its size
            // would stay above 1.1 times the small-dot threshold. For example, main scale 1 with
            // newDotsScale 0.5 gives 0.5, which is above a threshold of 0.4 times 1.1 (0.44).
            if ((transform.position - lastSpawnPosition).sqrMagnitude > config.spawnDistanceSqr &&
                MainDotScale * config.newDotsScale > config.sizeSmallDotsTreshold * 1.1f) SpawnNextDot();
            // Using game time delta as the lerp factor makes the main dot trail behind the horde's
            // position.
            mainDot.transform.position = Vector3.Lerp(mainDot.transform.position, transform.position, TimeController.GameTimeDelta);
            ManageUnitsInRange();
            lastFramePosition = transform.position;
        }

        public void ManageUnitsInRange() {
            CheckMovement();
        }

        public void CheckMovement() {
            foreach (var unit in units.Keys) {
                if (unit == null) {
                    unitsToRemove.Add(unit);
                    continue;
                }

                // Distance is measured with Y dropped, so only the ground-plane separation counts.
                // The first close unit stops the horde and ends the check.
                if ((unit.transform.position - transform.position).ToVector2WithoutY().ToVector3WithoutY().sqrMagnitude <=
                    config.stopDistanceSqr) {
                    // The handled scene of a close unit comes from its current onsite, or
                    // otherwise from the onsite it was killed at.
                    if (!isStopped) StopMoving();

                    if (unit.atOnsite != null && unit.atOnsite.sceneMarker != null) {
                        ManageScene(unit.atOnsite.sceneMarker);
                    }
                    else if (unit.killedAtOnSite != null && unit.killedAtOnSite.sceneMarker != null) {
                        ManageScene(unit.killedAtOnSite.sceneMarker);
                    }

                    // Before this early return, only the null units collected so far are released.
                    if (unitsToRemove.Count > 0) {
                        foreach (var removeUnit in unitsToRemove) {
                            units.Remove(removeUnit);
                            removeUnit.MakeMobile(ImmobilizedBy.INCIDENT);
                        }

                        unitsToRemove.Clear();
                    }
                    return;
                }
            }

            // No tracked unit was close enough, so the horde resumes moving.
            if (isStopped) StartMoving();

            if (unitsToRemove.Count > 0) {
                foreach (var removeUnit in unitsToRemove) {
                    units.Remove(removeUnit);
                    removeUnit.MakeMobile(ImmobilizedBy.INCIDENT);
                }

                unitsToRemove.Clear();
            }
        }

        /// <summary>
        /// Runs once per frame until the horde is dead. It first drops ended fight scenes and ends
        /// any fight whose onsite units are no longer touching the horde. It then sends each free,
        /// living unit into a nearby fight scene or spawns a new one for it.
        /// </summary>
        public IEnumerator SpawnFightScenes() {
            while (!dead) {
                for (var i = fightScenes.Count - 1; i >= 0; i--) {
                    if (fightScenes[i] == null || fightScenes[i].Ended) {
                        fightScenes.RemoveAt(i);
                        continue;
                    }
                    foreach (var unit in fightScenes[i].Onsite.units) {
                        if (!units.ContainsKey(unit)) {
                            StopFightOnScene(fightScenes[i]);
                            break;
                        }
                    }
                }

                foreach (var unit in units.Keys) {
                    if (unit.atOnsite != null) {
                        ManageScene(unit.atOnsite.sceneMarker);
                    }

                    if (unit.CurrentState is UnitDeadState) continue;
                    if (unit.atOnsite == null && !unit.hordeBlock) {
                        // Air units that already have a task are left alone.
                        if (unit.IsAirUnit() && unit.CurrentTask != null) continue;

                        if (!FindCloseFightScene(unit)) {
                            // The spawn is awaited and the loop breaks, so enumeration does not go
                            // on over units after it may have changed during the wait. Other units
                            // are picked up on later frames.
                            yield return SpawnFightScene(unit);
                            // Setting hordeBlock keeps a unit from being assigned to a fight again
                            // on later passes.
                            unit.hordeBlock = true;
                            break;
                        }
                        unit.hordeBlock = true;
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Returns true when some fight scene lies within the minimum spacing, and in that case
        /// hands the unit to that scene. If the horde is already dead, it returns true without
        /// assigning the unit.
        /// </summary>
        public bool FindCloseFightScene(Unit unit) {
            foreach (var scene in fightScenes) {
                if ((scene.transform.position - unit.transform.position).sqrMagnitude <=
                    config.fightScene.minFightScenesDistanceSqr) {
                    if (dead) return true;
                    unit.TakeFromDispatcher();
                    unit.MakeImmobile(ImmobilizedBy.INCIDENT);
                    unit.EnqueueSolveIncidentTask(scene, true, false);
                    return true;
                }
            }

            return false;
        }

        public IEnumerator SpawnFightScene(Unit unit) {
            // The incident spawner reports its result through this response object, which is read
            // after the yield completes.
            var result = new CoroutineResponse<Incident>();
            yield return MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.SpawnSquadIncidentCoroutine(
                config.fightScene.fightIncident, unit, result);

            // Only the first scene of the spawned incident is set up as a horde fight.
            if (result.responseObject != null && !result.responseObject.scenes.IsNullOrEmpty()) {
                var fightScene = result.responseObject.scenes[0];
                var zombieSpawner = new IncidentZombieSpawner(fightScene,this);
                fightScene.hordeFightSceneFromUnit = true;
            }
        }

        public override void OnDisable() {
            base.OnDisable();
            // Stopping coroutines ends the fight-scene loop along with the component.
            StopAllCoroutines();
        }

        public void RemoveDot(HordeDot dot) {
            dots.Remove(dot);
            // The matching pairs are copied to a list first, because RemoveUnit changes the
            // dictionary.
            var removingUnits = units.Where(k => k.Value.Contains(dot)).ToList();
            foreach (var kvp in removingUnits) {
                RemoveUnit(kvp.Key, dot);
            }
        }

        /// <summary>
        /// Acts only when given the main dot. Setting dead halts CustomUpdate, the coroutine loop
        /// and further damage.
        /// </summary>
        public void RemoveMainDot(HordeDot dot) {
            if (dot == mainDot) {
                dead = true;
               if(removeMainDotSolve)movement.Scene.IncidentScene.Solve(false);
               else movement.Scene.IncidentScene.Ignore(false);
            
                foreach (var scene in fightScenes) {
                    StopFightOnScene(scene);
                }
            }
        }

        public void SpawnNextDot() {
            // The offset is perpendicular to the movement since the last spawn (rotated 90 degrees
            // about Y), with a random length, on alternating sides.
            var offset = (Quaternion.Euler(0, 90, 0) * (transform.position - lastSpawnPosition)).normalized *
                         UnityEngine.Random.Range(config.offsetMin, config.offsetMax) * offsetSign;
            offsetSign = -offsetSign;
            var newDot = SpawnDot(transform.position + offset, MainDotScale * config.newDotsScale, false);
            lastSpawnPosition = transform.position;
            dots.Add(newDot);
        }

        public HordeDot SpawnDot(Vector3 position, float size, bool isMainDot) {
            var newDot = PrefabsDatabase.instance.Spawn(config.dotsPrefabName).GetComponent<HordeDot>();
            // Once detached with world position kept, localPosition is the same as world position.
            newDot.transform.SetParent(null, true);
            newDot.transform.localPosition = position;
            newDot.Init(this, size, isMainDot);
            return newDot;
        }

        public void StopMoving() {
            // Zero acceleration plus a speed reset halts the executer until StartMoving restores
            // the acceleration saved in Init.
            movement.GetTaskExecuter().acceleration = 0;
            movement.GetTaskExecuter().ResetSpeed();
            isStopped = true;
        }

        public void StartMoving() {
            movement.GetTaskExecuter().acceleration = defaultAcceleration;
            isStopped = false;
        }

        public override UpdateCategory GetUpdateCategory() {
            return UpdateCategory.MAP_UNITS;
        }

        public void AddUnit(Unit unit, HordeDot collider) {
            // Water followers are ignored unless they are water-road units.
            if (unit is WaterFollower && !((WaterFollower)unit).waterRoadUnit) {
                return;
            }
            
            if (units.ContainsKey(unit)) {
                units[unit].Add(collider);
            }
            else {
                units.Add(unit, new HashSet<HordeDot> {collider});
            }
        }

        /// <summary>
        /// A unit is released only when its last touching dot lets go. If it was at one of this
        /// horde's fight scenes, that fight is ended too.
        /// </summary>
        public void RemoveUnit(Unit unit, HordeDot collider) {
            if (units.ContainsKey(unit)) {
                units[unit].Remove(collider);
                if (units[unit].Count == 0) {
                    units.Remove(unit);
                    unit.MakeMobile(ImmobilizedBy.INCIDENT);
                    if (unit.atOnsite != null && fightScenes.Contains(unit.atOnsite.sceneMarker)) {
                        StopFightOnScene(unit.atOnsite.sceneMarker);
                    }
                }
            }
        }

        public void RemoveScene(Scene scene) {
            if (fightScenes.Contains(scene)) {
                StopFightOnScene(scene);
                fightScenes.Remove(scene);
            }
        }

        public void ManageScene(Scene scene) {
            
            // Horde scenes are skipped, including this horde's own parent scene.
            if (scene == null || scene.IncidentInstance == null || scene.IncidentInstance.Type == null || scene.IncidentScene.horde) return;
            
            
            // For fight incidents, spawner tasks that have already ended are re-parented to this
            // horde and their scene becomes one of its fights. Running tasks, or any task once the
            // horde is dead, are left as they are.
            if (scene.IncidentInstance.Type.id == config.fightScene.fightIncident) {
                var movements = scene.GetComponentsInChildren<TaskExecuter>();
                foreach (var m in movements) {
                    var task = m.CurrentTask as ZombieSpawnerTask;
                    if (task == null) continue;
                    
                    if(!task.end || dead) continue;
                    
                    task.NewParentScene(this);
                    if (!fightScenes.Contains(scene)) {
                        fightScenes.Add(scene);
                    }
                }
            }
            else if(!scene.IncidentInstance.IsScenario){
                if (scene.Onsite != null && scene.Onsite.onsiteItems != null) {
                    foreach (var p in scene.Onsite.onsiteItems) {
                        if (p is SuspectObject) {
                            DealDamageToHorde(-1);
                        }
                    }
                }
                scene.IncidentScene.TimeOut();
            }
        }

        /// <summary>
        /// Damage lowers CurrentSize by dmg and scales every dot by dmg's share of StartSize, times
        /// the range from the start scale down to the small-dot threshold. For example, StartSize
        /// 100, start scale 2, threshold 0.5 and dmg 10 give 0.1 times 1.5, which is 0.15. The main
        /// dot is told to finish once CurrentSize reaches zero or below.
        /// </summary>
        public void DealDamageToHorde(int dmg) {
            if (dead) return;

            var scale = dmg * 1f / StartSize * (startScale - config.sizeSmallDotsTreshold);
            CurrentSize -= dmg;
            mainDot.Decrease(scale, CurrentSize <= 0);
            for (var i = dots.Count - 1; i >= 0; i--) {
                dots[i].Decrease(scale, false);
            }

            if (movement.Scene.IncidentScene.sceneHints != null) {
                movement.Scene.IncidentScene.sceneHints.CheckHorde(this);
            }
        }

        /// <summary>
        /// Marks this horde's spawner tasks on the scene as ended; tasks owned by other hordes stay
        /// untouched.
        /// </summary>
        public void StopFightOnScene(Scene scene) {
            if (scene == null) {
                Debug.LogError("com.drarezo: Scene is null in StopFightOnScene");
                return;
            }

            var spawners = scene.GetComponentsInChildren<TaskExecuter>();
            if (spawners == null) {
                Debug.LogError("com.drarezo: spawners are null in StopFightOnScene");
                return;
            }

            foreach (var spawn in spawners) {
                if (spawn == null && spawners == null) {
                    Debug.LogError("com.drarezo: spawner is null in StopFightOnScene");
                    continue;
                }

                var task = spawn.CurrentTask;
                var fightingTask = task as ZombieSpawnerTask;
                if (fightingTask == null) continue;

                if (fightingTask.horde == this) fightingTask.end = true;
            }
        }

        /// <summary>
        /// Rounds the size up to a multiple of 10 above 20, or a multiple of 5 above 5, and returns
        /// small sizes exactly. For example, 23 gives (23+9)/10*10 = 30, and 7 gives (7+4)/5*5 =
        /// 10.
        /// </summary>
        public int GetApproxCount()
        {
            int accuracy;
            if (CurrentSize > 20) accuracy = 10;
            else if (CurrentSize > 5) accuracy = 5;
            else
            {
                if(CurrentSize < 0)Debug.LogError("why CurrentSize < 0");
                return CurrentSize;
            }

            return ((int) (CurrentSize+accuracy-1) / accuracy) * (int) accuracy;
        }

        /// <summary>
        /// Returns the fight-scene settings from the horde config.
        /// </summary>
        public HordeFightScene GetConfig()
        {
            return config.fightScene;
        }

        /// <summary>
        /// Returns the horde's own world position, which the main dot trails.
        /// </summary>
        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Always returns true for this horde.
        /// </summary>
        public bool DealDmgOnEndScene()
        {
            return true;
        }
    }
}
