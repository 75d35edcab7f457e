// Stand-in for TMPro's TMP_InputField: keeps the text and raises its change, select and end-edit events; no keyboard
// editing; its caret object is made when it is first enabled.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        string m_Text = string.Empty;
        TMP_SelectionCaret m_Caret;

        public bool isFocused { get; private set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public string text { get => m_Text; set => SetText(value, true); }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (value == m_Text) return;
            m_Text = value;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        // As TMP does: a caret child that the layout ignores.
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Caret != null) return;
            var caret = new GameObject(name + " Input Caret", typeof(RectTransform));
            caret.transform.SetParent(transform, false);
            caret.transform.SetAsFirstSibling();
            m_Caret = caret.AddComponent<TMP_SelectionCaret>();
            caret.AddComponent<LayoutElement>().ignoreLayout = true;
        }

        public void ActivateInputField()
        {
            // Focus is set at once here, unlike the library, which only flags the field and takes
            // focus on its next LateUpdate, so there isFocused stays false until then.
            if (IsActive() && IsInteractable()) isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }
    }
}
