// Stand-in for UnityEngine.EventSystems' IPointerUpHandler: receives the release of a press that began on the object.
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
