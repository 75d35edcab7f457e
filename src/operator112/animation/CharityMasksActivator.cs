/*
 * Shows this object's mesh only when the DLCInfo.MASKS flag is set, read once in Awake.
 */
using UnityEngine;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.animation {
	public class CharityMasksActivator : MonoBehaviour {
		private void Awake() {
			MeshRenderer mesh = GetComponent<MeshRenderer>();

			mesh.enabled = DLCInfo.MASKS;
		}
	}
}
