/*
 * Holds the three gear-type options, police, medic and fire sprites in that order, which the
 * editor maps to ObjectType by adding one. SetGearType adds the options on its first call, picks
 * the option for a type, and raises the change event so listeners such as the gear editor refresh
 * their slots.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace com.drarezo.operator112.UI.management.gearEditor
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GearTypeDropdown : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Sprite policeTypeSprite;
        [SerializeField] private Sprite medicTypeSprite;
        [SerializeField] private Sprite fireTypeSprite;
        private bool initialized = false;

        public bool Interactable
        {
            get { return dropdown.interactable; }
            set { dropdown.interactable = value; }
        }

        private void InitializeDropdown()
        {
            this.dropdown.AddOptions(new List<Sprite> {policeTypeSprite, medicTypeSprite, fireTypeSprite});
        }

        public void AddListenerToDropDown(UnityAction<int> action)
        {
            dropdown.onValueChanged.AddListener(action);
        }

        public void SetGearType(ManagementObject.ObjectType objectType)
        {
            if (!initialized)
            {
                initialized = true;
                InitializeDropdown();
            }

            // NONE, as from an unfiltered view, falls back to police.
            if (objectType == ManagementObject.ObjectType.NONE)
            {
                objectType = ManagementObject.ObjectType.POLICE;
            }

            switch (objectType)
            {
                case ManagementObject.ObjectType.POLICE:
                // ARMY shares the police option at index 0.
                case ManagementObject.ObjectType.ARMY:
                    dropdown.value = 1;
                    dropdown.value = 0;
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    dropdown.value = 1;
                    break;
                case ManagementObject.ObjectType.FIRE:
                    dropdown.value = 2;
                    break;
                default:
                    // Any other type throws, so callers can only pass NONE, POLICE, ARMY, MEDICAL
                    // or FIRE.
                    throw new ArgumentOutOfRangeException(nameof(objectType), objectType, null);
            }

            // Fires the listeners with the final index even when the value did not change, so
            // every call refreshes the editor; the assignments above can already fire it when the
            // value does change.
            dropdown.onValueChanged.Invoke(dropdown.value);
        }
    }
}
