// Stand-in for TMPro's TMP_Dropdown: options and the chosen value (clamped, raising onValueChanged); the list is only a flag.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value ?? new List<OptionData>();
        }

        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int value, bool sendCallback)
        {
            if (value == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        /// <summary>
        /// Empty here, unlike the library, which copies the chosen option's text and image into the
        /// caption text and caption image.
        /// </summary>
        public void RefreshShownValue() { }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) m_Options.Add(new OptionData(option));
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite option in options) m_Options.Add(new OptionData(option));
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void Show()
        {
            if (IsActive() && IsInteractable()) IsExpanded = true;
        }

        public void Hide() => IsExpanded = false;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsExpanded) Hide(); else Show();
        }
    }
}
