/*
 * Keeps process-wide UI view state in static members: the current unit filter mode, the district
 * selected on the map, the district selected for statistics, and whether each map layer is
 * visible. Each setter stores its value and then raises a matching static event, but only if
 * something is subscribed. SelectDistrict resets the filter to NONE and calls Refilter, so
 * listeners get DistrictSelected first and then FilterUpdated. Clear resets the filter and
 * selection fields. It leaves layerVisibility and the event subscriptions as they are.
 * VerifyHandlers is the separate call that checks the events have been unhooked.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using com.drarezo.worldmaker.data;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
namespace com.drarezo.operator112.UI
{
    public class ViewData
    {
        public delegate void DistrictSelectedStatistic(District district);

        public delegate void DistrictSelection(District district, bool wasClicked);

        public delegate void FilterChange(bool filterSquads, ManagementObject.ObjectType filterMode, District district = null);

        public delegate void LayerVisibilityChange(MapLayer layer, bool isEnabled);

        /// <summary>
        /// Filled by the static constructor with six layers, all visible. ChangeLayerVisibility
        /// writes through the indexer, so a layer not listed there is added on its first change.
        /// </summary>
        public static Dictionary<MapLayer, bool> layerVisibility;
        /// <summary>
        /// Written only on a switch into DISPATCHER from another mode. It keeps the mode that was
        /// active before the switch.
        /// </summary>
        public static ManagementObject.ObjectType filterModeBeforeDispatchers;

        public static ManagementObject.ObjectType CurrentFilterMode { get; private set; }

        /// <summary>
        /// Follows CurrentFilterMode only on ChangeFilter calls where filterSquads is true. Calls
        /// with filterSquads false leave it at its older value.
        /// </summary>
        public static ManagementObject.ObjectType FilterModeWithFilterSquad { get; private set; }

        public static District SelectedDistrict { get; private set; }

        public static District SelectedDistrictStatistic { get; private set; }

        public static event FilterChange FilterUpdated;

        public static event DistrictSelection DistrictSelected;

        public static event DistrictSelection DistrictTagMouseOverEvent;

        public static event DistrictSelectedStatistic DistrictSelectedStatisticSelected;

        public static event LayerVisibilityChange LayerVisibilityChanged;

        static ViewData()
        {
            layerVisibility = new NiceDictionary<MapLayer, bool>();
            layerVisibility.Add(MapLayer.TRAFFIC, value: true);
            layerVisibility.Add(MapLayer.BUILDINGS, value: true);
            layerVisibility.Add(MapLayer.POIS, value: true);
            layerVisibility.Add(MapLayer.FIRE, value: true);
            layerVisibility.Add(MapLayer.SEARCH_AREAS, value: true);
            layerVisibility.Add(MapLayer.EXTRA_UNIT_INFO, value: true);
        }

        public static void ChangeFilter(bool filterSquads, ManagementObject.ObjectType filterMode)
        {
            // Example: going from POLICE to DISPATCHER saves POLICE. A second DISPATCHER request
            // in a row logs a warning and keeps POLICE saved, so it is not overwritten with
            // DISPATCHER.
            if (filterMode == ManagementObject.ObjectType.DISPATCHER)
            {
                if (CurrentFilterMode != ManagementObject.ObjectType.DISPATCHER)
                {
                    filterModeBeforeDispatchers = CurrentFilterMode;
                }
                else
                {
                    UnityEngine.Debug.LogWarning("preventy squad no select filter");
                }
            }
            CurrentFilterMode = filterMode;
            if (filterSquads)
            {
                FilterModeWithFilterSquad = filterMode;
            }
            // Listeners receive CurrentFilterMode after the update, along with the map selection.
            // That district may be null.
            if (FilterUpdated != null)
            {
                FilterUpdated(filterSquads, CurrentFilterMode, SelectedDistrict);
            }
        }

        public static void SelectDistrict(District district, bool wasClicked = false)
        {
            SelectedDistrict = district;
            if (DistrictSelected != null)
            {
                DistrictSelected(SelectedDistrict, wasClicked);
            }
            // Needs the ManagementUI singleton to exist, because the instance is dereferenced
            // without a check.
            MonoBehaviourSingleton<ManagementUI>.instance.HideAllShops();
            // Setting NONE before Refilter means a district change always clears the filter.
            // Refilter passes filterSquads true, so FilterModeWithFilterSquad becomes NONE as
            // well.
            CurrentFilterMode = ManagementObject.ObjectType.NONE;
            Refilter();
        }

        public static void DistrictTagMouseOver(District district)
        {
            if (DistrictTagMouseOverEvent != null)
            {
                DistrictTagMouseOverEvent(district, false);
            }
        }

        /// <summary>
        /// Re-runs ChangeFilter with the mode already active. Listeners get FilterUpdated again,
        /// and the DISPATCHER bookkeeping runs again.
        /// </summary>
        public static void Refilter(bool filterSquads = true)
        {
            ChangeFilter(filterSquads, CurrentFilterMode);
        }

        public static void SelectDistrictStatistic(District district)
        {
            SelectedDistrictStatistic = district;
            if (DistrictSelectedStatisticSelected != null)
            {
                DistrictSelectedStatisticSelected(SelectedDistrictStatistic);
            }
        }

        public static void ChangeLayerVisibility(MapLayer layer, bool isVisible)
        {
            // The indexer adds the key if it is missing, so this never throws for an unknown
            // layer.
            layerVisibility[layer] = isVisible;
            if (LayerVisibilityChanged != null)
            {
                LayerVisibilityChanged(layer, isVisible);
            }
        }

        /// <summary>
        /// Hands each static event to VerifyEventHandlers under its own name, so any subscriber
        /// that is still attached can be reported.
        /// </summary>
        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(FilterUpdated, "FilterUpdated");
            VerifyEventHandlers.VerifyUnhooked(DistrictSelected, "DistrictSelected");
            VerifyEventHandlers.VerifyUnhooked(DistrictTagMouseOverEvent, "DistrictTagMouseOverEvent");
            VerifyEventHandlers.VerifyUnhooked(DistrictSelectedStatisticSelected, "DistrictSelectedStatisticSelected");
            VerifyEventHandlers.VerifyUnhooked(LayerVisibilityChanged, "LayerVisibilityChanged");
        }

        public static void Clear()
        {
            CurrentFilterMode = ManagementObject.ObjectType.NONE;
            FilterModeWithFilterSquad = ManagementObject.ObjectType.NONE;
            SelectedDistrict = null;
            SelectedDistrictStatistic = null;
            filterModeBeforeDispatchers = ManagementObject.ObjectType.NONE;
        }
    }
}
