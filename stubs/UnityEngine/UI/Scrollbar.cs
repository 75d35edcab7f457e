// Stand-in for UnityEngine.UI's Scrollbar: a value in [0, 1]; onValueChanged fires on changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value { get => m_Value; set => Set(value, true); }

		public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		/// <summary>
		/// Unity moves the handle too; this stub only stores and notifies.
		/// </summary>
		void Set(float input, bool sendCallback)
		{
			input = Mathf.Clamp01(input);
			if (m_Value == input)
				return;
			m_Value = input;
			if (sendCallback)
				m_OnValueChanged.Invoke(input);
		}
	}
}
