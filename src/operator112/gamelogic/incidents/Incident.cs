/*
 * Tracks one live incident: scene templates waiting to spawn, scenes on the map and scenes already
 * ended, and decides when the incident ends and whether it counts as solved. Spawned scenes are
 * registered with AddScene. When a scene ends, SceneFinished moves it to finishedScenes and runs
 * its scripted actions, SceneCleanup adds its statistics and opinion effect, and SceneRemove takes
 * it off the map and calls Finish once no live scene is left. Finish judges the summed
 * opinionEffect, fires OnSolve or OnFail and destroys the GameObject.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using LocalizationEditor;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class Incident : MonoBehaviour
    {
        public delegate void IncidentDelegate(Incident thisIncident);

        /// <summary>
        /// Scene templates not yet spawned; AddScene drops entries by id, and the spawn coroutines
        /// look templates up here before falling back to the generic scenes.
        /// </summary>
        public List<IncidentScene> scenesToSpawn = new List<IncidentScene>();
        public List<Scene> scenes = new List<Scene>();
        public List<Scene> finishedScenes = new List<Scene>();
        public IncidentInstance incidentInstance;
        /// <summary>
        /// Scenes with a search area; CleanupFromSpawnScenes removes them and EndAllSearches ends
        /// each one still listed.
        /// </summary>
        public List<Scene> searchScenes = new List<Scene>();
        public Action<List<Scene>> scenesUpdated = scenes => { };
        public event IncidentDelegate OnSolve;
        public event IncidentDelegate OnFail;
        public event Action<Scene> OnSceneSpawnedAction; 
        private StatisticInfo info;
        public long districtId;
        /// <summary>
        /// Set by SceneRemove just before Finish when the last scene of an incident of type
        /// c_op_last_attack is solved, so Finish counts the incident as solved whatever the opinion
        /// total; cleared again right after Finish.
        /// </summary>
        private bool eventInfectedAttackNotFaillIfKilMePolicman = false;

        private string lastSceneTitle;
        private Vector3? lastSceneposition;
        /// <summary>
        /// Static, so shared by every incident: the last time any incident sent the fire_cont radio
        /// message, which spaces those messages at least timeWaittoSayFireCont seconds apart across
        /// the whole game.
        /// </summary>
        private static float timeFireCont;
        private const float timeWaittoSayFireCont = 30f;
        /// <summary>
        /// Reset by AddScene, so fire_cont also waits timeWaittoSayFireContFromStart seconds after
        /// the latest scene of this incident was added.
        /// </summary>
        private float timeFireContStart;
        private const float timeWaittoSayFireContFromStart = 10;
        
        public Incident()
        {
            info = new StatisticInfo();
        }

        /// <summary>
        /// Only notifiable incidents report statistics and fire OnSolve or OnFail; every incident
        /// leaves the GameManager list and is destroyed. The verdict is opinionEffect &gt;= 0, so
        /// scene effects of +5 and -8 sum to -3 and report a failure.
        /// </summary>
        private void Finish()
        {
            if (incidentInstance.IsNotifable) {
                bool isSolved = incidentInstance.opinionEffect >= 0;
                if (eventInfectedAttackNotFaillIfKilMePolicman) 
                { 
                    isSolved = true;
                    Debug.Log("Finish eventInfectedAttackNotFaillIfKilMePolicman");
                }
                
                if (isSolved) {
                    GameManager.instance.levelData.activeStatistics.NotifyIncidentResolved(this, 1);
                    AchievementsGranter.NotifyIncidentResolved(incidentInstance);
                    if(OnSolve != null)
                        OnSolve(this);
                }
                else {
                    GameManager.instance.levelData.activeStatistics.NotifyIncidentFailed(this, 1);
                    if(OnFail != null)
                        OnFail(this);
                }

                // Counts as timed out only when every finished scene ended by TIMEOUT; with no
                // finished scenes both counts are 0, so a timeout is reported too.
                if (finishedScenes.Count(s => s.IncidentScene.solveType == IncidentScene.SolveType.TIMEOUT) == finishedScenes.Count) {
                    GameManager.instance.levelData.activeStatistics.NotifyIncidentTimedOut(this, 1);
                }
                
                GameManager.instance.levelData.activeStatistics.SetIncidentStatisticInfo(this, this.info);
                GameManager.instance.levelData.activeStatistics.incidentsRemovedFromMap.Add(this.incidentInstance);
            }
            GameManager.instance.incidentList.Remove(this);
            GameManager.instance.UpdateIncidentList(false);
            GameManager.instance.UpdateIncidentList(false);
            Destroy(gameObject);
        }

        public bool HasScenes()
        {
            return scenes != null && scenes.Count > 0;
        }

        /// <summary>
        /// The scene is moved to finishedScenes and listeners are notified before its scripted
        /// actions run, so those actions already see the updated lists. SOLVED runs actionOnEnd;
        /// every other solve type runs actionOnIgnore plus the actionOnIgnore of each onsite item
        /// still active.
        /// </summary>
        public void SceneFinished(Scene scene, IncidentScene.SolveType solveType)
        {
            SetLastSceneTitlePosition(scene);
            
            if (HasScenes())
            {
                scenes.Remove(scene);
            }
            finishedScenes.Add(scene);
            scenesUpdated?.Invoke(scenes);
            GameManager.instance.UpdateIncidentList(false);

            if (solveType == IncidentScene.SolveType.SOLVED)
            {
                // Solves of the configured final-chase run-away scene are counted in the static
                // FinalChaseEvent counter.
                if (scene.IncidentScene.id.Equals(Singleton<Config>.instance.devConfig.game.specialIncidents.incidentOccuringWhenSuspectRunAwayFromFinalChase))
                {
                    FinalChaseEvent.runAwayFinalChaseSolved++;
                }
                incidentInstance.Exec(scene.IncidentScene, scene.IncidentScene.actionOnEnd);
            }
            else
            {
                incidentInstance.Exec(scene.IncidentScene, scene.IncidentScene.actionOnIgnore);
                for (int i = 0; i < scene.IncidentScene.onsiteItems.Count; i++)
                {
                    if (scene.IncidentScene.onsiteItems[i].isActive)
                    {
                        incidentInstance.Exec(scene.IncidentScene, scene.IncidentScene.onsiteItems[i].actionOnIgnore);  
                    }
                }
            }
        }
        

        /// <summary>
        /// A scene without its own title falls back to the caller scene title, and without that to
        /// the localized text under key incident.{typeId}.{typeId}.
        /// </summary>
        private void SetLastSceneTitlePosition(Scene scene)
        {
            if (string.IsNullOrEmpty(scene.title))
            {
                lastSceneTitle = string.IsNullOrEmpty(scene.IncidentScene.CallerSceneTitle) ? LEManager.Get($"incident.{scene.IncidentInstance.Type.id}.{scene.IncidentInstance.Type.id}") : scene.IncidentScene.CallerSceneTitle;
            }
            else
            {
                lastSceneTitle = scene.title;
            }

            lastSceneposition = scene.transform.position;
        }

        /// <summary>
        /// Only search scenes matter here: the scene leaves searchScenes and its pending
        /// searchSceneId template is dropped from scenesToSpawn so it is never spawned.
        /// </summary>
        private void CleanupFromSpawnScenes(Scene scene)
        {
            if (scene.IncidentScene.searchArea > 0)
            {
                searchScenes.Remove(scene);
                scenesToSpawn.RemoveAll(s => s.id == scene.IncidentScene.searchSceneId);
            }
        }
        
        
        /// <summary>
        /// Adds the scene's deaths (on site plus during transport), healed and billed counts to
        /// this incident's StatisticInfo, then adds its opinion effect to the incident total.
        /// </summary>
        public void SceneCleanup(Scene scene, IncidentScene.SolveType solveType)
        {
            CleanupFromSpawnScenes(scene);

            info.dead.AddValue(scene.IncidentScene.injuredDeathsAtOnsite + scene.IncidentScene.injuredDeathsDuringTransport);
            info.healed.AddValue(scene.IncidentScene.injuredHealed);
            info.billed.AddValue(scene.IncidentScene.suspectsBilled);

            SetOpinionEffect(scene);
        }

        /// <summary>
        /// The computed effect is kept on the template as finalOpinionEffect and summed into
        /// incidentInstance.opinionEffect, which Finish compares with zero.
        /// </summary>
        private void SetOpinionEffect(Scene scene)
        {
            var effect = scene.GetOpinionEffectForScene();
            scene.IncidentScene.finalOpinionEffect = effect;
            incidentInstance.opinionEffect += effect;
        }

        /// <summary>
        /// A template that never spawned contributes its opinionOnSuccess, as if the scene had
        /// succeeded.
        /// </summary>
        public void SetOpinionEffectForNotSpawnedScene(IncidentScene incidentScene)
        {
            var effect = incidentScene.opinionOnSuccess;
            incidentScene.finalOpinionEffect = effect;
            incidentInstance.opinionEffect += effect;
        }

        /// <summary>
        /// Id and search flag are read before the scene goes to GameManager.RemoveScene. The
        /// incident finishes once no live scene is left, unless a search scene still has templates
        /// pending in scenesToSpawn.
        /// </summary>
        public void SceneRemove(Scene scene, IncidentScene.SolveType solveType)
        {
            var hasSearchArea = scene.IncidentScene.searchArea > 0;
            var sceneId = scene.IncidentScene.id;
            
            GameManager.instance.RemoveScene(scene);

            if (!Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
            {
                Debug.LogFormat("Scene finished! {0} SolveType: {1}", sceneId, solveType);
            }


            bool unfinishedSearch = hasSearchArea && scenesToSpawn.Count > 0;
            if (!unfinishedSearch && scenes.Count == 0)
            {
                try
                {
                    // A failure of this check is only logged, so Finish still runs.
                    if (solveType == IncidentScene.SolveType.SOLVED &&
                        scene.incident.incidentInstance.Type.id == "c_op_last_attack")
                    {
                        eventInfectedAttackNotFaillIfKilMePolicman = true;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("try catch SceneRemove");
                    Debug.LogException(ex);
                }
                
                Finish();
                // Cleared so the flag cannot carry into a later Finish call.
                eventInfectedAttackNotFaillIfKilMePolicman = false;
            }


            // For a rep_bigfire incident with a non-negative opinion total, the district
            // dispatcher may say fire_cont. Example: sent at time 100, a removal at 120 is skipped
            // (20 is not over 30), one at 131 passes if the last AddScene was over 10 seconds
            // earlier.
            if(incidentInstance.Type.id == "rep_bigfire" && incidentInstance.opinionEffect >= 0)
            {
                if (scene != null && scene.Onsite.IncidentScene.Location.district != null)
                {
                    if (scene.Onsite.IncidentScene.Location.district.DistrictDispatcher != null)
                    {
                        if (Time.time - timeFireCont > timeWaittoSayFireCont && Time.time - timeFireContStart > timeWaittoSayFireContFromStart)
                        {                            
                            timeFireCont = Time.time;
                            MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.TellInRadioMessageDispatcher("fire_cont",
                                scene.Onsite.IncidentScene.Location.district.DistrictDispatcher.Controller.DispatcherPerson,
                                scene.Onsite.IncidentScene.Location.district);
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the scene's transported count and the incident's hospitalized total, then pushes
        /// the whole StatisticInfo to the active statistics; TransportedToJail does the same for
        /// prisoners.
        /// </summary>
        public void TransportedToHospital(IncidentScene scene, int transportedNumber)
        {
            scene.injuredTransportedToHospital += transportedNumber;
            info.hospitalized.AddValue(transportedNumber);
            GameManager.instance.levelData.activeStatistics.AddIncidentHospitalizedInfo(this, info);
        }

        public void TransportedToJail(IncidentScene scene, int transportedNumber)
        {
            scene.suspectsTransportedToJail += transportedNumber;
            info.imprisoned.AddValue(transportedNumber);
            GameManager.instance.levelData.activeStatistics.AddIncidentImprisonedInfo(this, info);
        }

        public List<Scene> GetScenes()
        {
            return scenes;
        }

        /// <summary>
        /// Combines the view types of all live scenes with bitwise OR, so the result carries each
        /// type present; with no live scenes it stays UNKNOWN. hasZombie is true if any live scene
        /// hints a zombie.
        /// </summary>
        public Scene.SceneType GetIncidentType(out bool hasZombie)
        {
            Scene.SceneType type = Scene.SceneType.UNKNOWN;
            hasZombie = false;
            foreach (Scene scene in scenes)
            {
                type |= scene.SceneTypeView;
                if (scene.IncidentScene.sceneHints.hasZombie)
                {
                    hasZombie = true;
                }
            }
            return type;
        }
        
        /// <summary>
        /// Unless remove is false, every pending template with the same id is dropped. A caller
        /// scene subscribes Finish to onCallIgnore, so ignoring the call ends the incident. The
        /// back-reference is set, the tag icon refreshed and the per-incident fire_cont timer
        /// restarted.
        /// </summary>
        public void AddScene(Scene scene, bool remove = true)
        {
            if (remove)
            {
                scenesToSpawn.RemoveAll(sceneToSpawn => sceneToSpawn.id == scene.IncidentScene.id);
            }
            scenes.Add(scene);
            OnSceneSpawnedAction?.Invoke(scene);
            if (scene.IncidentScene.isCallerScene) 
                scene.IncidentScene.onCallIgnore += Finish;
            scene.incident = this;
            GameManager.instance.InGameUI.incidentsList.UpdateIncidentTagIcon(this);
            timeFireContStart = Time.time;
        }

        /// <summary>
        /// Ends each search scene in the way given; other solve types leave the searches as they
        /// are.
        /// </summary>
        public void EndAllSearches(IncidentScene.SolveType solveType)
        {
            foreach (var searchScene in searchScenes)
            {
                switch (solveType)
                {
                    case IncidentScene.SolveType.SOLVED:
                        searchScene.IncidentScene.AddAarFormat("aar_search_map");
                        searchScene.IncidentScene.Solve(false);
                        break;
                    case IncidentScene.SolveType.IGNORED:
                        searchScene.IncidentScene.Ignore(false);
                        break;
                    case IncidentScene.SolveType.TIMEOUT:
                        searchScene.IncidentScene.TimeOut();
                        break;
                }
            }
        }

        /// <summary>
        /// Gives the location to the pending template with that id, if any, and spawns at its
        /// position, null when location is null. The named pos argument selects the overload
        /// without the duplicate check.
        /// </summary>
        public void SpawnSceneByIdStart(string id, Location location)
        {
            Vector3? position = location?.position;
            
            scenesToSpawn.FirstOrDefault(s => s.id.Equals(id))?.SetLocation(location);
            StartCoroutine(SpawnSceneById(id, new CoroutineResponse<Scene>(), pos: position));
        }

        /// <summary>
        /// Refuses an id that is already live, finished or a search scene. Otherwise spawns from a
        /// pending template, or from the generic scenes when none matches. OnSceneSpawnedAction
        /// receives result.responseObject, which is null if no scene was spawned.
        /// </summary>
        public IEnumerator SpawnSceneById(string id, CoroutineResponse<Scene> result)
        {
            var incidentScene = scenesToSpawn.Find(scene => scene.id == id);
            if (scenes.Any(sc => sc.IncidentScene.id == id)
                || finishedScenes.Any(sc => sc.IncidentScene.id == id)
                || searchScenes.Any(sc => sc.IncidentScene.id == id))
            {
                var incidentId = this.incidentInstance.Type.id;
                Debug.LogWarningFormat("Scene {0} of {1} has been already spawned", id, incidentId);
                yield break;
            }
            if (incidentScene != null)
            {
                yield return GameManager.instance.IncidentSpawner.SpawnScene(incidentScene, result, this);
            }
            else
            {
                yield return SpawnGenericScene(id, result);
            }
            OnSceneSpawnedAction?.Invoke(result.responseObject);
        }
        
        /// <summary>
        /// Same lookup as the overload above but with no duplicate check; remove, position and
        /// water placement are passed on to the spawner.
        /// </summary>
        public IEnumerator SpawnSceneById(string id, CoroutineResponse<Scene> result, bool remove = true,
            Vector3? pos = null, bool spawnOnWater = false)
        {
            var incidentScene = scenesToSpawn.Find(scene => scene.id == id);
            if (incidentScene != null)
            {
                yield return GameManager.instance.IncidentSpawner.SpawnScene(incidentScene, result, this, pos, null, remove, spawnOnWater);
            }
            else
            {
                yield return SpawnGenericScene(id, result, remove, pos, spawnOnWater);
            }
            OnSceneSpawnedAction?.Invoke(result.responseObject);
        }

        /// <summary>
        /// Loads the generic scenes incident type named in config, finds the template with this id
        /// and spawns it into this incident. On success the template is also added to this
        /// incident's own Scenes; if the type can't be loaded, nothing spawns and result is left
        /// untouched.
        /// </summary>
        private IEnumerator SpawnGenericScene(string id, CoroutineResponse<Scene> result, bool remove = true,
            Vector3? pos = null, bool spawnOnWater = false)
        {
            var instance = new CoroutineResponse<IncidentInstance>();
            yield return GameManager.instance.IncidentSpawner.GetIncidentType(Singleton<Config>.instance.devConfig.incidents.genericScenesIncidentId, instance);
            if (instance.responseObject == null)
            {
                Debug.LogErrorFormat("Couldn't get incidentType, with id: {0}", Singleton<Config>.instance.devConfig.incidents.genericScenesIncidentId);
                yield break;
            }

            var incidentScene = instance.responseObject.Scenes.ToList().Find(scene => scene.id.Equals(id));
            yield return GameManager.instance.IncidentSpawner.SpawnScene(incidentScene, result, this, pos, null, remove, spawnOnWater);
            if (result.responseObject != null)
            {
                incidentInstance.Scenes.Add(incidentScene);
            }
            else
            {
                Debug.LogErrorFormat("Couldn't get scene, with id: {0}", id);
            }
        }

        /// <summary>
        /// Solves the first live scene with this id through Solve(false); an id with no live scene
        /// only logs a warning. Null is returned on every path.
        /// </summary>
        public Scene SolveSceneById(string id)
        {
            if (scenes.Count == 0 || scenes.Count(s => s.IncidentScene.id.Equals(id)) == 0)
            {
                Debug.LogWarningFormat("Can't solve scene with id: {0}, because there is no scene", id);
                return null;
            }

            var inGameScene = scenes.Find(scene => scene.IncidentScene.id == id);
            var incidentScene = inGameScene.IncidentScene;

            if (incidentScene != null)
            {
                incidentScene.Solve(false);
            }
            return null;
        }

        /// <summary>
        /// Like SolveSceneById, but ends the scene through TimeOut.
        /// </summary>
        public Scene FailSceneById(string id)
        {
            if (scenes.Count == 0 || scenes.Count(s => s.IncidentScene.id.Equals(id)) == 0)
            {
                Debug.LogWarningFormat("Can't fail scene with id: {0}, because there is no spawned scene", id);
                return null;
            }

            var inGameScene = scenes.Find(scene => scene.IncidentScene.id == id);
            var incidentScene = inGameScene.IncidentScene;

            if (incidentScene != null)
            {
                incidentScene.TimeOut();
            }
            return null;
        }

        /// <summary>
        /// Drops the conversation's template from the pending list and finishes at once if no scene
        /// is live.
        /// </summary>
        public void CallIgnored()
        {
            scenesToSpawn.Remove(incidentInstance.conversation.incidentScene);

            if (scenes.Count == 0)
                Finish();
        }

        /// <summary>
        /// Forces each live scene to end, always taking scenes[0] and relying on Solve or Ignore to
        /// take it out of the list. A big fire, or an incident with no live scenes, is finished
        /// directly instead.
        /// </summary>
        public void AutoSolve(ForceFinishType finishType = ForceFinishType.SOLVE_ALL)
        {
            if (scenes.Count > 0 && !IsBigFire())
            {
                int countToBreaker = 0;
                while (scenes.Count > 0)
                {
                    int beforeScenesCount = scenes.Count;
                    var scene = scenes[0];
                    switch (finishType)
                    {
                        case ForceFinishType.SOLVE_ALL:
                            scene.IncidentScene.Solve(true);
                            CleanupFromSpawnScenes(scene);
                            break;
                        case ForceFinishType.IGNORE_ALL:
                        default:
                            scene.IncidentScene.Ignore(true);
                            CleanupFromSpawnScenes(scene);
                            break;
                    }
                    
                    int afterScenesCount = scenes.Count;
                    
                    // A pass that leaves both count and head unchanged feeds a breaker; after 11
                    // such passes the loop stops, so a scene that never leaves the list cannot
                    // loop forever.
                    if (beforeScenesCount == afterScenesCount && scenes[0] == scene)
                    {
                        countToBreaker++;
                        Debug.LogError(
                            "SceneCleanup is not solving");
                    }

                    if (countToBreaker > 10)
                    {
                        Debug.LogError( "countToBreak > 10 ");
                        break;
                    } 
                }
            }
            else
            {
                Finish();
            }
        }

        public void AutoFail()
        {
            // Walks from the end so that if Ignore removes its scene from the list, the indices
            // still to visit stay valid.
            for (int i = this.scenes.Count - 1; i >= 0; i--)
            {
                Scene scene = this.scenes[i];
                scene.IncidentScene.Ignore(false);
            }
        }

        public void AutoTimeout()
        {
            // Walks from the end for the same reason as AutoFail.
            for (int i = this.scenes.Count - 1; i >= 0; i--)
            {
                Scene scene = this.scenes[i];
                scene.IncidentScene.TimeOut();
            }
        }

        /// <summary>
        /// True only when the first pending template has id bigfire.
        /// </summary>
        private bool IsBigFire()
        {
            return scenesToSpawn.Count > 0 && scenesToSpawn[0].id == "bigfire";
        }

        /// <summary>
        /// Both background lookups write backgroundType; the in-game lookup runs last, so its value
        /// is the one returned.
        /// </summary>
        public Scene.ResponseSceneTypeIcons GetSceneTypeIcon()
        {
            Scene.ResponseSceneTypeIcons response = new Scene.ResponseSceneTypeIcons();
            
            bool hasZombie;
            Scene.SceneType sceneType = GetIncidentType(out hasZombie);
            com.drarezo.operator112.UI.ingame.EBackgroundType backgroundType;
            response.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackground(
                sceneType,
                hasZombie,
                out backgroundType);

            response.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundInGame(
                sceneType,
                hasZombie,
                out backgroundType);
            
            response.symbolIcons = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons(sceneType);

            response.backgroundType = backgroundType;
            
            return response;
        }
    }
}
