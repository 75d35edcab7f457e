/*
 * Maps a unit's object type to the scene type of the same service: police, medical and fire have
 * matches, and any other type yields UNKNOWN.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.operator112.units
{
    public class UnitUtils
    {
        static Dictionary<ManagementObject.ObjectType, Scene.SceneType> _toProperSceneType = new Dictionary<ManagementObject.ObjectType, Scene.SceneType>()
        {
            { ManagementObject.ObjectType.POLICE, Scene.SceneType.POLICE },
            { ManagementObject.ObjectType.MEDICAL, Scene.SceneType.MEDICAL },
            { ManagementObject.ObjectType.FIRE, Scene.SceneType.FIRE }
        };

        /// <summary>
        /// The lookup never throws for an unmapped type; callers get UNKNOWN instead.
        /// </summary>
        public static Scene.SceneType GetMatchingSceneType(ManagementObject.ObjectType unitType)
        {
            if (!_toProperSceneType.ContainsKey(unitType))
                return Scene.SceneType.UNKNOWN;
            return _toProperSceneType[unitType];
        }
    }
}
