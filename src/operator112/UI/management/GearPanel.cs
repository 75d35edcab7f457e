/*
 * Holds the gear shop and gear reserve lists and the shared sort order. When GearSelector raises a
 * sort change, the new order goes into the static GearSortOrder and both lists are told to
 * re-sort, so the two panels always share one ordering.
 */
using UnityEngine;

using com.drarezo.operator112.UI.common;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.equipment;
using UnityEngine.Events;
using TMPro;
using LocalizationEditor;
using com.drarezo.worldmaker.data;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class GearPanel : MonoBehaviour
    {
        public GearShop GearShop;
        public GearReserve GearReserve;
        /// <summary>
        /// Members are positional. GearSelector casts a dropdown index straight to this enum, so
        /// reordering members changes what each option sorts by.
        /// </summary>
        public enum SortOrder
        {
            Price,
            Type,
            CRIMINAL,
            HANDCUFFS,
            STUN,
            INJURED,
            INJURED_HEAVY,
            BOMB,
            FIRE,
            TECH,
            SEARCH,
            ARMOR,
            ARMOR_LIGHT,
            ARMOR_BOMB,
            ARMOR_FIRE,
            ARMOR_CHEM,
            DYING,
            ARMOR_SICKNESS
        }
        /// <summary>
        /// Static, so both lists read the same current order.
        /// </summary>
        public static SortOrder GearSortOrder;

        void Awake()
        {
            GearSelector.UpdateGearShopSortOrder += Sort;
        }
        private void OnDestroy()
        {
            GearSelector.UpdateGearShopSortOrder -= Sort;
        }

        void Sort(SortOrder sortOrder)
        {
            GearSortOrder = sortOrder;
            GearShop.SortingToggle(true);
            GearReserve.SortingToggle(true);
        }
    }
}
