using com.drarezo.operator112.gamelogic;
using UnityEngine;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The gameplay scene's management side: the management controller and its screens, the
        /// mails, and the in-game UI that a started duty uses (on the GameManager object).
        /// </summary>
        static void BuildManagement(GameObject game)
        {
            Blanks(Root("ManagementController").AddComponent<ManagementController>());
        }
    }
}
