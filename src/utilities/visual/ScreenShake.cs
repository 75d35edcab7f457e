using System.Collections;
using UnityEngine;

namespace com.drarezo.utilities.visual
{
	public static class ScreenShake
	{
		/// <summary>
		/// Shakes the main camera for duration seconds, moving it by up to strength units from where
		/// it was each frame, scaled by the mode; the camera is put back when it ends.
		/// </summary>
		public static IEnumerator ShakeCoroutine(float strength, float duration, ScreenShakeMode mode)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				yield break;
			}
			Transform shaken = camera.transform;
			Vector3 offset = Vector3.zero;
			for (float time = 0f; time < duration; time += Time.deltaTime)
			{
				if (shaken == null)
				{
					yield break;
				}
				shaken.localPosition -= offset;
				offset = Random.insideUnitSphere * (strength * Scale(mode, time / duration));
				shaken.localPosition += offset;
				yield return null;
			}
			if (shaken != null)
			{
				shaken.localPosition -= offset;
			}
		}

		private static float Scale(ScreenShakeMode mode, float t)
		{
			switch (mode)
			{
				case ScreenShakeMode.EASE_OUT:
					return 1f - t;
				case ScreenShakeMode.EASE_IN:
					return t;
				case ScreenShakeMode.EASE_IN_OUT:
					return Mathf.Sin(t * Mathf.PI);
				default:
					return 1f;
			}
		}
	}
}
