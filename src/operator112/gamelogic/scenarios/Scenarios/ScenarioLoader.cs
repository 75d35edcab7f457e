/*
 * Holds scenario metadata for FullSerializer, with fields marked fsIgnore left out. Two
 * IFilesProvider implementations return the contents of a named text file, either from a directory
 * on disk or from Unity Resources under "Scenarios/<scenarioId>/". Both return an empty string
 * when nothing is found.
 */
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using FullSerializer;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.scenarios.Scenarios
{
    [Serializable]
    public class ScenarioData
    {
        public string id;
        public int month;
        public int year;
        public string iso;
        public bool dontOverrideUnitNames;
        public string dlc;
        public int order;
        public bool isDutyBased;

        /// <summary>
        /// Excluded from both FullSerializer and .NET serialization, so it has to be assigned at
        /// runtime after loading.
        /// </summary>
        [fsIgnore]
        [NonSerialized]
        public DistrictsData districtsData;
        public IFilesProvider filesProvider;

		[fsIgnore]
		public LevelData.Dificulty? Dificulty { get; set; }

        [fsIgnore]
        public bool IsFromMod { get; set; }

        /// <summary>
        /// Case-insensitive match on the dlc name; a null dlc gives false.
        /// </summary>
        public bool IsWaterScenario => dlc != null && dlc.Equals("water operations", System.StringComparison.OrdinalIgnoreCase);
    }

    public class StreamingAssetsProvider : IFilesProvider
    {
        private DirectoryInfo directory;

        public StreamingAssetsProvider(DirectoryInfo directory)
        {
            this.directory = directory;
        }

        public string GetText(string name)
        {
            // GetFiles treats name as a search pattern, and the first returned match is read.
            var dataFiles = directory.GetFiles(name);
            if(!dataFiles.IsNullOrEmpty())
                return File.ReadAllText(dataFiles.First().FullName);
            else
                return string.Empty;
        }
    }

    public class ResourcesAssetsProvider : IFilesProvider
    {
        private string scenarioId;

        public ResourcesAssetsProvider(string scenarioId)
        {
            this.scenarioId = scenarioId;
        }

        public string GetText(string name)
        {
            // Resources paths carry no extension, so everything from the first dot is cut:
            // "districts.json" becomes "districts" and "a.b.json" becomes "a".
            if (name.Contains('.'))
            {
                name = name.Substring(0, name.IndexOf('.'));
            }
            var textAsset = Resources.Load<TextAsset>("Scenarios/" + scenarioId + "/" + name);
            if(textAsset != null)
                return textAsset.text;
            else
                return string.Empty;
        }
    }
}
