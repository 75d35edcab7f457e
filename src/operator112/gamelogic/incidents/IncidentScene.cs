/*
 * Models one scene of a running incident: its location, the onsite items teams must work through,
 * the opinion effects, the after-action report and how the scene ends. Init must run first. It
 * executes the template's property scripts on the scene, builds each element group in two passes
 * (create and map ids, then execute properties and link back) and collects the work items into
 * onsiteItems. It then resolves the location from the template, a POI or a shared location
 * cluster. Afterwards, Solve, Burn, Ignore and TimeOut set solveType and raise onSceneEnd, while
 * the AddAar methods feed the messages that GenerateAAR joins into report text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using UnityEngine;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentScene : IncidentElementBase, IDispatcherReport
    {
        /// <summary>
        /// Final state of the scene; IN_PROGRESS is the initial value until one of the ending
        /// methods overwrites it.
        /// </summary>
        public enum SolveType
        {
            TIMEOUT,
            IGNORED,
            NO_REACTION,
            SOLVED,
            IN_PROGRESS,
            BURNED,
            MERGED
        }

        private static CityDataFuncLibrary CITY_FUNC = new CityDataFuncLibrary();

        public const PoiType DEFAULT_POI = PoiType.ROAD;

        public const string c_911 = "c_911";

        public IncidentScene.SolveType solveType = SolveType.IN_PROGRESS;
        public IncidentInstance incident;
        public bool needRestartLocationOnSpawn;
        private Location location;
        public string locationClusterName;
        public float roadBlock;
        public bool onMove;
        public float avoidPolice;
        public float canStop;
        public float maxSpeed;
        public bool scripted;
        public bool ignorable = true;
        public bool isSolvable = true;
        public float correctAnswer;
        public string iconMap;
        public string moveTo;
        public bool easyCatch;
        public bool horde;
        public int howManyZombiInHord;
        public HordeFightScene hordeFightScene;
        public bool flood;
        public float searchWork;
        public float searchArea;
        public string searchSceneId;
        public string vehicle;
        /// <summary>
        /// Defaults to 600 unless the template's property scripts change it during Init.
        /// </summary>
        public float timeToReact = 600f;
        public string poi;
        public bool solvableBySpeedCamera;
        public bool dontNotify;
        public List<IncidentOnsiteItem> onsiteItems;
        public BackgroundActivation background = new BackgroundActivation();
        public IncidentWaypoint[] waypoints;
        public IncidentTimer[] timers;
        public AarProxy AAR;
        public string LastAar;

        /// <summary>
        /// Report lines in display order. AddAarText keeps each text at most once by moving a
        /// repeat to the end instead of appending it again.
        /// </summary>
        private List<string> aarMessages = new List<string>();
        public int suspectsInjuredInFight;
        public int teamMembersInjuredInFight;
        public int injuredTransportedToHospital;
        public int injuredDeathsDuringTransport;
        public int injuredDeathsAtOnsite;
        public int suspectsBilled;
        public int injuredHealed;
        public int suspectsTransportedToJail;
        public int suspectsEscaped;

        public List<Squad> allSquadsWhichVisitedOnSite = new List<Squad>();

        /// <summary>
        /// Applied by DiedOnsite to both the ignore and the success opinion for each death at the
        /// site.
        /// </summary>
        public const int INJURED_DEATH_OPINION_PENALTY = -5;

        public int opinionOnIgnore;

        /// <summary>
        /// Backing store for opinionOnSuccess, whose setter also raises maximumOpinionEffect.
        /// </summary>
        private int opinionOnSuccessField;

        public int additionalOpinion;

        public int maximumOpinionEffect;

        /// <summary>
        /// Starts as an empty handler, so it can be raised without subscribers. The bool tells
        /// listeners whether the end is immediate.
        /// </summary>
        public event Action<SolveType, bool> onSceneEnd = (solveType, immediate) => { };
        public event Action onCallIgnore = () => { };
        public JamTree jamTree;
        public bool delayedSpawn;
        public bool spawnedByCall;
        public Scene.SceneType finalSceneType;
        public float finalOpinionEffect;
        Scene.SceneType presetSceneType;
        string presetDescription;
        public Action searchesEnded = () => { };
        public float burnedMeters;
        public string onsiteBackgroundId;
        public delegate void AarUpdated(string aar);
        public AarUpdated OnAar;
        /// <summary>
        /// Incremented by SetDangerousWeaponCount and exposed read-only through DangerousSuspects.
        /// </summary>
        uint dangerousSuspects;
        public List<PoiType> poiTypesRequired = new List<PoiType>();

        public Location Location {
            get {
                return this.location;
            }
            set {
                this.location = value;
            }
        }

        public void SetLocation(Location location) {
            Location = location;
        }

        /// <summary>
        /// True when Init had to make up the id. GetLocKeyPart then uses the generic "scene" key
        /// segment.
        /// </summary>
        public bool isIdGenerated { get; private set; }

        public string Name { get; private set; }
        public bool isCallerScene;
        public bool SolveIfNotSpawned;

        public Vector3 CurrentScenePosition {
            get { return incident.ScenePosition(id); }
        }

        /// <summary>
        /// The setter only ever raises the cap. For example, with a cap of 10, setting 15 lifts the
        /// cap to 15 and logs a warning, while setting 3 leaves it at 10.
        /// </summary>
        public int opinionOnSuccess {
            get {
                return this.opinionOnSuccessField;
            }
            set {
                opinionOnSuccessField = value;
                if (opinionOnSuccessField > maximumOpinionEffect) {
                    if (incident.conversation != null) {
                        UnityEngine.Debug.LogWarningFormat("MaximumOpinionEffect set for call : {0}", incident.conversation.id);
                    }

                    maximumOpinionEffect = opinionOnSuccessField;
                }
            }
        }

        public SceneHints sceneHints { get; private set; }

        public Scene.SceneType SceneType {
            set { presetSceneType = value; }
            get { return presetSceneType; }
        }

        public string CallerSceneTitle { get; set; }
        /// <summary>
        /// Shares storage with Name, so setting Title renames the scene.
        /// </summary>
        public string  Title
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        public string Description
        {
            get
            {
                return presetDescription;

            }
            set
            {
                presetDescription = value;

            }
        }

        public uint DangerousSuspects {
            get { return dangerousSuspects; }
        }

        /// <summary>
        /// Returns false only when breakOnFail is set and no usable location is found, either right
        /// after the scene's own properties run or after all fallbacks are tried. With breakOnFail
        /// off, the scene is returned as initialized even without a location.
        /// </summary>
        public bool Init(int index, IncidentSceneTemplate template,
                         IncidentInstance owner,  bool breakOnFail) {
            incident = owner;
            onsiteBackgroundId = template.onsiteBackgroundId;
            AAR = AarProxy.ForScene(this);
            if (String.IsNullOrEmpty(id)) {
                // For example, incident type "c_fire" at index 2 gives "__c_fire_scene_2".
                id = String.Format("__{0}_scene_{1}", owner.Type.id, index);
                isIdGenerated = true;
            }
            else {
                isIdGenerated = false;
            }

            // Runs the scene's property script first, which can set fields such as Location,
            // locationClusterName or isCallerScene that the later steps read.
            owner.Exec(this, template.properties);

            // An early exit when the properties already produced an unknown location, so no
            // elements are built.
            if (Location != null && Location.unknown && breakOnFail) {
                return false;
            }

            Name = GetLocSceneName(owner.Type, id);

            // First pass: each group gets one fresh element per template entry, typed through
            // onsiteItemType, and its id is registered with the owner. A group whose template is
            // null stays null.
            IncidentSuspect[] suspects = InitGenericIncidentElement(owner,
                                             template.suspects, () => new IncidentSuspect() {
                                                 onsiteItemType = OnsiteItemType.SUSPECT
                                             });
            IncidentInjured[] injured = InitGenericIncidentElement(owner,
                                            template.injured, () => new IncidentInjured() {
                                                onsiteItemType = OnsiteItemType.INJURED
                                            });
            IncidentDead[] dead = InitGenericIncidentElement(owner, template.dead,
                                      () => new IncidentDead() {
                                          onsiteItemType = OnsiteItemType.DEAD
                                      });
            IncidentTechWork[] techWork = InitGenericIncidentElement(owner,
                                              template.techWork, () => new IncidentTechWork() {
                                                  onsiteItemType = OnsiteItemType.TECH
                                              });
            IncidentFireWork[] fireWork = InitGenericIncidentElement(owner,
                                              template.fireWork, () => new IncidentFireWork() {
                                                  onsiteItemType = OnsiteItemType.FIRE
                                              });
            IncidentPoliceWork[] policeWork = InitGenericIncidentElement(owner,
                                                  template.policeWork, () => new IncidentPoliceWork() {
                                                      onsiteItemType = OnsiteItemType.WORK_POLICE
                                                  });
            IncidentMedicalWork[] medicalWork = InitGenericIncidentElement(owner,
                                                    template.medicalWork, () => new IncidentMedicalWork() {
                                                        onsiteItemType = OnsiteItemType.WORK_MEDICAL
                                                    });
            waypoints = InitGenericIncidentElement(owner,
                                                   template.waypoints, () => new IncidentWaypoint() {
                                                        onsiteItemType = OnsiteItemType.WAYPOINT
                                                   });
                                                    // Timers get no onsiteItemType. Timers and waypoints
                                                    // are also never added to onsiteItems below.
                                                    timers =
                                                    InitGenericIncidentElement(owner,
                                                             template.timers, () => new IncidentTimer());
            IncidentSearchWork[] searchWork = InitGenericIncidentElement(owner,
                                                  template.searchWork, () => new IncidentSearchWork() {
                                                      onsiteItemType = OnsiteItemType.ONSITE_SEARCH
                                                  });
            IncidentDefuseBombWork[] defuseBombWork = InitGenericIncidentElement(owner,
                    template.defuseBombWork, () => new IncidentDefuseBombWork() {
                        onsiteItemType = OnsiteItemType.BOMB
                    });

            // Second pass: it runs only after every group's ids are registered with the owner, so
            // all elements of the scene are mapped before any element's properties execute. Person
            // groups also build their person details right after their properties run.
            SetupGenericIncidentElement(owner, suspects, template.suspects, (p) => BuildPersonDetails((IncidentPerson)p));
            SetupGenericIncidentElement(owner, injured, template.injured, (p) => BuildPersonDetails((IncidentPerson)p));
            SetupGenericIncidentElement(owner, dead, template.dead, (p) => BuildPersonDetails((IncidentPerson)p));
            SetupGenericIncidentElement(owner, techWork, template.techWork);
            SetupGenericIncidentElement(owner, fireWork, template.fireWork);
            SetupGenericIncidentElement(owner, policeWork, template.policeWork);
            SetupGenericIncidentElement(owner, medicalWork, template.medicalWork);
            SetupGenericIncidentElement(owner, waypoints, template.waypoints);
            SetupGenericIncidentElement(owner, timers, template.timers);
            SetupGenericIncidentElement(owner, searchWork, template.searchWork);
            SetupGenericIncidentElement(owner, defuseBombWork, template.defuseBombWork);

            // Initializers run against a throwaway element, so only their effects through the
            // owner remain.
            if (template.initializers != null && template.initializers.Length > 0) {
                var mutator = new IncidentElementBase();
                foreach (var init in template.initializers) {
                    owner.Exec(mutator, init.properties);
                }
            }

            // Collects the work items into one list. AddItems skips groups whose template was
            // null.
            onsiteItems = new List<IncidentOnsiteItem>();
            AddItems(suspects);
            AddItems(injured);
            AddItems(dead);
            AddItems(techWork);
            AddItems(fireWork);
            AddItems(policeWork);
            AddItems(medicalWork);
            AddItems(searchWork);
            AddItems(defuseBombWork);
            SetDangerousWeaponCount(suspects);
            // Fallbacks when the properties set no location: a road POI when the template names no
            // POI type, otherwise the named type through owner.AtPOI.
            if (Location == null) {
                if (String.IsNullOrEmpty(template.poiType)) {
                    if (Location == null) {
                        Location = owner.GetPOI(PoiType.ROAD);
                    }
                }
                else {
                    Location = owner.AtPOI(template.poiType);
                }
            }

            // A cluster name makes scenes share one location. The first scene with a given name
            // stores its own location under that name, and later scenes with the same name take
            // that stored location instead of their own.
            if (!String.IsNullOrEmpty(locationClusterName) &&
                    GameManager.instance != null &&
                    GameManager.instance.IncidentSpawner != null)
            {
                if (GameManager.instance.IncidentSpawner.locationCluster.ContainsKey(locationClusterName))
                {
                    Location = GameManager.instance.IncidentSpawner.locationCluster[locationClusterName];
                    if (Location != null) Location.address = GameManager.instance.IncidentSpawner.locationCluster[locationClusterName].address;

                    Debug.Log("IncidentElementBase.cs 532 locationClusterName=" + locationClusterName);

                    if (Location != null)
                    {
                        Debug.Log("IncidentElementBase.cs 534 Location.position=" + Location.position);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Incident: " + id + " has locationCluster: " + locationClusterName + " but dictionary doesn't contain it");

                    Debug.Log("IncidentElementBase.cs 537 locationClusterName=" + locationClusterName);

                    if (Location != null)
                    {
                        Debug.Log("IncidentElementBase.cs 539 Location.position=" + Location.position);
                    }
                    // Stores the current location, which may be null, so the next scene using this
                    // name finds an entry.
                    GameManager.instance.IncidentSpawner.locationCluster[locationClusterName] = Location;
                }
            }



            // Final check after all fallbacks. It fails only when breakOnFail is set.
            if (Location == null || Location.unknown) {
                if (breakOnFail) {
                    UnityEngine.Debug.LogFormat("Couldn't find location needed to start incident: {0}", id);
                    return false;
                }
            }

            // Only a warning is logged; a scene that blocks the road still initializes without a
            // road.
            if (this.roadBlock > 0f
                    &&(Location == null || Location.road == null)
               ) {
                UnityEngine.Debug.LogWarningFormat("Incident {0} of type {1} blocks road, but road is not assigned",
                                                   this.id, owner.Type.id);
            }

            // The caller scene keeps its title in CallerSceneTitle. Operator calls also take a
            // localized description when the key exists. Other calls get an empty Title instead.
            if (isCallerScene) {
                CallerSceneTitle = Title;
                if (IsOperatorCall(owner.Type)) {
                    string value = null;
                    if (LEManager.TryGet(
                            string.Format("incident.{0}.description", owner.Type.id),
                            out value)) {
                        this.Description = value;
                    }
                }
                else {
                    Title = string.Empty;
                }
            }
            // myScene points at itself here, as SetupGenericIncidentElement does for each child
            // element.
            myScene = this;

            // Hints are built last, once elements and location are in place.
            sceneHints = new SceneHints(this, template);
            sceneHints.Evaluate();
            return true;
        }

        bool IsOperatorCall(IncidentType type)
        {
            // Only ids that start with "c_op_" count; a null type returns false.
            return type != null && type.id.StartsWith("c_op_");
        }

        /// <summary>
        /// Counts suspects that have a weapon, aggressiveness of at least 0.8 and a weapon whose
        /// equipment type is marked IsDangers. It adds to the existing counter without resetting
        /// it, so each call counts again.
        /// </summary>
        public void SetDangerousWeaponCount<T>(T[] suspects) where T : IncidentSuspect
        {

            if (suspects == null)
                return;

            foreach (var suspect in suspects)
            {
                if (suspect.weapon != null &&
                    suspect.aggressiveness >= 0.8)
                {
                    if (GameContent.instance.GetEquipmentTypeById(suspect.weapon).IsDangers)
                        dangerousSuspects++;
                }
            }
        }

        /// <summary>
        /// With several scenes the key repeats the scene id, for example
        /// "incident.c_fire.house.house". A single-scene type uses "incident.c_fire.c_fire".
        /// </summary>
        public static string GetLocSceneName(IncidentType owner, string sceneId)
        {
            if (owner.scenes.Length > 1) {
                return LEManager.Get(String.Format("incident.{0}.{1}.{1}", owner.id, sceneId));
            }
            else {
                return LEManager.Get(String.Format("incident.{0}.{0}", owner.id));
            }
        }

        public string GetLocKeyPart() {
            // For example, "incident.c_fire.scene" for a generated id, or "incident.c_fire.house"
            // for a set one.
            return String.Format("incident.{0}.{1}", incident.Type.id, isIdGenerated ? "scene" : id);
        }

        /// <summary>
        /// A null array is ignored.
        /// </summary>
        public void AddItems<T>(params T[] items) where T : IncidentOnsiteItem {
            if (items != null) {
                onsiteItems.AddRange(items);
            }
        }

        /// <summary>
        /// Each item removes only its first occurrence in the list. Items that are absent are
        /// skipped.
        /// </summary>
        public void RemoveItems<T>(params T[] items) where T : IncidentOnsiteItem {
            if (items != null) {
                foreach (var i in items) {
                    onsiteItems.Remove(i);
                }
            }
        }

        /// <summary>
        /// Returns null for a null template, which later steps treat as an empty group. Otherwise
        /// it returns one element per entry with id, end and ignore actions copied and the id
        /// mapped on the owner.
        /// </summary>
        T[] InitGenericIncidentElement<T> (IncidentInstance owner,
                                           GenericIncidentElementTemplate[] reportTemplate,
                                           Func<T> provider
                                          ) where T : IncidentElementBase
        {
            if (reportTemplate == null) {
                return null;
            }

            T[] report = new T[reportTemplate.Length];
            for (int i = 0; i < report.Length; i++) {
                report[i] = provider();
                report[i].id = reportTemplate[i].id;
                report[i].actionOnEnd = reportTemplate[i].actionOnEnd;
                report[i].actionOnIgnore = reportTemplate[i].actionOnIgnore;
                owner.AddIdMapping(report[i].id, report[i]);
            }
            return report;
        }

        void BuildPersonsDetails(IncidentPerson[] persons) {
            for (int i = 0; persons != null && i < persons.Length; i++) {
                var person = persons[i];
                person.BuildPersonDetails();
            }
        }

        void BuildPersonDetails(IncidentPerson person) {
            if (person == null) {
                return;
            }

            person.BuildPersonDetails();
        }

        /// <summary>
        /// Expects elements to be the array that InitGenericIncidentElement built from the same
        /// template, so indexes line up. It returns early on a null template, when elements is also
        /// null.
        /// </summary>
        void SetupGenericIncidentElement<T> (IncidentInstance owner,
                                             T[] elements,
                                             GenericIncidentElementTemplate[] reportTemplate,
                                             System.Action<object> postExecAction = null
                                            ) where T : IncidentElementBase {
            if (reportTemplate == null) {
                return;
            }

            for (int i = 0; i < elements.Length; i++) {
                owner.Exec(elements[i], reportTemplate[i].properties);
                if (postExecAction != null) {
                    postExecAction(elements[i]);
                }
                elements[i].myScene = this;
            }
        }

        /// <summary>
        /// Clears the congestion tracked in jamTree through the shared jam controller. The speed is
        /// passed on unchanged.
        /// </summary>
        public void RemoveCongestion (float speed = 0)
        {
            GameManager.instance.roadblockJamController.ClearCongestion(jamTree, speed);
        }

        /// <summary>
        /// Fires searchesEnded and always returns true.
        /// </summary>
        public bool SolveSearches () {
            searchesEnded();
            return true;
        }

        /// <summary>
        /// The overview section comes first, when enabled, followed by the collected messages one
        /// per line.
        /// </summary>
        public string GenerateAAR()
        {
            var aarBuilder = new StringBuilder();
            GenerateAAROverview(aarBuilder);

            foreach (var message in aarMessages)
                aarBuilder.AppendLine(message);

            return aarBuilder.ToString();
        }

        /// <summary>
        /// Fight details appear only when someone was injured in a fight. Within that block, the
        /// suspect count appears only alongside a team count above zero, and hospital transports
        /// are reported only there. Death lines are added independently of fights.
        /// </summary>
        void GenerateAAROverview(StringBuilder aarBuilder)
        {
            if (!Singleton<Config>.instance.devConfig.incidents.generateAAROverview)
                return;

            if (suspectsInjuredInFight > 0|| teamMembersInjuredInFight > 0)
            {
                aarBuilder.AppendLine(LEManager.Get("text.descriptions.IncidentWork5"));
                aarBuilder.Append(LEManager.Get("text.descriptions.IncidentWork1"));
                aarBuilder.AppendLine(LEManager.Get("text.descriptions.IncidentWork5"));

                if (teamMembersInjuredInFight > 0) {
                    aarBuilder.AppendFormat(LEManager.Get("text.descriptions.IncidentWork2"), teamMembersInjuredInFight);

                    if (suspectsInjuredInFight > 0) {
                        aarBuilder.AppendFormat(LEManager.Get("text.descriptions.IncidentWork4"), suspectsInjuredInFight);
                    }
                }

                if (injuredTransportedToHospital > 0) {
                    aarBuilder.AppendFormat(LEManager.Get("text.descriptions.IncidentWork6"), injuredTransportedToHospital);
                }
            }

            if (injuredDeathsDuringTransport > 0)
            {
                aarBuilder.AppendFormat(LEManager.Get("text.descriptions.IncidentWork7"), injuredDeathsDuringTransport);
            }

            if (injuredDeathsAtOnsite > 0)
            {
                aarBuilder.AppendFormat(LEManager.Get("text.descriptions.IncidentWork8"), injuredDeathsAtOnsite);
            }
        }


        [System.Obsolete("Use version with key")]
        public void AddAarText(string text, bool highlight) {
            // Highlighted text gets a prefix and a suffix, so the same words with and without
            // highlight count as different entries.
            string newText = highlight ?
                             string.Format("{0}- {1}{2}", "<color=#207EBB><b>", text, "</b></color> ") :
                             string.Format("- {0}", text);
            // A repeat is swapped with the last entry instead of being appended. For example,
            // adding A to [A, B, C] gives [C, B, A]. A repeat neither updates LastAar nor calls
            // OnAar.
            var existing = aarMessages.IndexOfString(newText);
            if (existing >= 0) {
                var last = aarMessages[aarMessages.Count - 1];
                aarMessages[existing] = last;
                aarMessages[aarMessages.Count - 1] = newText;
            }
            else {
                aarMessages.Add(newText);
                LastAar = text;
                if (OnAar != null) {
                    OnAar(text);
                }
            }
        }

        public void AddAarFormat(string key, params object[] values) {
            // Keys are looked up under the "text.aar." prefix and filled with the values.
            AddAarText(LEManager.GetFormat("text.aar." + key, values), false);
        }

        public void AddAarReport(string id) {
            // Looks up the type-specific report key, for example "incident.c_fire.aar.arrival",
            // and adds it highlighted.
            string txt = LEManager.Get(string.Format("incident.{0}.aar.{1}", incident.Type.id, id));
            AddAarText(txt, true);
        }

        public void MailsTrigger(OnsiteScene onsite) {
            // Sends the death mail only for exactly one onsite death with no fight injuries, and
            // only when the last dead person at the site is male.
            if (injuredDeathsAtOnsite == 1 &&
                    teamMembersInjuredInFight == 0 &&
                    suspectsInjuredInFight == 0 &&
                    onsite.lastDeadMan.personDetails.appearance.Sex == PeopleEnums.Sex.MALE) {
                LevelDataHelper.AddMail(Mails.DeathIncident(this));
            }
        }

        /// <summary>
        /// Listeners run before the achievement notification.
        /// </summary>
        public void Solve(bool immediate = false) {
            this.solveType = SolveType.SOLVED;
            if (this.onSceneEnd != null) {
                onSceneEnd(this.solveType, immediate);
            }

            AchievementsGranter.NotifySceneResolved(this);
        }

        public void Burn() {
            this.solveType = SolveType.BURNED;
            if (this.onSceneEnd != null) {
                onSceneEnd(this.solveType, false);
            }
        }

        public void Ignore(bool immediate = false) {
            this.solveType = SolveType.IGNORED;
            // The report line records the scene name before listeners are told the scene ended.
            AddAarFormat("aar_ignore_scene", Name);
            if (this.onSceneEnd != null) {
                onSceneEnd(this.solveType, immediate);
            }
        }

        /// <summary>
        /// Each death lowers both outcomes by 5. Because the opinionOnSuccess setter only raises
        /// the cap, lowering it never changes maximumOpinionEffect.
        /// </summary>
        public void DiedOnsite() {
            opinionOnIgnore += INJURED_DEATH_OPINION_PENALTY;
            opinionOnSuccess += INJURED_DEATH_OPINION_PENALTY;
        }

        public void TimeOut() {
            this.solveType = SolveType.TIMEOUT;
            AddAarFormat("aar_timeout_scene");
            if (this.onSceneEnd != null) {
                onSceneEnd(this.solveType, false);
            }
        }

        /// <summary>
        /// Applies every sibling scene's ignore opinion to the incident total and records it as
        /// that scene's final effect. The loop asks for one report line per scene, but AddAarText
        /// keeps the repeated text only once.
        /// </summary>
        public void CallIgnore() {
            foreach (var s in incident.Scenes) {
                s.finalOpinionEffect = s.opinionOnIgnore;
                incident.opinionEffect += s.opinionOnIgnore;
                AddAarFormat("aar_call_ignored");
            }

            if (onCallIgnore != null) {
                onCallIgnore();
            }
        }

        public void UpdateSceneIcon() {
        }

        [ScriptCallable]
        public bool SetBackgroundElement(string element, float value) {
            // Values above 0.5 switch the element on. For example, 1 turns it on, while 0.5 or 0
            // turns it off.
            background[element] = value > 0.5f;
            return true;
        }

        public void UpdateSceneTooltip() {
        }


        public void UpdateSceneName() {
        }

        public string GetIncidentId() {
            return incident.Type.id;
        }

        [ScriptCallable]
        public bool SendMail(string id) {
            // The mail is looked up by id for this scene and queued. The call returns false after
            // queuing.
            LevelDataHelper.AddMail(Mails.Incidents.MailById(id, this));
            return false;
        }
    }
}
