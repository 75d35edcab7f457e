// Stand-in for UnityEngine's RenderSettings: the scene's render settings, kept as values.
namespace UnityEngine
{
	public class RenderSettings : Object
	{
		public static bool fog { get; set; }
	}
}
