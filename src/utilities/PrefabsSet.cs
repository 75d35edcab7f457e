/*
 * Serializable prefab lists. A PrefabsSet asset holds PrefabSetItem entries, and each entry pairs
 * a prefab with its pooling flag and counts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.utilities
{
	[System.Serializable]
	public class PrefabSetItem
	{
		/// <summary>
		/// Lets Unity read values stored under the capitalized field names into these fields.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("Prefab")]
		public GameObject prefab;
		[UnityEngine.Serialization.FormerlySerializedAs("IsPooled")]
		public bool isPooled = false;
		[UnityEngine.Serialization.FormerlySerializedAs("InitialPool")]
		public int initialPool = 0;
		[UnityEngine.Serialization.FormerlySerializedAs("MaxPool")]
		public int maxPool = 0;
		public bool canExpand = false;

		public PrefabSetItem(GameObject prefab) {
			this.prefab = prefab;
		}

		/// <summary>
		/// Label such as "Car (Pooled : initial 3, max 10)", or just the prefab name if not pooled,
		/// or "EMPTY" without a prefab.
		/// </summary>
		public string Name
		{
			get
			{
				if (prefab != null)
				{
					var poolString = " (Pooled : initial {0}, max {1})";
					return prefab.name + (!isPooled ? string.Empty : string.Format(poolString, initialPool, maxPool));
				}
				return "EMPTY";
			}
		}
	}

	[CreateAssetMenu(fileName = "PrefabsSet", menuName = "ScriptableObjects/Prefabs Set")]
	public class PrefabsSet : ScriptableObject
	{
		public List<PrefabSetItem> Prefabs = new List<PrefabSetItem>();
	}
}
