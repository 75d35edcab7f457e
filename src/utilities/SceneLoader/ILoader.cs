/*
 * Loads a scene, passed as an untyped object, as a coroutine.
 */
using System;
using System.Collections;

namespace com.drarezo.utilities.SceneLoader {
	public interface ILoader {
		IEnumerator LoadScene(System.Object scene);
	}
}
