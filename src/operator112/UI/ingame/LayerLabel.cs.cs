/*
 * Sets up one map-layer option row. Initialize adds a toggle listener that recolours the label and
 * forwards each new state to the caller's action. It then sets the text, parent, starting state
 * and icons, and sizes both icon images to their sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using com.drarezo.utilities;

namespace com.drarezo.operator112.UI.ingame
{
	public class LayerLabel : MonoBehaviour
	{
		[SerializeField]
		Toggle toggle;
		[SerializeField]
		TextMeshProUGUI labelText;
		[SerializeField]
		Image inactiveImage;
		[SerializeField]
		Image activeImage;

		private readonly Color inactiveTextColor = new Color(0f, 0.3059f, 0.6392f, 1f);

		private readonly Color activeTextColor = new Color(0.8274f, 0.9215f, 1f, 1f);

		public void Initialize(string text, LayerIconDatabase.LayerIcons layerIcons, UnityEngine.Events.UnityAction<bool> toggleAction, bool isOn, Transform parent)
		{
			toggle.onValueChanged.AddListener((on) =>
			{
				labelText.color = on ? activeTextColor : inactiveTextColor;
				toggleAction(on);
			});
			labelText.text = text;
			transform.SetParent(parent, false);
			// Setting isOn fires the listener only when the value changes, so the explicit call
			// below makes sure toggleAction runs even when it doesn't.
			toggle.isOn = isOn;
			toggleAction(isOn);
			labelText.color = isOn ? activeTextColor : inactiveTextColor;

			inactiveImage.sprite = layerIcons.inactiveIcon;
			activeImage.sprite = layerIcons.activeIcon;

			inactiveImage.SetNativeSize();
			activeImage.SetNativeSize();
		}

		public Toggle GetToggle()
		{
			return toggle;
		}
	}
}
