// Stand-in host, pointer part (not Unity API): a click or hover on a named UI object, sent through the event system as Unity's input module does; IMGUI's OnGUI calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Host
	{
		static readonly List<GameObject> hovered = new List<GameObject>();
		static Vector3 hoverMousePosition;
		static readonly KeyCode[] keyCodes = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k < KeyCode.Mouse0 || k > KeyCode.Mouse6).Distinct().ToArray();
		static readonly bool guiHooked = HookGui();

		// A left click on the active object with that name: pointer enter (the pointer then stays over it), down to the
		// nearest parent with a down handler, up, and click when that object is also the nearest click handler.
		// A click that passes through an object (a CanvasGroup above it does not block raycasts) goes on to the next active
		// object with that name; false when none receives it.
		public static bool Click(string objectName)
		{
			GameObject go = GameObject.Find(objectName);
			if (go != null && !ReceivesPointer(go))
				go = LoadedRoots().Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<Transform>())
					.Select(t => t.gameObject).FirstOrDefault(g => g.name == objectName && ReceivesPointer(g));
			if (go == null)
				return false;
			EventSystem es = EventSystem.current;
			PointerEventData data = PointTo(go);
			data.eligibleForClick = true;
			data.clickCount = 1;
			if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
				es.SetSelectedGameObject(null, data);
			GameObject press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			if (press == null)
				press = click;
			data.pointerPress = press;
			data.rawPointerPress = go;
			ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
			if (press != null && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
				ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
			return true;
		}

		// Moves the pointer over the active object with that name (pointer exit and enter as Unity sends them);
		// null moves it off every object. False when the object is not found or cannot receive the pointer.
		public static bool Hover(string objectName)
		{
			GameObject go = objectName == null ? null : GameObject.Find(objectName);
			if (objectName != null && (go == null || !ReceivesPointer(go)))
				return false;
			PointTo(go);
			return true;
		}

		static PointerEventData PointTo(GameObject go)
		{
			var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
			if (go != null && go.transform is RectTransform rt && rt.GetComponentInParent<Canvas>() != null)
			{
				var corners = new Vector3[4];
				rt.GetWorldCorners(corners);
				mousePosition = (corners[0] + corners[2]) * 0.5f;
			}
			data.position = mousePosition;
			var chain = new List<GameObject>();
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				chain.Add(t.gameObject);
			foreach (GameObject old in hovered)
				if (!chain.Contains(old))
					ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
			foreach (GameObject now in chain)
				if (!hovered.Contains(now))
					ExecuteEvents.Execute(now, data, ExecuteEvents.pointerEnterHandler);
			hovered.Clear();
			hovered.AddRange(chain);
			hoverMousePosition = mousePosition;
			data.pointerEnter = go;
			return data;
		}

		// No enabled CanvasGroup above (up to one that ignores its parents) stops raycasts.
		static bool ReceivesPointer(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.blocksRaycasts)
						return false;
					stop |= group.ignoreParentGroups;
				}
				if (stop)
					break;
			}
			return true;
		}

		// Over UI: still on the object that Click or Hover put it on, or over a raycast target Graphic of a screen-space canvas.
		internal static bool IsPointerOverUI()
		{
			if (hovered.Count > 0 && hovered[0] != null && hovered[0].activeInHierarchy && mousePosition == hoverMousePosition)
				return true;
			foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
			{
				Canvas canvas = g.raycastTarget && g.isActiveAndEnabled ? g.canvas : null;
				if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && ReceivesPointer(g.gameObject)
					&& RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, mousePosition))
					return true;
			}
			return false;
		}

		static bool HookGui()
		{
			FrameEnded += SendGuiEvents;
			return true;
		}

		// OnGUI gets a key event for each key pressed this frame, then a repaint, as IMGUI sends them.
		static void SendGuiEvents()
		{
			KeyCode[] down = keyCodes.Where(IsKeyDown).ToArray();
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started || !mb.isActiveAndEnabled || Magic(mb.GetType(), "OnGUI") == null)
					continue;
				foreach (KeyCode key in down)
				{
					Event.current = new Event { type = EventType.KeyDown, keyCode = key };
					Call(mb, "OnGUI");
				}
				Event.current = new Event { type = EventType.Repaint };
				Call(mb, "OnGUI");
			}
			Event.current = null;
		}
	}
}
