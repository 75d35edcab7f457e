// Stand-in for UnityEngine.EventSystems' IEndDragHandler: receives the end of a drag.
namespace UnityEngine.EventSystems
{
	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
