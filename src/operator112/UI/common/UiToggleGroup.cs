/*
 * Makes a set of UiTogglers exclusive: HideOthers switches off every listed toggler except the
 * caller, which has already turned itself on, then raises OnToggleChange.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace com.drarezo.operator112.UI.common
{
	public class UiToggleGroup : MonoBehaviour 
	{
		public List<UiToggler> ToggleElements;

		public UnityEvent OnToggleChange;

		public void HideOthers(UiToggler thisToggler)
		{
			foreach (UiToggler toggler in ToggleElements)
			{
				if (toggler!= thisToggler)
				{
					toggler.SetState(false);
				}
			}

			if (OnToggleChange != null)
			{
				OnToggleChange.Invoke();
			}
		}
	}
}
