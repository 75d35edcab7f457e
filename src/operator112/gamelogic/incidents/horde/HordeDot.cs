/*
 * Drives one dot of a map horde: it scales and hides itself as the horde loses size, registers
 * units that touch it with its SceneHorde, and reacts to stations it reaches. A station is
 * destroyed, sold, disabled or, when it is the last of its type and sits in a district, turned
 * into a last-station scenario event. If that station already carries an EventZone, the horde's
 * count is spread over the zone's scenes instead and the horde is destroyed. Init must run before
 * any trigger fires, since both trigger handlers and Decrease use sceneHorde. The wasCreatEvent
 * flags on the dot and on the horde stop a second event from the same horde.
 */
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.horde
{
    public class HordeDot : MonoBehaviour
    {
        /// <summary>
        /// Local heights of the visible dot object; main dots and sub dots use different offsets.
        /// </summary>
        private static readonly Vector3 MAIN_DOT_POS = new Vector3(0f, 0.0038f, 0f);
        private static readonly Vector3 SUB_DOT_POS = new Vector3(0f, 0.005f, 0f);

        public Animator anim;
        public float size;
        public GameObject dotObject;
        public HordeIncidentCollider incidentCollider;
        public Collider col;
        public HordeTargetSeeker targetSeeker;
        private SceneHorde sceneHorde;
        private bool hideDot;

        /// <summary>
        /// Set once this dot has started a last-station event; later trigger entries return early.
        /// </summary>
        private bool wasCreatEvent;

        /// <summary>
        /// Requires anim, col, dotObject, incidentCollider and targetSeeker to be assigned; resets
        /// hide and event flags and re-enables the collider. Only the main dot keeps an active
        /// target seeker, and the others switch it off.
        /// </summary>
        public void Init(SceneHorde sceneHorde, float size, bool isMainDot)
        {
            this.sceneHorde = sceneHorde;
            this.size = size;
            transform.localScale = new Vector3(size, size, size);
            hideDot = false;
            col.enabled = true;
            this.anim.SetBool("showDots", false);
            this.dotObject.transform.localPosition = (!isMainDot) ? SUB_DOT_POS : MAIN_DOT_POS;
            incidentCollider.Init(sceneHorde);

            if (isMainDot)
            {
                targetSeeker.Init(sceneHorde.config);
            }
            else
            {
                targetSeeker.gameObject.SetActive(false);
            }
            wasCreatEvent = false;
        }

        /// <summary>
        /// Shrinks the dot; e.g. size 1, small-dot threshold 0.5 and destroy threshold 0.1 with
        /// amount 0.6 leaves 0.4, which hides the dot once (showDots animation, removed as main
        /// dot, collider off). A size of 0.1 or less despawns it and removes it from the horde.
        /// destroy forces the hide step only, not the despawn.
        /// </summary>
        public void Decrease(float amount, bool destroy = false)
        {
            size -= amount;
            // hideDot makes the hide step run once even though Decrease keeps being called below
            // the threshold.
            if (size <= sceneHorde.SizeSmallDotsTreshold || destroy)
            {
                if (!hideDot)
                {
                    hideDot = true;
                    this.anim.SetBool("showDots", true);
                    sceneHorde.RemoveMainDot(this);
                    col.enabled = false;
                }
            }
            if (size <= sceneHorde.SizeDestroyTreshold)
            {
                PrefabsDatabase.Despawn(gameObject);
                sceneHorde.RemoveDot(this);
            }
            else if (sceneHorde.ScaleDots)
            {
                transform.localScale = new Vector3(this.size, this.size, this.size);
            }
        }


        /// <summary>
        /// Units carrying an IncidentStopper are handed to the horde first; only other colliders
        /// with a POIHighlighter are checked as stations.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {

            if (wasCreatEvent)
            {
                Debug.Log("OnTriggerEnter wasCreatEvent == true");
                return;
            }
            if (sceneHorde != null && sceneHorde.wasCreatEvent)
            {
                Debug.Log("this.sceneHorde!=null && this.sceneHorde.wasCreatEvent");
                return;
            }

            IncidentStopper stopper = other.GetComponent<IncidentStopper>();

            if (stopper != null && stopper.Owner != null)
            {
                sceneHorde.AddUnit(stopper.Owner, this);
            }
            else
            {
                POIHighlighter poi = other.GetComponent<POIHighlighter>();
                if (poi != null)
                {
                    POIObject obj = other.GetComponentInParent<POIObject>();
                    if (obj != null && obj.IsStation())
                    {
                        // Station outcome, in order: deployed stations are destroyed, stations
                        // with a sell button are removed, stations that are not the last of their
                        // type are disabled, and a last station gets an event only if it lies
                        // inside a District.
                        if (obj is POIDeployed)
                        {
                            (obj as POIDeployed).DestroyStation();
                        }
                        else if (obj.SellFacilityButton != null)
                        {
                            obj.SellFacilityButton.RemovePoi();
                        }
                        else if (!CheckLastStation(obj.GetPoiType()))
                        {
                            MonoBehaviourSingleton<managers.GameManager>.instance.CityArea.DisablePoi(obj);
                        }
                        else
                        {
                            District district = null;
                            if (obj != null)
                                district = obj.GetComponentInParent<District>();

                            if (district != null)
                            {
                                InvokeEventZone(obj);
                            }
                            else
                            {
                                Debug.Log("no InvokeEventZone just DisablePoi for not last station");
                                MonoBehaviourSingleton<managers.GameManager>.instance.CityArea.DisablePoi(obj);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hospitals map to the medic key, fire stations to the fire key, and every other type
        /// falls back to the police key.
        /// </summary>
        public string GetRavagedPoisKey(PoiType poiType)
        {
            return poiType == PoiType.HOSPITAL
                       ? "dutyFailed_station_medic"
                       : poiType == PoiType.FIRE_STATION ? "dutyFailed_station_fire" : "dutyFailed_station_police";
        }

        /// <summary>
        /// One-letter code for the three station types and null for any other type; StringToPoiType
        /// below reverses it and returns NONE for anything unknown.
        /// </summary>
        public static string PoiTypeToString(PoiType pt)
        {
            string result = null;
            if (pt == PoiType.HOSPITAL)
            {
                result = "H";
            }
            else if (pt == PoiType.POLICE_STATION)
            {
                result = "P";
            }
            else if (pt == PoiType.FIRE_STATION)
            {
                result = "F";
            }
            return result;
        }
        public static PoiType StringToPoiType(string s)
        {
            if (s == "H")
            {
                return PoiType.HOSPITAL;
            }
            if (s == "P")
            {
                return PoiType.POLICE_STATION;
            }
            if (s == "F")
            {
                return PoiType.FIRE_STATION;
            }
            return PoiType.NONE;
        }

        /// <summary>
        /// Turns the horde's approximate size into the EventZone default config string passed as
        /// the event's howmany parameter.
        /// </summary>
        public string GetHowmany()
        {
            var result = EventZone.GetDefaultConfigFromInt(sceneHorde.GetApproxCount());
            return result;
        }

        /// <summary>
        /// If the station already has an EventZone with a main on-site scene that has scenes, the
        /// horde is merged into it and no new event is made. A zone whose main on-site is missing
        /// also blocks a new event, while a zone reporting zero scenes falls through and starts
        /// one.
        /// </summary>
        private void InvokeEventZone(POIObject poi)
        {
           bool callEvent = true;
            if (poi.scenarioEvent != null && poi.scenarioEvent is EventZone)
            {
                var eventZone = poi.scenarioEvent as EventZone;
                if (eventZone.main != null && eventZone.main.Onsite != null)
                {
                    int approxCountScenes = eventZone.GetApproxCountScenes();
                    if (approxCountScenes > 0)
                    {
                        callEvent = false;
                        // Integer split of the horde among the zone's scenes with a floor of 1: a
                        // count of 10 over 3 scenes adds 3 to each, and a count of 2 over 3 scenes
                        // adds 1 to each.
                        int approxCount = sceneHorde.GetApproxCount() / (eventZone.listSceneDefBarque.Count);
                        if (approxCount <= 0)
                        {
                            approxCount = 1;
                        }
                        foreach (var tmpScene in eventZone.listSceneDefBarque)
                        {
                            if (tmpScene != null && tmpScene.Onsite != null && tmpScene.Onsite.IncidentScene != null)
                            {
                                tmpScene.Onsite.IncidentScene.howManyZombiInHord += approxCount;
                                // Zero damage is dealt only to make each scene's on-site horde
                                // process its new count.
                                tmpScene.Onsite.DealDamageToHorde(0);
                            }
                        }

                        if (eventZone.main.IncidentScene.howManyZombiInHord < 0)
                        {
                            Debug.LogError("eventZone.main.IncidentScene.howManyZombiInHord < 0");

                        }

                        int approxCountMain = eventZone.main.Onsite.GetApproxCount();

                        // After its count has moved into the zone's scenes, this horde is removed.
                        DeleteHordeDotForEvent();
                    }
                }
                else
                {
                    Debug.LogError("avoid creat event if younot anser call", gameObject);
                    callEvent = false;
                }
            }
            // Both flags are set before the event runs so that further trigger entries on this dot
            // or any dot of the horde return early.
            if (callEvent)
            {
                wasCreatEvent = true;
                if (sceneHorde != null)
                {
                    sceneHorde.wasCreatEvent = true;
                }
                var scenarioEvent = ScenarioEvent.GetEventById("event_zone_LastStation");
                string pointname = PoiTypeToString(poi.GetPoiType());
                string howmany = GetHowmany();

                // Location uses the world x and z, as the map lies on the horizontal plane; the
                // dot itself travels in ObjectForEvent.
                scenarioEvent.InitParams(new EventParam
                {
                    name = "location",
                    x = poi.transform.position.x,
                    y = poi.transform.position.z
                }, new EventParam
                {
                    name = "howmany",
                    value = howmany
                }, new EventParam
                {
                    name = "citizens",
                    value = Singleton<Config>.instance.devConfig.eventConfig.eventZoneEventConfig.citizensFromHorde
                }, new EventParam
                {
                    name = "PoiType",
                    value = pointname
                }, new EventParam
                {
                    name = "ObjectForEvent",
                    objectForEvent = this
                });
                ScenarioEvent.InitializedScenarioEvents.Remove("event_zone");
                scenarioEvent.RunScenarioEvent();
                // Storing the event on the station sends a later horde arriving here down the
                // merge path above.
                poi.scenarioEvent = scenarioEvent;
            }
        }

        /// <summary>
        /// Records the horde-zone after-action line, turns off the main-dot solve and the scene
        /// point, then deals damage far above any horde size so the horde and its dots are removed.
        /// </summary>
        public void DeleteHordeDotForEvent()
        {
            Debug.Log("DeleteHordeDotForEvent");
            this.sceneHorde.movement.Scene.IncidentScene.AddAarFormat("aar_horde_zone");
            sceneHorde.removeMainDotSolve = false;
            this.sceneHorde.movement.Scene.shoudShowPoint = false;
            sceneHorde.DealDamageToHorde(99999999);
        }

        /// <summary>
        /// Counts stations of this type in every district that are not marked full and are OsmPOI
        /// with an id above -100000. Two hospitals with one full gives 1, so this returns true; no
        /// qualifying station also returns true.
        /// </summary>
        public static bool CheckLastStation(PoiType poiType)
        {
            var count = 0;
            foreach (var district in MonoBehaviourSingleton<managers.GameManager>.instance.CityArea.Districts)
            {
                if (district.POI.TypeToArrayMap.ContainsKey(poiType))
                {
                    IObjectOnMap[] arr = district.POI.TypeToArrayMap[poiType];
                    foreach (IObjectOnMap elem in arr)
                    {
                        if (!elem.GetMarkFull())
                        {
                            OsmPOI p = elem as OsmPOI;
                            if (p != null && p.id > -100000L)
                                count++;
                        }
                    }
                }
            }

            return count <= 1;
        }

        /// <summary>
        /// Only units are undone on exit; station effects from OnTriggerEnter stay.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            IncidentStopper stopper = other.GetComponent<IncidentStopper>();
            if (stopper != null && stopper.Owner != null)
            {
                sceneHorde.RemoveUnit(stopper.Owner, this);
            }
        }
    }
}
