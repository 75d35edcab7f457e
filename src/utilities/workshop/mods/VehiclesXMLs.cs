/*
 * Gathers vehicle definitions and icons from the VEHICLES folders of enabled mods. Load builds new
 * collections, then for each folder from ModsLoader.GetModsOfType it parses every .xml file and
 * stores the child nodes of its root, and loads every .png as a sprite keyed by file name without
 * extension. The static constructor runs Load on first use, and ModsLoader.ReloadMods runs it
 * again. Because folders come in mod order, a later mod's icon with the same name replaces an
 * earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.utilities.workshop.mods
{
    public static class VehiclesXMLs
    {
        /// <summary>
        /// One entry per parsed XML file, holding the children of its root element.
        /// </summary>
        public static List<XmlNodeList> vehiclesList = new();
        public static Dictionary<string, Sprite> vehiclesIcons = new();

        static VehiclesXMLs()
        {
            Load();
        }

        public static void Load()
        {
            // New instances are assigned rather than cleared, so anything still holding the old
            // collections keeps their old contents.
            vehiclesList = new();
            vehiclesIcons = new();
            var directories = ModsLoader.GetModsOfType(ModType.VEHICLES);

            foreach (var dir in directories)
            {
                var files = dir.GetFiles("*.xml");
                foreach (var file in files)
                    LoadMod(file);

                files = dir.GetFiles("*.png");
                foreach (var file in files)
                    ModsLoader.LoadSprite(file, s => vehiclesIcons[Path.GetFileNameWithoutExtension(file.FullName)] = s);
            }
        }

        /// <summary>
        /// A file that fails to parse is logged and skipped, and the other files still load.
        /// </summary>
        private static void LoadMod(FileInfo modFile)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(File.ReadAllText(modFile.FullName));
                XmlElement modNode = xmlDoc.DocumentElement;

                vehiclesList.Add(modNode.ChildNodes);
            }
            catch (Exception ex)
            {
                Debug.LogError("error when trying to load vehicle mod: " + modFile.FullName + " - " + ex.Message);
                return;
            }
        }

        private static void LoadSprite(FileInfo spriteFile)
        {
            try
            {
                var Bytes = File.ReadAllBytes(spriteFile.FullName);
                Texture2D Texture = new Texture2D(8, 8);
                if (Texture.LoadImage(Bytes))
                {
                    var spr = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), new Vector2(0.5f, 0.5f));
                    if (spr != null && Texture.width != 8 && Texture.height != 8)
                    {
                        vehiclesIcons[Path.GetFileNameWithoutExtension(spriteFile.FullName)] = spr;
                    }
                    else
                        throw new Exception("Failed to create proper Sprite");
                }
                else
                    throw new Exception("Texture2D.LoadImage returned false");
            }
            catch (Exception ex)
            {
                Debug.LogError("error when trying to load vehicle sprite: " + spriteFile.FullName + " - " + ex.Message);
            }
        }
    }
}
