/*
 * Solves incidents whose markers enter the camera's trigger. OnTriggerEnter queues the Scene that
 * owns an IncidentDot collider, and LateUpdate works through the queue. Scenes that allow
 * speed-camera solving get a report entry, tickets if someone is on site, and are solved; other
 * scenes are just dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public class SpeedCamera : FacilityObject {

        private int price;

        private List<Scene> scenesMarkedToSolve = new List<Scene>();


        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("IncidentDot"))
            {
                return;
            }

            // The search starts at the dot's parent and goes upward, so the dot must sit under a
            // Scene.
            Scene scene = other.transform.parent.GetComponentInParent<Scene>();
            if (scene != null)
            {
                scenesMarkedToSolve.AddDistinct(scene);
            }
        }



        void LateUpdate()
        {
            if (scenesMarkedToSolve.Count == 0)
            {
                return;
            }

            // Walks backwards so that RemoveAt(i) never shifts an entry not yet visited.
            for (int i = scenesMarkedToSolve.Count - 1; i >= 0; i--)
            {
                // Null or not-yet-initialized scenes are skipped without being removed, so they
                // are tried again next frame.
                if (scenesMarkedToSolve[i] == null) continue;
                if (!scenesMarkedToSolve[i].Initialized) continue;
                if (scenesMarkedToSolve[i].IncidentScene.solvableBySpeedCamera)
                {
                    scenesMarkedToSolve[i].IncidentScene.AddAarFormat("aar_speed_camera", scenesMarkedToSolve[i].title);
                    if (scenesMarkedToSolve[i].Onsite != null)
                    {
                        scenesMarkedToSolve[i].Onsite.GiveTickets();
                    }

                    scenesMarkedToSolve[i].IncidentScene.Solve(false);
                }

                // Every processed scene leaves the queue, whether or not it was solved.
                scenesMarkedToSolve.RemoveAt(i);
            }
        }

        public override FacilitiesManager.FacilitiesObjectType GetFacilitiesType()
        {
            return FacilitiesManager.FacilitiesObjectType.SPEED_CAMERA;
        }

        public override int Price
        {
            get { return Singleton<Config>.instance.devConfig.game.economy.facilityEconomy.speedCameraPrice; }
        }
    }
}
