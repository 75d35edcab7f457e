// Stand-in for UnityEngine's IMGUI Event: the event being handled by OnGUI (null outside OnGUI); the host sends a key event for each key pressed in the frame.
namespace UnityEngine
{
	public sealed class Event
	{
		public static Event current { get; internal set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }

		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
	}
}
