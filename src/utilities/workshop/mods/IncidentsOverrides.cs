/*
 * Loads mod content from the directories that ModsLoader reports: XML incident definitions, paired
 * with their file names, plus work icon sprites from incident mods, and incident popularity
 * overrides keyed by country ISO code or district id from JSON and CSV popularity mods. The static
 * constructor runs Load, which replaces every collection and then loads definitions before
 * popularities. When several files give the same country or district, the one loaded last replaces
 * the whole array. The panel classes list installed mods with toggles that edit
 * ModsLoader.disabledMods, and closing the panel saves that set.
 */
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.workshop.mods
{
    public static class IncidentsOverrides
    {
        public const char CSV_DELIMETER = ';';

        /// <summary>
        /// Maps a country ISO code to its incident popularity overrides; a key's array is replaced
        /// as a whole, never merged.
        /// </summary>
        public static Dictionary<string, IncidentPopularityOverride[]> countryPopularities = new Dictionary<string, IncidentPopularityOverride[]>();
        /// <summary>
        /// Maps a district id to its incident popularity overrides, with the same replace-on-reload
        /// rule as countries.
        /// </summary>
        public static Dictionary<long, IncidentPopularityOverride[]> districtsPopularities = new Dictionary<long, IncidentPopularityOverride[]>();
        /// <summary>
        /// Each entry holds a definition file's full XML text first and its file name second.
        /// </summary>
        public static List<templates.Tuple<string, string>> modsIncidents = new List<templates.Tuple<string, string>>();
        public static List<Sprite> worksIcons = new List<Sprite>();

        /// <summary>
        /// Runs once, before the class is first used, so the mod data is loaded without an explicit
        /// call.
        /// </summary>
        static IncidentsOverrides()
        {
            Load();
        }

        /// <summary>
        /// New collections are assigned rather than cleared, so code still holding the old ones
        /// keeps the old data after a reload.
        /// </summary>
        public static void Load()
        {
            countryPopularities = new Dictionary<string, IncidentPopularityOverride[]>();
            districtsPopularities = new Dictionary<long, IncidentPopularityOverride[]>();
            modsIncidents = new List<templates.Tuple<string, string>>();
            worksIcons = new List<Sprite>();
            LoadIncidentsDefinitions();
            LoadIncidentsPopularities();
        }

        private static void LoadIncidentsPopularities()
        {
            // In each popularity mod, JSON files load before CSV files, so a CSV column replaces a
            // JSON entry for the same key in that folder.
            List<DirectoryInfo> modsDirs = ModsLoader.GetModsOfType(ModType.POPULARITIES);

            foreach (var popModPath in modsDirs)
            {
                FileInfo[] modFiles = popModPath.GetFiles("*.json");
                foreach(FileInfo modFile in modFiles)
                    LoadMod(modFile);

                modFiles = popModPath.GetFiles("*.csv");
                foreach (FileInfo modFile in modFiles)
                    LoadModCSV(modFile);
            }
        }

        private static void LoadMod(FileInfo modFile)
        {
            try
            {
                IncidentsOverridesFile overridesFile = Serializer.ParseJsonFast<IncidentsOverridesFile>(File.ReadAllBytes(modFile.FullName));

                // A file without a countries list throws here and the catch skips the rest of that
                // file, its districts included.
                foreach (var country in overridesFile.countries)
                {
                    countryPopularities[country.isoCode] = country.incidents;
                }

                foreach (var district in overridesFile.districts)
                {
                    districtsPopularities[district.id] = district.incidents;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error when trying to load popularities mod: " + e.Message);
            }
        }

        /// <summary>
        /// The header row skips its first cell, and each later cell names a column by country code
        /// or district id. Each later row gives an incident id, then one popularity per column.
        /// With header ";PL;1234" and row "fire;0.5;", PL gets fire at 0.5 and district 1234 gets
        /// an empty array.
        /// </summary>
        private static void LoadModCSV(FileInfo modFile)
        {
            try
            {
                List<string> lines = new List<string>();

                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                using (var fs = File.Open(modFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var bs = new StreamReader(fs))
                {
                    while(!bs.EndOfStream)
                        lines.Add(bs.ReadLine());
                }

                {
                    List<List<IncidentPopularityOverride>> overridesLists = new List<List<IncidentPopularityOverride>>();

                    // An empty file throws here, and the catch logs it without changing any
                    // dictionary.
                    string[] countries_districtIds = lines[0].Split(CSV_DELIMETER);

                    // One list per header cell after the first, so column j of a row goes to list
                    // j - 1.
                    for (int i = 1; i < countries_districtIds.Length; i++)
                    {
                        overridesLists.Add(new List<IncidentPopularityOverride>());
                    }

                    for (int i = 1; i < lines.Count; i++)
                    {
                        string[] parts = lines[i].Split(CSV_DELIMETER);

                        string incidentId = parts[0];

                        for (int j = 1; j < parts.Length; j++)
                        {
                            // Cells that fail to parse are skipped, so an empty cell leaves that
                            // incident out of the column rather than setting it to zero. Parsing
                            // uses the invariant culture, so a decimal point is expected on every
                            // machine.
                            if (float.TryParse(parts[j], NumberStyles.Float, CultureInfo.InvariantCulture, out float popularity))
                            {
                                // A row with more cells than the header throws an out-of-range
                                // error here, and the whole file is dropped before anything is
                                // stored.
                                overridesLists[j - 1].Add(new IncidentPopularityOverride() { id = incidentId, popularity = popularity });
                            }
                        }
                    }


                    for (int i = 0; i < overridesLists.Count; i++)
                    {
                        // A header cell that parses as a long, such as "1234", is a district id;
                        // anything else, such as "PL", is a country code.
                        if (long.TryParse(countries_districtIds[i + 1], out long districtId))
                            districtsPopularities[districtId] = overridesLists[i].ToArray();
                        else
                            countryPopularities[countries_districtIds[i + 1]] = overridesLists[i].ToArray();
                    }
                }

            }
            catch(Exception e)
            {
                Debug.LogError("error when trying to loadd popularitires from csv " + modFile.FullName + " - " + e.Message);
            }
        }

        /// <summary>
        /// For each incidents mod, its XML files are read, then any WorksIcons subfolders directly
        /// under it.
        /// </summary>
        private static void LoadIncidentsDefinitions()
        {
            var incidentMods = ModsLoader.GetModsOfType(ModType.INCIDENTS);

            foreach (var incidentsMod in incidentMods)
            {
                try
                {
                    var files = incidentsMod.GetFiles("*.xml");
                    // The try covers only the XML reading, so icons still load when a definition
                    // file fails to read.
                    modsIncidents.AddRange(files.Select(f => new templates.Tuple<string, string>(File.ReadAllText(f.FullName), f.Name)));
                }
                catch (Exception e)
                {
                    Debug.LogError("error while loading incidents mod " + incidentsMod.FullName + " - " + e.Message);
                }

                var worksIconsDir = incidentsMod.GetDirectories("WorksIcons");
                foreach(var iconDir in worksIconsDir)
                {
                    LoadWorksIcons(iconDir);
                }
            }
        }

        private static void LoadWorksIcons(DirectoryInfo iconsDir)
        {
            FileInfo[] iconsFiles = iconsDir.GetFiles("*.png");
            foreach(var iconsFile in iconsFiles)
            {
                // worksIcons.Add is passed as the callback, so each sprite ModsLoader produces is
                // appended to the shared list.
                ModsLoader.LoadSprite(iconsFile, worksIcons.Add);
            }
        }

        private static void LoadSprite(FileInfo spriteFile)
        {
            try
            {
                byte[] fileData = File.ReadAllBytes(spriteFile.FullName);
                Texture2D texture = new Texture2D(8, 8);

                if (texture.LoadImage(fileData))
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = Path.GetFileNameWithoutExtension(spriteFile.FullName);
                    if (sprite != null && texture.width != 8 && texture.height != 8)
                        worksIcons.Add(sprite);
                    else
                        throw new Exception("Failed to create proper Sprite");
                }
                else
                {
                    throw new Exception("Texture2D.LoadImage returned false");
                }
            }
            catch(Exception e)
            {
                Debug.LogError("error when trying to load face sprite: " + spriteFile.FullName + " - " + e.Message);
            }
        }

        /// <summary>
        /// Shape of a JSON popularity file: lists of country entries and district entries, each
        /// carrying its incidents array.
        /// </summary>
        public class IncidentsOverridesFile
        {
            public List<CountryIncidents> countries;
            public List<DistrictIncidents> districts;
        }

        public class DistrictIncidents
        {
            public long id;
            public IncidentPopularityOverride[] incidents;
        }
    }

    /// <summary>
    /// Shows installed mods with enable toggles; the list is built on first open and disabled mods
    /// are saved on close.
    /// </summary>
    public class InstalledModsPanel : MonoBehaviour
    {
        [SerializeField] GameObject content;
        [SerializeField] Button activateBtn;
        [SerializeField] Button closeBtn;
        [SerializeField] Transform listParent;
        [SerializeField] InstalledModTag modPrefab;

        /// <summary>
        /// Set on the first Activate so LoadList runs once; a second call would add a duplicate tag
        /// for every mod.
        /// </summary>
        bool initialized;

        void Awake()
        {
            ButtonAssignment.Assign(activateBtn, Activate, ClickType.NORMAL, null);
            ButtonAssignment.Assign(closeBtn, Close, ClickType.NORMAL, null);
        }

        public void Activate()
        {
            if(!initialized)
            {
                initialized = true;
                LoadList();
            }

            // Shown on every Activate, including the first, after the list is built.
            content.SetActive(true);
        }

        public void Close()
        {
            content.SetActive(false);
            // Toggle changes only edit ModsLoader.disabledMods in memory; closing the panel is
            // where they are saved.
            ModsLoader.SaveDisabledMods();
        }   
        
        public void LoadList()
        {
            foreach(var modConfig in ModsLoader.allMods)
            {
                // One tag per entry in ModsLoader.allMods, parented under listParent.
                InstalledModTag mod = Instantiate(modPrefab, listParent);
                mod.Init(modConfig);
            } 
        }
    }

    public class InstalledModTag : MonoBehaviour
    {
        [SerializeField] Toggle toggle;
        [SerializeField] TMPro.TextMeshProUGUI title;

        ModConfig modConfig;

        public void Init(ModConfig modConfig)
        {
            this.modConfig = modConfig;

            // The starting state is set before the listener is added, so this assignment does not
            // call OnToggleChanged.
            toggle.isOn = !ModsLoader.disabledMods.Contains(modConfig.ModId);
            toggle.onValueChanged.AddListener(OnToggleChanged);
            title.text = modConfig.title;
        }

        /// <summary>
        /// Turning a toggle on removes the mod id from the disabled set, and turning it off adds
        /// it.
        /// </summary>
        public void OnToggleChanged(bool isOn)
        {
            if (isOn)
            {
                ModsLoader.disabledMods.Remove(modConfig.ModId);
            }
            else
            {
                ModsLoader.disabledMods.Add(modConfig.ModId);
            }

            // Marks the disabled set as changed whenever any toggle moves, even one turned back to
            // its starting state.
            ModsLoader.DisabledChanged = true;
        }
    }
}
