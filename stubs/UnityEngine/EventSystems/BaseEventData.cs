// Stand-in for UnityEngine.EventSystems' BaseEventData: the data every event-system event carries.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }

		public bool used { get; private set; }

		public void Use() { used = true; }
	}
}
