// Stand-in for UnityEngine's LineRenderer: keeps the line's points, widths and settings.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		/// <summary>
		/// The line starts with no points here, whereas a LineRenderer that Unity adds starts with
		/// two.
		/// </summary>
		Vector3[] points = new Vector3[0];

		public int positionCount
		{
			get => points.Length;
			set => Array.Resize(ref points, Math.Max(0, value));
		}

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
		public bool generateLightingData { get; set; }
		public LineTextureMode textureMode { get; set; }

		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public Vector3 GetPosition(int index) => points[index];

		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
		}
	}
}
