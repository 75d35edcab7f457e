/*
 * Displays a single scene hint as a text and icon tag. SetTag fills the tag and makes it visible,
 * while Show and Hide only toggle it.
 */
using com.drarezo.operator112.gamelogic.incidents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
	public class SceneHintTag : MonoBehaviour
	{
		[SerializeField]
		private GameObject tagObject;

		[SerializeField]
		private TextMeshProUGUI text;

		[SerializeField]
		private Image icon;

		public void SetTag(HintDetails hint, SceneHintIconsProvider icons)
		{
			tagObject.SetActive(value: true);
			text.text = hint.description;
			icon.sprite = icons.GetSprite(hint.type);
		}

		public void Show()
		{
			tagObject.SetActive(value: true);
		}

		public void Hide()
		{
			tagObject.SetActive(value: false);
		}
	}
}
