/*
 * Marks one difficulty choice: pointer enter and exit show and hide its highlight image, and the
 * public Selected and UnSelected methods let other code set the same highlight without a pointer.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class LevelDificultyLabel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] public Button button;
        [SerializeField] private Image imageSelected;
        /// <summary>
        /// Holds the difficulty this label stands for and is set in the inspector.
        /// </summary>
        [SerializeField] public LevelData.Dificulty dificulty;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Selected();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UnSelected();
        }

        public void UnSelected()
        {
            imageSelected.enabled = false;
        }

        public void Selected()
        {
            imageSelected.enabled = true;
        }
    }
}
