/*
 * Builds minimal uGUI hierarchies in code and drives them through Host.Click and Host.Hover, which
 * find objects by name and return false when the name is missing. UiObject makes a RectTransform
 * child without changing its local layout. SetField writes private instance fields by reflection,
 * and a wrong field name throws a NullReferenceException. The first test checks an ExclusiveToggle
 * swapping two objects. The second follows an EditableText row through hover, press, pointer
 * leaving and a click elsewhere.
 */
using System.Reflection;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class UguiTests
    {
        static GameObject UiObject(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static void SetField(object target, string field, object value)
        {
            // GetField returns null for an unknown name, so a misspelt field fails at SetValue.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // Clicking an ExclusiveToggle flips its Toggle, which swaps the shown object; a toggle made
        // non-interactable by a parent CanvasGroup ignores the click, and a silent set swaps nothing.
        [Fact]
        public void ClickingExclusiveToggleSwapsTheShownObject()
        {
            Host.Reset();
            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasGroup));
            var mapView = new GameObject("MapView");
            var listView = new GameObject("ListView");
            // mapView starts hidden, matching a toggle that starts off.
            mapView.SetActive(false);
            var exclusive = UiObject("ViewToggle", canvas.transform).AddComponent<ExclusiveToggle>();
            SetField(exclusive, "activeWhenOn", mapView);
            SetField(exclusive, "activeWhenOff", listView);
            // The test adds no Toggle itself; the one read here is on the object once
            // ExclusiveToggle is added.
            var toggle = exclusive.GetComponent<Toggle>();

            // Click returns true because an object named ViewToggle exists.
            Assert.True(Host.Click("ViewToggle"));
            Assert.True(toggle.isOn);
            Assert.True(mapView.activeSelf);
            Assert.False(listView.activeSelf);

            // A non-interactable CanvasGroup on the root blocks every selectable below it, so this
            // click changes nothing.
            canvas.GetComponent<CanvasGroup>().interactable = false;
            Host.Click("ViewToggle");
            Assert.True(mapView.activeSelf);

            canvas.GetComponent<CanvasGroup>().interactable = true;
            Host.Click("ViewToggle");
            Assert.False(toggle.isOn);
            Assert.False(mapView.activeSelf);
            Assert.True(listView.activeSelf);

            // SetIsOnWithoutNotify skips onValueChanged, so isOn becomes true while mapView stays
            // hidden.
            toggle.SetIsOnWithoutNotify(true);
            Assert.False(mapView.activeSelf);
            Assert.False(Host.Click("NoSuchToggle"));
        }

        // A click on a label inside an EditableText row reaches the row's handlers: hovering shows
        // the edit icon, the press opens the input field for typing; moving the pointer away hides the
        // icon, and clicking elsewhere ends the edit.
        [Fact]
        public void ClickOnEditableTextShowsIconAndFocusesItsField()
        {
            Host.Reset();
            // An EventSystem is needed for focus and for IsPointerOverGameObject to report the
            // pointer.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas", typeof(Canvas));
            var row = UiObject("NameRow", canvas.transform).AddComponent<EditableText>();
            UiObject("NameLabel", row.transform);
            row.EditIcon = UiObject("EditIcon", row.transform).AddComponent<Text>();
            // An alpha of 0 hides the icon, and hovering the row sets it to 1.
            row.EditIcon.color = new Color(1, 1, 1, 0);
            // The field lies outside the row, under the canvas. It starts non-interactable, and
            // the press on the label makes it interactable and focused.
            row.ActivationObject = UiObject("NameField", canvas.transform).AddComponent<InputField>();
            row.ActivationObject.interactable = false;
            row.ActivationObject.text = "Unit 7";
            string edited = null;
            // onEndEdit records the text, which stays "Unit 7" because nothing is typed.
            row.ActivationObject.onEndEdit.AddListener(text => edited = text);
            var elsewhere = UiObject("CloseButton", canvas.transform).AddComponent<Button>();
            // The button is moved 400 units right, away from the row at the canvas centre, so
            // clicking it does not hit the row.
            elsewhere.GetComponent<RectTransform>().anchoredPosition = new Vector2(400, 0);

            Assert.True(Host.Click("NameLabel"));
            Assert.Equal(1f, row.EditIcon.color.a);
            Assert.True(row.ActivationObject.interactable);
            Assert.True(row.ActivationObject.isFocused);
            Assert.True(EventSystem.current.IsPointerOverGameObject());

            // Hover(null) moves the pointer off every object.
            Assert.True(Host.Hover(null));
            Assert.Equal(0f, row.EditIcon.color.a);

            Assert.True(Host.Click("CloseButton"));
            Assert.False(row.ActivationObject.isFocused);
            Assert.Equal("Unit 7", edited);
        }
    }
}
