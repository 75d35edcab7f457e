/*
 * Swaps a text's colour to hoverColor on the hover enter action and back to normalColor on the
 * exit action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI {
	public class ChangeTextColorOnHover : ActionOnHover {
		public TextMeshProUGUI text;
		public Color normalColor;
		public Color hoverColor;

		protected override void OnEnterAction() {
			text.color = hoverColor;
		}

		protected override void OnExitAction() {
			text.color = normalColor;
		}
	}
}
