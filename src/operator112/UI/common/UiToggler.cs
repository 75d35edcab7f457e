/*
 * Shows and hides a Target object and its AuxTargets together through SetState. A button click
 * toggles it; with toggleOnHover, pointer entry turns it on instead and no click handler is
 * assigned. Inside a Group, toggling always turns this toggler on and has the group switch off the
 * rest. Optional hooks switch it off when the duty ends or view-only mode changes. A
 * SetActiveOnHoverCondishion component, if assigned, is told of each state change and can switch
 * it off through its callback.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
	[RequireComponent(typeof(Button))]
	public class UiToggler : MonoBehaviour, IPointerEnterHandler
	{
		public GameObject Target;

		public List<GameObject> AuxTargets;
		
		public UiToggleGroup Group;

		public bool DisableOnStart;

		public bool hideOnDutyEnd;
		public bool toggleOnHover;
		public event System.Action OnTargetEnable;
		[SerializeField]
		private SetActiveOnHoverCondishion setActiveOnHoverCondishion;
		private bool targetActive;
		private void Awake()
		{
			if (setActiveOnHoverCondishion != null)
			{
				// The second callback switches the target off.
				setActiveOnHoverCondishion.MyInit(null,()=>
				{
					SetState(false);
				});
			}
		}

		public void Start()
		{
			if (!toggleOnHover)
			{
				ButtonAssignment.Assign(GetComponent<Button>(), ToggleTarget);
			}

			// Applies the initial state, which raises OnTargetEnable at start unless
			// DisableOnStart is set.
			SetState(DisableOnStart==false);

            if (hideOnDutyEnd)
            {
                // Both subscriptions exist only with hideOnDutyEnd, and GameManager.instance must
                // already exist at Start.
                GameManager.instance.DutyEnded += OnDutyEnded;
                ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;
            }
        }

        private void OnDestroy()
        {
            if (GameManager.instance != null && hideOnDutyEnd)
            {
                GameManager.instance.DutyEnded -= OnDutyEnded;
            }
            // Removing a handler that was never added has no effect on a C# event, so this runs
            // unconditionally.
            ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;
        }

        private void ManagementController_viewOnlyChange(bool obj)
        {
            SetState(false);
        }

        public void OnDutyEnded()
        {
            SetState(false);
        }

        public void SetState(bool newState)
		{
			if (newState == true)
			{
				// Raised before the targets activate, and on every SetState(true), even when the
				// target is already on.
				if (OnTargetEnable != null)
				{
					OnTargetEnable();
				}
			}

			targetActive = newState;
			if (setActiveOnHoverCondishion != null)
			{
				setActiveOnHoverCondishion.SetActiveEnterExit(targetActive);
			}

			Target.SetActive(newState);
			if (AuxTargets != null)
			{
				foreach (GameObject gameObject in this.AuxTargets)
				{
					gameObject.SetActive(newState);
				}
			}
		}

		public bool IsToggled()
		{
			// Reads the target's own active flag, not the stored targetActive.
			return Target.activeSelf;
		}

		public void ToggleTarget()
		{
			if (!ToggleCondition)
			{
				return;
			}
			if (Group != null)
			{
				SetState(true);//Here always need to be on!!!
				Group.HideOthers(this);
			}
			else
			{
				SetState(!Target.activeSelf);
			}
		}

		/// <summary>
		/// Subclasses can override this to block toggling.
		/// </summary>
		protected virtual bool ToggleCondition
		{
			get { return true; }
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Hover only turns the target on; nothing here turns it off on pointer exit.
			if (toggleOnHover && !IsToggled())
			{
				ToggleTarget();
			}
		}
	}
}
