/*
 * Keeps the list of targets inside a main horde dot's sphere trigger for a CityWanderingTask to
 * use. Valid incident scenes and ground units are inserted at the front, and stations that are not
 * spawn points are appended at the back. GetTarget reads from the back and prunes stale entries as
 * it goes. Every add or remove calls Break on CityWanderingTask, so that property must be set
 * before the first trigger, and Init must run first to create the list and take the range.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.horde
{
    public class HordeTargetSeeker : MonoBehaviour
    {
        /// <summary>
        /// Task interrupted whenever the target list changes.
        /// </summary>
        public CityWanderingTask CityWanderingTask { get; set; }

        [SerializeField] private SphereCollider col;
        /// <summary>
        /// Order matters: index Count-1 is read first, so the latest appended station comes before
        /// scenes and units, and of those the earliest inserted comes first.
        /// </summary>
        public List<Collider> targets;
        private float range;
        private HordeConfig hordeConfig;
        /// <summary>
        /// Range is taken from the collider radius at this moment; targets count as valid up to
        /// twice that distance.
        /// </summary>
        public void Init(HordeConfig hordeConfig)
        {
            targets = new List<Collider>();
            range = col.radius;
            this.hordeConfig = hordeConfig;
        }

        /// <summary>
        /// Walks from the back and removes every invalid entry until one passes. With [unitA,
        /// unitB, station] where the station is inactive, the station is removed and unitB is
        /// returned; an empty list returns null.
        /// </summary>
        public Collider GetTarget()
        {
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (targets[i] == null || targets[i].gameObject == null || !targets[i].gameObject.activeSelf || !targets[i].enabled || Vector3.Distance(transform.position, targets[i].transform.position) > range * 2f)
                {
                    targets.RemoveAt(i);
                }
                else
                {
                    return targets[i];
                }
            }
            return null;
        }

        /// <summary>
        /// last puts a target at the back, where GetTarget reads first; otherwise it goes to the
        /// front.
        /// </summary>
        void AddTarget(Collider target, bool last)
        {
            if (last)
                targets.Add(target);
            else
                targets.Insert(0, target);
            
            CityWanderingTask.Break();
        }

        void RemoveTarget(Collider target)
        {
            targets.Remove(target);
            CityWanderingTask.Break();
        }

        /// <summary>
        /// Removes an invalid target from the list as a side effect, and returns true only if the
        /// target is valid and still listed.
        /// </summary>
        public bool IsTargetValid(Collider target)
        {
            if (target == null || target.gameObject == null || !target.gameObject.activeSelf || !target.enabled || Vector3.Distance(transform.position, target.transform.position) > range * 2f)
            {
                targets.Remove(target);
                return false;
            }
            return targets.Contains(target);
        }

        /// <summary>
        /// Scenes must pass IsValidScene, units must be neither air units nor in a water squad and
        /// must have a squad, and stations must not be a city spawn point.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("IncidentDot"))
            {
                var scene = other.GetComponentInParent<Scene>();
                if (scene != null && IsValidScene(scene))
                {
                    AddTarget(other, false);
                }
            }
            else
            {
                var stopper = other.GetComponent<IncidentStopper>();

                if (stopper != null && stopper.Owner != null)
                {
                    if (!stopper.Owner.IsAirUnit()
                        && stopper.Owner.Squad != null
                        && !stopper.Owner.Squad.IsWaterUnit())
                    {
                        AddTarget(other, false);
                    }
                }
                else
                {
                    var poi = other.GetComponent<POIHighlighter>();

                    if (poi != null)
                    {
                        var obj = other.GetComponentInParent<worldmaker.POIObject>();

                        if (obj != null && obj.IsStation() && !MonoBehaviourSingleton<managers.GameManager>.instance.CityArea.SpawnPoints.ContainsPoi(obj.poi))
                        {
                            AddTarget(other, last: true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exit removes by kind without the enter filters; List.Remove ignores targets that were
        /// never added, but Break still runs.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("IncidentDot"))
            {
                RemoveTarget(other);
            }
            else
            {
                var stopper = other.GetComponent<IncidentStopper>();

                if (stopper != null && stopper.Owner != null)
                {
                    RemoveTarget(other);
                }
                else
                {
                    var poi = other.GetComponent<POIHighlighter>();

                    if (poi != null)
                    {
                        RemoveTarget(other);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects scenes lacking an incident instance or type, scenes already marked horde,
        /// scenario incidents, and the configured fight incident type.
        /// </summary>
        private bool IsValidScene(Scene scene)
        {
            if (scene == null || scene.IncidentInstance == null || scene.IncidentInstance.Type == null || scene.IncidentScene.horde ||
                scene.IncidentInstance.IsScenario || scene.IncidentInstance.Type.id == hordeConfig.fightScene.fightIncident)
            {
                return false;
            }
            return true;
        }
    }
}
