/*
 * Shows one DLC entry as an icon, a title and a localized state line. The entry is dimmed unless
 * the DLC is active, and fully opaque while hovered. Hovering sets a flag that Update reads each
 * frame to slide the label's width open until it fits the wider text line. Leaving slides it shut
 * to zero. Hovers and link clicks are logged as analytics events.
 */
using UnityEngine;
using com.drarezo.operator112.UI.common;
using TMPro;
using UnityEngine.UI;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.utilities.dlc;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.UI.menu
{
	public class DLCLabel : MonoBehaviour
	{
		public const float OFFSET = 15f;

		[SerializeField]
		private RectTransform labelRect;

		[SerializeField]
		private OnPointerHandler pointerHandler;

		[SerializeField]
		private RectTransform titleText;

		[SerializeField]
		private RectTransform availableText;

		[SerializeField]
		private CanvasGroup canvas;

		[SerializeField]
		private TextMeshProUGUI titleTmp;

		[SerializeField]
		private TextMeshProUGUI availableTmp;

		[SerializeField]
		private Image icon;

		[SerializeField]
		private UrlButton urlButton;

		private bool isMouseOver;

		private float height;

		private DLCData data;

		/// <summary>
		/// The height is read once from the designed size so that Update can resize only the width.
		/// </summary>
		private void Awake()
		{
			height = labelRect.sizeDelta.y;
			pointerHandler.onPointerEnter += MouseIn;
			pointerHandler.onPointerExit += MouseOut;
		}

		/// <summary>
		/// This must run before any pointer exit, because SetDefaultAlpha reads the stored data.
		/// The state text key is built from the enum name, so a state of ACTIVE looks up
		/// text.descriptions.DLCState_ACTIVE.
		/// </summary>
		public void Set(DLCData data)
		{
			this.data = data;
			titleTmp.text = data.title;
			availableTmp.text = LocalizationEditor.LEManager.Get("text.descriptions.DLCState_" + data.state);
			icon.sprite = data.icon;
			SetDefaultAlpha();
			urlButton.Set(data.url);
			// The URL button gets the link and also logs a click event through NotifyClicked.
			urlButton.SetAction(NotifyClicked);
		}

		public void NotifyClicked()
		{
			MonoBehaviourSingleton<global::com.drarezo.operator112.managers_.GameStateManager>.instance.GaV4.LogEvent("DLCLabel", "Clicked", string.Empty, 0L);
		}

		public void SetDefaultAlpha()
		{
			if (data.state == DLCState.ACTIVE)
			{
				canvas.alpha = 1f;
			}
			else
			{
				canvas.alpha = 0.1f;
			}
		}

		private void Update()
		{
			if (isMouseOver)
			{
				float num = ((titleText.sizeDelta.x > availableText.sizeDelta.x) ? titleText.sizeDelta.x : availableText.sizeDelta.x);
				num += 15f;
				if (labelRect.sizeDelta.x < num)
				{
					float num2 = labelRect.sizeDelta.x + Time.deltaTime * 1000f;
					labelRect.anchoredPosition = new Vector2((0f - num2) / 2f, 0f);
					labelRect.sizeDelta = new Vector2(num2, height);
				}
				if (labelRect.sizeDelta.x > num)
				{
					labelRect.anchoredPosition = new Vector2((0f - num) / 2f, 0f);
					labelRect.sizeDelta = new Vector2(num, height);
				}
			}
			else
			{
				// Closing mirrors opening and clamps at zero, so an oversized step never leaves a
				// negative width.
				if (labelRect.sizeDelta.x > 0f)
				{
					float num3 = labelRect.sizeDelta.x - Time.deltaTime * 1000f;
					labelRect.anchoredPosition = new Vector2((0f - num3) / 2f, 0f);
					labelRect.sizeDelta = new Vector2(num3, height);
				}
				if (labelRect.sizeDelta.x < 0f)
				{
					labelRect.anchoredPosition = new Vector2(0f, 0f);
					labelRect.sizeDelta = new Vector2(0f, height);
				}
			}
		}

		public void MouseIn()
		{
			isMouseOver = true;
			canvas.alpha = 1f;
			MonoBehaviourSingleton<global::com.drarezo.operator112.managers_.GameStateManager>.instance.GaV4.LogEvent("DLCLabel", "MouseIn", string.Empty, 0L);
		}

		public void MouseOut()
		{
			isMouseOver = false;
			SetDefaultAlpha();
		}
	}
}
