/*
 * Holds one scene hint: its kind, localized text, a priority number, the scene type it is tagged
 * with and whether it is to be shown. SceneHints creates these objects and later edits description
 * and showInHint in place.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.utilities.pathfinding;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.dispatchers;
using LocalizationEditor;
namespace com.drarezo.operator112.gamelogic.incidents
{
    public class HintDetails
    {
        public HintType type;
        public string description;
        public int priority;
        public Scene.SceneType sceneTypeCanBy;
        /// <summary>
        /// Starts true. SceneHints sets it false for medical and big-fire hints whose triggering
        /// items are not flagged showInHint, and the entry stays in the list.
        /// </summary>
        public bool showInHint = true;

        public HintDetails(HintType type, string description, int priority, Scene.SceneType _sceneTypeCanBy)
        {
            this.type = type;
            this.description = description;
            this.priority = priority;
            this.sceneTypeCanBy = _sceneTypeCanBy;
        }
    }
}
