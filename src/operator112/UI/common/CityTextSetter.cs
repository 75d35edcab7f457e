/*
 * Shows the current district name in upper case, inside a localized template on a TextMeshPro
 * label. Awake loads the template. Start subscribes to GameManager's LevelDataChanged event and
 * applies the current level data at once, and OnDestroy removes the subscription. Without a
 * GameManager, only a warning is logged and the label is left as is.
 */
using com.drarezo.operator112.managers;
using LocalizationEditor;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.common
{
    /// <summary>
    /// Sets the city name in corner of radio protocol screen
    /// </summary>
    public class CityTextSetter : MonoBehaviour
    {
        [TextArea(3, 10)]
        [Multiline]
        public string TextTemplate;
        /// <summary>
        /// Overwritten in Awake with the localized template, which is passed to string.Format; any
        /// {0} in it receives the name.
        /// </summary>
        public string TextTemplateTranslate;
        public TextMeshProUGUI Text;

        private void Awake()
        {
            TextTemplateTranslate = LEManager.Get("text.descriptions.CityTextSetter");
        }

        private void Start()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.LevelDataChanged += LevelDataChanged;
                LevelDataChanged(GameManager.instance.levelData);
            }
            else
            {
                Debug.LogWarning("CityTextSetter init failed - no GameManager");
            }
        }

        private void OnDestroy()
        {
            if (GameManager.instance != null)
                GameManager.instance.LevelDataChanged -= LevelDataChanged;
        }

        private void LevelDataChanged(gamelogic.LevelData levelData)
        {
            if (levelData == null)
            {
                Text.text = string.Empty;
                return;
            }
            // The neighbours name takes precedence and the districts name is the fallback. If both
            // are empty, the label keeps its previous text. Example: a template "{0} CITY" with
            // the name "north" gives "NORTH CITY".
            string districtName = levelData.neighboursData.LocalizedName;

            if (string.IsNullOrEmpty(districtName))
                districtName = levelData.districtsData.LocalizedName;

            if (!string.IsNullOrEmpty(districtName))
                Text.text = string.Format(TextTemplateTranslate, districtName.ToUpper());
        }
    }
}
