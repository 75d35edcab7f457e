/*
 * Transform helpers that clear a transform's children, either destroying them or handing them to
 * PrefabsDatabase.Despawn, and that apply a layer to a whole hierarchy by recursion.
 */
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class TransformExtensions
	{
		internal static void RemoveAllChildren(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				Object.Destroy(child.gameObject);
			}
		}

		internal static void DespawnAllChildren(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				PrefabsDatabase.Despawn(child.gameObject);
			}
		}

		public static void SetLayerRecursively(this Transform transform, int layer)
		{
			transform.gameObject.layer = layer;
			foreach (Transform child in transform)
			{
				child.SetLayerRecursively(layer);
			}
		}
	}
}
