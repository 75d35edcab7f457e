/*
 * Base for a toggleable dropdown menu. The button shows or hides the content object, and each
 * subclass fills that object in CreateOptions at Start by calling CreateDropdownOption once per
 * entry.
 */
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using LocalizationEditor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public abstract class ManagementMenuDropdown : MonoBehaviour
    {
        public GameObject content;
        [SerializeField] protected Button button;

        protected virtual void Awake()
        {
            ButtonAssignment.Assign(button, ChangeState);
        }

        protected virtual void Start()
        {
            CreateOptions();
        }

        public void CreateDropdownOption(string text, Action onClick)
        {
            string translation = LEManager.Get(text);
            // An empty lookup result means there is no translation, so the raw text or key is
            // shown instead.
            if (translation == string.Empty)
                translation = text;
            GameObject obj = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("ManagementMenuOption");
            obj.GetComponentInChildren<TextMeshProUGUI>().text = translation;
            ButtonAssignment.Assign(obj.GetComponentInChildren<Button>(), () =>
            {
                onClick();
                // The dropdown closes after the action runs, so picking any option also hides the
                // menu.
                content.SetActive(false);
            });
            // Passing false keeps the option's local layout under the content parent rather than
            // its world position.
            obj.transform.SetParent(content.transform, false);
        }

        public virtual void ChangeState()
        {
            bool state = content.activeSelf;
            content.SetActive(!state);
        }

        public abstract void CreateOptions();

    }
}
