/*
 * Shows tutorial text in a UI widget that can be moved between fixed screen slots. Awake builds a
 * map from screen position to each child of PanelContainer that carries a TutorialScreenContainer.
 * ShowPanel sets the text, reparents the widget into the slot for the requested position and shows
 * it. HidePanel closes the widget and hides TutorialManager's confirm button if it is visible.
 * Awake must have run before ShowPanel, because ShowPanel reads the map.
 */
using System;
using Assets.Scripts.General;
using com.drarezo.utilities.dlc;
using TMPro;
using Unitycoding.UIWidgets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Panel that display tutorial information to the user in order to get a better comprehesion of the game
    /// </summary>
    public class TutorialPanel : UIWidget
    {
        [SerializeField]
        private TextMeshProUGUI Text;
        [SerializeField]
        private TextMeshProUGUI Title;
        [SerializeField]
        private Transform PanelContainer;
        [SerializeField]
        private GameObject tutorialWindow;
        [SerializeField]
        private GameObject maskSprite;

        /// <summary>
        /// Built once in Awake from PanelContainer's children; ShowPanel looks positions up here.
        /// </summary>
        private NiceDictionary<TutorialPanelScreenPositions, Transform> allTutorialScreenContainers;

        /// <summary>
        /// Finds a slot by fixed child name; MIDDLE and any value not listed fall back to the
        /// "middle" child.
        /// </summary>
        private RectTransform GetRect(TutorialPanelScreenPositions position)
        {
            switch (position)
            {
                case TutorialPanelScreenPositions.LEFT:
                    return PanelContainer.Find("left").GetComponent<RectTransform>();
                case TutorialPanelScreenPositions.TOP_LEFT:
                    return PanelContainer.Find("top_left").GetComponent<RectTransform>();
                case TutorialPanelScreenPositions.RIGHT:
                    return PanelContainer.Find("right").GetComponent<RectTransform>();
                case TutorialPanelScreenPositions.UP:
                    return PanelContainer.Find("up").GetComponent<RectTransform>();
                case TutorialPanelScreenPositions.DOWN:
                    return PanelContainer.Find("down").GetComponent<RectTransform>();
                case TutorialPanelScreenPositions.MIDDLE:
                default:
                    return PanelContainer.Find("middle").GetComponent<RectTransform>();
            }
        }

        public void ShowPanel(TutorialPanelScreenPositions position, string text)
        {
            this.Text.text = text;
            // Passing false keeps the widget's local layout values, so it takes its place from the
            // container it is moved into.
            transform.SetParent(this.allTutorialScreenContainers[position], false);
            Show();
        }

        private void Awake()
        {
            this.InitContainers();
            // Shows the mask sprite only when DLCInfo.MASKS is true.
            maskSprite.SetActive(DLCInfo.MASKS);
        }

        private void InitContainers()
        {
            this.allTutorialScreenContainers = new NiceDictionary<TutorialPanelScreenPositions, Transform>();
            for (int i = 0; i < PanelContainer.childCount; i++)
            {
                Transform aux = PanelContainer.GetChild(i);
                // Any exception while adding a child is logged with that child as context, and the
                // loop moves on to the next child, so one bad slot does not stop the others from
                // being registered.
                try
                {
                    this.allTutorialScreenContainers.Add(aux.GetComponent<TutorialScreenContainer>().GetScreenPosition(), aux);
                }
                catch (System.Exception)
                {
                    Debug.LogErrorFormat(aux, "Invalid tutorial screen container: {0}", aux.name);
                }
            }
        }

        public void HidePanel()
        {
            // Close is called only when the widget has a canvasGroup.
            if (canvasGroup != null)
            {
                Close();
            }
            // SetStateConfirmButton(false) is called only when the confirm button is active.
            if (MonoBehaviourSingleton<TutorialManager>.instance.confirmButton.gameObject.activeSelf)
            {
                MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(false);
            }
        }
    }
}
