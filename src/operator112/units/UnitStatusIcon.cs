/*
 * Maps a unit's current task to a status sprite. The sprites load from Resources while the static
 * fields initialize, and the static constructor then builds a lookup from a task's runtime type to
 * its sprite. GetIcon reads that lookup and falls back to the waiting sprite when nothing matches.
 */
using Assets.Scripts.General;

using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.units 
{
    public class UnitStatusIcon
    {
        private const string ICONS_PATH = "Graphics/Icons/SquadStatuses/";

        /// <summary>
        /// Resources.Load returns null when no sprite exists at the path, so a missing asset gives
        /// a null icon rather than an error.
        /// </summary>
        public static readonly Sprite chaseIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/ChaseStatusIcon");
        public static readonly Sprite fightIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/FightStatusIcon");
        public static readonly Sprite offIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/OffStatusIcon");
        public static readonly Sprite onSiteIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/OnSiteStatusIcon");
        public static readonly Sprite onWayIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/OnWayStatusIcon");
        public static readonly Sprite patrolIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/PatrolStatusIcon");
        public static readonly Sprite toBaseIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/ToBaseStatusIcon");
        public static readonly Sprite waitingIcon = Resources.Load<Sprite>("Graphics/Icons/SquadStatuses/WaitingStatusIcon");

        private static NiceDictionary<System.Type, Sprite> typeToSpriteMap;

        /// <summary>
        /// C# runs static field initializers before the static constructor body, so every icon is
        /// already loaded when LoadMap reads it.
        /// </summary>
        static UnitStatusIcon()
        {
            UnitStatusIcon.LoadMap();
        }

        private static void LoadMap()
        {
            // The map is filled in a local and stored in the static field only once it is
            // complete.
            NiceDictionary<System.Type, Sprite> typeToSpriteMap = new NiceDictionary<System.Type, Sprite>();
            typeToSpriteMap.Add(typeof(ChaseTask), chaseIcon);

            typeToSpriteMap.Add(typeof(SolveSceneTask), onSiteIcon);

            // Several movement task types share the on-the-way sprite; keys are exact types, so
            // each class that should show it must be listed here.
            typeToSpriteMap.Add(typeof(AirFlyTask), onWayIcon);
            typeToSpriteMap.Add(typeof(AirFollowTask), onWayIcon);
            typeToSpriteMap.Add(typeof(BaseMoveTask), onWayIcon);
            typeToSpriteMap.Add(typeof(RoadMoveTask), onWayIcon);
            typeToSpriteMap.Add(typeof(CityFollowTask), onWayIcon);
            typeToSpriteMap.Add(typeof(Vector3MoveTask), onWayIcon);
            // Only this closed generic type matches; a PathMoveTask with another type argument
            // falls through to the waiting icon.
            typeToSpriteMap.Add(typeof(PathMoveTask<Pathfinding.GraphNode>), onWayIcon);

            typeToSpriteMap.Add(typeof(TransportToPOITask), toBaseIcon);

            typeToSpriteMap.Add(typeof(PatrolTask), patrolIcon);

            UnitStatusIcon.typeToSpriteMap = typeToSpriteMap;

        }

        public static Sprite GetIcon(ITask currentTask)
        {   
            // The lookup uses the exact runtime type, so a subclass of a listed task is not
            // matched. Example: a null task, or an ExtinguishAnyGridFireTask, which is not in the
            // map, returns waitingIcon.
            if (currentTask != null && UnitStatusIcon.typeToSpriteMap.ContainsKey(currentTask.GetType()))
            {
                return UnitStatusIcon.typeToSpriteMap[currentTask.GetType()];
            }
            return UnitStatusIcon.waitingIcon;
        }
    }
}
