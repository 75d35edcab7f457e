/*
 * A singleton panel listing local, non-workshop mods for upload. ShowPanel does nothing unless
 * Steam is initialized; otherwise it shows the panel, hides the mod details section, hands the
 * info panel to the list and refills it from ModsLoader.LocalMods. The close button only hides the
 * parent object.
 */
using com.drarezo.operator112.utils;
using com.drarezo.utilities.workshop.mods;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.workshop
{
    public class WorkshopUploader : MonoBehaviourSingleton<WorkshopUploader>
    {
        public ModsList modsList;
        public ModInfoPanel infoPanel;

        public Button closeBtn;

        public GameObject parent;

        protected override void Awake()
        {
            ButtonAssignment.Assign(closeBtn, ClosePanel);

            base.Awake();
        }

        public void ShowPanel()
        {
            if (SteamManager.Initialized)
            {
                parent.SetActive(true);

                infoPanel.modInfo.SetActive(false);
                modsList.infoPanel = infoPanel;
                modsList.UpdateList(ModsLoader.LocalMods);
            }
        }

        public void ClosePanel()
        {
            parent.SetActive(false);
        }
    }
}
