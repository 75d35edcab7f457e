/*
 * Debug cursor for scripted camera moves. Right clicks append map points, and each press of Z, X,
 * C or V moves the tracker object to the next point and makes the game camera follow it. After the
 * last point, the next press unlocks the camera and rewinds to the first point; the recorded
 * points are kept. Escape removes the cursor from the click handlers.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.updates;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.utils.cursors
{
	public class CameraSequenceCursor : IMapClickHandler, IUpdatable
	{
		private List<Vector3> UpdatePoints = new List<Vector3>();
		private int currentPoint = 0;

		private GameObject tracker;

		public CameraSequenceCursor(GameObject tracker)
		{
			this.tracker = tracker;
		}

		public void CustomUpdate()
		{
			if (InputManager.GetKeyDown(KeyCode.Z) || InputManager.GetKeyDown(KeyCode.X) || InputManager.GetKeyDown(KeyCode.C) || InputManager.GetKeyDown(KeyCode.V))
			{
				var travelTime = 5f;
				// Later checks win, so if several keys go down in one frame V beats C, which beats
				// X; Z alone keeps a travel time of 5.
				if (InputManager.GetKeyDown(KeyCode.X)) travelTime = 2.5f;
				if (InputManager.GetKeyDown(KeyCode.C)) travelTime = 1f;
				if (InputManager.GetKeyDown(KeyCode.V)) travelTime = 0.3f;
				// With no points recorded, every press only unlocks the camera.
				if (currentPoint >= UpdatePoints.Count)
				{
					currentPoint = 0;
					CameraManager.instance.GameCamera.Follow(null, 5f);
					Debug.Log("CameraSequenceCursor - unlock camera");
				}
				else
				{
					CameraManager.instance.GameCamera.Follow(tracker.transform, travelTime);
					tracker.transform.position = UpdatePoints[currentPoint];
					// The index is logged before it is incremented, so the first move reads "0 /
					// n".
					Debug.LogFormat("CameraSequenceCursor - Moved to {0} / {1} point", currentPoint, UpdatePoints.Count);
					currentPoint++;
				}
			}
			if (InputManager.GetKeyDown(KeyCode.Escape) && GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				Debug.Log("CameraSequenceCursoer cursors stopped");
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
			UpdatePoints.Add(clickPosition);
			Debug.LogFormat("CameraSequenceCursor - added point to sequence (size: {0})", UpdatePoints.Count);
			return true;
		}

		public bool OnRightDoubleClick()
		{
			return true;
		}

		public bool OnLeftClick(Vector3 clickPosition)
		{
			return true;
		}

		public bool OnLeftDoubleClick()
		{
			return true;
		}
	}
}
