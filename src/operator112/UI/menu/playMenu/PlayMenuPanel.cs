/*
 * Base class for play-menu panels. It holds the owning PlayMenu, shows or hides panelObject on
 * Activate and Deactivate, and routes its back buttons to the panel that opened it through
 * PlayMenu.PreviousPanel.
 */
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{

	public class PlayMenuPanel : MonoBehaviour
	{
		[SerializeField] private Button backButton;
		[SerializeField] private Button millstoneBackButton;

		[SerializeField] protected Transform panelObject;

		public PlayMenu playMenu;
		protected PlayMenuPanel openedBy;

		public virtual void Init(PlayMenu playMenu)
		{
			this.playMenu = playMenu;

			AssaignButtonBack();
		}

        protected void AssaignButtonBack()
        {
			// Both back buttons are optional; each one that is present calls Back.
			if (this.millstoneBackButton != null)
            {
				ButtonAssignment.Assign(millstoneBackButton, this.Back);
            }
			
            if (this.backButton != null)
            {
				ButtonAssignment.Assign(backButton, this.Back);
            }
        }

		public virtual void Back()
		{
			this.playMenu.PreviousPanel(this.openedBy);
		}

		public virtual void Activate(PlayMenuPanel openedBy)
		{
			// Opening any panel empties CustomizeGameWindow's shared UserCanDeactivateValues when
			// it exists.
			if (CustomizeGameWindow.UserCanDeactivateValues != null)
			{
				CustomizeGameWindow.UserCanDeactivateValues.Clear();
			}
			this.panelObject.gameObject.SetActive(true);
			// A null openedBy keeps the earlier predecessor, so the null passed by PreviousPanel
			// does not erase it.
			if (openedBy != null)
			{
				this.openedBy = openedBy;
			}
		}

		public virtual void Deactivate()
		{
            this.panelObject.gameObject.SetActive(false);
			// playMenu is null until Init, so deactivating earlier skips the globe reset.
			if (this.playMenu != null && this.playMenu.GlobeClicker != null)
			{
				this.playMenu.GlobeClicker.ResetClicker();
			}

		}
	}
}
