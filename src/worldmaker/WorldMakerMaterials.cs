/*
 * Defines a ScriptableObject asset, made from the WorldMaker/Materials menu. It holds editor-set
 * materials, colors and a boundary width for water, ways, areas, boundaries and selections.
 */
using UnityEngine;

namespace com.drarezo.worldmaker
{
	[CreateAssetMenu (fileName = "WorldMakerMaterials", menuName = "WorldMaker/Materials", order = 1)]
	public class WorldMakerMaterials : ScriptableObject
	{
		//COMMON BUILT IN
		public Material     waterMaterial;
		public Material     wayMaterial;
		public Material     greenAreaMaterial;
		public Material     unknownMarkerMaterial;


		//OLD BUILTIN
		public Material     beachMaterial;
		public Material     urbanAreaMaterial;


		//OTHER
		public Material     tagMaterial;
		public Color        boundaryColor;
		public Color        boundarySelectionColor;
		public float        boundaryWidth;


		public Material     areaSelectionMaterial;

		public Material     waterDistrictMaterial;

		public Material     areaSelectionMaterialWater;

		public Color        areaDefaultColor;
	}
}
