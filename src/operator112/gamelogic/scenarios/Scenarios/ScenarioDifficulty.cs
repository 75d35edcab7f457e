/*
 * One selectable difficulty option for a scenario panel. Init clears the selection state and
 * routes button clicks to Choose, which asks the panel to choose this option unless it is already
 * selected. Hovering shows the highlight unless the option is disabled, and leaving hides it
 * unless selected.
 */
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.scenarios.Scenarios
{
    public class ScenarioDifficulty : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] Button button;
        [SerializeField] Image imageSelected;
        [SerializeField] LevelData.Dificulty dificulty;
        [SerializeField] TextMeshProUGUI desc;
        [SerializeField] TextMeshProUGUI diffName;
        public LevelData.Dificulty Difficulty { get { return dificulty; } }
        /// <summary>
        /// Set only through Select and Unselect; it blocks repeat choices and keeps the highlight
        /// on after the pointer leaves.
        /// </summary>
        bool selected;

        DistrictsViewScenarioPanel panel;
        bool disableButton;

        public void Init(DistrictsViewScenarioPanel panel) 
        {
            Unselect();
            this.panel = panel;
            button.Assign(Choose);
        }

        /// <summary>
        /// One flag both blocks clicks and switches the label from normalName to dutyName.
        /// </summary>
        public void SetText(string desc, bool disableButton, string normalName, string dutyName)
        {
            this.desc.text = desc;
            button.interactable = !disableButton;
            this.disableButton = disableButton;
            diffName.text = !disableButton ? normalName : dutyName;
        }

        /// <summary>
        /// Overwrites the serialized difficulty with EXPERT and chooses this option directly,
        /// regardless of the button's interactable state.
        /// </summary>
        public void ChangeToDutyBased()
        {
            dificulty = LevelData.Dificulty.EXPERT;
            Choose();
        }

        public void Choose()
        {
            if(!selected)
                panel.ChooseDifficulty(this);
        }

        public void Select()
        {
            // Only sets the flag and leaves the image as hover last set it; Unselect is what hides
            // it.
            selected = true;
        }

        public void Unselect()
        {
            selected = false;
            imageSelected.enabled = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(!disableButton)
                imageSelected.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if(!selected)
                imageSelected.enabled = false;
        }
    }
}
