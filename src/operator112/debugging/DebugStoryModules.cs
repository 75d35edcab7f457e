/*
 * Singleton debug text that is rebuilt each time GameManager raises DutyTimeElapsed. It lists the
 * IDs held in activeStoryModulesIDList, then every story module in the level data with its
 * completion state and running event names. Start subscribes and OnDestroy unsubscribes. Display
 * depends on the printActiveStoryModules dev flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using TMPro;
using UnityEngine;


namespace com.drarezo.operator112.debugging
{    
    public class DebugStoryModules : MonoBehaviourSingleton<DebugStoryModules>
    {
        /// <summary>
        /// A public list that other code fills; it is only read here.
        /// </summary>
        public List<string> activeStoryModulesIDList = new List<string>();
        TextMeshProUGUI text;
        // Start is called before the first frame update
        void Start()
        {
            // Deactivating the object does not stop the rest of Start, so the handler is still
            // subscribed. For that reason PrintActiveSM checks the flag again.
            gameObject.SetActive(Config.instance.devConfig.storyModulesConfig.printActiveStoryModules);
            text = GetComponent<TextMeshProUGUI>();
            GameManager.instance.DutyTimeElapsed += PrintActiveSM;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Guards against GameManager already being gone when this object is destroyed.
            if (GameManager.instance!= null)
            {
                GameManager.instance.DutyTimeElapsed -= PrintActiveSM;
            }
        }

        public void PrintActiveSM()
        {
            if (!Config.instance.devConfig.storyModulesConfig.printActiveStoryModules)
            {
                return;
            }
            var textStorage = new StringBuilder();
            // When the list is null or empty, the active section is left out entirely.
            if (activeStoryModulesIDList.IsNullOrEmpty() == false)
            {
                textStorage.Append("Active Story Modules: \n");
                foreach (string id in activeStoryModulesIDList)
                {
                    textStorage.AppendFormat("* {0}, \n", id);
                }
            }
            var levelData = GameManager.instance.levelData;
            {
                // Requires levelData and its storyModulesList to be non-null.
                var storyModules = levelData.storyModulesList;
                textStorage.Append("All Story Modules: \n");
                foreach (StoryModule module in storyModules)
                {
                    textStorage.AppendFormat("* {0} [{1}], \n", module.id, module.CompletionState);
                    foreach(var n in module.GetEventRunningNames())
                    {
                        textStorage.AppendFormat("  * event: {0}, \n", n);
                    }
                }
                // Replaces the whole text on each call rather than appending to it.
                text.text = textStorage.ToString();
            }

           
        }
    }

}
