/*
 * Lets the player pick a difficulty for a chosen set of districts, then starts a new game through
 * PlayMenu. Show stores the areas and hides district tooltips, and Hide reverses that. Awake wires
 * each difficulty label's button to ChooseDifficulty. If an autosave already exists for that area
 * and difficulty, ChooseDifficulty asks for confirmation in a popup before StartGame runs. The
 * chosen difficulty is kept in a static field, so it outlives any single window, and PlayMenu
 * reads it through DifficultySelected.
 */
using System.IO;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class LevelDificultyWindow : MonoBehaviour
    {
        [SerializeField] private CustomizeGameWindow   customizeGameWindow;
        [SerializeField] private PlayMenu              playMenu;
        [SerializeField] private LevelDificultyLabel[] levelDificulties;
        [SerializeField] private Button                cancelButton;
        /// <summary>
        /// Stored by OnEnable when no difficulty has been chosen yet in this run.
        /// </summary>
        [SerializeField] private LevelData.Dificulty   dificultyDefault = LevelData.Dificulty.NORMAL;
        [SerializeField] private DistrictsViewPanel    districtsView;

        private                  webservices.DistrictsData     startingAreas;
        /// <summary>
        /// Static, so the choice survives across window instances; it is null until OnEnable or a
        /// difficulty button sets it.
        /// </summary>
        private static           LevelData.Dificulty?          difficultySelected;

        public void Show(webservices.DistrictsData _startingAreas)
        {
            Debug.Log("Show");

            startingAreas = _startingAreas;
            gameObject.SetActive(true);
            districtsView.NotShowToolTip = true;
            customizeGameWindow.PreparDataStatic();

            districtsView.RectTransformInfoActiveDeactive(false);
        }
        public void Hide()
        {
            Debug.Log("Hide");

            // Cleared here, so StartGame must run while the window is still shown for playMenu to
            // receive the areas.
            startingAreas = null;
            gameObject.SetActive(false);
            districtsView.NotShowToolTip = false;
            districtsView.TabToggleWhenChoseDifficulty(true);

            districtsView.RectTransformInfoActiveDeactive(true);
        }

        private void Awake()
        {
            ButtonAssignment.Assign(cancelButton, Hide);

            for (int i = 0; i < levelDificulties.Length; i++)
            {
                // Copied into a local so each lambda captures its own difficulty; capturing the
                // loop index i would leave every button reading i equal to levelDificulties.Length
                // at click time.
                LevelData.Dificulty ld = levelDificulties[i].dificulty;
                ButtonAssignment.Assign(levelDificulties[i].button, () => ChooseDifficulty(ld));
            }
        }

        private void ChooseDifficulty(LevelData.Dificulty dificulty)
        {
            string autosave = GameSaves.GetAutosaveFreeGamePath(startingAreas, dificulty);
            // A new game would replace the existing autosave file for this area and difficulty, so
            // the player confirms first.
            if (File.Exists(GameSaves.GetAutosaveFreeGamePath(startingAreas, dificulty)))
            {
                CreatePopUpWindow(dificulty);
            }
            else
            {
                StartGame(dificulty);
            }
            
        }

        private void CreatePopUpWindow(LevelData.Dificulty dificulty)
        {
            PopUpWindow.CreatePopUpWindow(districtsView.Rect.GetComponentInParent<Canvas>(), LocalizationEditor.LEManager.Get("text.descriptions.Your current autosave will be deleted"), () =>
            {
                // The popup closes only after StartGame has run.
                StartGame(dificulty);
                PopUpWindow.Hide();
            });
        }

        private void StartGame(LevelData.Dificulty dificulty)
        {
            // Stored before playMenu.StartGame, which reads DifficultySelected for its analytics
            // event.
            OnSelectDificulty(dificulty);

            districtsView.Deactivate();
            districtsView.DestroyAreas();
            playMenu.StartGame(startingAreas);
        }

        private void BackButtonClick()
        {
            gameObject.SetActive(false);
            districtsView.NotShowToolTip = false;
        }

        private void OnEnable()
        {
            // Re-applies a stored choice, otherwise falls back to dificultyDefault, so the static
            // field holds a value after the first enable.
            if (difficultySelected.HasValue)
            {
                OnSelectDificulty(difficultySelected.Value);
            }
            else
            {
                OnSelectDificulty(dificultyDefault);
            }
        }

        public static LevelData.Dificulty DifficultySelected
        {
            get
            {
                if (difficultySelected.HasValue)
                {
                    return difficultySelected.Value; 
                }
                else
                {
                    // Before any window has been enabled or any button pressed, this reports
                    // NORMAL whatever dificultyDefault is set to.
                    return LevelData.Dificulty.NORMAL;
                }
            }
            
        }

        private void OnSelectDificulty(LevelData.Dificulty dificulty)
        {
            difficultySelected = dificulty;
        }
    }
}
