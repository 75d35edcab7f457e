using com.drarezo.utilities;
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    public class NamesDatabase
    {
        private const string path = "/Names/";
        private const string fileExtension = ".xml";
        private const string defaultFileName = "Default";

        private static NamesFiles namesFiles;

        public Names names;

        private string fileName;

        static NamesDatabase()
        {
            namesFiles = Serializer.LoadObjectGraph<NamesFiles>(Application.streamingAssetsPath + "/CountryCustomization/names.json");
        }

        /// <summary>
        /// Tries the chosen file, then Default.xml, and throws when neither exists; on fallback,
        /// fileName is overwritten with Default.
        /// </summary>
        private void Load()
        {
            string filePath = GetFilePath();
            if (File.Exists(filePath))
            {
                names = Serializer.LoadXml<Names>(filePath);
            }
            else
            {
                fileName = defaultFileName;
                filePath = GetFilePath();
                if (File.Exists(filePath))
                {
                    names = Serializer.LoadXml<Names>(filePath);
                }
                else
                    throw new Exception("No names file");
            }
        }

        private string GetFilePath()
        {
            return Application.streamingAssetsPath + path + fileName + fileExtension;
        }

        public void Initialize(string countryIso)
        {
            fileName = GetFileName(countryIso);
            Load();
        }

        /// <summary>
        /// Compares ISO codes case-insensitively and returns the first mapped file that lists the
        /// code, so "DE" matches "de". A null or empty code, or one that no file lists, gives
        /// Default.
        /// </summary>
        public string GetFileName(string countryIso)
        {
            if (!string.IsNullOrEmpty(countryIso))
            {
                foreach (var nameFile in namesFiles.namesFiles)
                {
                    foreach (var iso in nameFile.isoCodes)
                    {
                        if (countryIso.Equals(iso, StringComparison.OrdinalIgnoreCase))
                            return nameFile.file;
                    }
                }
            }
            return defaultFileName;
        }
    }


    [XmlRoot("names")]
    public class Names
    {
        [XmlArray("maleNames")]
        public string[] maleNames;

        [XmlArray("femaleNames")]
        public string[] femaleNames;

        [XmlArray("maleSurnames")]
        public string[] maleSurnames;

        [XmlArray("femaleSurnames")]
        public string[] femaleSurnames;

        /// <summary>
        /// Keeps "{0} {1}" when the XML has no format element.
        /// </summary>
        [XmlElement("format")]
        public string format = "{0} {1}";
    }

    public class NamesFiles
    {
        public NamesFile[] namesFiles;

        [Serializable]
        public class NamesFile
        {
            public string file;
            public string[] isoCodes;
        }
    }
}
