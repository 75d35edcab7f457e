/*
 * Runs one incident's on-site view: a scene root set far off along z holds a background, logic
 * objects built from the incident's items, parked vehicles and their team members, each moved by
 * its own task queue. NewScene creates and places the root, then awaits InitScene. SquadEnter
 * parks a vehicle and queues its arrival, and SquadLeave or SquadKilled send it out again;
 * vehicles, members and spent items go to a per-scene pool keyed by id. UpdateOnsiteItems is the
 * central refresh: it syncs active flags, drops finished items and, once no spawned item is left,
 * solves or ignores the incident. Radio messages, bomb blasts, suspect escapes into a new scene
 * and horde zombie spawning all work on the same shared lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public partial class OnsiteScene : MonoBehaviour, IHord
    {
        /// <summary>
        /// Size of the scene in local units. The scene is centred on its root, so x runs from -8 to
        /// 8 and z from -6.5 to 6.5; RandomPositionAtOnsite and the parking grid both rely on that
        /// layout.
        /// </summary>
        public const float ONSITE_W = 16;
        public const float ONSITE_H = 13;

        /// <summary>
        /// Sorting-order gap between the sprite layers of onsite work. Position offsets span about
        /// +-865 over the scene (x * 100 + z * 10), so a gap of 2000 keeps every layer above the one
        /// below it for all works.
        /// </summary>
        public const int SPRITE_ORDER_STEP = 2000;

        /// <summary>
        /// Local offset of the first scene root. Despite the names, NewScene writes these two
        /// values into z, not y: each new scene sits 100 further along -z than the one before.
        /// </summary>
        private const float START_POINT_Y = -1000f;
        private const float SCENE_OFFSET_Y = -100f;
        /// <summary>
        /// Static, so the count is shared by every OnsiteScene. It is only incremented here, so a
        /// slot freed by a destroyed scene is not reused.
        /// </summary>
        private static int sceneIndex;
        /// <summary>
        /// Items start at x = -2.4, and the parking columns lie to its left, X_OFFSET apart.
        /// </summary>
        private const float X_START_POS = -2.4f;
        private const float X_OFFSET = 2;
        private PseudoRandom rng;

        private readonly float solveTime = 3;

        /// <summary>
        /// Raised with the squad's type whenever a unit is added in SquadEnter or removed in
        /// RemoveUnitAndSquadObjects.
        /// </summary>
        public event Action<OnsiteScene, ManagementObject.ObjectType> UnitAtOnSiteChange;

        /// <summary>
        /// A unit is added as soon as its vehicle starts driving in, but its SquadObject joins
        /// squads only when VehicleEnter runs after the drive, so for a while a unit can be here
        /// without its squad object.
        /// </summary>
        public List<Unit> units = new List<Unit>();
        public List<SquadObject> squads = new List<SquadObject>();
        public List<OnsiteItemObject> onsiteItems = new List<OnsiteItemObject>();
        public List<TeamMemberObject> teamMembers = new List<TeamMemberObject>();
        public List<IncidentWaypoint> waypoints = new List<IncidentWaypoint>();
        public IncidentPerson lastDeadMan;

        private Transform poolParent;
        /// <summary>
        /// Keys are squad ids, team member ids or running counter strings from
        /// SendToOnsitePoolForever. An entry stays in the dictionary after GetFromOnsitePool hands
        /// it back, so ContainsKey also tells whether an object was ever made for that id.
        /// </summary>
        private Dictionary<string, IHasOnsitePrefab> onSitePool = new Dictionary<string, IHasOnsitePrefab>();

        private string OnSiteBackgroundId;
        private OnsiteBackground onsiteBackground;

        public Scene sceneMarker;

        private bool leaving;
        /// <summary>
        /// Count of squads still leaving for a search. LeaveToSearchRoutine decrements it and
        /// solves the scene when it reaches zero.
        /// </summary>
        public int leavingToSearch;

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check, unlike
        /// VehicleEnterOnSite below.
        /// </summary>
        public Action OnOnsiteStatusUpdated = () => { };
        public Action VehicleEnterOnSite;

        /// <summary>
        /// Row spacing of the parking grid. It is fixed by the first vehicle that parks here and
        /// kept for all later ones.
        /// </summary>
        private float parkingOffset;
        private bool useHeavyWeapons;

        public bool UseHeavyWeapons
        {
            get { return useHeavyWeapons; }
            // One-way latch: a false value is ignored, and true is only written while the flag is
            // still false, so once heavy weapons are on they stay on.
            set
            {
                if (useHeavyWeapons == false)
                {
                    if (value == true)
                    {
                        useHeavyWeapons = value;
                    }
                }
            }
        }
        public IncidentScene IncidentScene
        {
            get { return sceneMarker.IncidentScene; }
        }

        public IncidentInstance IncidentInstance
        {
            get { return sceneMarker.IncidentInstance; }
        }

        /// <summary>
        /// Coroutine that builds a scene. resultOnsite.responseObject is set only at the very end,
        /// after InitScene has finished, so a caller must run this coroutine to completion before
        /// reading it.
        /// </summary>
        public static IEnumerator NewScene(IncidentScene scene, Scene sceneMarker, CoroutineResponse<OnsiteScene> resultOnsite)
        {
            GameObject root = new GameObject(string.Format("onsite-{0}", scene.id));
            root.transform.SetParent(MonoBehaviourSingleton<GameManager>.instance.onsiteSceneHolder);
            var sceneScript = root.AddComponent<OnsiteScene>();

            yield return null;

            sceneScript.sceneMarker = sceneMarker;

            // The pool holder is inactive, so any pooled object reparented under it by
            // SendToOnsitePool is hidden with it.
            sceneScript.poolParent = new GameObject("pool").transform;
            sceneScript.poolParent.SetParent(sceneScript.transform);
            sceneScript.poolParent.gameObject.SetActive(false);

            // Example: the third scene built gets z = -1000 + 2 * -100 = -1200.
            root.transform.localPosition = new Vector3(0, 0, START_POINT_Y + sceneIndex * SCENE_OFFSET_Y);
            sceneIndex++;
            yield return sceneScript.InitScene(scene);

            resultOnsite.responseObject = sceneScript;
        }

        private List<OnsiteWork> listOnsiteWork = new List<OnsiteWork>();

        private bool[,] parkingSlotIsEmpty;
        private Dictionary<SquadObject, List<Vector3>> squadObjectToParkingPoints = new Dictionary<SquadObject, List<Vector3>>();
        private Dictionary<SquadObject, Vector2> squadObjectToIndex = new Dictionary<SquadObject, Vector2>();

        public void AddOnsiteWork(OnsiteWork onsiteWork)
        {
            listOnsiteWork.Add(onsiteWork);
        }

        public void RemoveOnsiteWork(OnsiteWork onsiteWork)
        {
            listOnsiteWork.Remove(onsiteWork);
        }

        public IEnumerator InitScene(IncidentScene scene)
        {
            var start = Time.realtimeSinceStartup;

            // Picks the scene's own background id if it has one, otherwise "BasicWater" for a
            // location on water, otherwise "BasicBackground"; a null Location gives the plain
            // background.
            OnSiteBackgroundId = !string.IsNullOrEmpty(scene.onsiteBackgroundId)
                ? scene.onsiteBackgroundId
                : scene.Location != null && scene.Location.IsOnWater
                    ? "BasicWater"
                    : "BasicBackground";

            var position = transform.position;
            // The background is placed 5 units below the root in world y.
            var backgroundPosition = new Vector3(position.x, transform.position.y - 5, transform.position.z);

            // The background is optional by config. GetPoitionForOnsiteItem, GetPathTo and
            // SameArea all read onsiteBackground, so items without explicit coordinates need it.
            if (Config.instance.devConfig.optimizationConfig.OnSiteDoBackground)
            {
                var backgroundGO = SpawnPrefab(transform, OnSiteBackgroundId, OnSiteBackgroundId, backgroundPosition, false);

                onsiteBackground = backgroundGO.GetComponent<OnsiteBackground>();
                onsiteBackground.transform.localScale = Vector3.one;
                scene.background.SetupBackground(onsiteBackground.imagesContainer);
            }
            yield return null;

            // Seeded from the scene id, so RandomPositionAtOnsite draws the same sequence each
            // time a scene with that id is built in the same process.
            rng = new PseudoRandom(scene.id.GetHashCode());

            List<IncidentOnsiteItem> incidentElements = new List<IncidentOnsiteItem>();
            MakeBackground(transform);

            MakeItems(scene);

            // Waypoints are kept in waypoints and get a game object from Make, but Make's waypoint
            // branch builds no logic object, so they never enter onsiteItems.
            if (scene.waypoints != null)
            {
                foreach (var wp in scene.waypoints)
                {
                    waypoints.Add(wp);
                    Make(wp, transform, GetPoitionForOnsiteItem(wp));
                }
            }

            yield return null;

            // Runs after all items exist, so every suspect present at start begins in a
            // WaitForTargetTask.
            foreach (var suspectObject in OnsiteLogic.GetSuspects(this))
            {
                suspectObject.EnqueueTask(new WaitForTargetTask(suspectObject, IncidentScene));
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="item"></param>
        /// <param name="position"></param>
        /// <returns>GameObject of the Item therefore its "hasodjcetScene"</returns>
        public GameObject MakeItem(IncidentOnsiteItem item, Vector3 position)
        {
            // Places the item at the given local position under this scene's root.
            return Make(item, transform, position);
        }

        private void MakeItems(IncidentScene scene)
        {
			//sortiert to blocked
			if(scene.onsiteItems.Any(i => i.blockedBy.Count > 0))
            {

                // SortItems gives each item a blockDepth, and the items are made in that sorted
                // order.
                List<OnsiteLogic.BlockedOnsiteItem> sorted = OnsiteLogic.SortItems(scene.onsiteItems.Nvl().ToList());
                var maxDepth = sorted.Max(i => i.blockDepth);
                // Example: slotSpace = 16 - 2.4 = 13.6; with maxDepth 1, each segment is 13.6 / 2
                // = 6.8 wide. The depth overload of Make still places each item through
                // GetPoitionForOnsiteItem.
                float slotSpace = ONSITE_W - Mathf.Abs(X_START_POS);
                float segmentWidth = slotSpace / (maxDepth + 1);

                foreach (var blockedOnsiteItem in sorted)
                {
                    Make(blockedOnsiteItem.onsiteItem, transform, blockedOnsiteItem.blockDepth, segmentWidth);
                }
            }
			//ist schon sequentell
			else
            {
                foreach (var incidentItem in scene.onsiteItems)
                {
                    Make(incidentItem, transform, GetPoitionForOnsiteItem(incidentItem));
                }
            }

            // Runs once all item objects have been created, in either branch.
            foreach (OnsiteItemObject onsiteItem in onsiteItems)
            {
                onsiteItem.SetBlockingObject();
            }
        }

        public void UpdateHint()
        {
            if (IncidentScene != null && IncidentScene.sceneHints != null)
            {
                IncidentScene.sceneHints.UpdateShowInHint();
            }
        }


        /// <summary>
        /// Returns the new or pooled SquadObject, or null when the unit is already here. Hints and
        /// the scene type view are refreshed even in that case, because those steps run before the
        /// duplicate check.
        /// </summary>
        public SquadObject SquadEnter(Squad squad, Unit unit)
        {
            UpdateOnsiteItems();

            foreach (var onsiteItemObject in onsiteItems)
            {
                if (onsiteItemObject != null && onsiteItemObject.onsiteItem != null)
                {
                    onsiteItemObject.onsiteItem.showInHint = true;
                }
            }

            // Clears any threat on each member, skipping null slots.
            foreach (TeamMember teamMember in squad.members.Where(member => member != null))
            {
                teamMember.ThreatenBy = null;
            }

            UpdateHint();
            sceneMarker.UpdateSceneTypeView();

            //Unit already exist, we do nothing
            if (units.Contains(unit))
            {
                return null;
            }

			sceneMarker.PlayerReacted();

            GameObject squadObject;
            SquadObject logicSquadObject;

            // The id is the squad's name followed by its squadId, so a squad that left and comes
            // back picks up its pooled vehicle instead of spawning a new one.
            string squadId = GetSquadId(squad);
            
            if (onSitePool.ContainsKey(squadId))
            {
                logicSquadObject = GetFromOnsitePool(squadId) as SquadObject;
                // A pooled vehicle's car component is re-linked to its SquadObject before reuse.
                logicSquadObject.car.SetSquad(logicSquadObject);

                squadObject = logicSquadObject.GO;
                squadObject.SetActive(true);
            }
            else
            {
                // A new vehicle spawns at local zero and is moved to its start point a few lines
                // below.
                squadObject = SpawnPrefab(transform, squad.VehicleType.OnsiteModel, squad.squadId, Vector3.zero, true);
                logicSquadObject = new SquadObject(squad, this, squadObject, squadObject.GetComponent<OnsiteCar>());
            }
            // isEnteringOnSite stays true until VehicleEnter runs. While it is set, SquadLeave and
            // CanInterruptScene refuse this squad.
            squad.isEnteringOnSite = true;
            squad.isLeavingOnSite = false;

            var boxCollider = squadObject.gameObject.GetComponent<BoxCollider>();

            Vector3 startPosition;
            int index_x, index_y;
            // The collider's x size is used as width and its z size as length. Width can only
            // widen the rows when this is the first vehicle; length moves the start point further
            // left.
            var fleetPoints = GiveVehicleStartPoint(boxCollider.size.x, boxCollider.size.z, out startPosition, out index_x, out index_y);
            squadObject.transform.localPosition = startPosition;

            // The drive path is stored per SquadObject so VehicleLeave can drive it back. On a
            // duplicate the old path is kept and an error is logged.
            if (!squadObjectToParkingPoints.ContainsKey(logicSquadObject))
            {
                squadObjectToParkingPoints.Add(logicSquadObject, fleetPoints);
            }
            else
            {
                Debug.LogError("squad object: " + logicSquadObject.squad.Name + " already at onsite " + name);
            }

            if (!squadObjectToIndex.ContainsKey(logicSquadObject))
            {
                squadObjectToIndex.Add(logicSquadObject, new Vector2(index_x, index_y));
            }

            unit.atOnsite = this;
            units.Add(unit);
            if (UnitAtOnSiteChange != null)
            {
                UnitAtOnSiteChange(this, unit.Squad.Type);
            }


            // Queue order: drive in along the two-point path, then VehicleEnter adds the squad to
            // squads, then CheckForNewTasks looks for the squad's work.
            logicSquadObject.EnqueueTask(new Vector3MoveTask(logicSquadObject.GetTaskExecuter(), fleetPoints, null, false));
            logicSquadObject.EnqueueTask(new CallFunctionTask(() => VehicleEnter(logicSquadObject, unit)));

            //Aufträge von Squad müssen gefunden werden!!
            logicSquadObject.EnqueueTask(new CheckForNewTasks(logicSquadObject, this));


            if (IncidentScene != null)
            {
                IncidentScene.AddAarFormat("aar_squad_arrive_onsite", unit.Squad.Name);
            }

            AchievementsGranter.NotifySquadEnterIncident(unit.Squad, this);

            return logicSquadObject;
        }

        /// <summary>
        /// Parking is a grid of slots left of X_START_POS, where the items begin: columns X_OFFSET
        /// apart, the one nearest the items first, and rows parkingOffset apart, as wide as the
        /// first vehicle parked here. A vehicle starts just past the left edge in its row and
        /// drives straight to its slot. The path is in world space, so VehicleLeave can drive it
        /// back reversed; the slot is taken here and freed there.
        /// </summary>
        private List<Vector3> GiveVehicleStartPoint(float width, float length, out Vector3 startPosition, out int index_x, out int index_y)
        {
            // The grid is built on the first call. Example with a first vehicle 2.5 wide: columns
            // = floor((8 - 2.4) / 2) = 2, parkingOffset = 2.5, rows = floor(13 / 2.5) = 5, so ten
            // slots; later vehicles keep that row height whatever their width.
            if (parkingSlotIsEmpty == null)
            {
                parkingOffset = Mathf.Max(X_OFFSET, width);
                int columns = Mathf.Max(1, Mathf.FloorToInt((ONSITE_W / 2 - Mathf.Abs(X_START_POS)) / X_OFFSET));
                int rows = Mathf.Max(1, Mathf.FloorToInt(ONSITE_H / parkingOffset));
                parkingSlotIsEmpty = new bool[columns, rows];
                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        parkingSlotIsEmpty[x, y] = true;
                    }
                }
            }

            index_x = 0;
            index_y = 0;
            bool found = false;
            // Column-major search: every row of column 0 is used before column 1, and the first
            // free slot ends both loops through the found flag.
            for (int x = 0; x < parkingSlotIsEmpty.GetLength(0) && !found; x++)
            {
                for (int y = 0; y < parkingSlotIsEmpty.GetLength(1) && !found; y++)
                {
                    if (parkingSlotIsEmpty[x, y])
                    {
                        index_x = x;
                        index_y = y;
                        found = true;
                    }
                }
            }

            // With every slot taken the vehicle shares the first one.
            if (!found)
            {
                Debug.LogWarning("No free parking slot at onsite " + name);
            }
            parkingSlotIsEmpty[index_x, index_y] = false;

            // Example for slot (0, 0) with parkingOffset 2.5: z = 6.5 - 2.5 * 0.5 = 5.25, parking
            // x = -2.4 - 2 * 0.5 = -3.4, and start x = -8 - length.
            float z = ONSITE_H / 2 - parkingOffset * (index_y + 0.5f);
            Vector3 parkingPosition = new Vector3(X_START_POS - X_OFFSET * (index_x + 0.5f), 0, z);
            startPosition = new Vector3(-ONSITE_W / 2 - length, 0, z);

            return new List<Vector3> { transform.TransformPoint(startPosition), transform.TransformPoint(parkingPosition) };
        }

        /// <summary>
        /// Runs from the task queue when the drive in ends. It clears isEnteringOnSite and records
        /// the squad as having visited; UpdateOnsiteItems later uses that record to choose between
        /// Solve and Ignore.
        /// </summary>
        private void VehicleEnter(SquadObject squadObject, Unit unit)
        {
            this.squads.Add(squadObject);
            squadObject.squad.isEnteringOnSite = false;
            IncidentScene.allSquadsWhichVisitedOnSite.Add(unit.Squad);
            UpdateOnsiteItems();
            OnOnsiteStatusUpdated();

            if (VehicleEnterOnSite != null)
            {
                VehicleEnterOnSite();
            }
        }

        /// <summary>
        /// The order matters: TryRunAwayWithSuspects runs while the killed squad is still in
        /// squads, so it counts toward the all-killed test, and only then does SquadRemove drop it.
        /// </summary>
        public void SquadKilled(Squad squad)
        {
            SquadObject squadObject = squads.First(s => s.squad == squad);
            if (squadObject != null)
            {
                squadObject.squad.InvokeSquadKilled();

                // A medical squad carrying injured, or an arresting squad carrying suspects, drops
                // all its transported item objects.
                if (SquadInfo.IsMedical(squad) && squad.InjuredInVehicle.FirstOrDefault() != null)
                {
                    squad.RemoveAllTransportedOnsiteItemObject();
                }

                if (SquadInfo.CanArrest(squad) && squad.SuspectsInVehicle.FirstOrDefault() != null)
                {
                    squad.RemoveAllTransportedOnsiteItemObject();
                }

                TryRunAwayWithSuspects();

                SquadRemove(squadObject);
            }
        }

        /// <summary>
        /// Three paths. With a leaveAction, the action, leave-line cleanup and removal are queued
        /// in that order. A killed squad is removed at once with the lost-fight entry. Otherwise
        /// the removal is queued so it runs after a drive already queued. A queued removal that is
        /// interrupted clears isLeavingOnSite through LeavingAborted.
        /// </summary>
        private void SquadRemove(SquadObject squadObject, Action leaveAction = null)
        {
            if (leaveAction != null)
            {
                squadObject.EnqueueTask(new CallFunctionTask(leaveAction));
                squadObject.EnqueueTask(new CallFunctionTask(() => { squadObject.DestroyLeaveLines(); }));

                squadObject.EnqueueTask(new CallFunctionTask(action: () => RemoveUnitAndSquadObjects(squadObject), interruptAction: () => LeavingAborted(squadObject)));
            }
            else if (squadObject.squad.IsKilled)
            {
                IncidentScene.AddAarFormat("aar_onsite_lost_fight", squadObject.squad.Name, IncidentScene.Name);
                RemoveUnitAndSquadObjects(squadObject);
            }
            else
            {
                squadObject.EnqueueTask(new CallFunctionTask(action: () => RemoveUnitAndSquadObjects(squadObject), interruptAction: () => LeavingAborted(squadObject)));
                IncidentScene.AddAarFormat("aar_squad_leave_onsite", squadObject.squad.Name);
            }
        }

        private void RemoveUnitAndSquadObjects(SquadObject squadObject)
        {
            squads.Remove(squadObject);

            // If the removed squad was in a notified list and other squads remain there, the first
            // one left repeats the radio request, so the request does not go quiet when the squad
            // that made it goes.
            if (notifiedMedRequiredList.Remove(squadObject) && notifiedMedRequiredList.Count > 0)
            {
                notifiedMedRequiredList[0].squad.unit.TellOnRadioMedReq();
            }
            if (notifiedPolRequiredList.Remove(squadObject) && notifiedPolRequiredList.Count > 0)
            {
                notifiedPolRequiredList[0].squad.unit.TellOnRadioPoliceReq();
            }

            if (notifiedPolTransportNeededList.Remove(squadObject.squad) && notifiedPolTransportNeededList.Count > 0)
            {
                notifiedPolTransportNeededList[0].unit.TellOnRadioPolTransReq();
            }
            if (notifiedMedTransportNeededList.Remove(squadObject.squad) && notifiedMedTransportNeededList.Count > 0)
            {
                notifiedMedTransportNeededList[0].unit.TellOnRadioMedTransReq();
            }


            squadObject.squad.isLeavingOnSite = false;

            // A squad whose unit is not in units leaves units and the change event untouched.
            Unit squadUnit = units.FirstOrDefault(u => u.Squad == squadObject.squad);
            if (squadUnit != null)
            {
                squadUnit.atOnsite = null;
                units.Remove(squadUnit);
                if (UnitAtOnSiteChange != null)
                {
                    UnitAtOnSiteChange(this, squadUnit.Squad.Type);
                }
            }

            // The parking slot itself is freed in VehicleLeave, not here.
            squadObjectToIndex.Remove(squadObject);
            squadObjectToParkingPoints.Remove(squadObject);

            // Pooled under the squad id so a later SquadEnter of the same squad can reuse it.
            SendToOnsitePool(GetSquadId(squadObject.squad), squadObject, true);
        }

        private void LeavingAborted(SquadObject squadObject)
        {
            squadObject.squad.isLeavingOnSite = false;
        }

        private void TryRunAwayWithSuspects()
        {
            // Only police and army squads count, and allSquadsKilled is also true when there are
            // none, since 0 == 0. Example: one killed police squad and two runnable suspects of
            // one faction lead to an escape with suspectsEscaped += 2; with three factions nobody
            // escapes.
            var squadObjects = this.squads.Where(s => s.squad.Type == ManagementObject.ObjectType.POLICE || s.squad.Type == ManagementObject.ObjectType.ARMY).ToList();
            var allSquadsKilled = squadObjects.Count(s => s.squad.IsKilled) == squadObjects.Count;
            int numberOfSuspectsWhichCanRunAway = GetSuspectsThatCanRunAway().Count;
            int faction = GetFactionCount();
            if (!(allSquadsKilled && numberOfSuspectsWhichCanRunAway > 0 && faction <= 2))
            {
                return;
            }

            if (IncidentScene != null)
            {
                IncidentScene.suspectsEscaped += numberOfSuspectsWhichCanRunAway;
            }
            // Started on the shared CoroutineRunner rather than this component, so
            // StopAllCoroutines in DestroyOnsite does not stop it.
            MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(SpawnRunAwayIncident());
        }

        private IEnumerator SpawnRunAwayIncident()
        {
            var scene = new CoroutineResponse<Scene>();

            // The final-chase follow-up id is used when the incident type is the final chase, or
            // when this scene is itself that follow-up, so a second escape leads to the same id
            // again.
            bool finalChase = sceneMarker.IncidentScene.incident.Type.id.Equals("c_op_final_chase") || sceneMarker.IncidentScene.id.Equals(Config.instance.devConfig.game.specialIncidents.incidentOccuringWhenSuspectRunAwayFromFinalChase);
            string sceneId = finalChase ? Config.instance.devConfig.game.specialIncidents.incidentOccuringWhenSuspectRunAwayFromFinalChase : Config.instance.devConfig.game.specialIncidents.incidentOccuringWhenSuspectRunAway;

            // Spawns the new scene at this marker's position with this scene's water flag;
            // scene.responseObject is read only after this yield.
            yield return sceneMarker.incident.SpawnSceneById(sceneId, scene, false, sceneMarker.transform.position, IncidentScene.Location.IsOnWater);

            List<SuspectObject> suspects = GetSuspectsThatCanRunAway();
            // Non-suspect items whose WillRun is ALWAYS escape together with the suspects.
            List<OnsiteItemObject> onSiteItemThatCanRunAway = onsiteItems.Where(i => i.WillRun == WillRun.ALWAYS && !OnsiteLogic.IsSuspect(i)).ToList();

            // Each suspect is rebuilt in the new onsite from its data item, the data moves from
            // this IncidentScene to the new one, and the old object leaves onsiteItems, flagged to
            // hide once pooled. Escaping suspects also get aggressiveness 1.
            foreach (var suspect in suspects)
            {
                suspect.onsiteItem.RestartPosition();
                suspect.suspect.aggressiveness = 1;
                scene.responseObject.Onsite.Make(suspect.onsiteItem, scene.responseObject.Onsite.transform, GetPoitionForOnsiteItem(suspect.onsiteItem));

                scene.responseObject.IncidentScene.AddItems(suspect.onsiteItem);
                IncidentScene.RemoveItems(suspect.onsiteItem);

                onsiteItems.Remove(suspect);

                suspect.hideAfterMovingToPool = true;
                IncidentScene.AddAarFormat("aar_suspect_escape", suspect.suspect.personDetails.FullName);
            }

            foreach (var item in onSiteItemThatCanRunAway)
            {
                item.onsiteItem.RestartPosition();
                scene.responseObject.Onsite.Make(item.onsiteItem, scene.responseObject.Onsite.transform, GetPoitionForOnsiteItem(item.onsiteItem));
                scene.responseObject.IncidentScene.AddItems(item.onsiteItem);
                IncidentScene.RemoveItems(item.onsiteItem);

                onsiteItems.Remove(item);

                item.hideAfterMovingToPool = true;
            }
            scene.responseObject.UpdateSceneIcon();
            scene.responseObject.UpdateSceneType();

            //update suspects task queues to give the player a chance to arrest the suspect
            scene.responseObject.Onsite.UpdateOnsiteItems();
            // Every suspect of the new scene, not only the escapees, gets a WaitForTargetTask
            // queued.
            foreach (var suspect in OnsiteLogic.GetSuspects(scene.responseObject.Onsite))
            {
                suspect.EnqueueTask(new WaitForTargetTask(suspect, scene.responseObject.IncidentScene));
            }

            // Pooled under counter keys; nothing in this class fetches them back by id.
            MoveToOnsitePool(suspects);
            MoveToOnsitePool(onSiteItemThatCanRunAway);

            yield return new WaitForEndOfFrame();
            // With the runners gone, this refresh can now solve or ignore the old scene.
            UpdateOnsiteItems();
            yield return new WaitForEndOfFrame();

            // Walks backwards, so a work that removes itself through RemoveOnsiteWork does not
            // shift entries still to be visited.
            for (int i = listOnsiteWork.Count - 1; i >= 0; i--)
            {
                listOnsiteWork[i].CheckAndDeleteIfNeed();
            }

            if(IncidentScene != null && IncidentScene.sceneHints != null)
            {
                // For each SUSPECT_ESCAPE hint of this scene, one ARMED police hint is added to
                // the new scene.
                foreach (HintDetails hint in IncidentScene.sceneHints.hints)
                {
                    if (hint.type == HintType.SUSPECT_ESCAPE)
                    {                     
                        if (scene.responseObject.IncidentScene != null && scene.responseObject.IncidentScene.sceneHints != null)
                        {
                            scene.responseObject.IncidentScene.sceneHints.hints.Add(new HintDetails(HintType.ARMED, SceneHints.GetLeString("armed2"), 5, Scene.SceneType.POLICE));
                        }
                        else
                        {
                            Debug.LogError("Shoud not hapend scene.responseObject.IncidentScene!=null && scene.responseObject.IncidentScene.sceneHints != null");
                        }
                    }
                }

                if (scene.responseObject.Onsite.sceneMarker != null)
                {
                    scene.responseObject.Onsite.sceneMarker.UpdateSceneIcon();
                    scene.responseObject.Onsite.sceneMarker.UpdateSceneTypeView();
                }
                else
                {
                    Debug.LogError("shoud not hapend this.sceneMarker == null");
                }
            }
            else
            {
                Debug.LogError("shoud not hapend his.IncidentScene == null && this.IncidentScene.sceneHints == null");
            }

            // The escape message goes to the district's dispatcher only when the district has one.
            if (IncidentScene.Location.district.DistrictDispatcher != null)
            {
                MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.TellInRadioMessageDispatcher("escape", IncidentScene.Location.district.DistrictDispatcher.Controller.DispatcherPerson);
            }
        }

        /// <summary>
        /// Ignored while the squad is entering, already leaving or immobilized. If CanLeaveScene
        /// allows it the vehicle drives out at once; otherwise the squad waits and this method is
        /// called again from its queue.
        /// </summary>
        public void SquadLeave(SquadObject squadObject, Action leaveAction = null, Vector3? leavePosition = null)
        {
            if (squadObject.squad.isEnteringOnSite || squadObject.squad.isLeavingOnSite)
            {
                return;
            }

            if (squadObject.squad.unit.IsImmobilized)
            {
                return;
            }

            if (CanLeaveScene(squadObject.squad))
            {
                squadObject.squad.isLeavingOnSite = true;
                // VehicleLeave aborts the queue and enqueues the drive out, so whatever
                // SquadRemove queues next runs after the vehicle has driven off.
                VehicleLeave(squadObject);

                SquadRemove(squadObject, leaveAction);
            }
            else
            {
                //Update Wait To Leave Task

                if (squadObject.CurrentTask is WaitToLeaveTask)
                {
                    if (leaveAction != null)
                    {
                        squadObject.interventionInterruptedFor = leaveAction;
                        if (leavePosition != null)
                        {
                            StartCoroutine(squadObject.SpawnLeaveLine(leavePosition.Value));
                        }
                    }
                    return;
                }

                squadObject.interventionInterruptedFor = leaveAction;

                squadObject.AbortAllTasks();
                if (leavePosition != null)
                {
                    StartCoroutine(squadObject.SpawnLeaveLine(leavePosition.Value));
                }

                squadObject.EnqueueTask(new WaitToLeaveTask(squadObject, this));
                // The lambda reads interventionInterruptedFor at run time, not now, and re-enters
                // SquadLeave, which then passes the CanLeaveScene test or starts another wait.
                squadObject.EnqueueTask(new CallFunctionTask(() => SquadLeave(squadObject, squadObject.interventionInterruptedFor)));

                // Each member on foot drops its tasks and restarts with FindWorkTask.
                foreach (TeamMemberObject teamMemberObject in squadObject.spawnedTeamMembers)
                {
                    teamMemberObject.GetTaskExecuter().AbortAllTasks();

                    teamMemberObject.GetTaskExecuter().EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, IncidentScene));
                }
            }
        }

        /// <summary>
        /// Restarts the work search of every spawned member of every squad; UpdateOnsiteItems calls
        /// it when a blocker changes.
        /// </summary>
        public void ReFindWorkTasks()
        {
            foreach (var squadObject in this.squads)
            {
                foreach (TeamMemberObject teamMemberObject in squadObject.spawnedTeamMembers)
                {
                    teamMemberObject.GetTaskExecuter().AbortAllTasks();

                    teamMemberObject.GetTaskExecuter().EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, IncidentScene));
                }
            }
        }

        private void VehicleLeave(SquadObject squadObject)
        {
            squadObject.AbortAllTasks();


            // Reverses the stored [start, parking] path in place to [parking, start].
            // RemoveUnitAndSquadObjects drops the entry afterwards, so the same list is not
            // reversed a second time.
            squadObjectToParkingPoints[squadObject].Reverse();

            // The slot is freed as the drive out starts, so a vehicle arriving meanwhile can take
            // it.
            parkingSlotIsEmpty[(int)squadObjectToIndex[squadObject].x, (int)squadObjectToIndex[squadObject].y] = true;

            squadObject.EnqueueTask(new Vector3MoveTask(squadObject.GetTaskExecuter(), squadObjectToParkingPoints[squadObject], null, false));

            OnOnsiteStatusUpdated();
        }

        public void SquadLeave(Squad squadToLeave, Action leaveAction = null, Vector3? leavePosition = null)
        {
            SquadObject squadObject = squads.FirstOrDefault(s => s.squad == squadToLeave);
            if (squadObject != null)
            {
                SquadLeave(squadObject, leaveAction, leavePosition);
            }
        }

        /// <summary>
        /// Starts the hospital transport first, then logs how many the squad carries.
        /// </summary>
        public void LeaveWithInjured(SquadObject squadObject)
        {
            LeaveWithTransport(squadObject, PoiType.HOSPITAL);

            var squad = squadObject.squad;
            IncidentScene.AddAarFormat("aar_squad_leave_injured", squad.Name, squad.TransportCount);
        }

        public void LeaveToSearch(SquadObject squadObject)
        {
            StartCoroutine(LeaveToSearchRoutine(squadObject));
        }

        /// <summary>
        /// Resolves the search; if it yields a scene, the unit is moved there. The counter drops
        /// whether or not a scene was found, and the last squad to return solves this scene.
        /// </summary>
        public IEnumerator LeaveToSearchRoutine(SquadObject squadObject)
        {
            CoroutineResponse<Scene> resultScene = new CoroutineResponse<Scene>();
            yield return sceneMarker.search.ResolveSearch(resultScene, false);

            Scene scene = resultScene.responseObject;

            if (scene != null)
            {
                GameManager gameManager = MonoBehaviourSingleton<GameManager>.instance;
                gameManager.MoveUnitsToScene(new List<Unit>()
                    {
                        squadObject.squad.unit
                    }, 
                    scene);
            }

            leavingToSearch--;

            if (leavingToSearch == 0)
            {
                IncidentScene.Solve();
            }
        }

        public void LeaveWithSuspects(SquadObject squadObject)
        {
            LeaveWithTransport(squadObject, PoiType.POLICE_STATION);

            var squad = squadObject.squad;
            IncidentScene.AddAarFormat("aar_squad_leave_suspect", squad.Name, squad.TransportCount);
        }

        /// <summary>
        /// Hospital trips add a radio message after the transport starts. For a type other than the
        /// three listed, transportTask stays null when handed to TryTransportToPOI.
        /// </summary>
        public void LeaveWithTransport(SquadObject squadObject, PoiType poiType)
        {
            Unit unitToLeave = squadObject.squad.unit;

            if (unitToLeave == null)
            {
                Debug.LogFormat("no unit is leaving onsite for squad {0}", squadObject.squad.Name);
                return;
            }

            TransportToPOITask transportTask = null;
            Action afterTransportStarts = null;

            switch (poiType)
            {
                case PoiType.HOSPITAL:
                    {
                        transportTask = new TransportToHospitalTask(unitToLeave, sceneMarker);
                        afterTransportStarts = () =>
                        {
                            unitToLeave.TellOnRadioMedTransport();
                        };
                    }
                    break;
                case PoiType.POLICE_STATION:
                    {
                        transportTask = new TransportToPoliceStationTask(unitToLeave, sceneMarker);
                    }
                    break;
                case PoiType.FIRE_STATION:
                    {
                        transportTask = new TransportToFireStationTask(unitToLeave, sceneMarker);
                        break;
                    }
                default:
                    break;
            }
            unitToLeave.TryTransportToPOI(transportTask);
            if (afterTransportStarts != null)
            {
                afterTransportStarts();
            }

            // Items are refreshed because the transport may have taken items off the scene.
            UpdateOnsiteItems();
        }

        public void CenterOnsiteOverview()
        {
            Camera onsiteCam = MonoBehaviourSingleton<CameraManager>.instance.OnsiteCamera.Cam;
            if (onsiteCam == null)
            {
                Debug.LogWarning("No onsite camera on scene - you need to add it");
                return;
            }

            // Unity's overloaded equality makes this false once the component is destroyed. The
            // camera is placed 10 units above the scene root.
            if (this != null && this.gameObject != null)
            {
                onsiteCam.transform.position = this.gameObject.transform.position + new Vector3(0f, 10f, 0f);
            }
        }

        /// <summary>
        /// Example: squads A and B are both staying and injured are present; A may go, because B
        /// stays. If B is leaving, A may not go and, when asked, a throttled radio message says so.
        /// </summary>
        public bool CanInterruptScene(Squad squad, bool tellThatYouCantLeave = false)
        {
            if (squad.isEnteringOnSite || squad.isLeavingOnSite)
            {
                return false;
            }

            if (squad.unit.IsImmobilized)
            {
                return false;
            }

            // With no injured, no items or an active search, any squad past the first two checks
            // may go.
            if (OnsiteLogic.GetInjuredCount(this) == 0 || onsiteItems.Count == 0 || sceneMarker.search != null)
            {
                return true;
            }

            // This flag only decides whether the warning below is logged; the result depends on
            // the second count alone.
            bool needMoreThanOneSquadForSolve = false;

            if (squads != null)
            {
                if (this.squads.Count(s => s.squad != null && s.squad.isLeavingOnSite == false) > 1)
                {
                    needMoreThanOneSquadForSolve = true;
                }
            }

            if (squads != null && this.squads.Count(s => s.squad != null && s.squad.isLeavingOnSite == false && s.squad != squad) >= 1)
            {
                if (!needMoreThanOneSquadForSolve)
                {
                    Debug.LogWarning("OnsiteScen.cs CanInterruptScene change squads.Count(s=>s.squad.isLeavingOnSite == false) > 1 to squads.Count(s => s.squad.isLeavingOnSite == false && s.squad != squad) >= 1");
                }
                return true;
            }

            if (tellThatYouCantLeave)
            {
                CheckIfNeedSayTellOnRadioCantInj(squad);
            }
            return false;
        }

        /// <summary>
        /// A squad that is not in squads may always leave.
        /// </summary>
        public bool CanLeaveScene(Squad squad)
        {
            foreach (SquadObject squadObject in squads)
            {
                if (squadObject.squad == squad)
                {
                    return CanLeaveScene(squadObject);
                }
            }
            return true;
        }

        public bool CanLeaveScene(SquadObject squadObject)
        {
            // True only when none of the squad's team members is out of the vehicle, so a squad
            // with members on foot cannot leave yet.
            bool atLeasOneSpawnedOfficer = squadObject.spawnedTeamMembers.Count == 0;
            bool result = atLeasOneSpawnedOfficer && CanInterruptScene(squadObject.squad);

            return result;
        }

        /// <summary>
        /// this function should say on radio cant interpued
        /// </summary>
        public void CheckIfNeedSayTellOnRadioCantInj(Squad squad)
        {
            // Throttled to once per configured interval. timeLastTellOnRadioCantInj starts at
            // float.MinValue, so the first call always speaks.
            if (OnsiteLogic.GetInjuredCount(this) > 0)
            {
                if (Time.time - timeLastTellOnRadioCantInj > Config.instance.devConfig.game.radioHowOffenSayTellOnRadioCantInj)
                {
                    timeLastTellOnRadioCantInj = Time.time;

                    if (squad != null && squad.unit != null)
                    {
                        squad.unit.TellOnRadioCantInj();
                    }
                    else
                    {
                        Debug.LogError("CheckIfNeedSayTellOnRadioCantInj else squad != null && squad.unit != null");
                    }
                }
            }
        }

        private float timeLastTellOnRadioCantInj = float.MinValue;

        private bool tellInRadioDoctorNeeded;

        public void TellInRadioDoctorNeeded()
        {
            // Speaks once per scene through the first squad's unit; the flag is not reset in this
            // class.
            if (!tellInRadioDoctorNeeded && squads != null && squads.Count > 0 && squads[0].squad != null)
            {
                tellInRadioDoctorNeeded = true;
                Squad s = squads[0].squad;
                s.unit.TellOnRadioDoctorNeeded();
            }
        }

        private bool wasTellOnRadioAttacked;

        public void TellOnRadioAttacked()
        {
            // Speaks once through the first unit. The flag is set only when a unit exists, so a
            // call with no units leaves the next call free to speak.
            if (units.Count > 0)
            {
                if (!wasTellOnRadioAttacked)
                {
                    units[0].TellOnRadioAttacked();
                }
                wasTellOnRadioAttacked = true;
            }
        }


        /// <summary>
        /// Falls back to the "ve_poltrans" prefab when prefabName spawns nothing. The object is
        /// named "prefab-object", parented without keeping its world position, reset to unit scale,
        /// then placed by local or world position.
        /// </summary>
        private static GameObject SpawnPrefab(Transform parent, string prefabName, string objectName, Vector3 position, bool localPosition = true)
        {
            var obj = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn(prefabName);
            if (obj == null)
            {
                obj = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("ve_poltrans");
            }
            obj.name = string.Format("{0}-{1}", prefabName, objectName);
            obj.transform.SetParent(parent, false);
            obj.transform.localScale = Vector3.one;

            if (localPosition)
            {
                obj.transform.localPosition = position;
            }
            else
            {
                obj.transform.position = position;
            }

            return obj;
        }

        /// <summary>
        /// Renames the object back to the plain prefab name, undoing SpawnPrefab's naming, before
        /// returning it; a null object or empty name is skipped.
        /// </summary>
        private static void DespawnPrefab(string prefabName, GameObject go)
        {
            if (go != null && !string.IsNullOrEmpty(prefabName))
            {
                go.name = prefabName;
                PrefabsDatabase.Despawn(go);
            }
        }


        /// <summary>
        /// Fixed floor quad: rotated 90 degrees about x so it lies flat, scaled by 9 and moved 1.6
        /// toward -z.
        /// </summary>
        private static void MakeBackground(Transform parent)
        {
            GameObject background = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("background");
            background.name = "background";
            background.transform.SetParent(parent);
            background.transform.localScale = new Vector3(9f, 9f, 1f);
            background.transform.localRotation = Quaternion.Euler(90, 0, 0);
            background.transform.localPosition = new Vector3(0f, 0f, -1.6f);
        }

        /// <summary>
        /// The item is placed through GetPoitionForOnsiteItem, the same as in the plain overload.
        /// </summary>
        private void Make(IncidentOnsiteItem onsiteItem, Transform parent, int blockDepth, float segmentWidth)
        {
            float leftPosition = X_START_POS + blockDepth * segmentWidth;
            float rightPosition = leftPosition + segmentWidth;
            float stretchFactor = 0.15f;
            rightPosition -= rightPosition * stretchFactor;

            Make(onsiteItem, parent, GetPoitionForOnsiteItem(onsiteItem));
        }

        /// <summary>
        /// The prefab is chosen by the item's runtime type. Each branch wraps the data in its
        /// matching logic object, links it to the prefab's component and records it in both
        /// onsiteItems and listOnsiteItemObjectMake, which the ActivateOnSiteItem methods search.
        /// </summary>
        private GameObject Make(IncidentOnsiteItem onsiteItem, Transform parent, Vector3 position)
        {
            GameObject go = SpawnPrefab(parent, OnsiteLogic.onsitePrefabs[onsiteItem.GetType()], onsiteItem.id, position);
            if (onsiteItem is IncidentDead)
            {
                IncidentDead deadIncident = (IncidentDead)onsiteItem;
                var dead = new DeadObject(deadIncident, this, go);
                go.GetComponent<OnsiteDead>().SetDeadObject(dead);

                onsiteItems.Add(dead);
                listOnsiteItemObjectMake.Add(dead);
            }
            else if (onsiteItem is IncidentInjured)
            {
                IncidentInjured injured = (IncidentInjured)onsiteItem;

                // Any non-zero hpchange makes the injured unstable; otherwise needsHospital
                // decides between heavy and plain. AddInjured always sets needsHospital, so its
                // injured come out heavy or unstable.
                if (Mathf.Abs(injured.hpchange) > 0)
                {
                    injured.onsiteItemType = OnsiteItemType.INJURED_UNSTABLE;
                }
                else
                {
                    injured.onsiteItemType = injured.needsHospital ? OnsiteItemType.INJURED_HEAVY : OnsiteItemType.INJURED;
                }

                // Example: base 10 and hp 40 give 10 * (1 + 60 / 100) = 16; hp 100 gives the base
                // amount and hp 0 doubles it.
                injured.injuryWorkAmount = Config.instance.devConfig.game.injuryBaseWorkAmount * (1 + ((100 - injured.hp) / 100f));
                InjuredObject logicInjured = new InjuredObject(injured, this, go);
                go.GetComponent<OnsiteInjured>().SetInjuredObject(logicInjured);
                go.GetComponent<OnsiteInjured>().SetOnsite(this);
                onsiteItems.Add(logicInjured);
                listOnsiteItemObjectMake.Add(logicInjured);
            }
            else if (onsiteItem is IncidentSuspect)
            {
                IncidentSuspect szustsecz = (IncidentSuspect)onsiteItem;

                SuspectObject suspect = new SuspectObject(szustsecz, this, go);
                go.GetComponent<OnsiteSuspect>().SetSuspectObject(suspect);

                onsiteItems.Add(suspect);
                listOnsiteItemObjectMake.Add(suspect);
            }
            else if (onsiteItem is IncidentWaypoint)
            {
            }
            else
            {
                OnsiteItemObject item = new OnsiteItemObject(onsiteItem, this, go);
                onsiteItems.Add(item);
                listOnsiteItemObjectMake.Add(item);
            }

            // The game object follows the data's isActive; UpdateIsActiveStateOfOnSiteObjs keeps
            // the two in step afterwards.
            go.SetActive(onsiteItem.isActive);
            return go;
        }

        public static string GetTeamMemberId(TeamMember member)
        {
            // Joins the member's type, full name and hash code, so two members with the same name
            // still get different ids as long as their hash codes differ.
            return string.Format("{0}{1}-{2}", member.GetType(), member.appearance.FullName, member.GetHashCode());
        }

        public static string GetSquadId(Squad squad)
        {
            return string.Format("{0}{1}", squad.Name, squad.squadId);
        }

        /// <summary>
        /// Reuses a pooled member by id or spawns one at its seat in the car, by world position. It
        /// queues a walk to the exit point and then FindWorkTask; the idle handler queues
        /// FindWorkTask again whenever the queue runs empty, so the member keeps looking for work.
        /// </summary>
        public TeamMemberObject MakeTeamMember(TeamMember member, SquadObject squadObject)
        {
            TeamMemberObject memberObject;

            GameObject memberGameObject = null;

            Vector3 initPosition = squadObject.car.TeamMemberCarPos(member);

            string teamMemberId = GetTeamMemberId(member);
            if (onSitePool.ContainsKey(teamMemberId))
            {
                memberObject = GetFromOnsitePool(teamMemberId) as TeamMemberObject;
                memberObject.StatusChangedSetup();
                memberGameObject = memberObject.GO;
                memberGameObject.transform.position = initPosition;
            }
            else
            {
                memberGameObject = SpawnPrefab(transform, OnsiteLogic.onsitePrefabs[member.GetType()], member.appearance.FullName, initPosition, false);
                memberObject = new TeamMemberObject(member, this, memberGameObject, squadObject);
                memberGameObject.GetComponent<OnsiteTeamMember>().SetTeamMemberObject(memberObject);
            }

            Vector3 exitPosition = initPosition + squadObject.car.TeamMemberExitPos(member);

            // The walk starts at the member's current position and ends at the seat plus the car's
            // exit offset.
            memberObject.EnqueueTask(new Vector3MoveTask(memberObject.GetTaskExecuter(), new[] { memberObject.Position, exitPosition }, memberObject, false));
            memberObject.EnqueueTask(new FindWorkTask(memberObject, squadObject, IncidentScene));

            memberObject.GetTaskExecuter().OnTaskIdle += () =>
            {
                SpawnWork(memberObject, squadObject);
            };

            return memberObject;
        }

        private void SpawnWork(TeamMemberObject teamMemberObject, SquadObject squadObject)
        {
            teamMemberObject.EnqueueTask(new FindWorkTask(teamMemberObject, squadObject, IncidentScene));
        }

        /// <summary>
        /// Explicit coordinates map xPos to x and yPos to z at height 0; otherwise the background
        /// picks the spot.
        /// </summary>
        private Vector3 GetPoitionForOnsiteItem(IncidentElementBase onsiteItem)
        {
            if (onsiteItem.xPos != null && onsiteItem.yPos != null)
            {
                return new Vector3(onsiteItem.xPos.Value, 0, onsiteItem.yPos.Value);
            }
            else
            {
                return onsiteBackground.GetSpawnCoordinates(onsiteItem);
            }
        }

        /// <summary>
        /// Without bounds, x comes from the seeded rng: a draw of 0.25 gives 0.25 * 16 - 8 = -4.
        /// With bounds, x uses the unseeded UnityEngine.Random. z always uses the rng: a draw of
        /// 0.5 gives 0.
        /// </summary>
        private Vector3 RandomPositionAtOnsite(float? xMin = null, float? xMax = null)
        {
            float x;
            if (xMin == null || xMax == null)
            {
                x = rng.nextFloat() * ONSITE_W - 8;
            }
            else
            {
                x = Random.Range(xMin.Value, xMax.Value);
            }

            float z = rng.nextFloat() * ONSITE_H - (ONSITE_H / 2);
            Vector3 position = new Vector3(x, 0, z);
            return position;
        }

        private Vector3 RandomPositionNearVehicle(Vector3 vehiclePosition)
        {
            Vector2[] directions = new Vector2[]
            {
                new Vector2(2,2), new Vector2(2,-2), new Vector2(-2,2),new Vector2(-2,-2)
            };
            // The int overload of Random.Range excludes its maximum, so the index is 0 to 3: one
            // of four diagonal offsets of 2 in x and z.
            int index = Random.Range(0, directions.Length);

            return new Vector3(vehiclePosition.x + directions[index].x, vehiclePosition.y,
                vehiclePosition.z + directions[index].y);
        }

        /// <summary>
        /// Reactivates the object and reparents it under this root. The entry stays in the pool,
        /// and an unknown id throws.
        /// </summary>
        public IHasOnsitePrefab GetFromOnsitePool(string id)
        {
            if (onSitePool.ContainsKey(id))
            {
                IHasOnsitePrefab logicObject = onSitePool[id];
                logicObject.GO.SetActive(true);
                logicObject.GO.transform.SetParent(transform);

                return logicObject;
            }
            throw new Exception("no object  with id: "+id+" in onsite pool");
        }

        /// <summary>
        /// The first object registered under an id keeps the key. DespawnFromOnSite runs in every
        /// case; with hide false the game object stays active and where it is.
        /// </summary>
        public void SendToOnsitePool(string id, IHasOnsitePrefab logicObject, bool hide = true)
        {
            if(!onSitePool.ContainsKey(id))
            {
                onSitePool.Add(id, logicObject);
            }

            logicObject.DespawnFromOnSite();
            if (logicObject.GO != null)
            {
                if (hide)
                {
                    logicObject.GO.SetActive(false);
                    logicObject.GO.transform.SetParent(poolParent);
                }
            }
        }

        /// <summary>
        /// Order: sync active flags, check for a fight, drop finished items, then either keep the
        /// scene running or end it, and check for a fight again.
        /// </summary>
        public void UpdateOnsiteItems()
        {
            var objectsShouldHide = new List<OnsiteItemObject>();

            UpdateIsActiveStateOfOnSiteObjs();
            OnSceneFightCheck();

            // Walks backwards because items are removed during the loop. An item goes when its
            // game object is destroyed, when it became inactive after being spawned, or when it is
            // done; inactive ones are hidden once pooled, while done ones that are still active
            // stay visible.
            for (int i = onsiteItems.Count - 1; i >= 0; i--)
            {
                if (onsiteItems[i].GO == null || (((!onsiteItems[i].Active && onsiteItems[i].WasSpawned)) || onsiteItems[i].Done))
                {
                    if (!onsiteItems[i].Active)
                    {
                        onsiteItems[i].hideAfterMovingToPool = true;
                    }

                    objectsShouldHide.Add(onsiteItems[i]);
                    onsiteItems.Remove(onsiteItems[i]);
                    continue;
                }
            }
            MoveToOnsitePool(objectsShouldHide);
            // Any remaining spawned item keeps the scene going: the scene type and listeners are
            // refreshed, blockers are re-evaluated, and any changed blocker restarts every work
            // search.
            if (onsiteItems.Any(i => i.WasSpawned))
            {
                //update the scene type
                sceneMarker.UpdateSceneType();
                OnOnsiteStatusUpdated();
                bool reFindWork = false;
                foreach (OnsiteItemObject onsiteItem in onsiteItems)
                {
                    if (onsiteItem.SetBlockingObject())
                    {
                        reFindWork = true;
                    }
                }
                if (reFindWork)
                {
                    ReFindWorkTasks();
                }
            }
            else
            {
                //All incident items are done: time to end the scene or enable search?

                //Hord Event
                if (sceneMarker.zombieSpawner != null)
                {
                    // A horde scene is solved when its spawner has no task or the task reports it
                    // should end.
                    if (sceneMarker.zombieSpawner.task == null ||
                        sceneMarker.zombieSpawner.task.ShouldEnd())
                    {
                        sceneMarker.IncidentScene.Solve();
                    }
                }

                // An in-progress scene with no spawned item left is ignored with opinion 0 when no
                // squad ever visited, and solved otherwise. Search scenes are left to their
                // search, and scenarios end here only when they allow it.
                if (IncidentScene.solveType == IncidentScene.SolveType.IN_PROGRESS)
                {
                    if ((!sceneMarker.IncidentInstance.IsScenario || sceneMarker.scenrioEnableToSolveFromUpdateOnsiteItems) == true)
                    {
                        if (IncidentScene.allSquadsWhichVisitedOnSite.IsNullOrEmpty() && sceneMarker.sceneType != Scene.SceneType.SEARCH)
                        {
                            //Incident was not handled and may not need to be solved (i.e. people seen around a suspicious package etc) - player ignores it
                            IncidentScene.opinionOnIgnore = 0;
                            IncidentScene.Ignore();
                        }
                        else if (sceneMarker.sceneType != Scene.SceneType.SEARCH)
                        {
                            sceneMarker.IncidentScene.Solve();
                        }
                    }
                }
            }
            // Checked again because the items just removed may have been the fighting ones.
            OnSceneFightCheck();
        }

        /// <summary>
        /// The member leaves its squad's spawned list and teamMembers and stops working before an
        /// injured item takes its place.
        /// </summary>
        public void TeamMemberInjured(TeamMemberObject memberObject, float newHpChange = 0f)
        {
            if (memberObject.squadObject != null)
            {
                memberObject.squadObject.spawnedTeamMembers.Remove(memberObject);
            }
            teamMembers.Remove(memberObject);
            memberObject.WorkingOn = null;
            
            AddInjured(memberObject, newHpChange);
        }

        /// <summary>
        /// Builds an injured item from the fighter's id, hit points, weapon, blockers and person
        /// details, then Make classifies and places it. Damage to a defuse robot is left out of the
        /// report.
        /// </summary>
        public void AddInjured(IFightable fighter, float newHpChange = 0f)
        {
            if (fighter == null)
            {
                Debug.LogError("Can't make injured out of destroyed suspect");
                return;
            }

            IncidentInjured injured = new IncidentInjured
            {
                id = fighter.Id + "_injured",
                hp = fighter.HitPoints,
                weapon = fighter.Weapon(false),
                weaponIcon = fighter.WeaponIcon(),
                onsiteItemType = OnsiteItemType.INJURED,
                needsHospital = true,
                blockedBy = fighter.BlockedBy,
            };

            TeamMemberObject teamMemberOb = fighter as TeamMemberObject;

            if (teamMemberOb != null)
            {
                injured.teamMember = teamMemberOb.member;
                injured.squad = teamMemberOb.Squad;
            }

            // hpchange is only written when non-zero, and Make then turns such an injured into
            // INJURED_UNSTABLE.
            if (newHpChange != 0)
            {
                injured.hpchange = newHpChange;
            }

            injured.personDetails = fighter.PersonDetails;

            if (IncidentScene != null)
            {
                if (teamMemberOb == null || !(teamMemberOb.member is DefuseRobot))
                {
                    IncidentScene.AddAarFormat(injured.hpchange == 0 ? "aar_injured" : "aar_heavy_injured", fighter.PersonDetails.FullName);
                }
            }

            // The fighter's LocalPosition is used as a local position under this root.
            Make(injured, transform, fighter.LocalPosition);
            injured.TakeDamage();

        }

        /// <summary>
        /// Counts one civilian death, then builds a dead item with the "_dead" suffix and the
        /// injured's blockers at the injured's position; it is also added to the incident's data
        /// items.
        /// </summary>
        public void AddDead(InjuredObject injuredObject)
        {
			LevelDataHelper.GetLevelData().activeStatistics.SumDeathCivilians(1);
            IncidentInjured injured = injuredObject.injured;
            IncidentDead dead = new IncidentDead
            {
                id = injured.id + "_dead",
                onsiteItemType = OnsiteItemType.DEAD,
                blockedBy = injured.blockedBy,
                personDetails = injured.personDetails
            };

            lastDeadMan = dead;
            Make(dead, transform, injuredObject.LocalPosition);

            IncidentScene.onsiteItems.Add(dead);
            UpdateHint();
        }

        public List<OnsiteItemObject> GetOnsiteItems()
        {
            return onsiteItems;
        }

        public IEnumerable<SquadObject> GetSquads()
        {
            return squads;
        }

        public List<TeamMemberObject> GetTeamMembers()
        {
            return teamMembers;
        }

        public IEnumerable<Unit> GetUnits()
        {
            return units;
        }

        public List<Unit> GetUnitsList()
        {
            return units;
        }

        public List<IncidentWaypoint> GetWaypoints()
        {
            return waypoints;
        }

        private List<OnsiteItemObject> listOnsiteItemObjectMake = new List<OnsiteItemObject>();

        private bool destroyOnsiteBool;

        private int poolKey;

        public bool DestroyOnsiteBool
        {
            get { return destroyOnsiteBool; }
        }

        /// <summary>
        /// Sends units home, stops workers, pools the squads, then despawns works, items, pooled
        /// objects and the background before destroying this root.
        /// </summary>
        public void DestroyOnsite()
        {
            destroyOnsiteBool = true;
            foreach (SquadObject squadObject in squads)
            {
                if (squadObject != null)
                {
                    squadObject.squad.unit.TryBackToStation();
                }
            }
            foreach (TeamMemberObject teamMemberObject in teamMembers)
            {
                teamMemberObject.StopWorking();
            }

            // Squads are pooled first, so their objects are among the pool values despawned below.
            foreach (SquadObject squadObject in squads)
            {
                SendToOnsitePool(GetSquadId(squadObject.squad), squadObject, true);
            }

            DespawnLogicObjects(listOnsiteWork);
            DespawnLogicObjects(onsiteItems);
            DespawnLogicObjects(onSitePool.Values.ToList());
            DespawnPrefab(OnSiteBackgroundId, onsiteBackground.gameObject);
            // Stops only coroutines started on this component, such as leave lines and searches.
            StopAllCoroutines();

            Destroy(gameObject);
            Destroy(this);
        }

        private void MoveToOnsitePool<T>(List<T> logicObjects) where T : LogicObject
        {
            foreach (var logicObject in logicObjects)
            {
                SendToOnsitePoolForever(logicObject, logicObject.hideAfterMovingToPool);
            }
        }

        public void SendToOnsitePoolForever(IHasOnsitePrefab logicObject, bool hide)
        {
            // Keys come from poolKey as "0", "1" and so on, so each object gets its own entry; all
            // of them are despawned in DestroyOnsite.
            SendToOnsitePool((poolKey++).ToString(), logicObject, hide);
        }

        /// <summary>
        /// An object with no pool name is destroyed outright; the others go back to the prefab
        /// database by name and have their state cleared.
        /// </summary>
        private void DespawnLogicObjects<T>(List<T> logicObjects) where T : IHasOnsitePrefab
        {
            for (int i = 0; i < logicObjects.Count; i++)
            {
                string name;
                name = logicObjects[i].GetNameForPool();
                if (name == null)
                {
                    Debug.LogErrorFormat("Can't get name of onSite logic object {0}", logicObjects[i].GO);
                    Destroy(logicObjects[i].GO);
                    continue;
                }
                DespawnPrefab(name, logicObjects[i].GO);
                logicObjects[i].ClearState();
            }
        }

        public void TransportedToHospital(int count)
        {
            sceneMarker.incident.TransportedToHospital(IncidentScene, count);
            IncidentScene.AddAarFormat("aar_injured_transported", count);
        }

        public void TransportedToPoliceStation(int count)
        {
            sceneMarker.incident.TransportedToJail(IncidentScene, count);
            IncidentScene.AddAarFormat("aar_suspect_transported", count);
        }

        /// <summary>
        /// Only heavy and unstable injured die; plain injured and other items are removed with the
        /// whole onsite by DestroyOnsite.
        /// </summary>
        public void Burn()
        {
            List<InjuredObject> heavyInjuredObjects = OnsiteLogic.GetAllOnsiteItems<InjuredObject>(this, OnsiteLogic.IsInjuredHeavy);
            List<InjuredObject> unstableInjuredObjects = OnsiteLogic.GetAllOnsiteItems<InjuredObject>(this, OnsiteLogic.IsInjuredUnstable);

            foreach (var heavyInjured in heavyInjuredObjects)
            {
                heavyInjured.GO.GetComponent<OnsiteInjured>().Die();
                IncidentScene.AddAarFormat("aar_injured_die_burn", heavyInjured.injured.personDetails.FullName);
            }

            foreach (var unstableInjured in unstableInjuredObjects)
            {
                unstableInjured.GO.GetComponent<OnsiteInjured>().Die();
                IncidentScene.AddAarFormat("aar_injured_die_burn", unstableInjured.injured.personDetails.FullName);
            }
            
            IncidentScene.AddAarFormat("aar_onsite_burn");
            DestroyOnsite();
        }


        /// <summary>
        /// The loop has no break, so the last item with a matching id wins. It is added only if
        /// missing from onsiteItems and active.
        /// </summary>
        public void ActivateOnSiteItemFirstTime(string onsiteItemObjectID)
        {
            OnsiteItemObject onsiteItemObject = null;
            if (listOnsiteItemObjectMake != null)
            {
                foreach (OnsiteItemObject item in listOnsiteItemObjectMake)
                {
                    if (item.onsiteItem.id == onsiteItemObjectID)
                    {
                        onsiteItemObject = item;
                    }
                }
            }

            
            if (!onsiteItems.Contains(onsiteItemObject))
            {
                if (onsiteItemObject.Active)
                {                    
                    onsiteItems.Add(onsiteItemObject);
                }
                else
                {
                    Debug.LogError("AddOnsiteItem shoud be active");
                }
            }
            else
            {
                Debug.Log("AddOnsiteItem list Contains onsiteItemObject");
            }
        }

        /// <summary>
        /// Re-adds every object made here that is active and missing from onsiteItems.
        /// </summary>
        public void ActivateOnSiteItemsFirstTime()
        {
            if (listOnsiteItemObjectMake != null)
            { 
                foreach (OnsiteItemObject item in listOnsiteItemObjectMake)
                {
                    if (!onsiteItems.Contains(item))
                    {
                        if (item.Active)
                        {
                            onsiteItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zombie suspects are skipped. Here WasSpawned is set when the data turns active while the
        /// game object is still inactive, which later lets UpdateOnsiteItems remove the item once
        /// it goes inactive again.
        /// </summary>
        public void UpdateIsActiveStateOfOnSiteObjs()
        {
            foreach (OnsiteItemObject onsiteItem in onsiteItems)
            {
                IncidentSuspect szustsecz = onsiteItem.onsiteItem as IncidentSuspect;
                if (szustsecz != null && szustsecz.zombie)
                {
                    continue;
                }

                if (onsiteItem.GO != null && onsiteItem.GO.activeSelf != onsiteItem.onsiteItem.isActive)
                {
                    if (onsiteItem.onsiteItem.isActive)
                    {
                        onsiteItem.WasSpawned = true;
                    }

                    onsiteItem.GO.SetActive(onsiteItem.onsiteItem.isActive);
                }
            }
        }

        /// <summary>
        /// Example: radius 4, maximum 100 and distance 2 give damagePerDistansBomb.Evaluate(0.5) *
        /// 100.
        /// </summary>
        public void ExplodeBomb(float bombDamageMax, float radiusBomb, string idBomb)
        {
            Debug.Log("ExplodeBomb");
            Vector3 bombPosition = Vector3.zero;

            bool makeExplosion = false;

            foreach (OnsiteItemObject onsiteItem in onsiteItems)
            {
                // Only the first item with the id counts. Its world position is the blast centre,
                // and it is marked inactive and hidden so the refresh at the end removes it.
                if (onsiteItem.onsiteItem.id == idBomb)
                {
                    makeExplosion = true;
                    bombPosition = onsiteItem.GO.transform.position;
                    onsiteItem.onsiteItem.isActive = false;
                    onsiteItem.hideAfterMovingToPool = true;
                    break;
                }
            }

            if (!makeExplosion)
            {
                Debug.LogFormat("Bomb with id {0}, not found", idBomb);
                return;
            }

            List<SuspectObject> suspectObjects = OnsiteLogic.GetAllOnsiteItems<SuspectObject>(this, OnsiteLogic.IsSuspect);
            List<InjuredObject> injuredObjects = OnsiteLogic.GetAllOnsiteItems<InjuredObject>(this, OnsiteLogic.IsInjured);

            for (int i = suspectObjects.Count - 1; i >= 0; i--)
            {
                if (suspectObjects[i].Active)
                {
                    float distance = Vector3.Distance(bombPosition, suspectObjects[i].GO.transform.position);
                    float dmg = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.damagePerDistansBomb.Evaluate(distance / radiusBomb) * bombDamageMax;

                    suspectObjects[i].TakeDamage(dmg, DamageType.EXPLOSION);
                }
            }

            for (int i = injuredObjects.Count - 1; i >= 0; i--)
            {
                // Injured being transported are skipped; the others lose hp directly, without
                // TakeDamage.
                if (injuredObjects[i].IsBeingTransported())
                {
                    continue;
                }
                float distance = Vector3.Distance(bombPosition, injuredObjects[i].GO.transform.position);
                float dmg = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.damagePerDistansBomb.Evaluate(distance / radiusBomb) * bombDamageMax;


                injuredObjects[i].injured.hp -= dmg;
            }

            // Walks backwards because damage can make a member injured, and TeamMemberInjured then
            // removes it from teamMembers.
            for (int i = teamMembers.Count - 1; i >= 0; i--)
            {
                // Members whose gear gives an ARMOR_BOMB bonus above 0 take no blast damage.
                if (teamMembers[i].member.equippedGear == null || teamMembers[i].member.equippedGear.SumBonus(EquipmentBonus.ARMOR_BOMB) <= 0)
                {
                    if (teamMembers[i].Active)
                    {
                        float distance = Vector3.Distance(bombPosition, teamMembers[i].GO.transform.position);
                        float dmg = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.damagePerDistansBomb.Evaluate(distance / radiusBomb) * bombDamageMax;

                        teamMembers[i].TakeDamage(dmg, DamageType.EXPLOSION);
                    }
                }
            }
            MonoBehaviourSingleton<AudioManager>.instance.PlayBombExplosion();
            sceneMarker.UpdateSceneType();
            UpdateOnsiteItems();
        }

        public int GetApproxCount()
        {
            int count = 0;
            if(this != null && sceneMarker != null && sceneMarker.IncidentScene!=null)
            {
                count = sceneMarker.IncidentScene.howManyZombiInHord;
            }

            // Rounds up for display: 23 becomes 30, 7 becomes 10, and 5 or less is shown as is.
            if (count > 20)
            {
                return ((count + 9) / 10) * 10;
            }
            else if (count > 5)
            {
                return ((count + 4) / 5) * 5;
            }
            else if (count < 0)
            {
                Debug.LogError("why CurrentSize < 0");
            }
            return count;
        }

        public string GetLocKeyPart()
        {
            return IncidentScene.GetLocKeyPart();
        }

        public void StartAreaFire()
        {
            sceneMarker.StartAreaFire();
        }

        /// <summary>
        /// The path runs from start through the background's doors to goal.
        /// </summary>
        public List<Vector3> GetPathTo(Vector3 start, Vector3 goal)
        {
            List<Vector3> path = new List<Vector3>();

            List<Vector3> doors = onsiteBackground.GetDoorsForPath(start, goal);

            path.Add(start);
            foreach (var door in doors)
            {
                path.Add(door);
            }
            path.Add(goal);

            return path;
        }

        public bool SameArea(Vector3 position, Vector3 position2)
        {
            // Two points are in different areas when any doorway x lies strictly between theirs.
            // Example: a door at x = 1 separates x = 0 from x = 3; a door at exactly x = 3 does
            // not.
            bool hasSeparator = onsiteBackground.doorWays.Any(dw => (dw.position.x > position.x && dw.position.x < position2.x) || (dw.position.x < position.x && dw.position.x > position2.x));

            return !hasSeparator;
        }

        public void DealDamageToAllMembersOnSite(int amount)
        {
            // Iterates a copy because TakeDamage can lead to TeamMemberInjured removing the member
            // from teamMembers.
            foreach (TeamMemberObject logicMember in teamMembers.ToList())
            {
                logicMember.TakeDamage(amount, DamageType.DEBUG_PUNISHMENT);
            }
        }

        public void DealDamageToAllSuspectOnSite(int amount)
        {
            var suspects = OnsiteLogic.GetAllOnsiteItems<SuspectObject>(this, OnsiteLogic.IsSuspect);

            foreach (SuspectObject item in suspects)
            {
                item.TakeDamage(amount, DamageType.DEBUG_PUNISHMENT);
            }
        }

        public void KillAllSuspectOnSite()
        {
            var suspects = OnsiteLogic.GetAllOnsiteItems<SuspectObject>(this, OnsiteLogic.IsSuspect);
            foreach (var item in suspects)
            {
                // 5000 damage is used to kill every suspect.
                item.TakeDamage(5000, DamageType.DEBUG_PUNISHMENT);
            }
        }

        /// <summary>
        /// Speaks at most one message, with priority police, then fire, then medical. Example: old
        /// MEDICAL, new MEDICAL and POLICE, with no police squad present: the police request is
        /// spoken.
        /// </summary>
        public void TellOnRadioSceneTypeChange(Scene.SceneType oldType, Scene.SceneType newType)
        {
            if (units != null && units.Count > 0)
            {
                bool policePresent = false;
                bool firePresent = false;
                bool medicPresent = false;

                for (int i = 0; i < squads.Count; i++)
                {
                    if (squads[i] == null || squads[i].squad == null)
                    {
                        continue;
                    }

                    if (squads[i].squad.Type == ManagementObject.ObjectType.POLICE)
                    {
                        policePresent = true;
                    }
                    if (squads[i].squad.Type == ManagementObject.ObjectType.FIRE)
                    {
                        firePresent = true;
                    }
                    if (squads[i].squad.Type == ManagementObject.ObjectType.MEDICAL)
                    {
                        medicPresent = true;
                    }
                }
                // Requires the type bit to be newly set: present in newType and absent in oldType.
                if (!policePresent && (newType & Scene.SceneType.POLICE) == Scene.SceneType.POLICE && (oldType & Scene.SceneType.POLICE) != Scene.SceneType.POLICE)
                {
                    units[0].TellOnRadioPolMedFireRequire(Scene.SceneType.POLICE);
                }
                else
                {
                    if (!firePresent && (newType & Scene.SceneType.FIRE) == Scene.SceneType.FIRE && (oldType & Scene.SceneType.FIRE) != Scene.SceneType.FIRE)
                    {
                        units[0].TellOnRadioPolMedFireRequire(Scene.SceneType.FIRE);
                    }
                    else
                    {
                        if (!medicPresent && (newType & Scene.SceneType.MEDICAL) == Scene.SceneType.MEDICAL && (oldType & Scene.SceneType.MEDICAL) != Scene.SceneType.MEDICAL)
                        {
                            units[0].TellOnRadioPolMedFireRequire(Scene.SceneType.MEDICAL);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts distinct Faction values among suspects; TryRunAwayWithSuspects allows an escape
        /// only for two or fewer.
        /// </summary>
        public int GetFactionCount()
        {
            List<string> knownFactions = new List<string>();

            foreach (SuspectObject suspect in OnsiteLogic.GetSuspects(this))
            {
                if (!knownFactions.Contains(suspect.Faction))
                {
                    knownFactions.Add(suspect.Faction);
                }
            }

            return knownFactions.Count;
        }

        private List<SuspectObject> GetSuspectsThatCanRunAway()
        {
            var suspects = OnsiteLogic.GetSuspects(this);

            // WillRun NEVER always stays. Any other suspect runs if it is aggressive, always runs,
            // or has its prison flag set.
            List<SuspectObject> suspectsCanRunAway = suspects.Where(s => s.WillRun != WillRun.NEVER && (s.suspect.aggressiveness > 0.0f || s.WillRun == WillRun.ALWAYS || s.suspect.prison)).ToList();

            return suspectsCanRunAway;
        }

        /// <summary>
        /// Recomputes onsiteFight from scratch: true if any item is SUSPECT_FIGHTING.
        /// </summary>
        public bool OnSceneFightCheck()
        {
            onsiteFight = false;

            foreach (var item in this.onsiteItems)
            {
                if (item.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING)
                {
                    onsiteFight = true;
                    break;
                }
            }

            return onsiteFight;
        }


        public bool onsiteFight = false;

        private const float timeWaitUntilsayRadioFireMenNeedBackUpHowOffenSay = 30.0f;
        private const float timeWaitUntilsayRadioFireMenNeedBackUp = 15.0f;
        
        private float timeTellOnRadioFireMenNeedBackUpLast;
        private float timeStopTellOnRadioFireMenNeedBackUp;

        /// <summary>
        /// Needs more than 15 s since the last stop and more than 30 s since the last message; both
        /// start at 0, so nothing is said before 30 s of game time. Example: a stop at t = 100
        /// blocks the message until t = 115.
        /// </summary>
        public void TellOnRadioFireMenNeedBackUp()
        {
            if ((Time.time - timeStopTellOnRadioFireMenNeedBackUp > timeWaitUntilsayRadioFireMenNeedBackUp) && (Time.time - timeTellOnRadioFireMenNeedBackUpLast > timeWaitUntilsayRadioFireMenNeedBackUpHowOffenSay))                                                                             
            {
                timeTellOnRadioFireMenNeedBackUpLast= Time.time;
                if (units.Count > 0)
                {
                    units[0].TellOnRadioFireMenNeedBackUp();
                }
            }
        }

        public void StopTellOnRadioFireMenNeedBackUp()
        {
            timeStopTellOnRadioFireMenNeedBackUp = Time.time;
        }


        /// <summary>
        /// Sets a flag for each type the current scene needs but no squad here provides.
        /// </summary>
        public void PoliceFireMedicNeed(out bool police, out bool medic, out bool fire)
        {
            bool policePresent = false;
            bool firePresent = false;
            bool medicPresent = false;

            for (int i = 0; i < squads.Count; i++)
            {
                if (squads[i] == null || squads[i].squad == null)
                {
                    continue;
                }

                if (squads[i].squad.Type == ManagementObject.ObjectType.POLICE)
                {
                    policePresent = true;
                }
                if (squads[i].squad.Type == ManagementObject.ObjectType.FIRE)
                {
                    firePresent = true;
                }
                if (squads[i].squad.Type == ManagementObject.ObjectType.MEDICAL)
                {
                    medicPresent = true;
                }
            }

            police = false;
            fire = false;
            medic = false;

            if (!policePresent && (sceneMarker.sceneType & Scene.SceneType.POLICE) == Scene.SceneType.POLICE)
            {
                police = true;
            }
            if (!firePresent && (sceneMarker.sceneType & Scene.SceneType.FIRE) == Scene.SceneType.FIRE)
            {
                fire = true;
            }
            if (!medicPresent && (sceneMarker.sceneType & Scene.SceneType.MEDICAL) == Scene.SceneType.MEDICAL)
            {
                medic = true;
            }
        }

        /// <summary>
        /// A duplicate squad is ignored. Only the first squad added to an empty list speaks, and
        /// later ones wait silently; RemoveUnitAndSquadObjects lets the next one speak.
        /// </summary>
        public void NotifiedPolTransportNeededOnce(Squad squad)
        {
            if (notifiedPolTransportNeededList.Contains(squad))
            {
                return;         
            }

            if (notifiedPolTransportNeededList.Count == 0)
            {
                squad.unit.TellOnRadioPolTransReq();
            }

            notifiedPolTransportNeededList.Add(squad);
        }

        public void NotifiedMedTransportNeededOnce(Squad squad)
        {
            if (notifiedMedTransportNeededList.Contains(squad))
            {
                return;
            }

            if (notifiedMedTransportNeededList.Count == 0)
            {
                squad.unit.TellOnRadioMedTransReq();
            }

            notifiedMedTransportNeededList.Add(squad);
        }

        /// <summary>
        /// Each suspect with a bill above 0 is ticketed, counted and logged.
        /// </summary>
        public void GiveTickets()
        {
            foreach (var onsiteItem in onsiteItems)
            {
                SuspectObject suspectObject = onsiteItem as SuspectObject;

                if (suspectObject != null && suspectObject.suspect.bill > 0)
                {
                    LevelDataHelper.GiveTicket(suspectObject.suspect.bill);
                    IncidentScene.suspectsBilled++;
                    IncidentScene.AddAarFormat("aar_suspect_bill", suspectObject.suspect.personDetails.fullName, CurrencyCharacters.GetFormattedAmount(suspectObject.suspect.bill));
                }
            }                     
        }

        /// <summary>
        /// When a listed squad is removed, RemoveUnitAndSquadObjects has the first remaining one
        /// repeat its request.
        /// </summary>
        public List<SquadObject> notifiedPolRequiredList = new List<SquadObject>();
        public List<SquadObject> notifiedMedRequiredList = new List<SquadObject>();

        public List<Squad> notifiedPolTransportNeededList = new List<Squad>();
        public List<Squad> notifiedMedTransportNeededList = new List<Squad>();

        public bool notifiedUnderFire;

        /// <summary>
        /// actionOnEnd takes damager as it is at this moment. damager is set in
        /// CreateIncidentZombieSpawnerOnScene, so a zombie made before that carries null.
        /// </summary>
        private IncidentSuspect CreateZombie()
        {
            UnityEngine.Debug.LogError("Create Zombie");
            IncidentSuspect incidentSuspect = new IncidentSuspect
            {
                zombie = true,
                onsiteItemType = OnsiteItemType.SUSPECT_FIGHTING,
                actionOnEnd = damager
            };
           
            incidentSuspect.BuildPersonDetails();
            return incidentSuspect;
        }

        /// <summary>
        /// The spawner gets its own object under the onsite holder, not under this root, so
        /// destroying this root does not take it along. AtlistOneBarquad is given as its condition.
        /// </summary>
        public void CreateIncidentZombieSpawnerOnScene()
        {
            string taskName = "zombie-spawner-" + IncidentScene.id;
            GameObject root = new GameObject(taskName);
            root.transform.SetParent(MonoBehaviourSingleton<GameManager>.instance.onsiteSceneHolder);
            TaskExecuter tE = root.AddComponent<TaskExecuter>();
            tE.defaultUpdateCategory = UpdateCategory.ONSITE_SCENE;

            IHord hord = this;

            ZombieSpawnerTask zombieSpawnerTask;
            zombieSpawnerTask = new ZombieSpawnerTask(this, hord, 
                () => AtlistOneBarquad());


            this.zombieSpawnerTaskEventZone = zombieSpawnerTask;
            tE.EnqueueTask(zombieSpawnerTask);
            // damager wraps a HordeDamager for this horde and spawner; it is set after the task is
            // enqueued.
            damager = new ExprParsedOrRaw();
            damager.parsed = new HordeDamager(hord, zombieSpawnerTask);


            zombieSpawnerTask.SetEndOnFalse();

            UpdateCheckHordeEventZone();
        }

        public void UpdateCheckHordeEventZone()
        {
            if (sceneMarker.eventZone != null)
            {
                sceneMarker.IncidentScene.sceneHints.CheckHorde(this);
            }
        }

        private bool AtlistOneBarquad()
        {
            List<OnsiteItemObject> squads = OnsiteLogic.GetTargetsBarque(this);

            return (squads.Count > 0);
        }

        /// <summary>
        /// The count can fall below zero; GetApproxCount logs an error in that case.
        /// </summary>
        public void DealDamageToHorde(int dmg)
        {
            sceneMarker.IncidentScene.howManyZombiInHord -= dmg;

            if (sceneMarker.eventZone != null)
            {
                // Refreshes the hints of the event zone's main scene, not this one.
                sceneMarker.eventZone.main.IncidentScene.sceneHints.CheckHorde(this);
            }
        }

        public HordeFightScene GetConfig()
        {
            return sceneMarker.IncidentScene.hordeFightScene;
        }

        public Vector3 GetPosition()
        {
            return sceneMarker.gameObject.transform.position;
        }

        public bool DealDmgOnEndScene()
        {
            return false;
        }

        private ExprParsedOrRaw damager;

        public ZombieSpawnerTask zombieSpawnerTaskEventZone;
    }
}
