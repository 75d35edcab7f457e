/*
 * A hamburger dropdown with two options: quit to the main menu and quit to the desktop through
 * Application.Quit.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class HamburgerMenuDropDown : ManagementMenuDropdown
    {
        public override void CreateOptions()
        {
            CreateDropdownOption("QUIT TO MAIN MENU", GoToMainMenu);
            CreateDropdownOption("QUIT TO DESKTOP", Application.Quit);
        }

        void GoToMainMenu()
        {
        }
    }
}
