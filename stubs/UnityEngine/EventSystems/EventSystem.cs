// Stand-in for UnityEngine.EventSystems' EventSystem: the current event system, the selected object, and whether the pointer is over UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		GameObject m_CurrentSelected;
		bool m_SelectionGuard;

		// The first enabled event system; a later one becomes current only when set here.
		public static EventSystem current
		{
			get
			{
				m_EventSystems.RemoveAll(e => e == null);
				return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
			}
			set
			{
				if (m_EventSystems.Remove(value))
					m_EventSystems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject => m_CurrentSelected;

		public bool alreadySelecting => m_SelectionGuard;

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			if (selected == m_CurrentSelected)
				return;
			m_SelectionGuard = true;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public bool IsPointerOverGameObject()
		{
			return Host.IsPointerOverUI();
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			// pointerId is ignored, so both overloads give the same answer; Unity checks the
			// pointer with that id.
			return Host.IsPointerOverUI();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			m_EventSystems.Remove(this);
			base.OnDisable();
		}
	}
}
