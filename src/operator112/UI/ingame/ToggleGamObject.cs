/*
 * Switches between two game objects so that exactly one is active. Each public method turns its
 * own object on and the other off, and the flag records which one was chosen last.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class ToggleGamObject: MonoBehaviour
	{
		[SerializeField]
		private GameObject gameObject1;

		[SerializeField]
		private GameObject gameObject2;

		private bool gameObject1TurnOn = true;

		public void GameObject1On()
		{
			gameObject1TurnOn = true;

			gameObject1.gameObject.SetActive(gameObject1TurnOn);
			gameObject2.gameObject.SetActive(!gameObject1TurnOn);
		}

		public void GameObject2On()
		{
			gameObject1TurnOn = false;
			gameObject1.gameObject.SetActive(gameObject1TurnOn);
			gameObject2.gameObject.SetActive(!gameObject1TurnOn);
		}
	}
}
