/*
 * Keeps Unity's developer console hidden each frame when the dev config forces it. Otherwise the
 * object deactivates itself in Awake, so LateUpdate never runs.
 */
using com.drarezo.operator112.util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.debugging
{
	public class DebugConsoleHider : MonoBehaviour
	{

		public void Awake()
		{
			if (!Config.instance.devConfig.debuggingConfig.ForceHideUnityDevConsole)
			{
				this.gameObject.SetActive(false);
			}
		}

		// Update is called once per frame
		void LateUpdate()
		{
			Debug.developerConsoleVisible = false;
		}
	}

}
