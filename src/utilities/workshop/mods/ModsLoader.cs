/*
 * Collects mods from the local mods folder and from subscribed, installed Steam Workshop items
 * into allMods, indexes them by mod type and loads the list of disabled mod ids. The static
 * constructor runs these steps once on first use. Local mods load first, so a workshop item with
 * the same item id as a local mod is skipped by WriteModToList. Content loaders call GetModsOfType
 * to get, in mod order, the matching type subfolders of enabled mods, filtered by ScenarioId and
 * ExcludeMods. SaveDisabledMods writes the disabled list and, when DisabledChanged is set,
 * ReloadMods makes the content loaders read the folders again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.utilities.extensions;

namespace com.drarezo.utilities.workshop.mods
{

    //this class may be a bit confusing
    //it's using a lot of dictionaries and lists
    //but the main point is to take information from multiple local and workshop mods
    //avoiding repeating from several mods the same ids and organizing order
    public static class ModsLoader
    {
        public const string CONFIG_FILE = "config.json";
        /// <summary>
        /// The leading slash is needed because ModsPath appends this directly to
        /// persistentDataPath.
        /// </summary>
        public const string MOD_FOLDER = "/MyMods";
        public const string DISABLED_FILE = "disabled.json";

        public static List<ModConfig> allMods = new();

        /// <summary>
        /// A mod with several type folders is added to several of these lists, in load order.
        /// </summary>
        private static Dictionary<ModType, List<ModConfig>> modsTypes = new();

        /// <summary>
        /// Holds ModId strings; GetModsOfType skips any mod whose id is listed, and
        /// LoadDisabledMods replaces the whole list from file.
        /// </summary>
        public static List<string> disabledMods = new();

        /// <summary>
        /// Read by ModUploader to turn mod types into Workshop tags; several types share the
        /// "Incidents" tag.
        /// </summary>
        public static readonly Dictionary<ModType, string> typeTagMap = new()
            {
                { ModType.LANGUAGES, "Language" },
                { ModType.POPULARITIES, "Incidents" },
                { ModType.VEHICLES, "Vehicles" },
                { ModType.INCIDENTS, "Incidents" },
                { ModType.FACES, "Incidents" },
                { ModType.HATS, "Hats" },
                { ModType.CALLS, "Calls" },
                { ModType.SCENARIOS, "Scenarios" },
            };

        static ModsLoader()
        {
            // Order matters: local mods are added before workshop ones, so when both have the same
            // item id the local copy is the one kept.
            GetLocalMods();
            GetWorkshopMods();
            LoadDisabledMods();
        }
        public static string ModsPath => Application.persistentDataPath + MOD_FOLDER;
        public static string DisabledModsPath => ModsPath + "/" + DISABLED_FILE;

        /// <summary>
        /// meta.isWorkshopItem is set only in LoadWorkshopConfig, so this yields exactly the mods
        /// found under ModsPath.
        /// </summary>
        public static IEnumerable<ModConfig> LocalMods => allMods.Where(m => !m.meta.isWorkshopItem);

        /// <summary>
        /// SaveDisabledMods reloads mods only while this is true and resets it afterwards.
        /// </summary>
        public static bool DisabledChanged { get; set; }
        /// <summary>
        /// When non-empty, GetModsOfType keeps only mods that contain a folder with this exact name
        /// at any depth.
        /// </summary>
        public static string ScenarioId { get; set; }
        public static bool ExcludeMods { get; set; }

        public static bool HasMods
        {
            get
            {
                // True only if ModsPath has at least one subfolder; loose files there do not
                // count.
                return Directory.Exists(ModsPath) && Directory.GetDirectories(ModsPath).Length > 0;
            }
        }
        public static List<DirectoryInfo> GetModsOfType(ModType modType)
        {
            var directories = new List<DirectoryInfo>();
            // An unknown type returns an empty list. Mods are sorted by order, and since OrderBy
            // is stable, ties keep load order (local before workshop).
            if (modsTypes.ContainsKey(modType))
            {
                var modsConfio = modsTypes[modType].OrderBy(x => x.order);
                foreach (var mod in modsConfio)
                {
                    // A mod is skipped if it is disabled; if ExcludeMods is on, no scenario is
                    // chosen and the mod has a SCENARIOS folder; or if a scenario is chosen and
                    // the mod has no folder of that name. A skipped scenario mod drops out for
                    // every type, not just for scenarios.
                    if (disabledMods.Contains(mod.ModId) || (ExcludeMods && string.IsNullOrEmpty(ScenarioId) && mod.modTypes.Contains(ModType.SCENARIOS)) || (!string.IsNullOrEmpty(ScenarioId) && !mod.meta.directory.GetDirectories("*", SearchOption.AllDirectories).Any(d => d.Name == ScenarioId))) continue;
                    var typeDirectories = mod.meta.directory.GetDirectories();
                    foreach (var dir in typeDirectories)
                    {
                        // Folder names match the enum name case-insensitively, so "vehicles" and
                        // "VEHICLES" both count for ModType.VEHICLES.
                        if (dir.Name.Equals(modType.ToString(), StringComparison.OrdinalIgnoreCase))
                            directories.Add(dir);
                    }
                }
            }

            return directories;
        }

        /*** local ***/
        private static void GetLocalMods()
        {
            if (!Directory.Exists(ModsPath))
                Directory.CreateDirectory(ModsPath);

            if (HasMods)
                foreach (var f in Directory.GetDirectories(ModsPath))
                {
                    // Per-folder try, so one broken mod is logged and the rest still load.
                    try
                    {
                        var modConfig = LoadConfig(new DirectoryInfo(f));
                        WriteModToList(modConfig);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("error when loading mod: " + f + " - " + e.Message);
                    }
                }
        }

        /*** steam **/
        private static void GetWorkshopMods()
        {
            if (SteamManager.Initialized)
            {
                var subCount = SteamUGC.GetNumSubscribedItems();
                PublishedFileId_t[] items = new PublishedFileId_t[subCount];
                SteamUGC.GetSubscribedItems(items, subCount);

                // Only items Steam reports as installed are read; 2048 is the size of the folder
                // path buffer passed to GetItemInstallInfo.
                foreach (var item in items)
                    if (SteamUGC.GetItemInstallInfo(item, out ulong punSizeOnDisk, out string pchFolder, 2048, out uint punTimeStamp))
                        LoadWorkshopConfig(pchFolder);
            }
        }
        private static void LoadDisabledMods()
        {
            if (File.Exists(DisabledModsPath))
            {
                try
                {
                    disabledMods = Serializer.LoadObjectGraph<List<string>>(DisabledModsPath);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error during loading disabled mods file: " + e.Message);
                    // An unreadable file is deleted and disabledMods keeps its previous value,
                    // which is empty at startup, so every mod counts as enabled.
                    File.Delete(DisabledModsPath);
                }
            }
        }
        public static void SaveDisabledMods()
        {
            try
            {
                Serializer.SaveObjectGraph(DisabledModsPath, disabledMods);
            }
            catch (Exception e)
            {
                // A failed save is only logged; the reload below still runs.
                Debug.LogError("Error while saving disabled mods to file: " + e.Message);
            }

            if (DisabledChanged)
            {
                DisabledChanged = false;
                // Always reloads with excludeMods false, which clears any scenario exclusion set
                // earlier.
                ReloadMods(false);
            }
        }

        public static void ReloadMods(bool excludeMods = false)
        {
            // Must be set before the loaders run, because GetModsOfType reads ExcludeMods while
            // they query mod folders.
            ExcludeMods = excludeMods;

            IncidentsOverrides.Load();
            CustomCalls.Load();
            CustomFaces.Load();
            LEManager.Reset();
            // VehiclesXMLs is refilled before GameContent loads vehicles and gears.
            VehiclesXMLs.Load();
            Singleton<GameContent>.instance.LoadVehicles();
            Singleton<GameContent>.instance.LoadGears();
        }

        private static ModConfig LoadConfig(DirectoryInfo modDirectory)
        {
            ModConfig cfg;
            try
            {
                var files = modDirectory.GetFiles(CONFIG_FILE);
                // files[0] throws when no config file exists, so a missing file and a malformed
                // one both fall back to a default config titled with the folder name.
                cfg = Serializer.ParseObjectGraph<ModConfig>(File.ReadAllText(files[0].FullName));

            }
            catch (Exception e)
            {
                Debug.Log("failed to load config file: " + e.Message);
                cfg = new ModConfig() { title = modDirectory.Name };
            }
            // The directory, thumbnail and types are always recomputed from the folder and the
            // config is saved back, so even a fallback config ends up written to disk.
            cfg.meta.directory = modDirectory;
            cfg.meta.thumbnail = GetThumbnailPath(modDirectory);
            cfg.modTypes = GetModTypes(modDirectory);

            cfg.SaveConfig();

            return cfg;
        }
        /// <summary>
        /// Unlike LoadConfig, the thumbnail and types are taken from the file as is and nothing is
        /// saved; any failure skips the item entirely.
        /// </summary>
        private static void LoadWorkshopConfig(string path)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                var files = directory.GetFiles(CONFIG_FILE);
                var cfg = Serializer.ParseObjectGraph<ModConfig>(File.ReadAllText(files[0].FullName));
                cfg.meta.isWorkshopItem = true;
                cfg.meta.directory = directory;
                WriteModToList(cfg);
            }
            catch (Exception e)
            {
                Debug.Log("failed to load config file: " + path + " - " + e.Message);
            }
        }

        private static List<ModType> GetModTypes(DirectoryInfo modDirectory)
        {
            var types = new List<ModType>();
            var directories = modDirectory.GetDirectories();
            // Each subfolder whose name equals a ModType name, ignoring case, adds that type. For
            // example, folders "vehicles", "Hats" and "docs" give VEHICLES and HATS.
            foreach (var dir in directories)
            {
                foreach (ModType value in Enum.GetValues(typeof(ModType)))
                {
                    if (dir.Name.Equals(value.ToString(), StringComparison.OrdinalIgnoreCase))
                        types.Add(value);
                }
            }

            return types;
        }

        private static void WriteModToList(ModConfig mod)
        {
            //check if already loaded, if true, skip
            if (mod.itemId.HasValue && allMods.ContainsBy(m => m.itemId.HasValue && m.itemId == mod.itemId))
                return;

            allMods.Add(mod);

            //write by types
            foreach (var t in mod.modTypes)
            {
                if (modsTypes.ContainsKey(t))
                    modsTypes[t].Add(mod);
                else
                    modsTypes.Add(t, new List<ModConfig>() { mod });
            }

        }

        /*** thumbnail ***/

        private static string GetThumbnailPath(DirectoryInfo modDirectory)
        {
            // Returns the first .png that GetFiles reports, whose order is not guaranteed, or null
            // when there is none or the lookup fails.
            try
            {
                var thumbs = modDirectory.GetFiles("*.png");
                if (thumbs.IsNullOrEmpty())
                {
                    thumbs = modDirectory.GetFiles("*.png");
                    if (thumbs.IsNullOrEmpty()) return null;
                }
                return thumbs.First().FullName;
            }
            catch (Exception e)
            {
                Debug.Log("mod thumbnail error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// onLoad runs synchronously and only on success; any failure is logged and the callback is
        /// not called.
        /// </summary>
        public static void LoadSprite(FileInfo spriteFile, Action<Sprite> onLoad)
        {
            try
            {
                var Bytes = File.ReadAllBytes(spriteFile.FullName);
                // LoadImage resizes this 8x8 texture to the image size, so a width or height still
                // equal to 8 is treated as a failed load; a real image with either side exactly 8
                // px is rejected as well.
                Texture2D Texture = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                if (Texture.LoadImage(Bytes))
                {
                    // The pivot is centered and the sprite takes the file name without extension,
                    // matching the keys VehiclesXMLs uses.
                    var spr = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), new Vector2(0.5f, 0.5f));
                    spr.name = Path.GetFileNameWithoutExtension(spriteFile.FullName);
                    if (spr != null && Texture.width != 8 && Texture.height != 8)
                    {
                        onLoad(spr);
                    }
                    else
                        throw new Exception("Failed to create proper Sprite");
                }
                else
                    throw new Exception("Texture2D.LoadImage returned false");
            }
            catch (Exception ex)
            {
                Debug.LogError("error when trying to load sprite: " + spriteFile.FullName + " - " + ex.Message);
                return;
            }
        }
    }
}
