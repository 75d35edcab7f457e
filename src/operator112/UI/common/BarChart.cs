/*
 * Lays out one BarChartBar per value under this transform, rebuilding all bars whenever the value
 * count changes, and scales each value into the minFill..maxFill range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace com.drarezo.operator112.UI.common {
	/* a simple bar chart component
	 */
	public class BarChart: MonoBehaviour {
		public int initialSize = 0;
		public float minFill = 0;
		public float maxFill = 1;
		public bool startFromZero = false;

		public GameObject BarPrefab = null;
		
		private List<BarChartBar> bars = new List<BarChartBar>();

		void Awake() {
			Resize(initialSize);
		}
		
		private void Resize(int size, bool force = false) {
			if (size == bars.Count && !force) { return; }

			foreach(BarChartBar bar in bars) { 
				GameObject.Destroy(bar.gameObject);
			}
			bars.Clear();
			
			for (var i = 0; i < size; i++) {
				GameObject barObj = GameObject.Instantiate(BarPrefab);
				barObj.transform.SetParent(transform, false);
				BarChartBar bar = barObj.GetComponent<BarChartBar>();
				bars.Add(bar);
			}
		}

		/*
		Update the graph with new values
		Use `sprites` if your chart wants to show images inside the bar.
		Use `windDir` if you want the chart to rotate the images.
		*/
		public void UpdateGraph(float[] values, Func<int, string> xLabelMaker, Func<float,string> yLabelMaker, Sprite[] sprites, float[] windDir = null) {
			if (values.Length != bars.Count) {
				Resize(values.Length);
			}
			// values must be non-empty, since Min and Max throw on an empty sequence; sprites and
			// windDir, when given, need at least as many entries.
			float min = values.Min();
			if (startFromZero) {
				if (min > 0) { min = 0; }
			}
			float max = values.Max();
			double filled = Math.Max(1, Math.Round(max));
			// With startFromZero and values 2, 5, 10: min 0, range 10, so 5 gives f 0.5 and, with
			// minFill 0.1 and maxFill 1, a fill of 0.55; the 0.01 floor avoids dividing by zero
			// when all values match.
			float range = Mathf.Max(0.01f, max - min);
			for (int i = 0; i < values.Length; i++) {
				float f = (values[i] - min) / range;
				// The last argument is round(value) / round(max), to one decimal, times maxFill,
				// with the divisor at least 1: 5 of 10 gives 0.5.
				bars[i].SetValues(
					BarFill(f),
					xLabelMaker(i),
					yLabelMaker(values[i]),
					sprites != null ? sprites[i] : null,
					Math.Round(Math.Round(values[i]) / filled, 1) * maxFill
				);
				if (windDir != null) {
					bars[i].SetWindDir(windDir[i]);
				}
			}
		}

		private float BarFill(float rawFill) {
			return (maxFill - minFill) * rawFill + minFill; 
		}
	}
}
