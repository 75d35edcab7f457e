// Stand-in for UnityEngine's TextMesh: keeps the 3D text and its settings.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public TextAnchor anchor { get; set; }
		public float characterSize { get; set; } = 1f;
		public int fontSize { get; set; }
	}
}
