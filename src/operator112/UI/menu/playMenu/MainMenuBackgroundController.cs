/*
 * Holds inspector references to a 3D cut-scene object and a video object for the main menu
 * background.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class MainMenuBackgroundController : MonoBehaviour
    {
        [SerializeField] GameObject mainMenu3dCutScene;
        [SerializeField] GameObject mainMenuVideo;
    }
}
