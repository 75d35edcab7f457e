/*
 * Toggleable news panel opened by a radio button, showing the newest message in a label and
 * keeping earlier messages as spawned tags. SpawnNews moves the previous label text into a new tag
 * only when the news icon is already visible. The first message after start, or after
 * ClearNewsLabel, therefore only reveals the icon.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class RadioNewsPanel : MonoBehaviour
    {
        [SerializeField] private Button radioButton;
        [SerializeField] private GameObject newsPanel;
        [SerializeField] private GameObject newsIcon;
        [SerializeField] private Transform newsRoot;
        [SerializeField] private Text newsLabel;

        void Start()
        {
            ButtonAssignment.Assign(radioButton, ChangeNewsPanelState, ClickType.NORMAL);
            // Clicks register only where the button image's alpha is at least 0.1, so transparent
            // areas of the image ignore clicks.
            radioButton.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;

            // A panel left open in the scene is closed at start by toggling it once.
            if (newsPanel.activeSelf)
            {
                ChangeNewsPanelState();
            }
        }

        private void ChangeNewsPanelState()
        {
            newsPanel.SetActive(!newsPanel.activeSelf);
        }

        /// <summary>
        /// Hiding the icon makes the next SpawnNews treat its message as the first one, with no tag
        /// spawned for the old text.
        /// </summary>
        private void ClearNewsLabel()
        {
            newsLabel.text = string.Empty;
            newsIcon.SetActive(false);
        }

        public void SpawnNews(string message)
        {
            if (!newsIcon.activeSelf)
            {
                newsIcon.SetActive(true);
            }
            else
            {
                GameObject obj = PrefabsDatabase.instance.Spawn("NewsTag");
                obj.GetComponent<Text>().text = newsLabel.text;
                obj.transform.SetParent(newsRoot, false);
                // Placing the tag first in sibling order under newsRoot puts the most recently
                // archived message ahead of older ones.
                obj.transform.SetAsFirstSibling();
            }

            newsLabel.text = message;
        }
    }
}
