/*
 * Gathers world maker settings: properties that read the player and developer config on each
 * access, plus fixed version strings and a distance threshold.
 */
using UnityEngine;
using com.drarezo.worldmaker.data;

namespace com.drarezo.worldmaker
{
    public class Vars
    {
        /// <summary>
        /// Config.instance and its nested settings must exist before any of these properties is
        /// read.
        /// </summary>
        public static bool SHOW_BUILDINGS { get { return operator112.util.Config.instance.playerConfig.options.gameplay.showBuildings3d; } }
        public static string[] CDN_ADDRESSES { get { return operator112.util.Config.instance.devConfig.webService.cdnAdresses; } }
        public static string[] STORAGE_ADDRESSES { get { return operator112.util.Config.instance.devConfig.webService.storageAddresses; } }
        public static string[] GENERATE_ADDRESSES { get { return operator112.util.Config.instance.devConfig.webService.generateAddresses; } }

        public static readonly string MAPS_VERSION = "1.0";
        public static readonly string WATER_VERSION = "1.0";
        public static readonly string SAVE_VERSION = "0.1";
        public static readonly string SAVE_VERSION_UNKNOW = "???";


        public const float GEO_SAVES_DISTANCE_THRESHOLD = 50f;

    }
}
