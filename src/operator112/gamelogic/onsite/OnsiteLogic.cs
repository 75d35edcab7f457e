/*
 * Static rules for on-site incident scenes, all working on an OnsiteScene's items and team
 * members. Suspects decide whether to start a fight by comparing the weapon power of their own
 * faction with that of the opposing side. Team members rank items for work by base priority plus
 * their efficiency. Item types are sorted into work categories, which drive the filters, counters
 * and checks that look only at active, unfinished items. Incident items are ordered by their
 * blockedBy dependencies. Two static scratch lists are reused across calls, and the prefab map
 * stays null until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.utilities.collections;
using UnityEngine;
using Random = System.Random;
namespace com.drarezo.operator112.gamelogic.onsite {
    public class OnsiteLogic {
        /// <summary>
        /// Maps team member and incident item types to their on-site prefab names; null until
        /// Initialize runs SetOnsitePrefabs.
        /// </summary>
        public static ImmutableDictionary<Type, string> onsitePrefabs;
        
        /// <summary>
        /// Guards Initialize so the prefab map is built once per process.
        /// </summary>
        private static bool initialized = false;

        public const float INJURED_THRESHOLD = 50f;

        /// <summary>
        /// An attacker of this faction never targets team members (see GetTargets).
        /// </summary>
        public const string FRIENDLY_FACTION = "FRIENDLY";        
        
        #region Fight decisions
        
        // Returns a decision if a Suspect should initiate a fight with the police
        public static bool FightDecision(SuspectObject suspectObject) {
            // Chained or transported suspects and finished suspects never fight. Aggressiveness of
            // 0 or below never fights, and 1 or above always fights, before any weapon maths runs.
            IncidentSuspect suspect = suspectObject.suspect;

            if(suspect.onsiteItemType == OnsiteItemType.SUSPECT_IN_CHAINS || suspect.onsiteItemType == OnsiteItemType.SUSPECT_IN_TRANSPORT) {
                return false;
            }

            if(suspectObject.Done)
            {
                return false;
            }
            
            
            // Never fight
            if (suspect.aggressiveness <= 0f) {
                return false;
            }
            
            // Always fight
            if (suspect.aggressiveness >= 1f) {
                return true;
            }

            // Calculate attacker and defender weapon ratio
            float attackerWeaponRatio = Mathf.Sqrt(AttackerWeaponStatSum(suspectObject) / TargetWeaponStatSum(suspectObject));

            // Calculate probability to fight
            float targetFightProb = suspect.aggressiveness * (1 - suspect.aggressiveness * (2 - suspect.hp/100 - attackerWeaponRatio));
            // A uniform draw in [0,1] makes targetFightProb the chance of fighting; a value of 0
            // or less never fights.
            float random = UnityEngine.Random.value;
            
            return random < targetFightProb;
        }
        
        #endregion
        #region Fight stats
        
        // Returns the total sum of weapon stats for all the combatants in the scene
        public static float WeaponStatSum(OnsiteScene onsiteScene, bool isAttackerSum, string suspectFaction = "") {
            float sum = 0f;
            
            // Get items to sum
            List<IFightable> lst = null;
            EquipmentType weapon = null;
            
            if(isAttackerSum) {
                // This path fills both shared scratch lists (listHelp1 and fightables), so their
                // contents change under any caller still holding them.
                lst = GetSuspectsFightable(onsiteScene, suspectFaction);
            } else {
                lst = GetTargets(onsiteScene, suspectFaction);
            }
            
            
            foreach (IFightable fightable in lst ) {
                // Looks up each weapon id in GameContent, so the id must resolve to an equipment
                // type there.
                string weaponId = fightable.Weapon(true);
                if(!string.IsNullOrEmpty(weaponId)) {
                    weapon = Singleton<GameContent>.instance.GetEquipmentTypeById(weaponId);

                    // Add up stats
                    sum += WeaponStat(weapon);
                }
            }

            return sum;
        }
        
        // Returns the weapon's combat stat
        public static float WeaponStat(EquipmentType weaponType) {
            return (weaponType.Damage / weaponType.FireRate) * weaponType.Range;
        }
        
        // Get the sum of weapon stats of the attacking side
        private static float AttackerWeaponStatSum(SuspectObject suspectObject) {
            // Runs before TargetWeaponStatSum in FightDecision; both share the scratch lists, so
            // each sum is finished before the next starts.
            return WeaponStatSum(suspectObject.onsiteScene, true, suspectObject.Faction);
        }
        
        
        // Get the sum of weapon stats of the defending side
        private static float TargetWeaponStatSum(SuspectObject suspectObject) {
            return WeaponStatSum(suspectObject.onsiteScene, false, suspectObject.Faction);
        }
        
        #endregion
        
        #region Workables
        // Returns a work priority for a team member and an onsite item
        public static float GetWorkPriority(TeamMember member, OnsiteItemObject onsiteItemObject) {
            if(onsiteItemObject.GO == null || !onsiteItemObject.Active || onsiteItemObject.Done) {
                return 0f;
            }
            
            float basePriority = member.GetBasePriority(onsiteItemObject.onsiteItem);
            
            // Police slightly prioritizes zombies.
            if(onsiteItemObject.onsiteItem is IncidentSuspect suspectIncident && suspectIncident.zombie && basePriority < 5f) {
                basePriority = 5f;
            }

            // Firemen give barques a fixed 100, which puts them above any ordinary priority they
            // would get below that.
            if(member is Fireman && onsiteItemObject.Active && onsiteItemObject.Barque) {
                basePriority = 100f;
            }

            // Can't work on this
            if(basePriority == 0f) {
                return 0f;
            }
            
            // Mathf.Lerp clamps its factor to [0,1], so efficiency adds between 0 and 1. A
            // reduction of 40 adds 0.4, and one of 150 adds 1. Efficiency only breaks ties within
            // one base priority level.
            float injuredMod = Mathf.Lerp(0f, 1f, GetWorkReduction(member, onsiteItemObject.OnsiteType) / 100f);

            basePriority += injuredMod;
            
            return basePriority;
        }

        /// <summary>
        /// Checks the categories in the order written and keeps HANDCUFF when none matches.
        /// Suspect, injured and dead types match none of them, so they also log and return
        /// HANDCUFF.
        /// </summary>
        public static WorkType GetWorkType(OnsiteItemType type) {
            WorkType workType = WorkType.HANDCUFF;
            if(IsFireWork(type)) {
                workType = WorkType.FIRE;
            } else if(IsMedicalWork(type)) {
                workType = WorkType.MEDICAL;
            } else if(IsTechWork(type)) {
                workType = WorkType.TECH;
            } else if (IsPoliceWork(type)) {
                workType = WorkType.POLICE;
            } else if (IsSearch(type)) {
                workType = WorkType.SEARCH;
            } else if (IsOnsiteSearch(type)) {
                workType = WorkType.ONSITE_SEARCH;
            } else if (IsBomb(type)) {
                workType = WorkType.BOMB;
            }
            else {
                Debug.LogError("1111111111111111111111111111");
                Debug.Log($"Unhandled OnSite work type {type}");
            }
            
            return workType;
        }
        #endregion
        
        #region Waypoints

        /// <summary>
        /// Converts each waypoint's stored x/y into scene-local x/z at height 0, then transforms it
        /// to world space with the scene's transform. The result keeps the waypoints' order.
        /// </summary>
        public static Vector3[] GetWaypointPositions(OnsiteScene onsiteScene)
        {
            List<Vector3> positions = new List<Vector3>();
            
            List<IncidentWaypoint> incidentWaypoints = onsiteScene.GetWaypoints();

            foreach (var incidentWaypoint in incidentWaypoints)
            {                
                // xPos and yPos are nullable; reading Value on an unset one throws.
                Vector3 reltivePos = new Vector3(incidentWaypoint.xPos.Value, 0, incidentWaypoint.yPos.Value);
                positions.Add(onsiteScene.transform.TransformPoint(reltivePos));
            }

            return positions.ToArray();
        }

        #endregion
        
        #region Onsite Item Types
        
        /// <summary>
        /// Dead bodies and bombs are police business, and suspects here include those already in
        /// chains.
        /// </summary>
        private static bool RequiresPolice(OnsiteItemType type) {
            return IsSuspect(type) || IsPoliceWork(type) || IsDead(type) || IsBomb(type);
        }

        private static bool RequiresMedical(OnsiteItemType type) {
            // Dead bodies count for both medical and police.
            return IsInjured(type) || IsMedicalWork(type) || IsDead(type);
        }

        private static bool RequiresFire(OnsiteItemType type) {
            // Tech work is handled by the fire side.
            return IsFireWork(type) || IsTechWork(type);
        }
        
        public static bool IsInjured(OnsiteItemType type) {
            return type == OnsiteItemType.INJURED || type == OnsiteItemType.INJURED_HEAVY || type == OnsiteItemType.INJURED_TO_HOSPITAL || type == OnsiteItemType.INJURED_UNSTABLE;
        }
        
        public static bool NeedMedicTransport(OnsiteItemType type)
        {
            return type == OnsiteItemType.INJURED_TO_HOSPITAL;
        }

        public static bool NeedPoliceTransport(OnsiteItemType type) {
            return type == OnsiteItemType.SUSPECT_IN_CHAINS;
        }
        
        public static bool IsInjuredHeavy(OnsiteItemType type) {
            return type == OnsiteItemType.INJURED_HEAVY;
        }
        
        public static bool IsInjuredUnstable(OnsiteItemType type) {
            return type == OnsiteItemType.INJURED_UNSTABLE;
        }
        
        public static bool IsInjured(OnsiteItemObject onsiteItemObject) {
            return IsInjured(onsiteItemObject.OnsiteType);
        }

        public static bool IsSuspect(OnsiteItemType type) {
            // Includes suspects in chains, unlike IsSuspectThatCanFight; transported suspects
            // match neither.
            return type == OnsiteItemType.SUSPECT || type == OnsiteItemType.SUSPECT_FIGHTING || type == OnsiteItemType.SUSPECT_IN_CHAINS;
        }
        
        public static bool IsSuspectInChains(OnsiteItemType type) {
            return type == OnsiteItemType.SUSPECT_IN_CHAINS;
        }
        
        public static bool IsSuspectThatCanFight(OnsiteItemType type) {
            return type == OnsiteItemType.SUSPECT || type == OnsiteItemType.SUSPECT_FIGHTING;
        }
        
        public static bool IsSuspect(OnsiteItemObject onsiteItemObject) {
            return IsSuspect(onsiteItemObject.OnsiteType);
        }

        public static bool IsDead(OnsiteItemType type) {
            return type == OnsiteItemType.DEAD;
        }
        
        public static bool IsDead(OnsiteItemObject onsiteItemObject) {
            return IsDead(onsiteItemObject.OnsiteType);
        }
        
        public static bool IsWork(OnsiteItemType type) {
            // True for every work-item type, but not for injured, suspect or dead items.
            return type == OnsiteItemType.WORK_MEDICAL || type == OnsiteItemType.WORK_POLICE || type == OnsiteItemType.TECH || type == OnsiteItemType.FIRE || type == OnsiteItemType.SEARCH || type == OnsiteItemType.ONSITE_SEARCH || type == OnsiteItemType.BOMB;
        }
        
        public static bool IsWork(OnsiteItemObject onsiteItemObject) {
            return IsWork(onsiteItemObject.OnsiteType);
        }

        public static bool IsFireWork(OnsiteItemType type) {
            return type == OnsiteItemType.FIRE;
        }

        public static bool IsTechWork(OnsiteItemType type) {
            return type == OnsiteItemType.TECH;
        }
        
        public static bool IsMedicalWork(OnsiteItemType type) {
            return type == OnsiteItemType.WORK_MEDICAL;
        }

        public static bool IsPoliceWork(OnsiteItemType type) {
            return type == OnsiteItemType.WORK_POLICE;
        }
        
        public static bool IsSearch(OnsiteItemType type) {
            return type == OnsiteItemType.SEARCH;
        }

        public static bool IsOnsiteSearch(OnsiteItemType type) {
            return type == OnsiteItemType.ONSITE_SEARCH;
        }
        
        public static bool IsBomb(OnsiteItemType type) {
            return type == OnsiteItemType.BOMB;
        }

        #endregion
        
        #region List Logic

        /// <summary>
        /// Unlike the Workable variants, this keeps finished and inactive items. Each match is cast
        /// to T, which throws InvalidCastException if an item of the matched type is not a T.
        /// </summary>
        public static List<T> GetAllOnsiteItems<T>(OnsiteScene onsiteScene, Func<OnsiteItemType, bool> Condition) where T : OnsiteItemObject
        {
            List<T> lst = new List<T>();
            
            foreach (OnsiteItemObject onsiteItem in onsiteScene.GetOnsiteItems()){
                if(Condition(onsiteItem.OnsiteType)) {
                    lst.Add((T)onsiteItem);
                }
            }

            return lst;
        }
        
        /// <summary>
        /// Scratch list reused by GetSuspectObjectWorkableOnsiteItemsFast; every call clears it.
        /// </summary>
        private static List<SuspectObject> listHelp1 = new List<SuspectObject>();
        
        /// <summary>
        /// Avoids allocating by returning the shared listHelp1. The result is only valid until the
        /// next call, and every match must be a SuspectObject or the cast throws.
        /// </summary>
        public static List<SuspectObject> GetSuspectObjectWorkableOnsiteItemsFast(OnsiteScene onsiteScene, Func<OnsiteItemType, bool> Condition)
        {
            listHelp1.Clear();
            
            foreach (OnsiteItemObject onsiteItem in onsiteScene.GetOnsiteItems()){
                if(Condition(onsiteItem.OnsiteType) && !onsiteItem.Done && onsiteItem.Active) {
                    listHelp1.Add((SuspectObject)onsiteItem);
                }
            }

            return listHelp1;
        }

        
        
        /// <summary>
        /// Keeps items that match the type predicate and are both active and unfinished, in scene
        /// order, in a fresh list.
        /// </summary>
        public static List<T> GetWorkableOnsiteItems<T>(OnsiteScene onsiteScene, Func<OnsiteItemType, bool> Condition) where T : OnsiteItemObject
        {
            List<T> lst = new List<T>();
            
            foreach (OnsiteItemObject onsiteItem in onsiteScene.GetOnsiteItems()){
                if(Condition(onsiteItem.OnsiteType) && !onsiteItem.Done && onsiteItem.Active) {
                    lst.Add((T)onsiteItem);
                }
            }

            return lst;
        }

        /// <summary>
        /// Applies the same active, unfinished and predicate filter as GetWorkableOnsiteItems, but
        /// only counts. T takes no part in the count.
        /// </summary>
        public static int GetWorkableOnsiteItemsCount<T>(OnsiteScene onsiteScene, Func<OnsiteItemType, bool> Condition) where T : OnsiteItemObject
        {
            int count = 0;

            foreach (OnsiteItemObject onsiteItem in onsiteScene.GetOnsiteItems()) {
                if(Condition(onsiteItem.OnsiteType) && !onsiteItem.Done && onsiteItem.Active) {
                    count++;
                }
            }

            return count;
        }
        
        public static List<SuspectObject> GetSuspects(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItems<SuspectObject>(onsiteScene, IsSuspect);
        }

        public static List<InjuredObject> GetInjured(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItems<InjuredObject>(onsiteScene, IsInjured);
        }
        
        // Helpers to find targets
        
        // Expects a list of LogicObject that implement the IFightable interface
        static List<IFightable> fightables = new List<IFightable>();
        /// <summary>
        /// A null or empty faction keeps every entry. Otherwise only entries whose faction matches
        /// ignoring case are kept, compared through ToUpper.
        /// </summary>
        private static List<IFightable> GetFightables<T>(List<T> sourceList, string suspectFaction = null) where T : LogicObject, IFightable {
            fightables.Clear();
            
            foreach (T logicObject in sourceList ) {
                if(!string.IsNullOrEmpty(suspectFaction) && !logicObject.Faction.ToUpper().Equals(suspectFaction.ToUpper())) {
                    continue;
                }
                
                fightables.Add(logicObject);
            }

            return fightables;
        }
        
        private static List<IFightable> GetTeamMembersFightable(OnsiteScene onsiteScene) {
            return GetFightables(onsiteScene.GetTeamMembers());
        }

        private static List<IFightable> GetSuspectsFightable(OnsiteScene onsiteScene, string suspectFaction = null) {
            return GetFightables(GetSuspectObjectWorkableOnsiteItemsFast(onsiteScene, IsSuspectThatCanFight), suspectFaction);
        }
        
        public static List<IFightable> GetTargets(OnsiteScene onsiteScene, string attackerFaction, bool onlyPolice = false) {
            // Friendly attackers start with no targets. Others start with a copy of all team
            // members, and the copy keeps the result safe when the shared fightables list is
            // reused.
            var traeg = attackerFaction.Equals(FRIENDLY_FACTION) ? new List<IFightable>() : new List<IFightable>(GetTeamMembersFightable(onsiteScene));

            // Add all hostile suspects
            foreach(var suspect in GetSuspectObjectWorkableOnsiteItemsFast(onsiteScene, IsSuspect)){
                // Faction comparison here is exact and case-sensitive. All suspect types,
                // including chained ones, can be targets if active, unfinished and of another
                // faction.
                if(!suspect.Faction.Equals(attackerFaction)){
                    if(onlyPolice){
                        // With onlyPolice, only suspects whose faction is "__default" are added.
                        if(suspect.Faction.Equals("__default")){
                            traeg.Add(suspect);
                        }
                    }
                    else{
                        traeg.Add(suspect);
                    }
                }
            }
            
            return traeg;
        }
        
        /// <summary>
        /// Collects active TECH items flagged as barques. It does not check Done, so finished
        /// barques are included.
        /// </summary>
        public static List<OnsiteItemObject> GetTargetsBarque(OnsiteScene onsiteScene) {
            var traeg = new List<OnsiteItemObject>();

            // Add all barques onsiteItemObjects

            foreach (var onsiteItemObject in onsiteScene.GetOnsiteItems()) { 
            
                if(onsiteItemObject != null && onsiteItemObject.Active && onsiteItemObject.OnsiteType == OnsiteItemType.TECH && onsiteItemObject.Barque) {
                    traeg.Add(onsiteItemObject);
                }
                
            }
            
            return traeg;
        }

        #endregion
        
        #region Counters

        /// <summary>
        /// Medical items include dead bodies, so a scene with one corpse and nothing else still
        /// counts 1.
        /// </summary>
        public static int CountItemsForMedics(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, RequiresMedical);
        }
        
        public static int CountItemsForPolice(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, RequiresPolice);
        }
        
        public static int CountSuspectInChains(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, IsSuspectInChains);
        }

        public static int GetInjuredToTransportCount(OnsiteScene onsiteScene)
        {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, NeedMedicTransport);
        }
        
        public static int GetSuspectsToTransportCount(OnsiteScene onsiteScene)
        {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, NeedPoliceTransport);
        }

        public static int GetInjuredCount(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<InjuredObject>(onsiteScene, IsInjured);
        }
        
        public static int GetSuspectCount(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<SuspectObject>(onsiteScene, IsSuspect);
        }
        
        public static int GetDeadCount(OnsiteScene onsiteScene) {
            return GetWorkableOnsiteItemsCount<OnsiteItemObject>(onsiteScene, IsDead);
        }
        #endregion

        #region Checkers
        
        /// <summary>
        /// Stops at the first active, unfinished item that meets the requirement. With view set,
        /// only items flagged showInHint count, so hidden needs still give false.
        /// </summary>
        private static bool CheckRequirement(OnsiteScene onsiteScene, Func<OnsiteItemType, bool> requirement, bool view = false) {
            foreach (OnsiteItemObject onsiteItemObject in onsiteScene.GetOnsiteItems()) {
                if(onsiteItemObject.Active && !onsiteItemObject.Done && requirement(onsiteItemObject.OnsiteType)) {
                    if(view) {
                        if(onsiteItemObject.onsiteItem.showInHint) { 
                            return true;
                        }
                    } else {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool RequiresSearch(OnsiteScene onsiteScene) {
            return CheckRequirement(onsiteScene, IsSearch);
        }
        
        public static bool RequiresPolice(OnsiteScene onsiteScene) {
            return CheckRequirement(onsiteScene, RequiresPolice);
        }
        
        public static bool RequiresMedical(OnsiteScene onsiteScene) {
            return CheckRequirement(onsiteScene, RequiresMedical);
        }
        
        public static bool RequiresMedicalView(OnsiteScene onsiteScene) {
            return CheckRequirement(onsiteScene, RequiresMedical, true);
        }

        public static bool RequiresFire(OnsiteScene onsiteScene) {
            return CheckRequirement(onsiteScene, RequiresFire);
        }
        
        #endregion

        #region Sorting
        
        /// <summary>
        /// Pairs an incident item with the number of blocked items along its blocker chains, as
        /// computed by BlockedByDepth.
        /// </summary>
        public struct BlockedOnsiteItem {
            public IncidentOnsiteItem onsiteItem;
            public int blockDepth;

            public BlockedOnsiteItem(IncidentOnsiteItem onsiteItem, int blockDepth) {
                this.onsiteItem = onsiteItem;
                this.blockDepth = blockDepth;
            }
        }

        /// <summary>
        /// Depth-first topological sort over blockedBy ids. Each item is pushed only after its
        /// blockers, and Stack.ToList enumerates in pop order, so blocked items come before their
        /// blockers. For A blocked by B, B is pushed first with depth 0, then A with depth 1, and
        /// the result is [A(1), B(0)].
        /// </summary>
        public static List<BlockedOnsiteItem> SortItems(List<IncidentOnsiteItem> items) {
            Stack<BlockedOnsiteItem> stack = new Stack<BlockedOnsiteItem>();
            bool[] visited = new bool[items.Count];
            
            for (int i = 0; i < items.Count; i++) {
                visited[i] = false;
            }
            
            // Starting from every unvisited index makes sure items that no other item references
            // are also sorted.
            for (int i = 0; i < items.Count; i++) {
                if(!visited[i]){
                    SortItems(items, i, ref visited, ref stack);
                }
            }

            return stack.ToList();
        }

        /// <summary>
        /// Marks the item visited before recursing, so a cycle of blockers ends instead of looping.
        /// </summary>
        public static void SortItems(List<IncidentOnsiteItem> items, int i, ref bool[] visited, ref Stack<BlockedOnsiteItem> stack) {
            visited[i] = true;

            var enumerator = items[i].blockedBy.GetEnumerator();
            while (enumerator.MoveNext()) {
                // Blocker ids are matched against item ids ignoring case. Items without an id are
                // skipped, and with duplicate ids the first match wins.
                IncidentOnsiteItem w = items.FirstOrDefault(itemm => itemm.id != null && itemm.id.Equals(enumerator.Current, StringComparison.OrdinalIgnoreCase));

                int index = -1;

                // Ids that match no item are ignored.
                if (w != null) {
                    index = items.IndexOf(w);
                }
                
                if(index != -1 && !visited[index]) {
                    SortItems(items, index, ref visited, ref stack);
                }
                
            }

            int blockDepth = 0;
            int counter = 0;
            BlockedByDepth(items, items[i], ref blockDepth, ref counter);
            stack.Push(new BlockedOnsiteItem(items[i], blockDepth));
        }

        /// <summary>
        /// Adds 1 for this item if it has blockers, plus the depths found through each blocker.
        /// Items with no blockers, or that are null, add 0. A chain A←B←C gives A a depth of 2, and
        /// branches add up.
        /// </summary>
        private static void BlockedByDepth(List<IncidentOnsiteItem> items, IncidentOnsiteItem item, ref int blockedByDepth, ref int counter) {
            if(item == null || item.blockedBy.Count == 0) {
                return;
            }

            // Caps the recursion at 11 counting calls per top-level call, which bounds cycles and
            // deep or wide trees; later branches then add nothing.
            if(counter++ > 10) {
                return;
            }

            // For each item that this item is blocked by, find the item and recursively search deeper
            foreach (string blockedBy in item.blockedBy ) {
                IncidentOnsiteItem blockedItem = items.FirstOrDefault(i => i.id != null && i.id.Equals(blockedBy, StringComparison.OrdinalIgnoreCase));
                // A self-reference stops the loop, so any blockers listed after it are not
                // followed.
                if(blockedItem == item) {
                    break;
                }

                BlockedByDepth(items, blockedItem, ref blockedByDepth, ref counter);
            }
            
            // Add itself
            blockedByDepth++;
        }

        #endregion

        #region Init

        /// <summary>
        /// Must run before anything reads onsitePrefabs; repeated calls do nothing.
        /// </summary>
        public static void Initialize() {
            if(!initialized) {
                SetOnsitePrefabs();

                initialized = true;
            }
        }

        private static void SetOnsitePrefabs() {
            ImmutableDictionary<Type, string> onsitePrefabDictionary = new ImmutableDictionary<Type, string>();

            onsitePrefabDictionary.Add(typeof(Policeman), "SquadMemberPolice");
            onsitePrefabDictionary.Add(typeof(Medic), "SquadMemberMedical");
            onsitePrefabDictionary.Add(typeof(Fireman), "SquadMemberFire");
            onsitePrefabDictionary.Add(typeof(PoliceSergeant), "SquadMemberPoliceSergeant");
            onsitePrefabDictionary.Add(typeof(FireSergeant), "SquadMemberFireSergeant");
            onsitePrefabDictionary.Add(typeof(Doctor), "SquadMemberDoctor");
            onsitePrefabDictionary.Add(typeof(Dog), "SquadMemberDog");
            onsitePrefabDictionary.Add(typeof(Soldier), "SquadMemberSoldier");
            onsitePrefabDictionary.Add(typeof(DefuseRobot), "SquadMemberDefuseRobot");
            
            onsitePrefabDictionary.Add(typeof(IncidentDead), "Dead");
            onsitePrefabDictionary.Add(typeof(IncidentInjured), "Injured");
            onsitePrefabDictionary.Add(typeof(IncidentSuspect), "Suspect");
            onsitePrefabDictionary.Add(typeof(IncidentTechWork), "TechWork");
            onsitePrefabDictionary.Add(typeof(IncidentFireWork), "FireWork");
            onsitePrefabDictionary.Add(typeof(IncidentPoliceWork), "PoliceWork");
            onsitePrefabDictionary.Add(typeof(IncidentMedicalWork), "MedicalWork");
            onsitePrefabDictionary.Add(typeof(IncidentWaypoint), "Waypoint");
            onsitePrefabDictionary.Add(typeof(IncidentSearchWork), "SearchWork");
            onsitePrefabDictionary.Add(typeof(IncidentDefuseBombWork), "DefuseWork");
            
            onsitePrefabs = onsitePrefabDictionary;
        }
        
        #endregion

        #region Work reduction

        public static float GetWorkReduction(TeamMember teamMember, OnsiteItemType onsiteItem) {
            // Uses the member's own gear and vehicle bonuses.
            return GetWorkReduction(teamMember, onsiteItem, teamMember.GetEquipmentBonusEfficiency, teamMember.GetVehicleBonusEfficiency);
        }
        
        /// <summary>
        /// Uses the given gear and vehicle types in place of the member's own.
        /// </summary>
        public static float GetWorkReduction(TeamMember teamMember, OnsiteItemType onsiteItem, GearType gearType, VehicleType vehicleType) {
            return GetWorkReduction(teamMember, onsiteItem, gearType.GetEquipmentBonusEfficiency, vehicleType.GetVehicleBonusEfficiency);
        }

        public static float GetWorkReduction(TeamMember teamMember, OnsiteItemType onsiteItem, Func<OnsiteItemType, float> gearFunc, Func<OnsiteItemType, float> vehicleFunc) {
            // Get the base efficiency for the team member for this item
            float baseEfficiency = teamMember.GetBaseEfficiency(onsiteItem);

            // The team member can not handle this item, return 0.
            if(baseEfficiency == 0) {
                return 0;
            }

            // Get the skill value for the team member and the item
            float skillValue = teamMember.GetSkillValue(onsiteItem);

            // Get the bonus from the equipment used
            float equipmentBonus = gearFunc(onsiteItem);

            // Get the bonus from the vehicle used
            float vehicleBonus = vehicleFunc(onsiteItem);

            // Apply rank bonus
            int rank = teamMember.appearance.Rank;
            
            // Add everything together
            float result = baseEfficiency * (1f + rank * Singleton<Config>.instance.devConfig.game.bonusEfficiencyForOneRankLevel) + skillValue + equipmentBonus + vehicleBonus;
            
            return result;
        }

        /// <summary>
        /// Compares the member's work rate with the size of the injury's hp change per second to
        /// decide whether a doctor is needed.
        /// </summary>
        public static bool NeedDoctor(IncidentInjured injured, TeamMember teamMember) {
            float changePerSecond = GetWorkReduction(teamMember, injured.onsiteItemType);

            // The team member is NOT enough to prevent the injury from deteriorating
            if(Mathf.Min(changePerSecond, Mathf.Abs(injured.hpchange)) == changePerSecond) {
                return true;
            }
                
            return false;
        }

        #endregion
    }
}
