/*
 * Blocks the globe's scroll zoom while the pointer is over this UI element and lifts the block on
 * exit; Init must supply the GlobeClicker first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.menu.earth
{
	public class EarthZoomBlocker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
	{
		private GlobeClicker globe;

		public void Init(GlobeClicker globe)
		{
			this.globe = globe;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			globe.BlockZoom = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			globe.BlockZoom = false;
		}
	}
}
