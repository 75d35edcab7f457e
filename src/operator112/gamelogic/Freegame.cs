/*
 * Chooses and starts story modules for a free-play duty from the level's full module list. The
 * public entry point rebuilds a working list on LevelData and prunes finished, deactivated and
 * out-of-range modules from it. It then activates eligible primary and side-mission modules and,
 * with a configured probability, one random secondary module. State shared across calls lives on
 * LevelData: the working list, the lonely-module flag and the list of modules that must not be
 * reloaded. When no module outside the CONTROL tier ends up in progress, completion states are
 * reset so the next call can draw from the whole pool again.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic {
    public class Freegame {
        /// <summary>
        /// Read once when the class is first used; supplies the two chances used for the random
        /// secondary activation.
        /// </summary>
        private static StoryModuleConfig freegameStoryModuleConfig = Config.instance.devConfig.storyModulesConfig.freegame;

        /// <summary>
        /// The steps must run in this order: the prune steps work on the list that
        /// FillCurrentModuleList has just extended, and the reset check reads the states left
        /// behind by activation.
        /// </summary>
        public static void FreegameActivateStoryModules(LevelData levelData) {
            // An empty source list is logged as an error and nothing else happens, so the working
            // list and the flags keep their previous values.
            if (levelData.storyModulesList.Count == 0) {
                Debug.LogError("No story modules");
                return;
            }

            FillCurrentModuleList(levelData);

            RemoveDoneStoryModules(levelData);
            RemoveStoryModulesThatCanNotBeStarted(levelData);

            ActivateStoryModules(levelData);

            // Only modules outside the CONTROL tier count here, so a CONTROL module in progress on
            // its own still triggers the reset.
            if (!IsAnyStoryModuleActive(levelData)) {
                ResetCompletionStateProgress(levelData);
            }
        }

        private static bool IsAnyStoryModuleActive(LevelData levelData) {
            return levelData.currentStoryModulesList.Count(sm => sm.CompletionState == CompletionState.IN_PROGRESS && sm.freegameSpecification.tier != FreegameTier.CONTROL) > 0;
        }

        /// <summary>
        /// Every non-CONTROL module with a specification goes back to UNKNOWN, including completed
        /// and failed ones, so the filters in FillCurrentModuleList accept them again on the next
        /// call. Modules without a specification keep their state.
        /// </summary>
        private static void ResetCompletionStateProgress(LevelData levelData) {
            foreach (var storyModule in levelData.storyModulesList.Where(storyModule =>
                storyModule.freegameSpecification != null && storyModule.freegameSpecification.tier != FreegameTier.CONTROL)) {
                storyModule.CompletionState = CompletionState.UNKNOWN;
            }

            Debug.Log("Restarted storyModules completion state");
        }

        /// <summary>
        /// Modules without a specification are only logged, and both filters below skip them. A
        /// candidate must be UNKNOWN and pass ExecuteActiveIf. The working list is never cleared
        /// here, so entries from earlier calls remain.
        /// </summary>
        private static void FillCurrentModuleList(LevelData levelData) {
            foreach (var s in levelData.storyModulesList.Where(s => s.freegameSpecification == null)) {
                Debug.LogWarningFormat("Story module {0}, don't have Freegame Specification, it will not be loaded", s.id);
            }

            if (levelData.answerCalls) {
                levelData.currentStoryModulesList.AddDistinctRange(
                    levelData.storyModulesList.Where(sm =>
                            sm.freegameSpecification != null &&
                            sm.freegameSpecification.tier != FreegameTier.NOT_ACTIONABLE &&
                            sm.ExecuteActiveIf() && sm.CompletionState == CompletionState.UNKNOWN)
                        .ToList());
            } else {
                // When calls are not answered, modules marked DONT_GENERATE are also left out;
                // apart from that the two filters match.
                levelData.currentStoryModulesList.AddDistinctRange(
                    levelData.storyModulesList.Where(sm =>
                            sm.freegameSpecification != null && sm.freegameSpecification.tier != FreegameTier.NOT_ACTIONABLE &&
                            sm.freegameSpecification.DontAnswerCalls !=
                            DontAnswerCalls.DONT_GENERATE && sm.CompletionState == CompletionState.UNKNOWN &&
                            sm.ExecuteActiveIf())
                        .ToList());
            }

            // The lonely flag is rebuilt from scratch: it is cleared, then set if any in-progress
            // module in the working list is a lonely one. The activation steps later read it to
            // skip further lonely modules.
            var activeSM = levelData.currentStoryModulesList.Where(sm => sm.CompletionState == CompletionState.IN_PROGRESS).ToList();
            levelData.lonelyStoryModuleActive = false;

            foreach (var storyModule in activeSM) {
                if (storyModule.freegameSpecification != null && storyModule.freegameSpecification.lonelySM) {
                    levelData.lonelyStoryModuleActive = true;
                }
            }

            RemoveNotReloadableStoryModules(levelData);
        }

        /// <summary>
        /// Each module recorded as not reloadable is removed from the working list unless it is
        /// still in progress. Only the first matching entry is examined, because the loop breaks
        /// after it.
        /// </summary>
        private static void RemoveNotReloadableStoryModules(LevelData levelData) {
            foreach (var storyModule in levelData.notReloadableStoryModules) {
                Debug.LogFormat("Story module {0} deleted from currentStoryModules, because is not reloadable", storyModule.id);

                for (var i = 0; i < levelData.currentStoryModulesList.Count; i++) {
                    if (levelData.currentStoryModulesList[i] == storyModule) {
                        if (levelData.currentStoryModulesList[i].CompletionState != CompletionState.IN_PROGRESS) {
                            levelData.currentStoryModulesList.RemoveAt(i);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collecting the matches into a separate list first lets Remove run without changing the
        /// collection that is being enumerated.
        /// </summary>
        private static void RemoveDoneStoryModules(LevelData levelData) {
            var doneStoryModules = levelData.currentStoryModulesList
                .Where(sm => sm.CompletionState == CompletionState.COMPLETED || sm.CompletionState == CompletionState.FAILED).ToList();

            if (doneStoryModules.Count > 0) {
                foreach (var storyModule in doneStoryModules) {
                    Debug.LogFormat("Story module {0} deleted from currentStoryModules, because is was already completed or failed", storyModule.id);
                    levelData.currentStoryModulesList.Remove(storyModule);
                }
            }
        }

        /// <summary>
        /// Removes modules the user has deactivated and those whose ceiling is below the current
        /// level. For example, a ceiling of 5 with level 6 is removed, while a ceiling of 5 with
        /// level 5 stays. NOT_ACTIONABLE modules are exempt from this check.
        /// </summary>
        private static void RemoveStoryModulesThatCanNotBeStarted(LevelData levelData) {
            var notStartableStoryModules = levelData.currentStoryModulesList
                .Where(sm => sm.freegameSpecification.tier != FreegameTier.NOT_ACTIONABLE &&
                    (sm.freegameSpecification.userHasDeactivated || sm.freegameSpecification.SMLevelCeiling < levelData.currentSMLevel)).ToList();
            if (notStartableStoryModules.Count > 0) {
                foreach (var storyModule in notStartableStoryModules) {
                    Debug.LogFormat("Story module {0} deleted from currentStoryModules, because it can't be started", storyModule.id);
                    levelData.currentStoryModulesList.Remove(storyModule);
                }
            }
        }

        /// <summary>
        /// Primary and side-mission modules are activated before counting, so the count below
        /// already includes them. It counts only SECONDARY modules that are in progress.
        /// </summary>
        private static void ActivateStoryModules(LevelData levelData) {
            ActivateAvailablePrimaryStoryModules(levelData);
            ActivateAvailableSideMission(levelData);

            var activeStoryModuleCount = levelData.currentStoryModulesList.Count(sm =>
                sm.CompletionState == CompletionState.IN_PROGRESS && sm.freegameSpecification.tier == FreegameTier.SECONDARY);
            Debug.Log("Secondary activeStoryModuleCount = " + activeStoryModuleCount);
            foreach (var activesm in levelData.currentStoryModulesList.Where(sm =>
                sm.CompletionState == CompletionState.IN_PROGRESS && sm.freegameSpecification.tier == FreegameTier.SECONDARY)) {
                Debug.Log(activesm.id);
            }

            Debug.Log("<-------------------------------------->");

            // With no secondary module running, the ChanceFor1SM roll is used; with exactly one,
            // the ChanceFor2SM roll is used. Two or more running secondary modules means no random
            // attempt. Each branch tests its own lonely flag.
            if (!levelData.lonelyStoryModuleActive2 && activeStoryModuleCount == 0) {
                Debug.Log("ActiveStoryModule count == 0, trying to activate random story module");
                TryToActivateRandomStoryModule(levelData, freegameStoryModuleConfig.ChanceFor1SM);
            } else if (!levelData.lonelyStoryModuleActive && activeStoryModuleCount == 1) {
                Debug.Log("ActiveStoryModule count == 1 && lonelySM not active, trying to activate random story module");
                TryToActivateRandomStoryModule(levelData, freegameStoryModuleConfig.ChanceFor2SM);
            }
        }

        /// <summary>
        /// Candidates are UNKNOWN primary modules whose floor and ceiling bracket the current
        /// level; for example, floor 2 and ceiling 5 accept levels 2 through 5. A lonely module is
        /// skipped while the lonely flag is set. Activating one sets the flag, so any later lonely
        /// candidates in the same loop are skipped too.
        /// </summary>
        private static void ActivateAvailablePrimaryStoryModules(LevelData levelData) {
            var availableStoryModules = levelData.currentStoryModulesList.Where(sm =>
                sm.CompletionState == CompletionState.UNKNOWN && sm.freegameSpecification.tier == FreegameTier.PRIMARY &&
                sm.freegameSpecification.SMLevelFloor <= levelData.currentSMLevel &&
                sm.freegameSpecification.SMLevelCeiling >= levelData.currentSMLevel).ToList();

            foreach (var storyModule in availableStoryModules) {
                if (storyModule.freegameSpecification.lonelySM) {
                    if (levelData.lonelyStoryModuleActive) {
                        continue;
                    }
                }

                if (storyModule.CheckPrerequisites()) {
                    if (storyModule.freegameSpecification.lonelySM) {
                        levelData.lonelyStoryModuleActive = true;
                    }

                    Debug.LogFormat("Primary story module {0} activated on duty number {1}", storyModule.id, levelData.dutyNumber);

                    storyModule.Activate();

                    TryToAddStoryModuleToNotReloadableSmList(storyModule, levelData);
                } else {
                    Debug.LogFormat("Primary story module {0} not activated on duty number {1}, because prerequisites",
                        storyModule.id, levelData.dutyNumber);
                }
            }
        }

        /// <summary>
        /// Applies the same selection and activation rules as the primary pass, but to the
        /// SIDE_MISSION tier.
        /// </summary>
        private static void ActivateAvailableSideMission(LevelData levelData) {
            var availableStoryModules = levelData.currentStoryModulesList.Where(sm =>
                sm.CompletionState == CompletionState.UNKNOWN && sm.freegameSpecification.tier == FreegameTier.SIDE_MISSION &&
                sm.freegameSpecification.SMLevelFloor <= levelData.currentSMLevel &&
                sm.freegameSpecification.SMLevelCeiling >= levelData.currentSMLevel).ToList();

            foreach (var storyModule in availableStoryModules) {
                if (storyModule.freegameSpecification.lonelySM) {
                    if (levelData.lonelyStoryModuleActive) {
                        continue;
                    }
                }

                if (storyModule.CheckPrerequisites()) {
                    if (storyModule.freegameSpecification.lonelySM) {
                        levelData.lonelyStoryModuleActive = true;
                    }

                    Debug.LogFormat("Side mission story module {0} activated on duty number {1}", storyModule.id, levelData.dutyNumber);

                    storyModule.Activate();

                    TryToAddStoryModuleToNotReloadableSmList(storyModule, levelData);
                } else {
                    Debug.LogFormat("Side mission story module {0} not activated on duty number {1}, because prerequisites",
                        storyModule.id, levelData.dutyNumber);
                }
            }
        }

        /// <summary>
        /// Besides the level range and UNKNOWN state, a candidate must be in the SECONDARY tier and
        /// have a weather tag that is None or is present as a key in the current weather
        /// conditions.
        /// </summary>
        private static void TryToActivateRandomStoryModule(LevelData levelData, float chanceForSM) {
            var dutyCondition =
                LevelDataHelper.GetCurrentWeatherConditions(0);
            var availableStoryModules = levelData.currentStoryModulesList.Where(sm =>
                sm.CompletionState == CompletionState.UNKNOWN && sm.freegameSpecification.SMLevelFloor <= levelData.currentSMLevel &&
                sm.freegameSpecification.SMLevelCeiling >= levelData.currentSMLevel &&
                sm.freegameSpecification.tier == FreegameTier.SECONDARY &&
                (sm.freegameSpecification.weatherTag == IncidentTagType.None ||
                 dutyCondition.ContainsKey(sm.freegameSpecification.weatherTag))).ToList();

            if (availableStoryModules.Count == 0) {
                Debug.LogFormat("No available Story Modules, to activate on duty number {0}", levelData.dutyNumber);
                return;
            }

            // Unity's float Range draws a value between 0 and 1. With chanceForSM at 0.3, a roll
            // of 0.25 proceeds and a roll of 0.7 does not; a chance of 0 never proceeds.
            if (Random.Range(0f, 1f) < chanceForSM) {
                var storyModuleToActivate = FindRandomStoryModuleWhichCanBeActivated(availableStoryModules, levelData);
                if (storyModuleToActivate == null) {
                    return;
                } else {
                    // If the pick is a lonely module and a lonely module is already active, it is
                    // dropped without trying another candidate.
                    if (storyModuleToActivate.freegameSpecification.lonelySM) {
                        if (levelData.lonelyStoryModuleActive) {
                            return;
                        }

                        levelData.lonelyStoryModuleActive = true;
                    }

                    storyModuleToActivate.Activate();

                    TryToAddStoryModuleToNotReloadableSmList(storyModuleToActivate, levelData);
                }
            } else {
                Debug.Log("Range(0,1) was less than chanceForSM parameter, random story module will not start");
            }
        }

        /// <summary>
        /// Returns the first candidate whose prerequisites pass, in the order left by Shuffle, or
        /// null when none pass. The caller's list is reordered as a side effect.
        /// </summary>
        private static StoryModule FindRandomStoryModuleWhichCanBeActivated(List<StoryModule> availableStoryModules, LevelData levelData) {
            availableStoryModules.Shuffle();

            foreach (var storyModule in availableStoryModules) {
                if (storyModule.CheckPrerequisites()) {
                    Debug.LogFormat("Random story module {0} activated on duty number {1}", storyModule.id, levelData.dutyNumber);

                    return storyModule;
                }

                Debug.LogFormat("Random story module {0} not activated on duty number {1}, because prerequisites",
                    storyModule.id, levelData.dutyNumber);
            }

            return null;
        }

        /// <summary>
        /// Called right after Activate. A module is recorded only if its state is no longer UNKNOWN
        /// at that point and its specification sets dontReloadSM; RemoveNotReloadableStoryModules
        /// then drops it from the working list once it is no longer in progress.
        /// </summary>
        private static void TryToAddStoryModuleToNotReloadableSmList(StoryModule sm, LevelData levelData) {
            if (sm.CompletionState != CompletionState.UNKNOWN && sm.freegameSpecification.dontReloadSM) {
                levelData.notReloadableStoryModules.Add(sm);
            }

            return;
        }
    }
}
