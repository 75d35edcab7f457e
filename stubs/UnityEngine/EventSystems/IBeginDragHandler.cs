// Stand-in for UnityEngine.EventSystems' IBeginDragHandler: receives the start of a drag.
namespace UnityEngine.EventSystems
{
	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}
