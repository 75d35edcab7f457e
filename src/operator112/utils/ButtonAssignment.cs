/*
 * Helpers that wire Unity UI buttons. Assign replaces all listeners with a click sound, the given
 * action and, when the facilities DLC is on, a drone-unselect call, in that order; AddAction
 * appends an action without clearing anything.
 */
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.UI.menu;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.utils
{
	public static class ButtonAssignment
	{
		public static void Assign(Button button, UnityAction action, ClickType sound = ClickType.NORMAL, Func<bool> playSoundCondition = null)
		{
			button.onClick.RemoveAllListeners();

			// Only NORMAL and BUY forward playSoundCondition; a ClickType outside these four cases
			// adds no sound.
			switch (sound)
			{
				case ClickType.NORMAL:
					button.onClick.AddListener(() => MenuAudio.instance.ButtonClicked(playSoundCondition));
					break;
				case ClickType.SHOW:
					button.onClick.AddListener(MenuAudio.instance.PanelShowed);
					break;
				case ClickType.HIDE:
					button.onClick.AddListener(MenuAudio.instance.PanelHide);
					break;
				case ClickType.BUY:
					button.onClick.AddListener(() => MenuAudio.instance.BuyClick(playSoundCondition));
					break;
			}

			button.onClick.AddListener(action);

			AddFacilityAction(button);
		}

        public static void AddAction(Button button, UnityAction action)
        {
            button.onClick.AddListener(action);
		}

        #region Facilities

        /// <summary>
        /// Created on first use and then reused for every button, so all buttons share one delegate
        /// instance.
        /// </summary>
        static UnityAction unselectDroneAction;

		static void AddFacilityAction(Button button)
        {
            if (!DLCInfo.FACILITIES)
                return;

            button.onClick.AddListener(unselectDroneAction ?? (unselectDroneAction = new UnityAction(Drone.UnselectDrone)));
        }

        #endregion
    }
}
