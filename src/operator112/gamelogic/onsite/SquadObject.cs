/*
 * Ties a squad's vehicle GameObject to its on-site state: the squad, its OnsiteCar, the members
 * still seated and those walking around the scene. Members move between the in-car list and the
 * spawned list through the leave and enter methods, which also keep the car and the scene's own
 * team member list in step. The object can also draw a path line showing where the vehicle will
 * drive when it leaves, and it is returned to a pool keyed by vehicle type. Clearing it despawns
 * first, so that teardown can still reach the squad's unit before the references are dropped.
 */
using com.drarezo.operator112.gamelogic.squads;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.utilities;
using com.drarezo.utilities.pathfinding;
using com.drarezo.operator112.units;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.templates;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class SquadObject : LogicObject
    {
        public Squad squad;
        public OnsiteCar car;
        /// <summary>
        /// Members currently out of the vehicle; SquadMemberLeaveCar adds them and
        /// SquadMemberEnterCar removes them.
        /// </summary>
        public List<TeamMemberObject> spawnedTeamMembers = new List<TeamMemberObject>();
        /// <summary>
        /// Members still seated in the vehicle; it starts as a copy of the squad roster and shrinks
        /// or grows as members leave or re-enter.
        /// </summary>
        public List<TeamMember> listTeamMember = new List<TeamMember>();
        public System.Action interventionInterruptedFor;

        private PathLineFactory.PathLine outerLeaveLine;
        private PathLineFactory.PathLine innerLeaveLine;

        public SquadObject(Squad squad, OnsiteScene onsiteScene, GameObject vehicleGO, OnsiteCar car) : base(onsiteScene, vehicleGO)
        {
            this.squad = squad;
            this.car = car;
            for (int i = 0; i < squad.members.Count; i++)
            {
                listTeamMember.Add(squad.members[i]);
            }
            // The car keeps a back reference to this object.
            this.car.SetSquad(this);
        }

        /// <summary>
        /// Moves a member from the seated list to the spawned list and registers it with the scene;
        /// a duplicate spawn is only logged, and the member is still added.
        /// </summary>
        public void SquadMemberLeaveCar(TeamMemberObject memberObject)
        {
            this.listTeamMember.Remove(memberObject.member);
            if (spawnedTeamMembers.Contains(memberObject))
            {
                Debug.LogError("Member: " + memberObject.member.appearance.FullName + " already spawned");
            }
            car.TeamMemberLeave(memberObject.member);
            spawnedTeamMembers.Add(memberObject);
            onsiteScene.teamMembers.Add(memberObject);
        }

        /// <summary>
        /// Reverses SquadMemberLeaveCar; setting WorkingOn to null also removes the member from the
        /// worker list of the item it was working on.
        /// </summary>
        public void SquadMemberEnterCar(TeamMemberObject memberObject)
        {
            this.listTeamMember.Add(memberObject.member);
            memberObject.StopWorking();
            if (!spawnedTeamMembers.Contains(memberObject))
            {
                Debug.LogError("Member: " + memberObject.member.appearance.FullName + " not spawned");
            }
            car.TeamMemberEneter(memberObject.member);
            spawnedTeamMembers.Remove(memberObject);
            onsiteScene.teamMembers.Remove(memberObject);
            memberObject.WorkingOn = null;
        }

        public override bool Active
        {
            get { return GO.activeSelf; }
        }

        public override void SetActive(bool active)
        {
            GO.SetActive(active);
        }

        /// <summary>
        /// Drops queued tasks, task event state, the interruption callback and any leave lines, but
        /// keeps the squad and car references for reuse.
        /// </summary>
        public override void DespawnFromOnSite()
        {
            AbortAllTasks();
            ClearTaskEventsState();
            interventionInterruptedFor = null;
            DestroyLeaveLines();
        }

        /// <summary>
        /// DespawnFromOnSite has to run before squad is set to null, because DestroyLeaveLines
        /// reaches squad.unit to remove the holder's path line.
        /// </summary>
        public override void ClearState()
        {
            base.ClearState();
            DespawnFromOnSite();
            car = null;
            squad = null;
            onsiteScene = null;
            listTeamMember.Clear();
        }

        /// <summary>
        /// The pool key is the vehicle type id, so vehicles of one type share a pool; there is no
        /// key without a squad or a vehicle type.
        /// </summary>
        public override string GetNameForPool()
        {
            if (squad == null) return null;
            var VehicleType = squad.VehicleType;
           return (VehicleType!= null) ? VehicleType.Id :  null;
        }

        /// <summary>
        /// A coroutine: it waits for the unit's pathfinder to fill the result, replaces any old
        /// lines, and draws a line only when the path has at least two points.
        /// </summary>
        public IEnumerator SpawnLeaveLine(Vector3 target)
        {
            var result = new CoroutineResponse<List<Vector3>>();
            yield return squad.unit.GetMovePath(target, result);
            // Old lines are removed only after the new path arrives, so the previous line stays
            // visible while the path is computed.
            DestroyLeaveLines();

            if (result.responseObject != null && result.responseObject.Count > 1)
            {
                outerLeaveLine = PathLineFactory.CreateLine(result.responseObject, "SquadObjectLine",PathLineFactory.PathLineType.OUTER, squad.unit.transform, false);
                //if squad is selected change color of line
                if (GameManager.instance.selectedUnits.Contains(squad.unit))
                {
                    PathLineHolder.instance.ChangePathColor(squad.unit.transform, true);
                }
            }
        }

        /// <summary>
        /// Each line's end marker goes back to the prefab pool and its renderer object is
        /// destroyed. The fields are then set to null, so calling this again does nothing for those
        /// lines.
        /// </summary>
        public void DestroyLeaveLines()
        {
            if (outerLeaveLine != null)
            {
                if (outerLeaveLine.lineEnding != null)
                    PrefabsDatabase.Despawn(outerLeaveLine.lineEnding);

                if (outerLeaveLine.lineRender != null)
                    GameObject.Destroy(outerLeaveLine.lineRender.gameObject);

                outerLeaveLine = null;
            }

            if (innerLeaveLine != null)
            {
                if (innerLeaveLine.lineEnding != null)
                    PrefabsDatabase.Despawn(innerLeaveLine.lineEnding);

                if (innerLeaveLine.lineRender != null)
                    GameObject.Destroy(innerLeaveLine.lineRender.gameObject);

                innerLeaveLine = null;
            }

            // The holder tracks lines per unit transform, so its entry is removed here too
            // whenever a unit is still reachable.
            if (squad != null && squad.unit != null)
                PathLineHolder.instance.DeletePathLine(squad.unit.transform);
        }
    }
}
