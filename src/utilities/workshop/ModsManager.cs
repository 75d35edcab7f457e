/*
 * Per-mod data: ModConfig is saved as config.json inside its directory, and ModConfigMeta holds
 * local details kept out of that file.
 */
using com.drarezo.utilities.workshop.mods;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.drarezo.utilities.workshop
{
    public class ModConfig
    {
        /// <summary>
        /// fsIgnore keeps meta out of the saved JSON.
        /// </summary>
        [FullSerializer.fsIgnore] public ModConfigMeta meta = new ModConfigMeta();
        public string title;
        public string desc;
        public string language;
        public string visibility;
        public ulong? itemId;
        public List<ModType> modTypes;
        public int order;
        
        public void SaveConfig() {
            Serializer.SaveObjectGraph(this.meta.directory.FullName+"/config.json", this);
        }

        /// <summary>
        /// Uses itemId as text when present, otherwise the title; an itemId of 42 gives "42".
        /// </summary>
        public string ModId { get => itemId.HasValue == false ? title : itemId.Value.ToString() ; }
    }

    public class ModConfigMeta
    {
        public DirectoryInfo directory;
        public string thumbnail;
        public string changelog;
        public bool isWorkshopItem;
    }
}
