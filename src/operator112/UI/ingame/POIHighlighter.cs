/*
 * A clickable point-of-interest marker. It forwards left and right clicks to its events, tints its
 * sprite on hover and shows a highlight object. The highlight follows the hover state unless some
 * owner forces it on through ShowHighlightObj. Hover control returns only when every forcing owner
 * has called HideHighlightObj.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class POIHighlighter : MonoBehaviour, IClickable
	{
		[SerializeField]
		private SpriteRenderer spriteRenderer;

		[SerializeField]
		private GameObject highlightObject;

		public BoxCollider boxColider;

		/// <summary>
		/// Full white while hovered and 50% grey otherwise; when disabled is set, the tint is left
		/// as it is.
		/// </summary>
		private Color activeColor = new Color(1f, 1f, 1f, 1f);

		private Color inActiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		private bool updateHighlightObjectState = true;

		private bool isMouseOverObject;

		public bool disabled;

		/// <summary>
		/// Owners currently forcing the highlight on. A set ignores duplicates, so an owner that
		/// shows twice is released by a single hide.
		/// </summary>
		private readonly HashSet<object> forcedShowing = new HashSet<object>();

		public event Action LeftClick;

		public event Action RightClick;

		private void Awake()
		{
			boxColider = base.gameObject.GetComponent<BoxCollider>();
		}

		private void OnDisable()
		{
			// Disabling drops all forced requests, so hover control applies again after
			// re-enabling; the highlight object's current active state is not touched here.
			updateHighlightObjectState = true;
			forcedShowing.Clear();
		}

		public void LeftMouseButtonClick()
		{
			if (this.LeftClick != null)
			{
				this.LeftClick();
			}
		}

		public void RightMouseButtonClick()
		{
			if (this.RightClick != null)
			{
				this.RightClick();
			}
		}

		public void MouseOver()
		{
			isMouseOverObject = true;
			if (!disabled)
			{
				spriteRenderer.color = activeColor;
			}
			if (updateHighlightObjectState && highlightObject != null)
			{
				highlightObject.SetActive(value: true);
			}
		}

		public void MouseOut()
		{
			isMouseOverObject = false;
			if (!disabled)
			{
				spriteRenderer.color = inActiveColor;
			}
			if (updateHighlightObjectState && highlightObject != null)
			{
				highlightObject.SetActive(value: false);
			}
		}

		public void ShowHighlightObj(object by)
		{
			forcedShowing.Add(by);
			updateHighlightObjectState = false;
			highlightObject.SetActive(value: true);
		}

		public void HideHighlightObj(object by)
		{
			forcedShowing.Remove(by);
			if (forcedShowing.Count == 0)
			{
				updateHighlightObjectState = true;
				// Once the last owner releases, the highlight stays on only while the pointer is
				// still over the marker.
				if (!isMouseOverObject)
				{
					highlightObject.SetActive(value: false);
				}
			}
		}

		public float GetOrder()
		{
			return 500f;
		}
	}
}
