/*
 * Loads mod-supplied face sprites and hat sets. Load groups every PNG found in the category
 * folders of FACES mods under that folder's name. LoadHats must be called separately with a
 * template HatProvider. For each folder of a HATS mod, it clones the template and overwrites the
 * fields whose names match the loaded sprites. A folder named "default" becomes
 * defaultHatProvider, and every other folder becomes a HatsProviders entry keyed by its
 * upper-cased name. Sprites are delivered through callbacks passed to ModsLoader.LoadSprite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.utilities.workshop.mods
{
    public static class CustomFaces
    {
        /// <summary>
        /// Keyed by category folder name, so same-named categories in different mods share one
        /// list.
        /// </summary>
        public static Dictionary<string, List<Sprite>> faces;

        public static HatProvider defaultHatProvider;
        public static List<HatsProviders> countryHats;

        static CustomFaces()
        {
            faces = new Dictionary<string, List<Sprite>>();
            countryHats = new List<HatsProviders>();
            Load();
        }

        public static void Load()
        {
            // Only the face map is rebuilt here; hat data changes only through LoadHats.
            faces = new Dictionary<string, List<Sprite>>();

            List<DirectoryInfo> modsOfType = ModsLoader.GetModsOfType(ModType.FACES);
            foreach(DirectoryInfo modDir in modsOfType)
            {
                DirectoryInfo[] categoryDirs = modDir.GetDirectories();
                foreach(DirectoryInfo categoryDir in categoryDirs)
                {
                    LoadDirectory(categoryDir);
                }
            }
        }

        private static void LoadDirectory(DirectoryInfo dir)
        {
            FileInfo[] files = dir.GetFiles("*.png");
            foreach(FileInfo spriteFile in files)
            {
                // Captures dir, so each sprite handed back by ModsLoader.LoadSprite lands in the
                // list of its own category folder.
                void addSprite(Sprite s)
                {
                    if (faces.ContainsKey(dir.Name))
                    {
                        faces[dir.Name].Add(s);
                    }
                    else
                    {
                        faces.Add(dir.Name, new List<Sprite>() { s });
                    }
                }

                ModsLoader.LoadSprite(spriteFile, addSprite);
            }
        }

        /// <summary>
        /// Reads and decodes one PNG and adds the sprite under faceId. Every failure is logged and
        /// the file is skipped.
        /// </summary>
        private static void LoadSprite(FileInfo spriteFile, string faceId)
        {
            try
            {
                byte[] fileData = File.ReadAllBytes(spriteFile.FullName);
                Texture2D tex = new Texture2D(8, 8);
                if (tex.LoadImage(fileData))
                {
                    Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    s.name = spriteFile.Name;

                    if (s != null && tex.width != 8 && tex.height != 8)
                    {
                        if (faces.ContainsKey(faceId))
                        {
                            faces[faceId].Add(s);
                        }
                        else
                        {
                            faces.Add(faceId, new List<Sprite>() { s });
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to create proper Sprite");
                    }
                }
                else
                {
                    throw new Exception("Texture2D.LoadImage returned false");
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error when trying to load face sprite: " + spriteFile.FullName + " - " + e.Message);
            }
        }

        public static void LoadHats(HatProvider defaultHats)
        {
            // defaultHatProvider stays null unless a HATS mod has a folder named "default". The
            // argument is only the template for cloning.
            defaultHatProvider = null;
            countryHats = new List<HatsProviders>();

            List<DirectoryInfo> mods = ModsLoader.GetModsOfType(ModType.HATS);
            foreach (DirectoryInfo modDir in mods)
            {
                LoadHatMod(modDir, defaultHats);
            }
        }

        private static void LoadHatMod(DirectoryInfo modDirectory, HatProvider defaultHats)
        {
            DirectoryInfo[] hatsDirs = modDirectory.GetDirectories();
            foreach(DirectoryInfo hatDir in hatsDirs)
            {
                try
                {
                    HatProvider hatProvider = LoadHatDirectory(hatDir, defaultHats);

                    // The match ignores case, and if several mods have such a folder the last one
                    // processed wins.
                    if (hatDir.Name.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        defaultHatProvider = hatProvider;
                    }
                    else
                    {
                        HatsProviders hatsProvider = new HatsProviders();
                        hatsProvider.hatScriptableObject = hatProvider;
                        // For example, a folder "de" yields the id "DE".
                        hatsProvider.id = hatDir.Name.ToUpper();
                        countryHats.Add(hatsProvider);
                    }
                }
                catch(Exception e)
                {
                    // A failing folder is skipped and loading continues with the next one.
                    Debug.LogWarning("Error when loading hats directory: " + hatDir.FullName + " - " + e.Message);
                }
            }
        }

        private static HatProvider LoadHatDirectory(DirectoryInfo hatDir, HatProvider defaultHats)
        {
            FileInfo[] hats = hatDir.GetFiles("*.png");

            // Cloning keeps the template asset unchanged. Any field not matched by a sprite keeps
            // the template's value.
            HatProvider newProvider = UnityEngine.Object.Instantiate(defaultHats);
            Type providerType = newProvider.GetType();

            foreach(FileInfo hatFile in hats)
            {
                void assignHat(Sprite s)
                {
                    try
                    {
                        // Looks up a public field named exactly as the sprite. When there is none,
                        // GetField returns null and SetValue throws, so that sprite is logged and
                        // ignored.
                        FieldInfo field = providerType.GetField(s.name);
                        field.SetValue(newProvider, s);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Couldnt assign hat " + s.name + " to hatProvider - " + e.Message);
                    }
                }

                ModsLoader.LoadSprite(hatFile, assignHat);
            }

            return newProvider;
        }
    }
}
