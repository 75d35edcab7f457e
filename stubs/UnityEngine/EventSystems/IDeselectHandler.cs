// Stand-in for UnityEngine.EventSystems' IDeselectHandler: receives the object losing the selection.
namespace UnityEngine.EventSystems
{
	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}
}
