// Stand-in for UnityEngine's LayerMask: layer bits, and the layer names (Unity's built-in ones and the game's).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>
		/// The layer names are fixed in this table rather than read from the project's layer
		/// settings, and layers 3, 6, 7 and 15 to 31 have no name, so NameToLayer gives -1 for
		/// them.
		/// </summary>
		static readonly string[] names = new string[32];

		static LayerMask()
		{
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
			string[] game = { "Tag", "ViewportOnly", "ViewportBloomable", "Bloomable", "DistrictArea", "SelectBox", "CityGeometry" };
			Array.Copy(builtIn, names, builtIn.Length);
			Array.Copy(game, 0, names, 8, game.Length);
		}

		int mask;

		public int value { get => mask; set => mask = value; }

		public static implicit operator int(LayerMask mask) => mask.mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

	}
}
