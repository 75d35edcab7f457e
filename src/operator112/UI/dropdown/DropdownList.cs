/*
 * Builds a dropdown panel from prefabs on Start, anchored to one corner of this button. It adds
 * option rows section by section, with separators between sections, and stays hidden until the
 * button toggles it. Rows take their text color, font size and events from the serialized
 * sections.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using com.drarezo.utilities;

namespace com.drarezo.operator112.UI.dropdown
{
    [RequireComponent(typeof(Button))]
    public class DropdownList : MonoBehaviour
    {
        public enum DropdownPosition
        {
            TOP_LEFT,
            TOP_RIGHT,
            BOTTOM_LEFT,
            BOTTOM_RIGHT
        };

		/// <summary>
		/// Chooses the corner used for anchors and pivot, and whether the panel is offset up or
		/// down.
		/// </summary>
		public DropdownPosition position;
		public int dropdownSortingOrder;
		public Color backgroundColor;
        public Color fontColor;
        public int fontSize;
		public int sidesPadding;
		public int verticalPadding;
		public int spacing;

		public List<DropdownSection> sections;

		private GameObject dropdown;

		
		private readonly string dropdownPrefab = "Dropdown";
		private readonly string dropdownOptionPrefab = "DropdownElement";
		private readonly string dropdownSeparatorPrefab = "DropdownSeparator";

		
		/// <summary>
		/// Each vector is used as anchorMin, anchorMax and pivot. In Unity UI, (0,0) is the
		/// lower-left corner of the parent rect.
		/// </summary>
		private readonly Vector2 topLeft = new Vector2(0f, 0f);
		private readonly Vector2 topRight = new Vector2(1f, 0f);
		private readonly Vector2 bottomLeft = new Vector2(0f, 1f);
		private readonly Vector2 bottomRight = new Vector2(1f, 1f);

		private void Start()
		{
            ButtonAssignment.Assign(GetComponent<Button>(), ToggleDropdown);
            CreateDropdown();
		}

		private void CreateDropdown()
		{
			dropdown = PrefabsDatabase.instance.Spawn(dropdownPrefab);
			dropdown.transform.SetParent(transform, false);

			// The sorting order on the panel's Canvas decides what it draws over.
			dropdown.GetComponent<Canvas>().sortingOrder = dropdownSortingOrder;
			dropdown.GetComponent<Image>().color = backgroundColor;

			float posY;
			Rect rect = GetComponent<RectTransform>().rect;

			// The offset is the button's height. For example, a 30-unit button gives 30 for the
			// TOP positions and -30 for the BOTTOM ones.
			posY = rect.height;

			RectTransform rt = dropdown.GetComponent<RectTransform>();
			
			switch (position) {
				case DropdownPosition.TOP_RIGHT:
					SetRectTransform(rt, topRight, posY);
					break;

				case DropdownPosition.BOTTOM_LEFT:
					SetRectTransform(rt, bottomLeft, -posY);
					break;

				case DropdownPosition.BOTTOM_RIGHT:
					SetRectTransform(rt, bottomRight, -posY);
					break;

				default:
					SetRectTransform(rt, topLeft, posY);
					break;
			}

			// Rows are added before hiding, so the panel is complete when first shown.
			AddOptions();
			
			dropdown.SetActive(false);
		}

		private void AddOptions()
		{
			foreach (DropdownSection section in sections) {
                
				foreach (DropdownOption option in section.options) {
					GameObject elementGO = PrefabsDatabase.instance.Spawn(dropdownOptionPrefab);
					elementGO.transform.SetParent(dropdown.transform, false);
                    DropdownElement element = elementGO.GetComponent<DropdownElement>();
					element.Set(option.optionName, fontColor, fontSize, option.buttonClickedEvent);
				}

                // Adds a separator after every section except the last, so three sections get two
                // separators. The separator's image takes the font color.
                if (!sections[sections.Count -1].Equals(section))
                {
                    GameObject separator = PrefabsDatabase.instance.Spawn(dropdownSeparatorPrefab);
                    separator.transform.SetParent(dropdown.transform, false);
                    separator.GetComponentInChildren<Image>().color = fontColor;
                }
			}
		}

		private void SetRectTransform(RectTransform rt, Vector2 anchor, float posY)
		{
			// Anchors and pivot share one point, so the panel stays fixed to that corner of the
			// button and is offset vertically by posY.
			rt.localPosition = new Vector3(0, posY, 0);
			rt.anchorMin = anchor;
			rt.anchorMax = anchor;
			rt.pivot = anchor;
		}

		private void ToggleDropdown()
		{
			// Relies on CreateDropdown having run in Start.
			dropdown.SetActive(!dropdown.activeSelf);
		}

		public void LogClick(string name)
		{
			// Writes the given name followed by " clicked" to the Unity console.
			Debug.Log(name + " clicked");
		}
	}

    [Serializable]
	public class DropdownSection
	{
		public List<DropdownOption> options;
	}

    [Serializable]
	public class DropdownOption
	{
		public string optionName;
		public UnityEvent buttonClickedEvent;
	}
}
