/*
 * Scores onsite items for one team member and picks the item that member should work on next.
 * GetMaxPriorityObject drops items the member is already listed on, scores the rest through
 * EffectivePriority, and returns the top-scoring item that the squad may handle.
 * EffectivePriorityBase builds each score from OnsiteLogic's work priority, a small random jitter
 * and a distance bonus, minus 1 if others already work on the item. WorkLimit caps how many
 * members an item type takes before a newcomer must displace a weaker worker. The static scratch
 * list onsiteItemsTmp is shared by every call and cleared at the start of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class Priorities : MonoBehaviour
    {
        /// <summary>
        /// Scaled by Random.value, so up to 0.01 is added to each score and equal base priorities
        /// do not always compare the same.
        /// </summary>
        public const float RANDOM_BIAS = 0.01f;

        /// <summary>
        /// Multiplies the 0..1 closeness factor, so an item at the member's position gains 0.1 and
        /// one 16 or more units away gains nothing.
        /// </summary>
        public const float DISTANCE_BONUS = 0.1f;

        /// <summary>
        /// Equals RANDOM_BIAS plus DISTANCE_BONUS, the most both bonuses can add together.
        /// </summary>
        public const float MAX_BONUS = 0.11f;

        /// <summary>
        /// Members allowed on an item of each type before a newcomer has to displace one. The
        /// indexer is used directly, so every type scored or checked here needs an entry or the
        /// lookup throws.
        /// </summary>
        public static Dictionary<OnsiteItemType, int> WorkLimit = new NiceDictionary<OnsiteItemType, int>()
    {
      {
        OnsiteItemType.TALL,
        2
      },
      {
        OnsiteItemType.WAYPOINT,
        100
      },
      {
        OnsiteItemType.NOT_SET,
        100
      },
      {
        OnsiteItemType.SUSPECT_FIGHTING,
        100
      },
      {
        OnsiteItemType.SUSPECT_IN_CHAINS,
        1
      },
      {
        OnsiteItemType.SUSPECT_IN_TRANSPORT,
        1
      },
      {
        OnsiteItemType.SUSPECT,
        2
      },
      {
        OnsiteItemType.INJURED,
        2
      },
      {
        OnsiteItemType.INJURED_HEAVY,
        2
      },
      {
        OnsiteItemType.INJURED_UNSTABLE,
        2
      },
      {
        OnsiteItemType.DYING,
        2
      },
      {
        OnsiteItemType.INJURED_TO_HOSPITAL,
        1
      },
      {
        OnsiteItemType.INJURED_IN_TRANSPORT,
        1
      },
      {
        OnsiteItemType.FIRE,
        6
      },
      {
        OnsiteItemType.TECH,
        6
      },
      {
        OnsiteItemType.DEAD,
        2
      },
      {
        OnsiteItemType.SEARCH,
        6
      },
      {
        OnsiteItemType.ONSITE_SEARCH,
        6
      },
      {
        OnsiteItemType.WORK_POLICE,
        4
      },
      {
        OnsiteItemType.WORK_MEDICAL,
        4
      },
      {
        OnsiteItemType.BOMB,
        2
      }
    };

        /// <summary>
        /// Returns 0 to rule an item out, a flat 1 for dogs and soldiers on suspects, and otherwise
        /// work priority plus bonuses, clamped at 0. Example: work priority 0.5 at Manhattan
        /// distance 4 gives closeness 1 - 4/16 = 0.75, so 0.5 + 0.075 + up to 0.01 jitter is about
        /// 0.58. If anyone already works on the item, 1 is subtracted and the result clamps to 0.
        /// </summary>
        private static float EffectivePriorityBase(TeamMember member, Vector3? memberPosition, Squad squad,
            OnsiteItemObject currentItem, bool onlyCurrentItems)
        {
            var incidentSuspect = currentItem.onsiteItem as IncidentSuspect;
            if (incidentSuspect != null)
            {
                var onsiteItemType = currentItem.onsiteItem.onsiteItemType;
                // A suspect already in prison is only worth a police member's time, unless it is a
                // zombie.
                if (onsiteItemType == OnsiteItemType.SUSPECT && incidentSuspect.prison &&
                    member.type != ManagementObject.ObjectType.POLICE && !incidentSuspect.zombie)
                    return 0.0f;

                // A chained suspect scores 0 while no squad on the scene has a free suspect seat;
                // the helper also sends the transport notification.
                if (TellOnRadioPolTransReq(onsiteItemType, squad, currentItem)) return 0.0f;
            }

            // Dogs and soldiers get a flat 1 on plain suspects when not limited to current items,
            // skipping work limits, distance, jitter and the done check.
            if (!onlyCurrentItems && ((member is Dog) || (member is Soldier)))
            {
                var onsiteItemType = currentItem.onsiteItem.onsiteItemType;
                if (onsiteItemType.Equals(OnsiteItemType.SUSPECT)) return 1f;
            }

            var incidentInjured = currentItem.onsiteItem as IncidentInjured;
            if (incidentInjured != null)
            {
                var onsiteItemType = currentItem.onsiteItem.onsiteItemType;
                // An injured person bound for hospital is only worth taking if this squad has a
                // free injured seat.
                if (onsiteItemType == OnsiteItemType.INJURED_TO_HOSPITAL &&
                    !squad.HasFreeInjuredSeats) return 0.0f;
            }

            var type = currentItem.onsiteItem.onsiteItemType;
            var num = OnsiteLogic.GetWorkPriority(member, currentItem);
            if (num > 0.0f)
            {
                var workReduction = OnsiteLogic.GetWorkReduction(member, type);
                var num2 = WorkLimit[type];
                // The item is full, so it only scores if this member would displace someone.
                if (currentItem.onsiteItem.workingMembers.Count >= num2)
                {
                    var flag2 = false;
                    // This seat check uses the member's own assignedSquad rather than the squad
                    // parameter.
                    if ((currentItem.onsiteItem.onsiteItemType == OnsiteItemType.SUSPECT_IN_CHAINS ||
                         currentItem.onsiteItem.onsiteItemType == OnsiteItemType.INJURED_TO_HOSPITAL) &&
                        !member.assignedSquad.HasFreeSeats)
                        return 0.0f;

                    // One current worker that ShouldChangeMember says is weaker is enough to keep
                    // the item in play.
                    foreach (var teamMemberObject in currentItem.onsiteItem.workingMembers)
                        if (ShouldChangeMember(workReduction,
                            OnsiteLogic.GetWorkReduction(teamMemberObject.member, type)))
                        {
                            flag2 = true;
                            break;
                        }

                    if (!flag2) return 0.0f;
                }

                var num3 = 0.0f;
                if (memberPosition.HasValue)
                    num3 = 1f - Mathf.Clamp01(memberPosition.Value.ManhattanDistanceTo(currentItem.Position) / 16f);
                num += UnityEngine.Random.value * RANDOM_BIAS;
                num += num3 * DISTANCE_BONUS;
                // && binds tighter than ||, so a done item always scores 0, but a blocked one only
                // does when onlyCurrentItems is set. Otherwise an item with any worker loses 1,
                // which zeroes it after clamping unless priority plus bonuses exceeds 1.
                if (currentItem.Done || currentItem.IsBlocked && onlyCurrentItems)
                    num = 0.0f;
                else if (currentItem.onsiteItem.workingMembers.Count > 0) num -= 1f;
            }

            // Keeps results non-negative, so 0 stays the "not worth it" marker that
            // GetMaxPriorityObject tests.
            return Mathf.Max(0.0f, num);
        }

        /// <summary>
        /// The cast to SuspectObject requires that chained-suspect items be SuspectObject
        /// instances. It returns true, meaning skip the item, only when all squads on the scene
        /// lack free suspect seats.
        /// </summary>
        private static bool TellOnRadioPolTransReq(OnsiteItemType onsiteItemType, Squad squad,
            OnsiteItemObject currentItem)
        {
            if (onsiteItemType == OnsiteItemType.SUSPECT_IN_CHAINS &&
                currentItem.onsiteScene.squads.All(s => !s.squad.HasFreeSuspectSeats))
            {
                var suspectObject = (SuspectObject) currentItem;
                suspectObject.onsiteScene.NotifiedPolTransportNeededOnce(squad);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The replacement must be better by more than 0.121. Example: mine 0.5 against theirs 0.3
        /// gives 0.3 &lt; 0.379, true; against 0.4 it is false.
        /// </summary>
        public static bool ShouldChangeMember(float myWorkReduction, float otherWorkReduction)
        {
            return otherWorkReduction < myWorkReduction - 0.121f;
        }

        /// <summary>
        /// 0 when the member's current task is missing or is not an onsite task.
        /// </summary>
        public static float GetMemberTaskPriority(TeamMemberObject member)
        {
            var baseOnsiteTask = member.GetTaskExecuter().CurrentTask as BaseOnsiteTask;
            return baseOnsiteTask == null ? 0.0f : baseOnsiteTask.ComputedPriority;
        }

        /// <summary>
        /// Ascending comparer for List.Sort by current task priority, lowest first.
        /// </summary>
        public static int CompareByPriority(TeamMemberObject x, TeamMemberObject y)
        {
            var memberTaskPriority1 = GetMemberTaskPriority(x);
            var memberTaskPriority2 = GetMemberTaskPriority(y);
            if (memberTaskPriority1 < memberTaskPriority2)
                return -1;
            return memberTaskPriority1 > memberTaskPriority2 ? 1 : 0;
        }

        /// <summary>
        /// Ascending comparer by work priority of both members on the same given item.
        /// </summary>
        public static int CompareByPriority2(TeamMemberObject x, TeamMemberObject y, OnsiteItemObject onsiteItemObject)
        {
            var workPriority1 = OnsiteLogic.GetWorkPriority(x.member, onsiteItemObject);
            var workPriority2 = OnsiteLogic.GetWorkPriority(y.member, onsiteItemObject);
            if (workPriority1 < workPriority2)
                return -1;
            return workPriority1 > workPriority2 ? 1 : 0;
        }

        /// <summary>
        /// Caches the score on the item's tempPriority, which GetMaxPriorityObject reads back after
        /// selection.
        /// </summary>
        public static float EffectivePriority(TeamMember member, Vector3? memberPosition, Squad squad,
            OnsiteItemObject currentItem, bool onlyCurrentItems)
        {
            currentItem.tempPriority = EffectivePriorityBase(member, memberPosition, squad, currentItem,
                onlyCurrentItems);
            return currentItem.tempPriority;
        }

        /// <summary>
        /// Returns null when the list is null, when the member must flee a fight, or when the best
        /// handleable item scored 0. When memberObject is given, its member takes precedence over
        /// teamMember.
        /// </summary>
        public static OnsiteItemObject GetMaxPriorityObject(TeamMember teamMember, TeamMemberObject memberObject,
            Vector3? memberPosition, Squad squad,
            IEnumerable<OnsiteItemObject> onsiteItems, bool onlyCurrentItems = false)
        {
            var member = teamMember;
            if (memberObject != null)
            {
                if (member != memberObject.member)
                    Debug.LogError("Shoud be same");

                member = memberObject.member;
            }

            if (onsiteItems == null)
            {
                Debug.LogWarning("OnSite items list is null ?");
                return null;
            }

            // An unarmed member facing a live fighting suspect gets nothing to do and is marked as
            // threatened instead.
            if (RunFromFight(onsiteItems, member))
                return null;

            onsiteItemsTmp.Clear();

            // Items already listing this member drop that entry and are left out of this round's
            // candidates.
            foreach (var item in onsiteItems)
                if (item.ContainsWorkingMembers(memberObject))
                {
                    Debug.LogFormat(
                        "On site items already contains workingMember: {0}, that why item will not be, taken care of",
                        memberObject.Id);
                    item.RemoveFromWorkingMembers(memberObject);
                }
                else
                {
                    onsiteItemsTmp.Add(item);
                }

            // AnyMaxBy scores every candidate; from its result, the first item the squad type may
            // handle is taken.
            var onsiteItemObject = onsiteItemsTmp
                .AnyMaxBy(e => EffectivePriority(member, memberPosition, squad, e, onlyCurrentItems))
                .FirstOrDefault(o => CanSquadHandelObject(o, squad));

            // A zero score means the item was ruled out, so nothing is returned.
            return onsiteItemObject != null && onsiteItemObject.tempPriority != 0.0f ? onsiteItemObject : null;
        }

        /// <summary>
        /// Maps an item's OnlyFor restriction to the squad type allowed. Any value not listed
        /// throws.
        /// </summary>
        private static bool CanSquadHandelObject(OnsiteItemObject onsiteItemObject, Squad squad)
        {
            switch (onsiteItemObject.OnlyFor)
            {
                case OnlyFor.All:
                    return true;
                case OnlyFor.POLICE:
                    return squad.Type == ManagementObject.ObjectType.POLICE;
                case OnlyFor.MEDIC:
                    return squad.Type == ManagementObject.ObjectType.MEDICAL;
                case OnlyFor.FIREFIGHTERS:
                    return squad.Type == ManagementObject.ObjectType.FIRE;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reused scratch buffer for GetMaxPriorityObject, holding the candidates of the latest
        /// call only.
        /// </summary>
        private static List<OnsiteItemObject> onsiteItemsTmp = new List<OnsiteItemObject>();

        /// <summary>
        /// An empty or null weapon counts as unarmed. The cast assumes every fighting-suspect item
        /// carries an IncidentSuspect.
        /// </summary>
        public static bool RunFromFight(IEnumerable<OnsiteItemObject> onsiteItems, TeamMember member)
        {
            if (onsiteItems.Any(i =>
                    i.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING &&
                    !((IncidentSuspect) i.onsiteItem).zombie) &&
                string.IsNullOrEmpty(member.weapon))
            {
                member.ThreatenBy = onsiteItems.First(i => i.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when more than the limit work on the item and the member at index
        /// limit-1, in ascending task-priority order, beats currentPriority. Example: limit 2 with
        /// priorities 0.2, 0.5, 0.9 checks 0.5, so 0.4 gives false and 0.6 true. The sort reorders
        /// workingMembers in place.
        /// </summary>
        public static bool CheckOtherMemberPriorities(OnsiteItemObject onsiteItemObject, float currentPriority)
        {
            var onsiteItemType = onsiteItemObject.onsiteItem.onsiteItemType;
            var num = WorkLimit[onsiteItemType];
            if (onsiteItemObject != null && onsiteItemObject.onsiteItem.workingMembers.Count > num)
            {
                onsiteItemObject.onsiteItem.workingMembers.Sort(CompareByPriority);
                var memberTaskPriority = GetMemberTaskPriority(onsiteItemObject.onsiteItem.workingMembers[num - 1]);
                if (memberTaskPriority > currentPriority)
                    return false;
            }

            return true;
        }
    }
}
