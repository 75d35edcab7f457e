// Stand-in for Vectrosity's VectorLine: keeps the line's color, width and style on its own object; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous, Discrete, Points }

	public enum Joins { Fill, Weld, None }

	public class VectorLine
	{
		static Camera camera3D;

		readonly GameObject go;
		public Material material { get; set; }
		public Texture texture { get; set; }
		public Color color { get; set; } = Color.white;
		public float lineWidth { get; set; }
		public LineType lineType { get; set; }
		public Joins joins { get; set; }
		public string name { get => go.name; set => go.name = value; }
		public int layer { get => go.layer; set => go.layer = value; }
		public RectTransform rectTransform => (RectTransform)go.transform;

		public VectorLine(string name, List<Vector3> points, float width) : this(name, points, width, LineType.Discrete, Joins.None) { }

		public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
		{
			go = new GameObject(name, typeof(RectTransform));
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		/// <summary>
		/// Vectrosity builds the line from these points; this stub ignores them, just as the
		/// constructors ignore their point lists.
		/// </summary>
		public static VectorLine SetLine(Color color, params Vector2[] points)
		{
			var line = new VectorLine("Line", null, 1f, LineType.Continuous, Joins.None) { color = color };
			line.Draw();
			return line;
		}

		public static VectorLine SetLine3D(Color color, params Vector3[] points)
		{
			var line = new VectorLine("Line3D", null, 1f, LineType.Continuous, Joins.None) { color = color };
			line.Draw3D();
			return line;
		}

		public static void SetCamera3D(Camera camera) => camera3D = camera;

		public static void Destroy(ref VectorLine line)
		{
			if (line != null && line.go != null) Object.Destroy(line.go);
			line = null;
		}

		public static void Destroy(List<VectorLine> lines)
		{
			foreach (VectorLine line in lines)
				if (line != null && line.go != null) Object.Destroy(line.go);
		}

		public void SetWidth(float width) => lineWidth = width;

		public void SetCanvas(Canvas canvas) => rectTransform.SetParent(canvas.transform, false);

		public void Draw() { }

		// A 3D line renders through a MeshRenderer on its object, which callers read back.
		public void Draw3D()
		{
			if (go.GetComponent<MeshFilter>() == null) go.AddComponent<MeshFilter>();
			MeshRenderer renderer = go.GetComponent<MeshRenderer>();
			if (renderer == null) renderer = go.AddComponent<MeshRenderer>();
			if (material != null && renderer.sharedMaterial != material) renderer.sharedMaterial = material;
		}

		/// <summary>
		/// Vectrosity fills the line's points with a circle here; this stub stores no points, so
		/// the call does nothing.
		/// </summary>
		public void MakeCircle(Vector3 origin, Vector3 up, float radius, int segments) { }
	}
}
