/*
 * Renders one entry of the save/load list from a SaveData record and handles clicks on it. Init
 * fills the labels, progress bar, flag and validity state, and it must run before any click
 * because the handlers read fields it sets. Passing a scene loader switches the entry to save
 * mode, where a click writes a new save or overwrites this slot instead of loading it. A record
 * marked createNewSave becomes an empty new-save slot with a name field. Hovering shows the delete
 * button and points the load panel's globe at the save's coordinates.
 */
using System;
using System.Linq;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic;
using static com.drarezo.operator112.gamelogic.SavesData;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using Path = System.IO.Path;

namespace com.drarezo.operator112.UI.menu.playMenu
{
	public class SavedGameTag : MonoBehaviour
	{
		#region animation

		/// <summary>
		/// Hashed once, so the animator bool is set without a string lookup each time.
		/// </summary>
		private static readonly int Show = Animator.StringToHash("show");


		#endregion
		
		/// <summary>
		/// The lower bound for the bar's shown value, so small progress still draws a visible fill;
		/// the text keeps the real percentage.
		/// </summary>
		private const int MIN_WIDTH = 15;

		private Canvas canvas;
		[SerializeField] private TextMeshProUGUI cityName;
		[SerializeField] private TextMeshProUGUI cityRegion;
		[SerializeField] private TextMeshProUGUI dutyNumber;
		[SerializeField] private TextMeshProUGUI saveDate;
		[SerializeField] private TextMeshProUGUI saveType;
		[SerializeField] private TextMeshProUGUI progressText;
		[SerializeField] private Slider progressBar;
		[SerializeField] private Image progressBarImage;
		[SerializeField] private Sprite successProgressBarSprite;
		[SerializeField] private Animator deleteAnimator;
		[SerializeField] private Button deleteBtn;
		[FormerlySerializedAs("onClickChooseThisSeve")] [SerializeField] private Button button;
		[SerializeField] private OnPointerHandler onPointerHandler;
		[SerializeField] private Image flagIcon;
		[SerializeField] private GameObject makeNewSave;
		[SerializeField] private GameObject inputFieldSaveNameParentGO;
		[SerializeField] private TMP_InputField inputFieldSaveName;
		[SerializeField] private GameObject unsupported;
		/// <summary>
		/// True when Init received a scene loader, meaning the list is being used for saving rather
		/// than loading.
		/// </summary>
		private bool isSaveNotLoad;
        
		private SceneLoader sceneLoader;
		private PlayMenuPanelLoadGame panelLoadGame;
		private SaveData saveData;

		public void Init(SaveData _saveData, PlayMenuPanelLoadGame panelLoadGame, SceneLoader _sceneLoader = null)
		{
			sceneLoader = _sceneLoader;

			isSaveNotLoad = sceneLoader != null;
			saveData = _saveData;
			this.panelLoadGame = panelLoadGame;
			canvas = GetComponentInParent<Canvas>();


			// Only campaign saves keep the progress bar visible; scenario and free-game saves hide
			// it.
			if(saveData.isScenario)
			{
				saveType.text = LEManager.Get("text.descriptions.Scenario");
				progressBar.gameObject.SetActive(false);
			}
			else if(saveData.isCampane)
			{
				saveType.text = $"{LEManager.Get("text.descriptions.Campaign")} {LEManager.Get("text.descriptions.Progress")}";
			}
			else
			{
				saveType.text = LEManager.Get("text.descriptions.FreeGame");
                
				progressBar.gameObject.SetActive(false);
			}

			// Autosaves always show the city name; manual saves show their custom name when one is
			// set.
			if(!saveData.isAutoSave && !String.IsNullOrEmpty(saveData.saveName))
			{
			    cityName.text = saveData.saveName;
			}
			else
			{
				cityName.text = saveData.cityName;
            }

			if(LEManager.CurrentLocSet == CommonLanguages.EN_US)
			{
				cityRegion.text = saveData.country + ", " + saveData.region;
			}
			else
			{
				cityRegion.text = saveData.region;
			}

            // dutyNumber is zero-based, hence the +1 for display.
            dutyNumber.text = LEManager.Get("text.descriptions.Duties") + " " + (saveData.dutyNumber + 1);
            int dutiesCount = 32;
            if (_saveData != null && _saveData.dlcPandemic)
            {
                dutiesCount = 36;
            }
            // For example, duty index 15 of 32 gives 100*16/32 = 50%. With the pandemic flag the
            // total is 36, so 1600/36 = 44.4, which rounds to 44.
            float progress = Mathf.Clamp((int) Math.Round((double)(100 * (saveData.dutyNumber + 1)) / dutiesCount), 0,100);
            if (progress == 100)
            {
                progressBarImage.sprite = successProgressBarSprite;
            }
            // A 5% save draws the bar at 15 while the text still reads 5%.
            progressBar.value = Mathf.Clamp(progress, MIN_WIDTH, 100);
            progressText.text = $"{progress}%";

            string autoText = string.Empty;
            if (!saveData.createNewSave && saveData.isAutoSave)
            {
                autoText = LEManager.Get("text.descriptions.autosave");
                autoText = autoText + "   ";
            }

            // dateTimestamp is read as DateTime ticks.
            DateTime dt = new DateTime(saveData.dateTimestamp);
            saveDate.text = autoText + dt.ToString("dd-MM-yyyy H:mm");

            ButtonAssignment.Assign(button, ChooseThisSave);
            ButtonAssignment.Assign(deleteBtn, CreateDeleteSavePopUp);

            onPointerHandler.onPointerEnter = OnPointerEnter;
            onPointerHandler.onPointerExit = OnPointerExit;

            // Flags come from the play menu when the panel has one, and otherwise from the panel
            // itself.
            if (!String.IsNullOrEmpty(saveData.isoCode) && flagIcon != null)
            {
                if (panelLoadGame.playMenu != null)
                {
                    flagIcon.sprite = panelLoadGame.playMenu.GetCountryFlagSprite(saveData.isoCode);
                }
                else
                {
                    flagIcon.sprite = panelLoadGame.GetCountryFlagSprite(saveData.isoCode);
                }
            }

            if (!saveData.IsValid())
            {
                unsupported.SetActive(true);
                button.interactable = false;
            } else
            {
                unsupported.SetActive(false);
                button.interactable = true;
            }

            // This runs last, so it overrides the labels and validity state set above. The slot is
            // blank and always clickable, and the save title is prefilled with the city name.
            if (saveData.createNewSave)
            {
                onPointerHandler.enabled = false;
                cityName.text = string.Empty;
                cityRegion.text = string.Empty;
                dutyNumber.text = string.Empty;
                saveType.text = string.Empty;
                saveDate.text = string.Empty;
                flagIcon.enabled = false;
                makeNewSave.SetActive(true);
                unsupported.SetActive(false);
                button.interactable = true;
                inputFieldSaveNameParentGO.gameObject.SetActive(true);
                inputFieldSaveName.text = saveData.cityName;
            }
            

        }
		
        /// <summary>
        /// Joins every digit in the string regardless of position, so "a1b2" gives "12".
        /// </summary>
        static string GetNumbers(string input)
        {
            return new string(input.Where(char.IsDigit).ToArray());
        }


		void ChooseThisSave()
		{
            // In load mode, a read exception, a null result or a missing districts list all end in
            // an error popup instead of loading.
            if (!isSaveNotLoad)
            {
                LevelData levelData = null;
                bool errorOpening = false;
                try
                {
                    levelData = Serializer.LoadObjectGraph<LevelData>(GameSaves.GetSaveDirectory() + "/" + saveData.fileName + ".json");
                }
                catch (Exception e)
                {
                    errorOpening = true;
                    Debug.LogError("ChooseThisSave try catch");
                    Debug.LogException(e);
                }

                if(levelData != null && !errorOpening && levelData.districtsData != null)
                {
                    panelLoadGame.LoadGame(levelData);
                }
                else
                {
                    Debug.LogError("ChooseThisSave levelData is null");
                    Canvas c = null;
                    // The popup goes on the loader's canvas when one is present, and otherwise on
                    // the canvas above the load panel.
                    if(sceneLoader != null)
                    {
                        c = sceneLoader.SceneLoaderCanvas;
                    }
                    else
                    {
                        c = panelLoadGame.gameObject.GetComponentInParent<Canvas>();
                    }
                    PopUpWindow.CreatePopUpWindow(c, LEManager.Get("text.descriptions.Sory fail on load Save"), () =>
                    {
                        Debug.Log("Show window fail to Load Save Click");
                    }, null, null, "Yes", null);
                }
            }
            else if (saveData.createNewSave)
            {
                
                saveData.createNewSave = false;

                var directorySaveInfo = new System.IO.DirectoryInfo(GameSaves.GetSaveDirectory());
                // Keeps the largest number found in files that start with the save prefix,
                // skipping .info.json companions. For example, files numbered 3 and 7 lead to slot
                // 8.
                int lastSaveNumber = int.MinValue;
  
                if (directorySaveInfo.Exists)
                {
                    System.IO.FileInfo[] files = directorySaveInfo.GetFiles($"{GameSaves.GetSavePrefix()}*");
                    foreach (var file in files)
                    {
                        string fileWithoutPath = Path.GetFileName(file.Name);
                        if (fileWithoutPath.StartsWith(GameSaves.GetSavePrefix()))
                        {
                            if (!file.Name.EndsWith(".info.json"))
                            {
                                string number = GetNumbers(file.Name);
                                if (Int32.TryParse(number, out int numberNumber))
                                {
                                    if(numberNumber > lastSaveNumber)
                                    {
                                        lastSaveNumber = numberNumber;
                                    }

                                }
                            }
                        }            
                    }
                }

                // This also covers the case where no parseable file was found and the value is
                // still int.MinValue, so numbering then starts at 1.
                if (lastSaveNumber < 0)
                {
                    lastSaveNumber = 0;
                }

                lastSaveNumber++;
                // The new file name is stored back on saveData before saving, and then the save
                // window closes.
                string saveName = saveData.fileName = GameSaves.GetSaveFileFromSlot(lastSaveNumber);
                GameSaves.Save(saveName, false, inputFieldSaveName.text);
                sceneLoader.CloseSaveWindow();
                sceneLoader.ChangeEscPopUpState();
            }
            else if(saveData.isAutoSave)
            {
                // Autosave slots cannot be overwritten by hand; only an OK popup is shown.
                PopUpWindow.CreatePopUpWindow(sceneLoader.SceneLoaderCanvas, LEManager.Get("text.descriptions.CantOverride"),
                    null,null,null,LEManager.Get("text.descriptions.OkPopUp"));
            }
            else
            {
                // Overwriting a manual slot asks for confirmation. Saving under the slot's
                // existing name, closing and the popup-state change happen only on yes.
                PopUpWindow.CreatePopUpWindow(sceneLoader.SceneLoaderCanvas,
                    LEManager.Get("text.descriptions.OverrideSlot"), () =>
                    {
                        GameSaves.Save(saveData.fileName, false, saveData.saveName);
                        
                        sceneLoader.CloseSaveWindow();
                        sceneLoader.ChangeEscPopUpState();
                    
                    }, null, null, "Yes", "No");
            }      
		}

		void CreateDeleteSavePopUp()
		{
			PopUpWindow.CreatePopUpWindow(canvas, LEManager.Get("text.descriptions.Are you sure ?"),
				DeleteSave, null, null, "Yes", "No");
		}

		void DeleteSave()
		{
			var pathToSave = $"{GameSaves.GetSaveDirectory()}/{saveData.fileName}.json";
			var pathToJsonInfo = $"{GameSaves.GetSaveDirectory()}/{saveData.fileName}.info.json";
			// Existence is checked only on the main .json. When it exists, both it and the
			// .info.json are deleted and this entry is destroyed.
			if (File.Exists(pathToSave))
			{
				File.Delete(pathToSave);
				File.Delete(pathToJsonInfo);
				Destroy(gameObject);
			}
			else
			{
				Debug.LogError("File you want, to delete, already don't exist");
			}
		}

		void OnPointerEnter()
		{
			deleteAnimator.SetBool(Show, true);
			ShowOnEarth();
		}

		void OnPointerExit()
		{
			deleteAnimator.SetBool(Show, false);
			// Leaving the entry resets the globe that ShowOnEarth moved.
			panelLoadGame.ResetEarth();
		}

		void ShowOnEarth()
		{
			// Saves flagged as unreadable leave the globe unchanged.
			if (!saveData.problemWhenRead)
			{
				panelLoadGame.ShowOnEarth(saveData.lat, saveData.lon);
			}
		}
		
	}
}
