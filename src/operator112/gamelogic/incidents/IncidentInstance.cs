/*
 * Builds one incident and runs its scripts at runtime. A Builder collects the incident type,
 * expression engine, function library and location provider, and its Build coroutine passes them
 * to CreateIncidentInstance. That coroutine spreads setup over several frames: it may pick a
 * district with the required points of interest, creates scenes and onsite items, and for
 * incidents with a dialog builds the conversation and runs each option's script. Scenes, onsite
 * items and conversation elements all go into one id map, which Exec hands to the expression
 * engine. Scripts call back through the ScriptCallable methods, and scene spawn, solve and fail
 * requests go out through the three events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.Events;
using Location = com.drarezo.worldmaker.data.Location;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentInstance
    {
        /// <summary>
        /// Answers GetPOI and GetRoadAtPosition, so it must be set before either is called;
        /// CreateIncidentInstance assigns it before its first yield.
        /// </summary>
        public ILocationProvider LocationProvider;

        /// <summary>
        /// Collects construction arguments so callers can set only the parts they need before
        /// starting the Build coroutine.
        /// </summary>
        public class Builder
        {
            public IncidentInstance.Builder SetFuncLibrary(object f)
            {
                FuncLibrary = f;
                return this;
            }

            public IncidentInstance.Builder SetCityArea(com.drarezo.worldmaker.data.CityArea CityArea)
            {
                this.CityArea = CityArea;
                return this;
            }

            public IncidentInstance.Builder SetDistrict(com.drarezo.worldmaker.data.District District)
            {
                this.District = District;
                return this;
            }

            public IncidentInstance.Builder SetLocationProvider(ILocationProvider  locationProvider)
            {
                this.locationProvider = locationProvider;
                return this;
            }

            /// <summary>
            /// Passes the explicit location provider if one was set; otherwise it wraps CityArea
            /// and District in a new CityLocationProvider. District may still be null here, and
            /// CreateIncidentInstance then chooses one when the type requires points of interest.
            /// </summary>
            public global::System.Collections.IEnumerator Build(
                global::com.drarezo.utilities.templates.CoroutineResponse<IncidentInstance > resultInstance, bool breakOnFail = false)
            {
                yield return IncidentInstance.CreateIncidentInstance(this.IncidentType, this.OperatorExpressions, this.FuncLibrary,
                    this.locationProvider ?? new CityLocationProvider(this.CityArea, this.District), resultInstance, breakOnFail);
            }

            public IncidentType IncidentType;

            public global::com.drarezo.operator112.gamelogic.expressions.OperatorExpressions OperatorExpressions;

            public object FuncLibrary;

            public global::com.drarezo.worldmaker.data.CityArea CityArea;

            public global::com.drarezo.worldmaker.data.District District;
            public ILocationProvider locationProvider;

            public Builder(IncidentType IncidentType,
                global::com.drarezo.operator112.gamelogic.expressions.OperatorExpressions OperatorExpressions)
            {
                this.IncidentType = IncidentType;
                this.OperatorExpressions = OperatorExpressions;
            }
        }

        private IncidentInstance()
        {
        }

        public IncidentType Type { get; private set; }
        public IncidentDialog Dialog { get; private set; }
        public global::System.Collections.Generic.List<IncidentScene> Scenes { get; internal set; }

        /// <summary>
        /// Maps ids to scenes, onsite items and conversation elements, and is handed to every
        /// script run. Assigning through the indexer means a repeated id replaces the earlier
        /// object instead of throwing.
        /// </summary>
        private global::System.Collections.Generic.Dictionary<string, object> idToIncidentElement =
            new global::Assets.Scripts.General.NiceDictionary<string, object>();

        public global::com.drarezo.operator112.gamelogic.calls.CallWindow callWindow;
        public global::com.drarezo.operator112.gamelogic.calls.Conversation conversation;
        public bool IsScenario { get; set; }

        private global::com.drarezo.operator112.gamelogic.expressions.OperatorExpressions expressions;
        private object funcLib;
        private global::System.Action<string, com.drarezo.worldmaker.data.Location> onsceneSpawn;
        private IncidentInstance.SceneDelegate onsceneSolve;
        private IncidentInstance.SceneDelegate onsceneFail;
        /// <summary>
        /// Reused argument array for the single-invoker Exec; its slots are overwritten on every
        /// call, in the fixed order function library, invoker, this instance, id map.
        /// </summary>
        private object[] helpTab = new object[4];

        public event global::System.Action<string, com.drarezo.worldmaker.data.Location> onSceneSpawnAction
        {
            // Add and remove swap the delegate with Interlocked.CompareExchange and retry whenever
            // another thread changed the field between the read and the swap. The same loop is
            // used for the solve and fail events below.
            add { global::System.Action<string, com.drarezo.worldmaker.data.Location> action = this.onsceneSpawn, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, com.drarezo.worldmaker.data.Location>>(ref this.onsceneSpawn, global::System.Delegate.Combine(action2, value) as global::System.Action<string, com.drarezo.worldmaker.data.Location>, action2); } while (action != action2); }
            remove { global::System.Action<string, com.drarezo.worldmaker.data.Location> action = this.onsceneSpawn, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, com.drarezo.worldmaker.data.Location>>(ref this.onsceneSpawn, global::System.Delegate.Remove(action2, value) as global::System.Action<string, com.drarezo.worldmaker.data.Location>, action2); } while (action != action2); }
        }

        public event IncidentInstance.SceneDelegate onSceneSolveAction
        {
            add { IncidentInstance.SceneDelegate action = this.onsceneSolve, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<IncidentInstance.SceneDelegate>(ref this.onsceneSolve, global::System.Delegate.Combine(action2, value) as IncidentInstance.SceneDelegate, action2); } while (action != action2); }
            remove { IncidentInstance.SceneDelegate action = this.onsceneSolve, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<IncidentInstance.SceneDelegate>(ref this.onsceneSolve, global::System.Delegate.Remove(action2, value) as IncidentInstance.SceneDelegate, action2); } while (action != action2); }
        }

        public event IncidentInstance.SceneDelegate onSceneFailAction
        {
            add { IncidentInstance.SceneDelegate action = this.onsceneFail, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<IncidentInstance.SceneDelegate>(ref this.onsceneFail, global::System.Delegate.Combine(action2, value) as IncidentInstance.SceneDelegate, action2); } while (action != action2); }
            remove { IncidentInstance.SceneDelegate action = this.onsceneFail, action2; do { action2 = action; action = global::System.Threading.Interlocked.CompareExchange<IncidentInstance.SceneDelegate>(ref this.onsceneFail, global::System.Delegate.Remove(action2, value) as IncidentInstance.SceneDelegate, action2); } while (action != action2); }
        }

        public bool Failed { get; private set; }

        public bool IsNotifable
        {
            // True unless the first scene is marked dontNotify; a scene list that the
            // IsNullOrEmpty check rejects also counts as notifiable.
            get { return this.Scenes.IsNullOrEmpty<IncidentScene>() || !this.Scenes[0].dontNotify; }
        }
        public float opinionEffect;
        public bool disableScenarioIcon;

        /// <summary>
        /// Coroutine that builds the instance in stages separated by yield return null. The caller
        /// gets the result through resultInstance, and because it is assigned before the first
        /// yield, the caller holds the object even when the coroutine stops early.
        /// </summary>
        public static global::System.Collections.IEnumerator CreateIncidentInstance(
            IncidentType type, global::com.drarezo.operator112.gamelogic.expressions.OperatorExpressions expressions, object funcLib,
            ILocationProvider locationProvider,
            global::com.drarezo.utilities.templates.CoroutineResponse<IncidentInstance > resultInstance, bool breakOnFail = false)
        {
            IncidentInstance instance = new IncidentInstance();
            resultInstance.responseObject = instance;
            instance.Type = type;
            instance.expressions = expressions;
            instance.LocationProvider = locationProvider;

            yield return null;

            // Only a city provider takes part in district selection; any other provider is used as
            // given.
            if (locationProvider is CityLocationProvider c)
            {
                var requiredPoiTypes = type.GetPOIRequired();
                if (requiredPoiTypes == null)
                {
                    // The coroutine stops here, so the instance keeps only its type, expressions
                    // and location provider; scenes, function library and dialog are never set.
                    yield break;
                }
                if (c.District == null)
                {
                    // Keeps districts whose existingPois contain every required type, since Except
                    // returns nothing exactly when every required type is present, and takes a
                    // random one from them. Example: required {A, B} against a district with {A,
                    // B, C} gives an empty Except, so that district qualifies.
                    c.District = MonoBehaviourSingleton<GameManager>.instance.CityArea.Districts
                        .Where(d => !requiredPoiTypes.Except(d.existingPois).Any())
                        .RandomElement();
                }
            }

            instance.IsScenario = type.isScenario;
            instance.funcLib = funcLib ?? OperatorExpressions.EMPTY_FUNC_LIB;
            instance.Scenes = new List<IncidentScene>();
            yield return null;
			// First pass only creates the scenes and registers their ids, so when any scene's Init
			// runs in the second pass, every scene, including later ones, is already in the id
			// map.
			for (int i = 0; i < type.scenes.Length; i++)
			{
				instance.Scenes.Add(new IncidentScene
				{
					id = type.scenes[i].id,
					actionOnEnd = type.scenes[i].actionOnEnd,
					actionOnIgnore = type.scenes[i].actionOnIgnore,
					isSolvable = type.isSolvable
				});
                instance.AddIdMapping(instance.Scenes[i].id, instance.Scenes[i]);
            }

            yield return null;

            for (int i = 0; i < type.scenes.Length; i++)
            {
                // With breakOnFail false, a failed Init is ignored and the loop still maps that
                // scene's onsite items.
                if (!instance.Scenes[i].Init(i, type.scenes[i], instance, breakOnFail))
                {
                    if (breakOnFail)
                    {
                        instance.Failed = true;
                        yield break;
                    }
                }

                foreach (IncidentOnsiteItem item in instance.Scenes[i].onsiteItems)
                {
                    // Onsite items are keyed as scene id, underscore, item id; for example, scene
                    // "s2" with item "p1" becomes "s2_p1", so items with the same id in different
                    // scenes don't collide.
                    instance.AddIdMapping(instance.Scenes[i].id + "_" + item.id, item);
                }
            }

            yield return null;

            if (type.dialog != null)
            {
                instance.conversation = new com.drarezo.operator112.gamelogic.calls.Conversation(type.id);
                instance.conversation.timeToSetLocation = type.timeToSetLocation;
                instance.conversation.timeLeftToSetLocation = type.timeToSetLocation;
                instance.conversation.forceStart = type.forceStart;
                instance.conversation.isLocationSet = type.isLocationSet;
                instance.conversation.timeToExpired = type.timeToExpired;
                instance.conversation.loadedFromPath = type.loadPath;

                // Conversation ids containing this substring mark the first scene as the caller
                // scene, which the next step then picks as the conversation's incidentScene.
                if (instance.conversation.id.Contains("c_911"))
                {
                    if (instance.Scenes.Count > 0)
                        instance.Scenes[0].isCallerScene = true;
                    else
                        UnityEngine.Debug.LogError("instance.conversation.id=" + instance.conversation.id + "false instance.Scenes.Count > 0");
                }

                // Takes the first scene flagged as the caller scene; if none is flagged,
                // incidentScene is null.
                instance.conversation.incidentScene = instance.Scenes.ToList().Find(scene => scene.isCallerScene);
                instance.Dialog = new IncidentDialog(type.dialog.options);
                instance.conversation.DialogTimers = type.dialog.dialogTimers;

                if (instance.conversation.DialogTimers != null)
                {
                    // Timer scripts run before LoadFrom, with each timer as the invoker, so they
                    // act on the timer objects as they come from the type.
                    foreach (var timer in instance.conversation.DialogTimers)
                    {
                        ExprParsedOrRaw obj = timer.properties;
                        instance.Exec(timer, obj);
                    }
                }

                yield return instance.conversation.LoadFrom(instance.Dialog);

                // After LoadFrom, each dialog option's element is looked up by id, registered,
                // given its property script, and then has its emergency number adjusted. The 911
                // step runs before the 112 step.
                for (int i = 0; i < type.dialog.options.Length; i++)
				{
					string id = type.dialog.options[i].id;
					global::com.drarezo.operator112.gamelogic.calls.ConversationElement ce = instance.conversation.GetElementByID(id, true);
                    instance.AddIdMapping(id, ce);
                    ExprParsedOrRaw ce_prop = type.dialog.options[i].properties;
                    instance.Exec(ce, ce_prop);

                    TryToReplace911Text(ce);
                    TryToReplace112Text(ce);
                }
            }

        }

        /// <summary>
        /// For elements allowed to use 911 and a city whose first district's bounds report US or
        /// CA, every "112" in the text becomes "911". Element "1" also gets the 911 opening voice
        /// line.
        /// </summary>
        private static void TryToReplace911Text(ConversationElement ce)
        {
            if (!ce.possibilityToUse911) return;
            var country = TryGetCountryIso();
            if (country.Equals("US") || country.Equals("CA"))
            {
                ce.text = ce.text.Replace("112", "911");
                if (ce.id.Equals("1"))
                {
                    ce.voice = ResourcesLoader.Load911WhatsYourEmergency();
                }
            }
        }
        /// <summary>
        /// Goes ahead when the element allows 112, or when it is element "1" of a conversation that
        /// IsCallFrom911 accepts. In every city outside US and CA, "911" becomes "112", and element
        /// "1" gets the matching voice line.
        /// </summary>
        private static void TryToReplace112Text(ConversationElement ce)
        {
            if (!ScenarioConversations.IsCallFrom911(ce.conversation.id) || !ce.id.Equals("1")) 
            {
                if (!ce.possibilityToUse112) return;
            }
            var country = TryGetCountryIso();
            if (!country.Equals("US") && !country.Equals("CA"))
            {
                ce.text = ce.text.Replace("911", "112");
                if (ce.id.Equals("1"))
                {
                    ce.voice = ResourcesLoader.Load112WhatsYourEmergency();
                }
            }
        }

        /// <summary>
        /// Reads the ISO code from the first district's bounds only. With no game manager or city
        /// area, the result matches neither US nor CA, so only the 112 step can apply.
        /// </summary>
        private static string TryGetCountryIso()
        {
            return MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.CityArea != null
                ? MonoBehaviourSingleton<GameManager>.instance.CityArea.Districts[0].DistrictBounds.isoCode
                : string.Empty;
        }

        [ScriptCallable]
        public int LogType(object obj)
        {
            UnityEngine.Debug.LogFormat("Type: {0}", new object[]
            {
                obj.GetType()
            });
            return 1;
        }

        /// <summary>
        /// Prefers the pre-parsed expression and falls back to the raw text. Both errors are logged
        /// and not rethrown: the ERROR result, compared by reference, and any exception. A bad
        /// script therefore doesn't stop the incident setup that called it.
        /// </summary>
        public void Exec(object invoker, ExprParsedOrRaw expr)
        {
            try
            {
                helpTab[0] = funcLib;
                helpTab[1] = invoker;
                helpTab[2] = this;
                helpTab[3] = idToIncidentElement;

                object value = (expr.parsed != null) ? this.expressions.RunParsed(helpTab, expr.parsed, true) : this.expressions.Run(helpTab, expr.raw, true);

                if (value == OperatorExpressions.ERROR)
                {
                    UnityEngine.Debug.LogErrorFormat("Script execution error in: {0}", new object[]
                    {
                        expr
                    });
                }
            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                UnityEngine.Debug.LogErrorFormat(
                    "Script exception at <color=red>{0}</color> incident for object of type <color=red>{1}</color>, offending expression <color=red>{2}</color>",
                    new object[]
                    {
                        Type.id,
                        invoker.GetType(),
                        expr
                    });
            }
        }

        /// <summary>
        /// Same as the other Exec, but builds a new five-slot array with the second invoker at
        /// index 2, which moves this instance to index 3 and the id map to index 4.
        /// </summary>
        public void Exec(object invoker, object invoker2, ExprParsedOrRaw expr)
        {
            try
            {
                object value = (expr.parsed != null) ? this.expressions.RunParsed(new object[] { funcLib, invoker, invoker2, this, idToIncidentElement }, expr.parsed, true) : this.expressions.Run(new object[] { funcLib, invoker, invoker2, this, idToIncidentElement }, expr.raw, true);
                if (value == OperatorExpressions.ERROR)
                {
                    UnityEngine.Debug.LogErrorFormat("Script execution error in: {0}", new object[]
                    {
                        expr
                    });
                }
            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                UnityEngine.Debug.LogErrorFormat(
                    "Script exception at <color=red>{0}</color> incident for object of type <color=red>{1}</color>, offending expression <color=red>{2}</color>",
                    new object[]
                    {
                        Type.id,
                        invoker.GetType(),
                        expr
                    });
            }
        }

        /// <summary>
        /// A null id is skipped; any other id replaces the object already stored under it.
        /// </summary>
        public void AddIdMapping(string id, object obj)
        {
            if (id == null) return;
            idToIncidentElement[id] = obj;
        }

        [ScriptCallable]
        public int DeactivateTimer(string id)
        {
            if (this.conversation == null)
                return 0;

            if (this.conversation.DialogTimers == null || this.conversation.DialogTimers.Length == 0)
                return 0;

            DialogTimer timer = this.conversation.DialogTimers.FirstOrDefault(d => d.id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (timer == null)
                return 0;

            timer.isActive = false;

            return 0;
        }

        [ScriptCallable]
        public int Action(string action)
        {
            if (action.ToLower().Equals("hangupwithsetlocation"))
            {
                this.callWindow.StartCoroutine(this.callWindow.EndConversationWithSetLocation());
            }
            else if (action.ToLower().Equals("setlocation"))
            {
                this.callWindow.StartCoroutine(this.callWindow.SetLocation(
                    this.callWindow.currentConv, 
                    true, 
                    null, 
                    CallWindow.SetLocationType.CALL, 
                    null));
            }
            else if (action.ToLower().Equals("hangup"))
            {
                this.callWindow.EndConversation();
            }
            else if (action.ToLower().Equals("increasecorrectanswer"))
            {
                this.IncreaseCorrectAnswer();
            }
            else if (action.ToLower().Equals("achievementsmile"))
            {
                AchievementsGranter.GrantAchivSmile();
            }
            else if (action.ToLower().Equals("achievementzone"))
            {
                AchievementsGranter.GrantAchivZone();
            }
            else if (action.ToLower().Equals("quitduty"))
            {
                // Pauses the game while the confirmation popup is shown, and both answers unpause
                // it. Only Yes force-finishes the duty, with IGNORE_ALL and the failure flag
                // false.
                TimeController.PauseGame();
                var canvas = MonoBehaviourSingleton<GameManager>.instance.InGameUI.gameUICanvas;
                var question = LocalizationEditor.LEManager.Get("text.descriptions.Confirm Exit Duty");
                UnityAction OK = () =>
                {
                    TimeController.UnPauseGame();
                    MonoBehaviourSingleton<GameManager>.instance.ForceFinishDuty(ForceFinishType.IGNORE_ALL, false, string.Empty);
                };
                UnityAction CANCEL = TimeController.UnPauseGame;
                PopUpWindow.CreatePopUpWindow(canvas, question, OK, CANCEL, null, "Yes", "No", string.Empty, false);
            }
            else
            {
                Debug.LogError("Unknown action called!");
            }
            return 0;
        }

        [ScriptCallable]
        public int FailDuty(string reasonKey)
        {
            callWindow.EndConversation();

            MonoBehaviourSingleton<GameManager>.instance.ForceFinishDuty(ForceFinishType.IGNORE_ALL, true, reasonKey);

            return 0;
        }

        /// <summary>
        /// Counts the answer on the conversation currently displayed by the game manager, which
        /// need not be this instance's conversation, and grants the lifesaving achievement every
        /// time it counts.
        /// </summary>
        private bool IncreaseCorrectAnswer()
        {
            if (MonoBehaviourSingleton<GameManager>.instance.displayedConversation != null)
            {
                ++MonoBehaviourSingleton<GameManager>.instance.displayedConversation.amountOfCorrectAnswer;
                AchievementsGranter.GrantAchivLifesaving();
                return true;
            }

            Debug.LogError("There is no conversation displayed");
            return false;
        }

        [ScriptCallable]
        public int PlayBackgroundSound(string bgSound)
        {
            callWindow.SetBackgroundSound(bgSound, 0f);
            return 0;
        }

        [ScriptCallable]
        public int SetBackgroundSound(string id, string bgSound)
        {
            // Changes the background sound of one element of the call window's current
            // conversation, looked up by element id.
            callWindow.currentConv.conversationElements[id].bgsound = bgSound;
            return 0;
        }

        [ScriptCallable]
        public int SpawnScene(string sceneId)
        {
            if (onsceneSpawn != null)
            {
                // Spawns the scene with a null location; SpawnSceneAtPosition passes an explicit
                // location instead.
                onsceneSpawn(sceneId, null);
            }
            return 0;
        }
        [ScriptCallable]
        public int SpawnBigFireEventFire()
        {
            BigFireEvent.InvokeSpawnFire();
            return 0;
        }
        [ScriptCallable]
        public int SpawnCampaignBigFireEventFire()
        {
            CampaignBigFireEvent.InvokeSpawnFire();
            return 0;
        }

        [ScriptCallable]
        public int SpawnSceneAtPosition(string sceneId, Location location)
        {
            if (onsceneSpawn != null)
            {
                onsceneSpawn(sceneId, location);
            }
            return 0;
        }

        [ScriptCallable]
        public int SolveScene(string sceneId)
        {
            if (onsceneSolve != null)
            {
                onsceneSolve(sceneId);
            }
            return 0;
        }

        /// <summary>
        /// Static, so it is shared by all instances. Solve handlers read it during the call below,
        /// so it is true only while they run.
        /// </summary>
        public static bool SkipSearchSceneId { get; set; } = false;
        [ScriptCallable]
        public int SolveSceneSearchNotActivateSearchSceneId(string sceneId)
        {
            SkipSearchSceneId = true;
            if (onsceneSolve != null)
            {
                onsceneSolve(sceneId);
            }
            SkipSearchSceneId = false;
            return 0;
        }

        /// <summary>
        /// Not ScriptCallable; it raises the fail event the same way SolveScene raises the solve
        /// event.
        /// </summary>
        public int FailScene(string sceneId)
        {
            if (onsceneFail != null)
            {
                onsceneFail(sceneId);
            }
            return 0;
        }

        [ScriptCallable]
        public int StopSceneMovement(string sceneId)
        {
            // Finds the live scene by its incident scene id. The sceneMovement check uses Unity's
            // object truth test, which is also false for a destroyed component.
            Scene scene = MonoBehaviourSingleton<GameManager>.instance.sceneList.FirstOrDefault(s => s.IncidentScene.id.Equals(sceneId));
			if (scene != null && scene.sceneMovement)
			{
				scene.sceneMovement.StopMoving();
			}
			else
				UnityEngine.Debug.LogWarningFormat("Couldn't find scene with id: {0} or scene don't contain sceneMovement script", sceneId);
			return 0;
        }

        [ScriptCallable]
        public int IncreaseSceneMovement(string sceneId, float value)
        {
            Scene scene = MonoBehaviourSingleton<GameManager>.instance.sceneList.FirstOrDefault(s => s.IncidentScene.id.Equals(sceneId));
            if (scene != null && scene.sceneMovement)
            {
                // Adds to the mover's top speed, so a negative value slows it down.
                scene.sceneMovement.GetTaskExecuter().maxSpeed += value;
            }
            else 
                UnityEngine.Debug.LogWarningFormat("Couldn't find scene with id: {0} or scene don't contain sceneMovement script", sceneId);
            return 0;
        }

        public UnityEngine.Vector3 ScenePosition(string sceneId)
        {
            Scene scene = MonoBehaviourSingleton<GameManager>.instance.sceneList.FirstOrDefault(s => s.IncidentScene.id.Equals(sceneId));
            if (scene != null)
            {
                return scene.transform.position;
            }
            else
                UnityEngine.Debug.LogWarningFormat("Couldn't find scene with id: {0} or scene don't contain sceneMovement script", sceneId);
            // Returns Vector3.zero when no scene matches, which callers can't tell apart from a
            // scene at the origin.
            return UnityEngine.Vector3.zero;
        }

        public int SolveOrRemoveScene(string sceneId)
        {
            if (onsceneSolve != null)
            {
                onsceneSolve(sceneId);
            }
            return 0;
        }

        [ScriptCallable]
        public int ResolveRemainingSearches() //Makes all searches resolved
        {
            // Only scenes with a positive searchArea have their searches solved.
            foreach (IncidentScene scene in Scenes)
            {
                if (scene.searchArea > 0)
                {
                    scene.SolveSearches();
                }
            }
            return 0;
        }

        [ScriptCallable]
        public int ChangeSearchWorkAmount(string id, float value)
        {
            // Updates the scene data and the live scene separately, so either one may be changed
            // while the other is missing.
            Scene scene = MonoBehaviourSingleton<GameManager>.instance.sceneList.FirstOrDefault(s => s.IncidentScene.id.Equals(id));	
			IncidentScene incidentScene = Scenes.FirstOrDefault(s => s.id.Equals(id));

			if (incidentScene != null)
			{
				incidentScene.searchWork += value;
			}
			if (scene != null && scene.search != null)
                scene.search.ChangeTimeForCells(value);
			return 0;
        }

        [ScriptCallable]
        public int AddAAR(string aar, string sceneId)
        {
			IncidentScene incidentScene = Scenes.FirstOrDefault(scene => scene.id == sceneId);
			if (incidentScene != null)
			{
				incidentScene.AddAarReport(aar);
			}
			return 0;
        }

        /// <summary>
        /// Parses expressions like "opinionOnSuccess+=5": splitting on '=' gives key
        /// "opinionOnSuccess+" and value "5", and the last character '+' selects adding 5 after it
        /// is removed from the key. "opinionOnIgnore=3" ends in 'e', so the field is set to 3.
        /// Parts after the second '=' are ignored, and an unknown key changes nothing.
        /// </summary>
        public int OpinionEffect(string exp, string sceneId) 
        {
			IncidentScene incidentScene = Scenes.FirstOrDefault(scene => scene.id == sceneId);

            // Input without '=' makes split[1] throw, a non-integer value makes Int32.Parse throw,
            // and an unknown sceneId leaves incidentScene null for the field updates.
            string[] split = exp.Split('=');
            string key = split[0];
            string val = split[1];

            char mode = key[key.Length - 1];
            int operand = Int32.Parse(val);

            if (mode == '+')
            {
                key = key.Remove(key.Length - 1);
                if (key == "opinionOnSuccess")
                {
                    incidentScene.opinionOnSuccess += operand;
                }
                else if (key == "opinionOnIgnore")
                {
                    incidentScene.opinionOnIgnore += operand;
                }
            }
            else if (mode == '-')
            {
                key = key.Remove(key.Length - 1);
                if (key == "opinionOnSuccess")
                {
                    incidentScene.opinionOnSuccess -= operand;
                }
                else if (key == "opinionOnIgnore")
                {
                    incidentScene.opinionOnIgnore -= operand;
                }
            }
            else 
            {
                if (key == "opinionOnSuccess")
                {
                    incidentScene.opinionOnSuccess = operand;
                }
                else if (key == "opinionOnIgnore")
                {
                    incidentScene.opinionOnIgnore = operand;
                }
            }
            return 0;
        }

        [ScriptCallable]
        public Location AtPOI(string poiTypeStr)
        {
            // The name is upper-cased before parsing, so matching ignores case; a name that is not
            // a PoiType member makes Enum.Parse throw.
            PoiType poiType = (PoiType)Enum.Parse(typeof(PoiType), poiTypeStr.ToUpper());
            return GetPOI(poiType);
        }

        public Location GetPOI(PoiType poiType)
        {
            return LocationProvider.GetPOI(poiType);
        }

        public NavConnection GetRoadAtPosition(Vector3 position)
        {
            return LocationProvider.GetRoadAtPosition(position);
        }

        /// <summary>
        /// ORs each scene's finalSceneType into a result that starts from UNKNOWN. The first caller
        /// scene found makes it return UNKNOWN at once, and hasZombie then reflects only the scenes
        /// checked before it.
        /// </summary>
        public Scene.SceneType GetIncidentType(out bool hasZombie)
        {
            Scene.SceneType type = Scene.SceneType.UNKNOWN;
            hasZombie = false;
            foreach (IncidentScene scene in Scenes)
            {
                if (scene.isCallerScene)
                {
                    return type = Scene.SceneType.UNKNOWN;
                }
                type |= scene.finalSceneType;
                if (scene.sceneHints.hasZombie)
                    hasZombie = true;
            }
            return type;
        }

        [ScriptCallable]
        public bool SetBackgroundElement(string sceneId, string element, float val)
        {

            IncidentScene scene = Scenes.FirstOrDefault(s => s.id == sceneId);
            if (scene == null)
            {
                UnityEngine.Debug.LogWarningFormat("No scene with id = '{0}' in SetBackgroundElement", sceneId);
                return false;
            }
            return scene.SetBackgroundElement(element, val);
        }

        [ScriptCallable]
        public bool SendMailFrom(string mailId, string senderId)
        {
            // Sends the mail from the first IncidentPerson whose id matches, across all scenes. It
            // returns false whether or not a sender was found.
            foreach (IncidentScene scene in Scenes)
            {
                #region Incident
                foreach (IncidentOnsiteItem item in scene.onsiteItems)
                {
                    var dbInjured = item as IncidentPerson;
                    if (dbInjured != null && dbInjured.id == senderId)
                    {
                        dbInjured.SendMail(mailId);
                        return false;
                    }
                }
                #endregion
            }
            return false;
        }
        #region Incidents

        [ScriptCallable]
        public bool AddMoney(float amount)
        {
            // The cast truncates toward zero, so 2.9 adds 2 and -2.9 adds -2.
            LevelDataHelper.AddMoneyReward((int)amount);
            return true;
        }

        [ScriptCallable]
        public bool Kill(string id)
        {
            // Only looks in the live scene built from the first incident scene, and sets hp to
            // zero on the first injured person with a matching id. It returns true even when
            // nothing matched.
            Scene scene = MonoBehaviourSingleton<GameManager>.instance.sceneList.FirstOrDefault(s => s.IncidentScene == Scenes[0]);
            if (scene != null)
            {
                foreach (com.drarezo.operator112.gamelogic.onsite.OnsiteItemObject item in scene.Onsite.onsiteItems)
                {
                    var dbInjured = item as global::com.drarezo.operator112.gamelogic.onsite.InjuredObject;
                    if (dbInjured != null && dbInjured.injured.id == id)
                    {
                        dbInjured.injured.hp = 0f;
                        break;
                    }
                }
            }
            return true;
        }

        #endregion
        /// <summary>
        /// Signature of the solve and fail events; the calls in this class ignore the Scene it
        /// returns.
        /// </summary>
        public delegate Scene SceneDelegate(string id);
    }
}
