/*
 * Exposes the toggle and text of one story-module row in the customize-game window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class EventLabel : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private TextMeshProUGUI textMeshProUGUI;

        public Toggle Toggle => toggle;

        public TextMeshProUGUI TextMeshProUGUI => textMeshProUGUI;
    }
}
