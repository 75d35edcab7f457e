/*
 * Draws one bar either as a filled image or, when a Pointer is set, by moving the pointer up the
 * bar's height, and redraws from fillRatio every frame.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace com.drarezo.operator112.UI.common {
	/* a bar that is used by BarChart */
	public class BarChartBar: MonoBehaviour {
		public Image Bar = null;
		public GameObject Pointer = null;
		public TextMeshProUGUI ValueXLabel = null;
		public TextMeshProUGUI ValueYLabel = null;
		[SerializeField] private Image additionalImage = null;

		public float fillRatio;
		
		private bool pristine = true;

		void Awake() {
			// Labels are only blanked if SetValues has not run yet, so values set before Awake are
			// kept.
			if (!pristine) { return; }
			ValueXLabel.text = string.Empty;
			ValueYLabel.text = string.Empty;
		}

		void Update() {
			UpdateView();
		}

		public void SetValues(float fillRatio, string xValue, string yValue, Sprite sprite, double roundedFillRatio) {
			pristine = false;
			this.fillRatio = fillRatio;
			UpdateView();
			ValueXLabel.text = xValue;
			ValueYLabel.text = yValue;
			if (additionalImage != null && sprite != null) {
				additionalImage.sprite = sprite;
			}
			// Without a Pointer the raw fill is drawn just above, and the rounded ratio replaces
			// it from the next Update on.
			if(Pointer == null) {
				this.fillRatio = (float) roundedFillRatio;
			}
		}

		private void UpdateView() {
			if (Bar != null && Pointer == null) { 
				// don't use pointer gfx
				Bar.fillAmount = fillRatio;
			} else if (Bar != null && Pointer != null) {
				RectTransform rt = Bar.GetComponent<RectTransform>();
				float h = rt.rect.height;
				{
					RectTransform rt2 = Pointer.GetComponent<RectTransform>();
					// Pointer height is bar height times fillRatio: a bar 200 high at 0.55 puts it
					// at 110.
					rt2.anchoredPosition = new Vector2(rt2.anchoredPosition.x, h * fillRatio);
				}
			}
		}

		internal void SetWindDir(float v) {
			additionalImage.transform.rotation =
				Quaternion.Euler(0f, 0f, -v);
		}
	}
}
