using com.drarezo.operator112.utils;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class CallEditorButton : MonoBehaviour
    {
        public const uint CALL_EDITOR_ID = 0u;
        public const string CALL_EDITOR_EXE = "112 Operator Call Editor.exe";

        private void Start()
        {
            if(!SteamManager.Initialized)
            {
                gameObject.SetActive(false);
            }
            else
            {
                ButtonAssignment.Assign(GetComponent<Button>(), OpenEditor);
            }
        }
        public void OpenEditor()
        {
            AppId_t appId = new AppId_t(CALL_EDITOR_ID);
            // Asks the Steam client to start the app with this id; appId above is never used.
            Application.OpenURL("steam://run/" + CALL_EDITOR_ID);
        }
    }
}
