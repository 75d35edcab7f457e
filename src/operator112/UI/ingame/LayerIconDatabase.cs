/*
 * Holds an active and an inactive sprite for each of eight map layers, set in the inspector. Once
 * Init runs, it exposes them as a dictionary keyed by MapLayerList.LayerType.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    /// <summary>
    /// Sprite pair for one layer, filled in the inspector.
    /// </summary>
    [System.Serializable]
    public class LayerIconSprites
    {
        [SerializeField]
        public Sprite active;
        [SerializeField]
        public Sprite inactive;
    }

    [CreateAssetMenu(fileName = "LayerIconDatabase", menuName = "ScriptableObjects/LayerIconDatabase")]
    public class LayerIconDatabase : ScriptableObject
    {
        [SerializeField]
        private LayerIconSprites traffic;
        [SerializeField]
        private LayerIconSprites buildings;
        [SerializeField]
        private LayerIconSprites stations;
        [SerializeField]
        private LayerIconSprites search;
        [SerializeField]
        private LayerIconSprites mergedScenes;
        [SerializeField]
        private LayerIconSprites fullInfo;
        [SerializeField]
        private LayerIconSprites facility;
        [SerializeField]
        private LayerIconSprites waterBorder;

        /// <summary>
        /// Value stored in the dictionary, carrying the same two sprite references as the
        /// serialized pair.
        /// </summary>
        public struct LayerIcons
        {
            public Sprite activeIcon;
            public Sprite inactiveIcon;
        }

        /// <summary>
        /// Null until Init is called, so lookups before then fail.
        /// </summary>
        public System.Collections.Generic.Dictionary<MapLayerList.LayerType, LayerIcons> iconDictionary = null;

        /// <summary>
        /// Builds a new dictionary on every call and replaces the old one, so calling it twice does
        /// not hit Add's duplicate-key exception. Some field names differ from their keys: search
        /// maps to SEARCH_AREAS, fullInfo to EXTRA_UNIT_INFO and facility to FACILITY_RANGE. A
        /// layer type not added here has no entry.
        /// </summary>
        public void Init()
        {
            iconDictionary = new System.Collections.Generic.Dictionary<MapLayerList.LayerType, LayerIcons>();

            iconDictionary.Add(MapLayerList.LayerType.TRAFFIC, new LayerIcons { activeIcon = traffic.active, inactiveIcon = traffic.inactive });
            iconDictionary.Add(MapLayerList.LayerType.STATIONS, new LayerIcons { activeIcon = stations.active, inactiveIcon = stations.inactive });
            iconDictionary.Add(MapLayerList.LayerType.SEARCH_AREAS, new LayerIcons { activeIcon = search.active, inactiveIcon = search.inactive });
            iconDictionary.Add(MapLayerList.LayerType.BUILDINGS, new LayerIcons { activeIcon = buildings.active, inactiveIcon = buildings.inactive });
            iconDictionary.Add(MapLayerList.LayerType.MERGED_SCENES, new LayerIcons { activeIcon = mergedScenes.active, inactiveIcon = mergedScenes.inactive });
            iconDictionary.Add(MapLayerList.LayerType.EXTRA_UNIT_INFO, new LayerIcons { activeIcon = fullInfo.active, inactiveIcon = fullInfo.inactive });
            iconDictionary.Add(MapLayerList.LayerType.FACILITY_RANGE, new LayerIcons { activeIcon = facility.active, inactiveIcon = facility.inactive });
            iconDictionary.Add(MapLayerList.LayerType.WATER_BORDER, new LayerIcons { activeIcon = waterBorder.active, inactiveIcon = waterBorder.inactive });
        }
    }
}
