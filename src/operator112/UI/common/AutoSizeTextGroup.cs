/*
 * Gives a group of TMP labels one shared font size, fitted to the widest label. Awake hooks the
 * localization language event and runs its handler once; each call defers the fit by one frame
 * through a coroutine so the new text is in place before it is measured.
 */
using System.Collections;

using UnityEngine;

using TMPro;

namespace com.drarezo.operator112.UI.common {
	/* Autosize a group of TMP text fields
	 * IMPORTANT: don't set TMP autosizing on individual labels.
	 * This doesn't make sense (it would just fragment the groups)
	 * and may have unpredictable results.
	 */
	public class AutoSizeTextGroup: MonoBehaviour {
		public TextMeshProUGUI[] TextObjects;
		public float minSize;
		public float maxSize;
		
		private IEnumerator debouncedUpdate = null;
		
		private void Awake() {
			LocalizationEditor.LEManager.OnLanguageChanged += LEManager_OnLanguageChanged;
			LEManager_OnLanguageChanged();
		}
		
		private void OnDestroy() {
			LocalizationEditor.LEManager.OnLanguageChanged -= LEManager_OnLanguageChanged;
		}

		private void LEManager_OnLanguageChanged() {
			debouncedUpdate = DebounceUpdate();
			StartCoroutine(debouncedUpdate);
		}

		// wait for the update to propagate
		private IEnumerator DebounceUpdate() {
			yield return null;
			try {
				TriggerUpdate();
			} finally {
				debouncedUpdate = null;
			}
		}

		private void TriggerUpdate() {
			if (TextObjects == null || TextObjects.Length == 0) { return; }

			// objWithMinWidth ends up holding the widest label's index; on ties the first stays,
			// and with all widths zero it is 0.
			int objWithMinWidth = 0;
			float maxWidth = 0;
			for (int i = 0; i < TextObjects.Length; i++) {
				float w = TextObjects[i].preferredWidth;
				if (w > maxWidth) {
					maxWidth = w;
					objWithMinWidth = i;
				}
			}

			// Wrapping is switched off while autosizing so the size fits the text on one line, and
			// restored afterwards.
			bool oldWordWrap = TextObjects[objWithMinWidth].enableWordWrapping;
			TextObjects[objWithMinWidth].enableWordWrapping = false;

			TextObjects[objWithMinWidth].enableAutoSizing = true;
			TextObjects[objWithMinWidth].fontSizeMin = minSize;
			TextObjects[objWithMinWidth].fontSizeMax = maxSize;
			// Forcing a mesh update makes TMP compute the autosized fontSize now, so it can be
			// read and copied to every label.
			TextObjects[objWithMinWidth].ForceMeshUpdate(false);
			float size = TextObjects[objWithMinWidth].fontSize;
			TextObjects[objWithMinWidth].enableAutoSizing = false;
			TextObjects[objWithMinWidth].enableWordWrapping = oldWordWrap;
			for (int i = 0; i < TextObjects.Length; i++) {
				TextObjects[i].fontSize = Mathf.Clamp(size, minSize, maxSize);
			}
			
		}

	}
}
