/*
 * Fills the icon dropdown with equipment sprites from Resources plus shop images read from the
 * Vehicles folder in streaming assets, and converts between the selected option and a sprite.
 * Loading runs once, on Start or on the first SetSelectedIcon, whichever comes first, so selecting
 * an icon before Start still finds the options.
 */
using System;
using System.IO;
using System.Linq;
using com.drarezo.utilities;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.UI.management.gearEditor
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GearIconDropdown : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private bool initialized = false;

        private void Start()
        {
            LoadGearIcons();
        }

        private void LoadGearIcons()
        {
            if (initialized)
                return;

            this.dropdown = GetComponent<TMP_Dropdown>();
            initialized = true;
            this.dropdown.AddOptions(GetGearSprites());
        }

        private System.Collections.Generic.List<Sprite> GetGearSprites()
        {
            // Sprites whose names end in _assign or _shop, or contain e_robo, are left out.
            System.Collections.Generic.List<Sprite> result = Resources.LoadAll<Sprite>("Graphics/Icons/Equipment/")
                .Where(s => !s.name.EndsWith("_assign") && !s.name.EndsWith("_shop") && !s.name.Contains("e_robo"))
                .ToList();
            DirectoryInfo info = new DirectoryInfo(Application.streamingAssetsPath + "/Vehicles" + "/");
            FileInfo[] fileInfo = info.GetFiles("*_shop.png");
            foreach (FileInfo file in fileInfo)
            {
                byte[] data = File.ReadAllBytes(file.FullName);

                // LoadImage replaces the 8x8 starting texture with the file's size. Images with a
                // width or height of exactly 8 are not added.
                Texture2D tex = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                bool isLoaded = tex.LoadImage(data);

                if (isLoaded)
                {
                    Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    // The name is the file name without extension, which SetSelectedIcon matches
                    // against.
                    s.name = Path.GetFileNameWithoutExtension(file.FullName);
                    if (s != null && tex.width != 8 && tex.height != 8)
                    {
                        result.Add(s);
                    }
                }
            }

            return result;
        }

        public Sprite GetSelectedIcon()
        {
            return this.dropdown.options[this.dropdown.value].image;
        }

        public void SetSelectedIcon(Sprite sprite)
        {
            LoadGearIcons();
            // Picks the option whose image name is contained in the given sprite's name.
            int index = LinqPlus.AnyIndex(dropdown.options, o => sprite.name.Contains(o.image.name));
            this.dropdown.value = index;
        }
    }
}
