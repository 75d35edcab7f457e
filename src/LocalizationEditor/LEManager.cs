using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using com.drarezo.utilities.workshop.mods;
using UnityEngine;

namespace LocalizationEditor
{
    /// <summary>
    /// Holds the texts of the current language, read from StreamingAssets/LOC_PATH/&lt;code&gt;.txt:
    /// one flat JSON object of key to text per language, as GoogleSheetXmlImporter writes it.
    /// </summary>
    public static class LEManager
    {
        public const string LOC_PATH = "Languages";

        /// <summary>
        /// Optional key in a language file giving the language's own name for the options list;
        /// without it the culture's native name is shown.
        /// </summary>
        private const string LANGUAGE_NAME_KEY = "__LANGUAGE__";

        public class LanguageFile
        {
            public string code;
            public string name;
        }

        public static event Action OnLanguageChanged;

        /// <summary>
        /// When set, a missing key gives back the key itself; otherwise it gives an empty string,
        /// which callers take as "no translation" and replace with their own fallback.
        /// </summary>
        public static bool ShowMissingKeys;

        // Debug switches from the console: show the key (or only its last part) instead of the
        // text, paint every text red, and paint yellow the text equal to nameToYelow or the text
        // of the key equal to keyToYelow.
        public static bool debugShowKey;
        public static bool debugShowShortKey;
        public static bool debugTextRed;
        public static string nameToYelow;
        public static string keyToYelow;

        public static int HowMuchCharInLastReadLaungageFile;

        private static string currentLocSet;
        private static Dictionary<string, string> texts = new Dictionary<string, string>();
        private static List<LanguageFile> files;

        private static string LanguagesFolder
        {
            get { return Path.Combine(Application.streamingAssetsPath, LOC_PATH); }
        }

        /// <summary>
        /// Setting a code loads its file and raises OnLanguageChanged. A code without a file is not
        /// accepted: the previous language stays. A file that cannot be read or parsed throws.
        /// Translations added with addDictionary belong to the old language and are dropped.
        /// </summary>
        public static string CurrentLocSet
        {
            get { return currentLocSet; }
            set
            {
                if (string.IsNullOrEmpty(value) || !File.Exists(GetFilePath(value)))
                {
                    Debug.LogWarning("LEManager: no language file for '" + value + "' in " + LanguagesFolder);
                    return;
                }
                texts = LoadLanguage(value);
                currentLocSet = value;
                LanguageChanged();
            }
        }

        /// <summary>
        /// The languages found in the folder, sorted by code; files named &lt;prefix&gt;-&lt;code&gt;.txt
        /// (the importer's merge files) are parts of their language, not languages.
        /// </summary>
        public static List<LanguageFile> languageFiles
        {
            get
            {
                if (files == null)
                {
                    files = FindLanguageFiles();
                }
                return files;
            }
        }

        public static void LanguageChanged()
        {
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }

        public static string Get(string key)
        {
            string text;
            if (key == null || !texts.TryGetValue(key, out text))
            {
                text = ShowMissingKeys ? key : string.Empty;
            }
            return Decorate(key, text);
        }

        public static string GetFormat(string key, params object[] args)
        {
            string format = Get(key);
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // A translation with broken placeholders is shown as it is rather than breaking the
                // screen that asked for it.
                Debug.LogWarning("LEManager: bad format in '" + key + "': " + format);
                return format;
            }
        }

        /// <summary>
        /// False, with value null, when the current language has no such key.
        /// </summary>
        public static bool TryGet(string key, out string value)
        {
            string text;
            if (key == null || !texts.TryGetValue(key, out text))
            {
                value = null;
                return false;
            }
            value = Decorate(key, text);
            return true;
        }

        public static int GetFileIndex(string code)
        {
            List<LanguageFile> list = languageFiles;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].code == code)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds a mod's translations, a file in the same format as the language files; its keys
        /// override those already loaded.
        /// </summary>
        public static void addDictionary(string path)
        {
            Merge(texts, path);
        }

        /// <summary>
        /// Drops the dictionaries added by mods, looks for language files again and reloads the
        /// current language.
        /// </summary>
        public static void Reset()
        {
            files = null;
            if (currentLocSet != null && File.Exists(GetFilePath(currentLocSet)))
            {
                texts = LoadLanguage(currentLocSet);
            }
            else
            {
                texts = new Dictionary<string, string>();
            }
        }

        private static string Decorate(string key, string text)
        {
            if (debugShowKey)
            {
                text = key;
            }
            else if (debugShowShortKey && key != null)
            {
                text = key.Substring(key.LastIndexOf('.') + 1);
            }
            if ((keyToYelow != null && key == keyToYelow) || (nameToYelow != null && text == nameToYelow))
            {
                return "<color=yellow>" + text + "</color>";
            }
            if (debugTextRed)
            {
                return "<color=red>" + text + "</color>";
            }
            return text;
        }

        /// <summary>
        /// The shipped folder, then the LANGUAGES folders of the enabled mods: a mod's file adds a
        /// language, or texts to a language of the same code.
        /// </summary>
        private static List<string> Folders()
        {
            List<string> folders = new List<string> { LanguagesFolder };
            folders.AddRange(ModsLoader.GetModsOfType(ModType.LANGUAGES).Select(d => d.FullName));
            return folders;
        }

        private static string GetFilePath(string code)
        {
            string path = Folders().Select(f => Path.Combine(f, code + ".txt")).FirstOrDefault(File.Exists);
            return path ?? Path.Combine(LanguagesFolder, code + ".txt");
        }

        private static Dictionary<string, string> LoadLanguage(string code)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string folder in Folders().Where(Directory.Exists))
            {
                if (File.Exists(Path.Combine(folder, code + ".txt")))
                {
                    Merge(result, Path.Combine(folder, code + ".txt"));
                }
                // The importer's merge files (<prefix>-<code>.txt) add to the language.
                string[] parts = Directory.GetFiles(folder, "*-" + code + ".txt");
                Array.Sort(parts, StringComparer.Ordinal);
                foreach (string part in parts)
                {
                    Merge(result, part);
                }
            }
            return result;
        }

        private static void Merge(Dictionary<string, string> into, string path)
        {
            string content = File.ReadAllText(path);
            HowMuchCharInLastReadLaungageFile = content.Length;
            foreach (KeyValuePair<string, object> pair in Parse(path, content))
            {
                if (pair.Value != null)
                {
                    into[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        private static Dictionary<string, object> Parse(string path, string content)
        {
            Dictionary<string, object> dict = Json.Deserialize(content) as Dictionary<string, object>;
            if (dict == null)
            {
                throw new InvalidDataException("Language file is not a JSON object: " + path);
            }
            return dict;
        }

        private static List<LanguageFile> FindLanguageFiles()
        {
            List<LanguageFile> result = new List<LanguageFile>();
            string[] paths = Folders().Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.txt")).ToArray();
            HashSet<string> codes = new HashSet<string>();
            foreach (string path in paths)
            {
                codes.Add(Path.GetFileNameWithoutExtension(path));
            }
            List<string> sorted = new List<string>(codes);
            sorted.Sort(StringComparer.Ordinal);
            foreach (string code in sorted)
            {
                if (IsMergeFile(code, codes))
                {
                    continue;
                }
                result.Add(new LanguageFile { code = code, name = GetLanguageName(code) });
            }
            return result;
        }

        private static bool IsMergeFile(string name, HashSet<string> codes)
        {
            foreach (string code in codes)
            {
                if (name.Length > code.Length + 1 && name.EndsWith("-" + code, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetLanguageName(string code)
        {
            try
            {
                object name;
                string path = GetFilePath(code);
                if (Parse(path, File.ReadAllText(path)).TryGetValue(LANGUAGE_NAME_KEY, out name) && name is string)
                {
                    return (string)name;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("LEManager: cannot read language file " + code + ": " + e.Message);
            }
            LECulture culture = LECultureFactory.Get(code);
            return culture != null ? culture.NativeName : code;
        }
    }
}
