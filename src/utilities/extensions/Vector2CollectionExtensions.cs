/*
 * Lazily lifts 2D points onto the XZ plane at a fixed height y, so each point's 2D y becomes its
 * 3D z.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class Vector2CollectionExtensions
	{
		internal static IEnumerable<Vector3> ToVector3ArrayXZ(
			this IEnumerable<Vector2> collection,
			float y = 0f
		)
		{
			return collection.Select(v2 => new Vector3(v2.x, y, v2.y));
		}
	}
}
