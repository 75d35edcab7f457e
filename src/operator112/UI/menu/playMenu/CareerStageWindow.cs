/*
 * Shows a list of career-stage buttons and locks every stage above the highest one the player may
 * pick, unless the developer config unlocks all of them. Awake wires each button to report its own
 * stage through OnSelect and then hide the window. While the window is open, tooltips on the
 * districts view are turned off, and Hide turns them back on.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class CareerStageWindow : MonoBehaviour
    {
        [SerializeField] CareerStageLabel[] carrerStages;
        [SerializeField] DistrictsViewPanel districtsView;
        [SerializeField] public CareerStageClickedEvent OnSelect;
        [SerializeField] Button backBtn;

        /// <summary>
        /// The stage used for locking is the larger of maxStage and the configured entry stage, so
        /// a player who has reached less than the entry stage still gets it unlocked.
        /// </summary>
        public void Show(LevelData.CareerStage maxStage)
        {
            gameObject.SetActive(true);
            districtsView.NotShowToolTip = true;
            
            LevelData.CareerStage entryCareerStage = Config.instance.devConfig.careerConfig.entryCareerStage;
            if (entryCareerStage > maxStage)
            {
                maxStage = entryCareerStage;
            }

            for (int i = 0; i < carrerStages.Length; i++)
            {
                bool locked = false;

                if (!Config.instance.devConfig.careerConfig.unlockAllCareerStages)
                {
                    // The enum values are compared directly, so every label whose stage comes
                    // after maxStage is locked and maxStage itself stays open.
                    locked = carrerStages[i].careerStage > maxStage;
                }


                carrerStages[i].SetLocked(locked);
            }
        }


        void Awake()
        {
            ButtonAssignment.AddAction(backBtn, BackAction);
            
            for (int i = 0; i < carrerStages.Length; i++)
            {
                // "wird vom Compiler kopiert in eine neue Klasse" https://stackoverflow.com/a/14907899 ;_;
                var stage = carrerStages[i].careerStage;   // <-- IMPORTANT
                // Without the local copy, every lambda would capture the same loop variable i.
                // After the loop i equals Length, so each click would index past the end of the
                // array.
                ButtonAssignment.Assign(carrerStages[i].button, () =>
                {
                    OnSelectStage(stage);
                });
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            
            districtsView.NotShowToolTip = false;
        }

        /// <summary>
        /// The selection is reported before the window hides, so listeners still see it while it is
        /// open.
        /// </summary>
        void OnSelectStage(LevelData.CareerStage stage)
        {
            OnSelect?.Invoke(stage);
            Hide();
        }

        /// <summary>
        /// Going back also deactivates the districts view; choosing a stage leaves the view as it
        /// is.
        /// </summary>
        void BackAction()
        {
            districtsView.Deactivate();

            Hide();
        }
    }
}
