/*
 * Holds the menu globe as a latitude tilt transform and a longitude spin transform, and runs one
 * EarthState at a time, ticking it each frame. Start records the starting rotations so ResetEarth
 * can restore them, then begins idle rotation.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.earth
{
	public class MenuEarth : MonoBehaviour
	{
		[SerializeField]
		private GameObject cityLight;

		[SerializeField]
		private Transform cityLightScaler;

		[SerializeField]
		private Transform latTransform;

		[SerializeField]
		private Transform lonTransform;

		private EarthState currentState;

		private Quaternion startingLat;

		private Quaternion startingLon;

		public GameObject CityLight
		{
			get
			{
				return cityLight;
			}
		}

		public Transform CityLightScaler
		{
			get
			{
				return cityLightScaler;
			}
		}

		private void Start()
		{
			startingLat = latTransform.rotation;
			startingLon = lonTransform.rotation;
			SetIdleState();
		}

		private void Update()
		{
			if (currentState != null)
			{
				currentState.Tick();
			}
		}

		/// <summary>
		/// The old state exits before the new one enters; passing null stops all ticking.
		/// </summary>
		public void SetState(EarthState earthState)
		{
			if (currentState != null)
			{
				currentState.OnStateExit();
			}
			currentState = earthState;
			if (currentState != null)
			{
				currentState.OnStateEnter();
			}
		}

		public void ShowPlace(float lat, float lon, GlobeClicker globeClicker)
		{
			SetState(new ShowPlaceState(this, lat, lon, globeClicker));
		}

		public void SetIdleState()
		{
			SetState(new IdleRotationState(this));
		}

		/// <summary>
		/// The blend factor is frame time times speed, so a speed of 5 at 60 fps closes about 8% of
		/// the remaining angle per frame.
		/// </summary>
		public void LerpLat(Quaternion target, float rotationSpeed = 1f)
		{
			latTransform.localRotation = Quaternion.Lerp(latTransform.localRotation, target, Time.deltaTime * rotationSpeed);
		}

		public void LerpLon(Quaternion target, float rotationSpeed = 1f)
		{
			lonTransform.localRotation = Quaternion.Lerp(lonTransform.localRotation, target, Time.deltaTime * rotationSpeed);
		}

		public void Rotate(float value)
		{
			lonTransform.Rotate(new Vector3(0f, value, 0f));
		}

		public void ResetEarth()
		{
			latTransform.rotation = startingLat;
			lonTransform.rotation = startingLon;
			SetIdleState();
		}
	}
}
