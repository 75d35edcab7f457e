/*
 * A proxy for a GameObject with a settable spawned flag, activation toggles, and a position.
 */
using UnityEngine;

namespace com.drarezo.worldmaker.rendering {
	public interface IGameObjectProxy {
		bool IsSpawned { get; set; }
		void Activate();
		void Deactivate();

		Vector3 GetPosition();

		GameObject GetGameObject();
	}
}
