/*
 * Coroutine that eases a CanvasGroup's alpha toward a target, reaches it once t hits 1 after about
 * 1/speed seconds, then runs the optional callback.
 */
using System.Collections;
using UnityEngine;

namespace com.drarezo.utilities
{
	public class FadeCanvasGroup : MonoBehaviour
	{
		public static IEnumerator Fade(
			CanvasGroup canvasGroup,
			float target,
			float speed = 1f,
			System.Action onEnd = null
		)
		{
			var t = 0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime * speed;
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, target, t);
				yield return null;
			}
			onEnd?.Invoke();
		}
	}
}
