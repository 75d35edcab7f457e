/*
 * Base for dropdowns that choose a sort order. Subclasses supply an enum type, whose names become
 * localized options, and receive OnOrderChange with the selected index. Options are built in Awake
 * and the current value is reported in Start. While the object is disabled its last value is
 * remembered, so OnEnable reports only a value that changed in the meantime.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.drarezo.operator112.UI.management
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public abstract class SortOrderSelector : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown dropdown;

        private readonly List<string> orders = new List<string>();

        private int dropDownValueBeforeDisable;

        protected abstract bool ReplaceFloorSign();
        protected abstract Type GetSortType();

        protected abstract void OnOrderChange(int index);

        private void OnEnable()
        {
            if (dropdown.value != dropDownValueBeforeDisable)
            {
                OnOrderChange(dropdown.value);
            }
        }

        private void OnDisable()
        {
            dropDownValueBeforeDisable = dropdown.value;
        }

        private void Awake()
        {
            GetOrdersNamesFromLeManager();
            dropdown.onValueChanged.AddListener(OnOrderChange);
            dropdown.ClearOptions();
            dropdown.AddOptions(orders);
        }

        private void Start()
        {
            OnOrderChange(dropdown.value);
        }

        private void GetOrdersNamesFromLeManager()
        {
            // Option indexes follow the order of Enum.GetNames, so index i always names the i-th
            // entry of that array.
            var values = Enum.GetNames(GetSortType());
            foreach (var value in values)
            {
                orders.Add(LocalizationEditor.LEManager.Get(
                    "text.descriptions." +
                    (ReplaceFloorSign() ? value.Replace('_', ' ') : value)));
            }
        }
    }
}
