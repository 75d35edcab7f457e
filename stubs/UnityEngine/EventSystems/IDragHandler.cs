// Stand-in for UnityEngine.EventSystems' IDragHandler: receives each drag move.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
