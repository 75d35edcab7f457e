/*
 * List row for a mod: shows its directory name and wires the button so a normal click opens the
 * parent ModsList's info panel for that config.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace com.drarezo.utilities.workshop
{
    public class ModDirectoryPrefab : ListElement<ModConfig>
    {
        [SerializeField] TextMeshProUGUI directoryName;

        protected override void UpdateElementData(ModConfig element)
        {
            directoryName.text = element.meta.directory.Name;
            // Parent is cast with as, so the row must sit in a ModsList.
            ButtonAssignment.Assign(GetComponent<Button>(), () => { (this.Parent as ModsList).infoPanel.Init(element); }, ClickType.NORMAL, null);
        }
    }
}
