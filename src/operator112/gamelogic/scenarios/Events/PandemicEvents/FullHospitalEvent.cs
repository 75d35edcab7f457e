/*
 * Closes some hospitals for a scenario and reopens them later. The instance created with start set
 * registers itself in a static field, but only if none is registered yet, and picks the hospitals
 * to close using a fixed random seed. Only that starting instance queues the call, and only when
 * it is not a continuation. An instance created without start subscribes to DutyEnded; on duty end
 * or scenario stop, it reopens the hospitals through the registered starting instance. CleanStatic
 * clears the registration, and no later starting instance can close hospitals until that happens.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Assertions;

using com.drarezo.operator112;
using com.drarezo.utilities.extensions;

using com.drarezo.operator112.managers;

using com.drarezo.operator112.gamelogic;

using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.equipment;

using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.utilities.templates;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.PandemicEvents
{
    public class FullHospitalEvent : ScenarioEvent
    {
        /// <summary>
        /// The call id comes from this event's config, while the call delay and scheduling flags at
        /// the StartCallEventAction are read from the arrival event config.
        /// </summary>
        private string CALL_ID = Singleton<Config>.instance.devConfig.eventConfig.fullHospitalEventConfig.callId;
        private bool start = false;
        private bool continue2 = false;
        
        /// <summary>
        /// Filled only on the starting instance; UnmarkHospital reads it to restore POIs.
        /// </summary>
        private List<IObjectOnMap> hospitalsDelete = new List<IObjectOnMap>();

        public FullHospitalEvent(string eventId, bool _start, bool _continue)
            :base(eventId,null)
        {
            start = _start;
            continue2 = _continue;
        
        }

        /// <summary>
        /// Shared across all instances so that the reopening instance can reach the list held by
        /// the starting one.
        /// </summary>
        private static FullHospitalEvent fullHospitalEvent;

        private void DutyEnd()
        {
            // Unsubscribes first so that a repeated duty end does not reopen the hospitals twice
            // through this handler.
            GameManager.instance.DutyEnded -= DutyEnd;
            if (fullHospitalEvent != null)
            {
                fullHospitalEvent.UnmarkHospital();
            }
            else
            {
                Debug.Log("fullHospitalEvent shoud not be null");
            }
        }

        public override void StartEvent() 
        {
        
            Debug.Log("FullHospitalEvent StartEvent start=" + start);
            if (start == true)
            {
                // When another starting instance is already registered, this one neither registers
                // nor closes any hospitals.
                if (fullHospitalEvent == null)
                {
                    fullHospitalEvent = this;
                    DeletePoiHospitalls();
                }
            }
            else
            {
                GameManager.instance.DutyEnded += DutyEnd;
            }


            
            if (this.answerCalls == true)
            {
                // Only a starting, non-continuing instance queues a call, and only when calls are
                // answered.
                if (start == true && continue2 == false)
                {
                this.EnqueueEvent(
                new StartCallEventAction(this.CALL_ID, this.planedAnswered, "1", Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.delayBeforeCallStarts, false, Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.useCallScheduling)
                );
                }
            }

          
        }

        private void DeletePoiHospitalls()
        {
            Debug.Log("DeletePoiHospitalls");

            // Counts hospitals across all districts; with one or none, nothing is closed.
            var countHospital = 0;
            foreach (var district in GameManager.instance.CityArea.Districts)
            {
                countHospital += district.POI.TypeToArrayMap[PoiType.HOSPITAL].Length;
            }
            Debug.Log("countHospital=" + countHospital);
            if (countHospital > 1)
            {
                bool first = true;
                var firstCloseHospital = true;
                var closeHospitalList = new List<IObjectOnMap>();
                var closeHospitalDeleteObj = new List<IObjectOnMap>();
                // The fixed seed makes the same draws each time for the same hospital order. It
                // also resets the shared UnityEngine.Random state that other code draws from.
                UnityEngine.Random.InitState(143732);
                foreach (var district in GameManager.instance.CityArea.Districts)
                {
                    foreach (var poi in district.POI.TypeToArrayMap[PoiType.HOSPITAL])
                    {
                        // The first hospital found is always kept open.
                        if (first)
                        {
                            first = false;
                            continue;
                        }
                        closeHospitalList.Add(poi);
                        // The second hospital is always deleted, and each later one is deleted
                        // when its roll falls below the configured chance; with a chance of 0.3, a
                        // roll of 0.25 closes it.
                        if (firstCloseHospital == true || UnityEngine.Random.Range(0f, 1f) < Singleton<Config>.instance.devConfig.eventConfig.fullHospitalEventConfig.chanceFullHospitalEventClose)
                        {
                            firstCloseHospital = false;
                            closeHospitalDeleteObj.Add(GameManager.instance.CityArea.DeletePoi(PoiType.HOSPITAL, poi.GetPoint()));
                          
                        }
                    }
                }
                // For each deleted hospital, every other listed hospital within the configured
                // distance is also added to the list to be marked. Contains checks keep each entry
                // once.
                foreach (var delObject in closeHospitalDeleteObj)
                {
                    foreach (var hospital in closeHospitalList)
                    {
                        if (delObject != hospital)
                        {
                            if (Vector3.Distance(delObject.GetPoint(), hospital.GetPoint()) < Singleton<Config>.instance.devConfig.eventConfig.fullHospitalEventConfig.xCloseHospitalifDistanceLess && hospitalsDelete.Contains(hospital) == false)
                            {
                                hospitalsDelete.Add(hospital);
                            }
                        }
                    }
                    if (hospitalsDelete.Contains(delObject) == false)
                    {
                        hospitalsDelete.Add(delObject);
                    }
                }
                Debug.Log("hospitalsDelete.Count=" + hospitalsDelete.Count);
                // Marks the whole list, covering both the deleted hospitals and their nearby
                // neighbours.
                GameManager.instance.CityArea.MarkDeletePoi(hospitalsDelete);
            }
        }
        protected override void OnStopScenario()
        {
            // The reopening instance also detaches its DutyEnd handler here, so a later duty end
            // does not restore the hospitals a second time.
            if (start == false)
            {
                // Only the reopening instance restores hospitals when the scenario stops. It reads
                // the list held by the starting instance, which is the one that fills it.
                GameManager.instance.DutyEnded -= DutyEnd;
                if (fullHospitalEvent != null)
                {
                    fullHospitalEvent.UnmarkHospital();
                }
            }
        }

        /// <summary>
        /// Adds each listed POI back as a HOSPITAL and then unmarks the whole list; an empty list
        /// does nothing.
        /// </summary>
        private void UnmarkHospital()
        {
            GameManager.instance.DutyEnded -= DutyEnd;
            if (hospitalsDelete.Count != 0)
            {
                foreach (var hospital in hospitalsDelete)
                {
                    GameManager.instance.CityArea.AddPoi(hospital, PoiType.HOSPITAL);
                }
                GameManager.instance.CityArea.UnMarkDeletePoi(hospitalsDelete);
            }

        }
        /// <summary>
        /// Must run before a new starting instance can register and close hospitals again.
        /// </summary>
        public static void CleanStatic()
        {
            fullHospitalEvent = null;
        }
    }
}
