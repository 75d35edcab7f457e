/*
 * Holds tutorial settings: incident and call ids, a fire size, zoom levels for each tutorial
 * situation, and three flags that default to true.
 */
using System;
using UnityEngine;
namespace com.drarezo.operator112.util
{
    [Serializable]
    public class TutorialsConfig
    {
        public string tutorialIncidentId = "rep_car_accident";
        public string[] tutorialCallIds = {
            "c_tutorial",
            "c_elevator_stuck",
            "c_followed_remastered",
            "c_schoolbomb_false"
        };
        public string shootoutIncidentId = "rep_armedassault";
        public float tutorialFireSize = 4;
        public float zoomForFire = 4;
        /// <summary>
        /// Unlike the other zoom values, which are 4, this one defaults to -1.
        /// </summary>
        public float zoomForSeach = -1;
        public float zoomForShootout = 4;
        public float zoomForVip = 4;

        public bool skipFinishedTutorials = true;
        public bool onlyFocus = true;

        public bool alwaysUseConfirmButtons = true;
    }
}
