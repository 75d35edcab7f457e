/*
 * Keeps a static map from a call's name to the directory that holds its files, built from the
 * subdirectories of every mod of type CALLS. The static constructor fills the map on first use of
 * the class, and Load can be called again to rebuild it from the current mod list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using com.drarezo.utilities.extensions;

namespace com.drarezo.utilities.workshop.mods
{
    public static class CustomCalls
    {
        public const string CUSTOM_CALLS_PATH = "mod";

        /// <summary>
        /// The key is the name of the first XML file found in a call directory, without its
        /// extension. A later directory with the same key replaces an earlier one.
        /// </summary>
        public static Dictionary<string, DirectoryInfo> calls;

        static CustomCalls()
        {
            calls = new Dictionary<string, DirectoryInfo>();
            Load();
        }

        public static void Load()
        {
            // A fresh dictionary drops calls whose mods are gone since the last load.
            calls = new Dictionary<string, DirectoryInfo>();

            LoadModCalls();
        }

        static void LoadModCalls()
        {
            List<DirectoryInfo> mods = ModsLoader.GetModsOfType(ModType.CALLS);
            foreach (DirectoryInfo modDir in mods)
            {
                DirectoryInfo[] callsDirs = modDir.GetDirectories();
                foreach (DirectoryInfo callDir in callsDirs)
                {
                    FileInfo[] dataFile = callDir.GetFiles("*.xml");
                    try
                    {
                        if(dataFile.IsNullOrEmpty() == false)
                        {
                            // Only the first XML file returned counts. For example, "robbery.xml"
                            // registers the whole directory under "robbery".
                            calls[Path.GetFileNameWithoutExtension(dataFile[0].FullName)] = callDir;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Error while loading call directory " + callDir.FullName + " - " + e.Message);
                    }
                }
            }
        }
    }
}
