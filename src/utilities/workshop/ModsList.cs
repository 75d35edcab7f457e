/*
 * A list view of ModConfig entries shown as ModDirectoryPrefab items, holding the shared
 * ModInfoPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.utilities.workshop
{
    public class ModsList : ListView<ModConfig, ModDirectoryPrefab>
    {
        public ModInfoPanel infoPanel;

        public ModsList()
        {
        }
    }
}
