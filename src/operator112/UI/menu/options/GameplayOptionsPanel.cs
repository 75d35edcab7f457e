/*
 * Runs the gameplay tab of the options screen. Init fills the language dropdown once, in the same
 * order as LEManager.languageFiles, and both Activate and Confirm rely on that order because they
 * treat a dropdown index as an index into that list. Activate copies the gameplay flags from the
 * shared player config into the toggles. It also hides the language and 3D-buildings rows while
 * level data is present. Confirm writes the toggles back to the config, switches the current
 * localization set and stores it as the preferred language.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using LocalizationEditor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.options
{
    public class GameplayOptionsPanel : MonoBehaviour
    {
        /// <summary>
        /// Rich-text pattern for TextMeshPro: {0} is a sprite name drawn raised by 0.35em, and {1}
        /// is the text that follows it.
        /// </summary>
        public const string LANGUAGE_WITH_FLAG_FORMAT = "<voffset=0.35em><sprite name=\"{0}\"></voffset>{1}";

        [SerializeField]
        private Scrollbar gamePlayOptionsScrollbar;
        [SerializeField]
        private Toggle tutorialsToggle;
        [SerializeField]
        private Toggle cutscenesToggle;
        [SerializeField]
        private TMP_Dropdown language;
        [SerializeField]
        private Toggle hidePathToggle;
        [SerializeField]
        private Toggle showBuildings3dToggle;
        [SerializeField]
        private Toggle subtitles;
        [SerializeField]
        private Toggle removeMinorRoadsToggle;
        [SerializeField]
        private Toggle imperialUnits;
        [SerializeField]
        private Toggle autoPatrolling;
        [SerializeField]
        private UnityEngine.U2D.SpriteAtlas flags;

        private Toggle[] languageToggle;
        private UnityEngine.EventSystems.PointerEventData pointerEventData;

        public void Init()
        {
            language.ClearOptions();
            // The options must follow the order of LEManager.languageFiles, because the dropdown
            // value is later used directly as an index into that list.
            language.AddOptions(GetLanguagesList());
        }

        public void Activate(string languageCode)
        {
            tutorialsToggle.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.runTutorials;
            cutscenesToggle.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.runCutscenes;
            hidePathToggle.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.hidePath;
            showBuildings3dToggle.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.showBuildings3d;
            subtitles.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.showCaptionsInCutscenes;
            removeMinorRoadsToggle.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.removeMinorRoadsToggle;
            imperialUnits.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.useImperialUnitsInWeather;
            autoPatrolling.isOn = Singleton<Config>.instance.playerConfig.options.gameplay.autoPatrolling;

            // The language row is hidden whenever LevelDataHelper returns level data, and shown
            // otherwise.
            if (LevelDataHelper.GetLevelData() != null)
            {
                language.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                language.transform.parent.gameObject.SetActive(true);
            }
            
            // This selects the dropdown entry by its position in languageFiles, so it is only
            // correct if Init has already filled the list in that same order.
            language.value = LEManager.GetFileIndex(languageCode);

            if (LevelDataHelper.GetLevelData() != null)
            {
                showBuildings3dToggle.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                showBuildings3dToggle.transform.parent.gameObject.SetActive(true);
            }

            // Resets the scroll position every time the tab is opened, so it does not keep the
            // position from the last visit.
            gamePlayOptionsScrollbar.value = 0;
        }

        public void Confirm()
        {
            Singleton<Config>.instance.playerConfig.options.gameplay.runTutorials = tutorialsToggle.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.runCutscenes = cutscenesToggle.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.hidePath = hidePathToggle.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.showBuildings3d = showBuildings3dToggle.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.showCaptionsInCutscenes = subtitles.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.removeMinorRoadsToggle = removeMinorRoadsToggle.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.useImperialUnitsInWeather = imperialUnits.isOn;
            Singleton<Config>.instance.playerConfig.options.gameplay.autoPatrolling = autoPatrolling.isOn;
            // Switches the live localization set to the chosen file's code before the preference
            // is stored.
            LEManager.CurrentLocSet = LEManager.languageFiles[language.value].code;
            // Reads CurrentLocSet back, so the preference is stored only if the current set really
            // ended up as the chosen code.
            if (LEManager.CurrentLocSet == LEManager.languageFiles[language.value].code)
            {
                Singleton<Config>.instance.playerConfig.preferredLanguage = LEManager.languageFiles[language.value].code;
            }
        }

        /// <summary>
        /// Builds one dropdown option per language file: a flag sprite looked up by region code,
        /// plus the name cut to at most 15 characters.
        /// </summary>
        private List<TMP_Dropdown.OptionData> GetLanguagesList()
        {
            var result = new List<TMP_Dropdown.OptionData>();

            foreach (var item in LEManager.languageFiles)
            {
                string code = item.code;

                // Picks the flag name from the code. "en-US" maps to "GB", "pt-BR" maps to the
                // text after the last hyphen, "BR", and a code without a hyphen such as "de" is
                // used unchanged.
                if(item.code == "en-US")
                {
                    code = "GB";
                }
                else if(item.code.Contains("-"))
                {
                    code = item.code.Substring(item.code.LastIndexOf('-') + 1);
                }

                var sprite = flags.GetSprite(code);

                // If the atlas has no sprite under the derived name, the "_unknown" sprite is used
                // instead.
                if(sprite == null)
                {
                    sprite = flags.GetSprite("_unknown");
                }
                
                // Names longer than 15 characters keep only their first 15, so a 20-character name
                // loses its last 5.
                result.Add(new TMP_Dropdown.OptionData(item.name.Length <= 15 ? item.name : item.name.Substring(0, 15), sprite));
            }

            return result;
        }

        public void DisableCurrentlyUnsupportedLanguages()
        {
            
        }
    }
}
