/*
 * Groups the menu panels in inspector fields so PlayMenu can initialize each one and switch
 * between them.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
	public class PanelContainer : MonoBehaviour
	{
        public PlayMenuPanel playMenuPanel;
        public PlayMenuPanel campaignPanel;
        public PlayMenuPanel scenariosPanel;
		public PlayMenuPanel districtsViewPanel;
		public PlayMenuPanel searchPanel;
        public PlayMenuPanel loadGamePanel;
        public PlayMenuPanel extrasPanel;
    }
}
