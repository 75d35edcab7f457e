// Stand-in for UnityEngine.UI's Selectable: interactability (honouring parent CanvasGroups), pointer and selection state, and the state transition hook.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] SpriteState m_SpriteState;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		bool isPointerInside;
		bool isPointerDown;
		bool hasSelection;

		public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

		public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				DoStateTransition(currentSelectionState, false);
			}
		}

		// Interactable unless a parent CanvasGroup (up to one that ignores its parents) is enabled and not interactable.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
						return false;
					stop |= group.ignoreParentGroups;
				}
				if (stop)
					break;
			}
			return true;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				if (isPointerDown)
					return SelectionState.Pressed;
				if (hasSelection)
					return SelectionState.Selected;
				if (isPointerInside)
					return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		// Nothing is drawn: the tint, sprite swap or animation of the state has no visible effect here.
		protected virtual void DoStateTransition(SelectionState state, bool instant) { }

		void EvaluateAndTransitionToSelectionState()
		{
			if (!IsActive() || !IsInteractable())
				return;
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>
		/// Unity also adds the selectable to its static list behind allSelectablesArray and
		/// automatic navigation; this stub keeps no such list.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				hasSelection = true;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			isPointerInside = isPointerDown = hasSelection = false;
			base.OnDisable();
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState();
		}
	}
}
