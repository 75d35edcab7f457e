using UnityEngine;

namespace com.drarezo.utilities.visual
{
	public static class Heatmap
	{
		private static readonly Color[] scale = { Color.blue, Color.cyan, Color.green, Color.yellow, Color.red };

		/// <summary>
		/// 0 is blue, then cyan, green and yellow, and 1 is red; fractions outside 0..1 are clamped.
		/// </summary>
		public static Color fractionToColor(float f, float alpha = 1)
		{
			float position = Mathf.Clamp01(f) * (scale.Length - 1);
			int index = Mathf.Min((int)position, scale.Length - 2);
			Color color = Color.Lerp(scale[index], scale[index + 1], position - index);
			color.a = alpha;
			return color;
		}
	}
}
