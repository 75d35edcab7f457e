/*
 * Animates a LayoutElement's preferred height between minHeight and maxHeight along expandCurve,
 * while easing the parent group's spacing between 0 and the spacing set in the editor. Awake
 * stores that spacing and starts fully collapsed at height 0 with spacing 0. Expand and Collapse
 * stop any running animation and start one coroutine. Neither starts anything while the object is
 * inactive, though IsExpanded still changes. When the coroutine ends it runs the optional callback
 * once and toggles the element's object off and on.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
	[RequireComponent(typeof(LayoutElement))]
	public class UiCollapse : MonoBehaviour
	{
		/// spacing when element is expaned 
		public float verticalLayoutSpacing;

		public AnimationCurve expandCurve;

		public float minHeight;

		public float maxHeight;

		private float t;
		[SerializeField]
		private LayoutElement element;
		[SerializeField]
		public VerticalLayoutGroup verticalLayoutGroup;

		public bool ExpandedOnce;

		public bool IsExpanded { get; private set; }

		private Action actionOnEnd;

		private void Awake()
		{
			// Must run before anything else zeroes the spacing, or the designed spacing is lost.
			verticalLayoutSpacing = verticalLayoutGroup.spacing;
			verticalLayoutGroup.spacing = 0;
			element.preferredHeight = 0;
			IsExpanded = false;
		}

		public void Expand(Action _actionOnEnd = null)
		{
			actionOnEnd = _actionOnEnd;
			IsExpanded = true;
			StopAllCoroutines();
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(RunCoroutine(true));
			}
		}

		public void Collapse(bool turnOffObj = false)
		{
			IsExpanded = false;
			StopAllCoroutines();
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(RunCoroutine(false));
			}
		}

		/// <summary>
		/// Unlike Awake, this snaps to minHeight rather than 0.
		/// </summary>
		public void CollapseImmediately()
		{
			verticalLayoutGroup.spacing = 0;
			IsExpanded = false;

			StopAllCoroutines();

			if (element != null)
			{
				element.preferredHeight = minHeight;
			}
		}


		public void SetPerferredHeight(float preferredHeight)
		{
			element.preferredHeight = preferredHeight;
		}

		private IEnumerator RunCoroutine(bool expand)
		{
			float t = 0f;
			// The duration is the time of the curve's last key, so the curve needs at least one
			// key; for example, a last key at 0.3 gives a 0.3 s animation.
			float maxTime = expandCurve.keys[expandCurve.keys.Length - 1].time;
			while (t < maxTime)
			{
				t += Time.deltaTime;
				// Collapse plays the curve backwards: at t = 0.1 of 0.3 it evaluates the curve at
				// 0.2.
				var v = expandCurve.Evaluate(expand ? t : (maxTime-t));
				element.preferredHeight = minHeight + (maxHeight - minHeight) * v;
				if (expand)
				{
					// Lerp moves from the current spacing by a growing fraction, which Mathf.Lerp
					// clamps to 1, so the target is reached by the end.
					verticalLayoutGroup.spacing = Mathf.Lerp(verticalLayoutGroup.spacing, verticalLayoutSpacing, t/maxTime) ;
				}
				else
				{
					verticalLayoutGroup.spacing = Mathf.Lerp(verticalLayoutGroup.spacing, 0, t / maxTime);
				}
				yield return null;
			}
			// Snaps to the exact end height, since the last frame's t can overshoot or stop short
			// of the curve's end value.
			element.preferredHeight = expand ? maxHeight : minHeight;
			if (actionOnEnd != null)
			{
				actionOnEnd();
				actionOnEnd = null;
			}
			element.gameObject.SetActive(false);
			element.gameObject.SetActive(true);
			
		}
	}
}
