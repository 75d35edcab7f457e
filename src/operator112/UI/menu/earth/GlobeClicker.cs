/*
 * Turns mouse input into globe control each frame. Scrolling or a scripted zoom-out moves the menu
 * camera between zoom 0 and 1, dragging spins and tilts the earth, and a short click over land
 * reports latitude and longitude through OnClickLatLon. A click is located by two raycasts: the
 * room camera hits the big screen mesh, and that hit's texture coordinate becomes a viewport point
 * of the camera filming the earth. A second ray from there hits the land mesh, whose texture
 * coordinate maps to degrees.
 */
using System;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.util;
using com.drarezo.utilities.math;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.menu.earth
{
	public class GlobeClicker : MonoBehaviour
	{
		public Action<float, float> OnClickLatLon;

		public float RotationSpeedX = 1f;

		public float RotationSpeedY = 1f;

		public float ZoomSpeed = 1f;

		public Camera roomCamera;

		public RectTransform earthImageCanvas;

		public RectTransform earthImage;

		public MenuEarth earth;

		public bool AcceptsClicks;

		private Vector3 initialClick;

		private Vector3 lastClick;

		private bool isClick;

		private float zoomLevel;

		private float customZoom;

		private MainMenuBigscreenCamera screenCamera;

		private const float ZoomOutDelayTime = 0.5f;

		private float currentZoomOutDealyTime;

		public float ZoomLevel
		{
			get
			{
				return zoomLevel;
			}
		}

		public bool BlockZoom
		{
			get;
			set;
		}

		private void Start()
		{
			if (screenCamera == null)
			{
				screenCamera = MonoBehaviourSingleton<global::com.drarezo.operator112.managers.CameraManager>.instance.MenuCamera.GetComponent<MainMenuBigscreenCamera>();
			}
		}

		public void Update()
		{
			float lon = 0f;
			float lat = 0f;
			if (screenCamera == null)
			{
				screenCamera = MonoBehaviourSingleton<global::com.drarezo.operator112.managers.CameraManager>.instance.MenuCamera.GetComponent<MainMenuBigscreenCamera>();
			}
			if (!BlockZoom)
			{
				UpdateZoom(customZoom);
			}
			// Zoom still runs when globe selection is off or clicks are not accepted; only
			// dragging and clicking stop.
			if (!Singleton<Config>.instance.devConfig.game.GlobeSelection || !AcceptsClicks)
			{
				return;
			}
			// A press starts a drag only when the pointer is off UI and over land.
			if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject() && GetClickedLonLat(out lon, out lat))
			{
				initialClick = Input.mousePosition;
				lastClick = Input.mousePosition;
				isClick = true;
			}
			if (isClick)
			{
				// A new DoNothingState replaces the current state on every drag frame, which stops
				// idle rotation. Vertical movement eases the tilt toward 70 degrees in either
				// direction, faster for quicker motion.
				earth.SetState(new DoNothingState(earth));
				Vector2 vector = lastClick - Input.mousePosition;
				lastClick = Input.mousePosition;
				earth.Rotate(vector.x * RotationSpeedX);
				float num = ((vector.y > 0f) ? 70f : (-70f));
				earth.LerpLat(Quaternion.Euler(0f - num, 0f, 0f), Mathf.Abs(vector.y) * RotationSpeedY);
			}
			if (Input.GetMouseButtonUp(0) && isClick)
			{
				isClick = false;
				// More than 2 pixels between press and release counts as a drag and resumes idle
				// rotation. Otherwise the spot is raycast again and reported, with lat passed
				// first and lon second.
				if ((lastClick - initialClick).magnitude > 2f)
				{
					earth.SetIdleState();
				}
				else if (OnClickLatLon != null && GetClickedLonLat(out lon, out lat))
				{
					OnClickLatLon(lat, lon);
				}
			}
		}

		private bool GetClickedLonLat(out float lon, out float lat)
		{
			Ray ray = roomCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			Physics.Raycast(ray, out hitInfo);
			if (hitInfo.collider != null && hitInfo.collider.name == "ekran-big")
			{
				Vector2 relativeTexCoord = Math2d.GetRelativeTexCoord(earthImageCanvas, earthImage, hitInfo.textureCoord);
				Ray ray2 = screenCamera.Camera.ViewportPointToRay(new Vector3(relativeTexCoord.x, relativeTexCoord.y));
				if (Physics.Raycast(ray2, out hitInfo) && hitInfo.collider != null && hitInfo.collider.name == "land")
				{
					Vector2 textureCoord = hitInfo.textureCoord;
					// Texture coordinates map linearly, so (0.75, 0.25) gives lon 90 and lat -45.
					lon = (textureCoord.x - 0.5f) * 360f;
					lat = (textureCoord.y - 0.5f) * 180f;
					return true;
				}
			}
			lon = (lat = 0f);
			return false;
		}

		public void UpdateZoom(float zoom = 0f)
		{
			if (Input.mouseScrollDelta.y != 0f)
			{
				customZoom = 0f;
			}
			// Any scroll cancels a pending zoom-out first. A pending zoom-out then waits out its
			// delay, which counts down only while the zoom-out is pending.
			if (customZoom != 0f && (currentZoomOutDealyTime -= Time.deltaTime) > 0f)
			{
				return;
			}
			float mult = 0f;
			if (zoom != 0f)
			{
				mult = zoom;
			}
			else if (!EventSystem.current.IsPointerOverGameObject())
			{
				mult = Input.mouseScrollDelta.y;
			}
			// Above half zoom the step is scaled by 1.5 minus the level, so at 0.9 it is scaled by
			// 0.6.
			if (zoomLevel > 0.5f)
			{
				mult *= 1.5f - zoomLevel;
			}
			zoomLevel = Mathf.Clamp01(zoomLevel + mult * ZoomSpeed);
			screenCamera.CenterOnEarth(zoomLevel);
		}

		public void ZoomOut()
		{
			currentZoomOutDealyTime = 0.5f;
			// The step is fixed from this frame's time, about -0.167 at 60 fps. It is then applied
			// every frame after the delay until scrolling, RestartCustomZoom or ResetClicker
			// clears it.
			customZoom = (0f - Time.deltaTime) * 10f;
		}

		public void RestartCustomZoom()
		{
			customZoom = 0f;
			BlockZoom = false;
		}

		public void ResetClicker()
		{
			BlockZoom = false;
			customZoom = 0f;
			zoomLevel = 0f;
			if (screenCamera == null)
			{
				screenCamera = MonoBehaviourSingleton<global::com.drarezo.operator112.managers.CameraManager>.instance.MenuCamera.GetComponent<MainMenuBigscreenCamera>();
			}
			screenCamera.CenterOnEarth(0f);
			earth.ResetEarth();
			isClick = false;
		}
	}
}
