/*
 * Loads the game's content catalogues (vehicles, equipment, gear, mail types, reinforcements and
 * predefined squads) from text assets under Unity Resources and keeps them in lists on one shared
 * instance. LoadAllTypes fills each list only while it is empty. Base XML files load first, then
 * files gated by DLCInfo flags, and for vehicles, node lists held by VehiclesXMLs. Gear loading
 * has to follow equipment loading, because each gear icon is looked up in the equipment list
 * through its highest-priority piece. Lookup methods search these lists by id, and the list
 * getters return the live lists, so a caller that edits one changes the shared catalogue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.workshop.mods;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.content
{
    /// <summary>
    /// Holds every loaded content list and is reached through the Singleton base.
    /// </summary>
    public class GameContent : Singleton<GameContent>
    {
        /// <summary>
        /// Resources-relative folder, joined directly with an id or icon name, so it must keep its
        /// trailing slash.
        /// </summary>
        public const string EquipmentIconsFolderPath = "Graphics/Icons/Equipment/";

        /// <summary>
        /// Resource name used both to load the predefined squads asset and as the name handed to
        /// the serializer.
        /// </summary>
        public readonly string PREDEFINED_SQUADS_FILENAME= "predefinedSquads";

        /// <summary>
        /// Equipment types in load order; entries are only appended, so a repeated id leaves two
        /// entries.
        /// </summary>
        public List<EquipmentType> allTypeEquipent = new List<EquipmentType>();

        /// <summary>
        /// Vehicle types with one entry per Id; a later definition with the same Id replaces the
        /// earlier one in place.
        /// </summary>
        private List<VehicleType> allTypeVehicle = new List<VehicleType>();
        /// <summary>
        /// Subset of the vehicle list holding every type except ARMY and CIVILIAN, kept in step by
        /// LoadVehiclesFromXml.
        /// </summary>
        private List<VehicleType> allTypeVehicleCanBeUnlockToBuy = new List<VehicleType>();

        private List<string> generatableConversations;

        private List<string> generatableOnceConversations;

        /// <summary>
        /// Gear types from XML, plus any added later through AddGear or AddGearsDistinct.
        /// </summary>
        public List<GearType> allTypeGear = new List<GearType>();

        private List<MailType> allMailTypes = new List<MailType>();

        private List<PredefinedSquad> reinforcements = new List<PredefinedSquad>();

        private List<PredefinedSquad> predefinedSquads = new List<PredefinedSquad>();

        /// <summary>
        /// Each loader runs only while its list is empty, so repeated calls don't append
        /// duplicates. Equipment must load before gear because gear icons are resolved from the
        /// equipment list. The log line counts four of the six lists.
        /// </summary>
        public void LoadAllTypes()
        {
            if (allTypeVehicle.Count == 0)
            {
                LoadVehicles();
            }
            if (allTypeEquipent.Count == 0)
            {
                LoadEquipment();
            }
            if (allTypeGear.Count == 0)
            {
                LoadGears();
            }
            if (allMailTypes.Count == 0)
            {
                LoadMailTypes();
            }
            if (reinforcements.Count == 0)
            {
                LoadReinforcements();
            }
            if (predefinedSquads.Count == 0)
            {
                LoadPredefinedSquads();
            }
            Debug.LogFormat("Loaded\n\tVehicles:{0}\n\tEquipment:{1}\n\tGear:{2}\n\tMail:{3}", new object[]
            {
                allTypeVehicle.Count,
                allTypeEquipent.Count,
                allTypeGear.Count,
                allMailTypes.Count
            });
        }

        private void LoadMailTypes()
        {
            MailListData mailListData = MailListData.LoadAll();
            // Copies the loaded mails into a new list, so later edits to this list don't touch
            // mailListData.
            allMailTypes = mailListData.mails.ToList();
        }

        /// <summary>
        /// Clears both vehicle lists first, so calling this directly reloads from scratch. Sources
        /// run in order (base, facilities, water, then mods), and because ids replace earlier
        /// entries, a later source overrides an earlier one with the same id.
        /// </summary>
        public void LoadVehicles()
        {
            allTypeVehicle = new List<VehicleType>();
            allTypeVehicleCanBeUnlockToBuy = new List<VehicleType>();

            var vehNodes = GetXmlNodes("vehicleTypes");
            LoadVehiclesFromXml(vehNodes);

            if (DLCInfo.FACILITIES)
            {
                vehNodes = GetXmlNodes("facilitiesVehicles");
                LoadVehiclesFromXml(vehNodes);
            }

            if (DLCInfo.WATER)
            {
                vehNodes = GetXmlNodes("waterVehicles");
                LoadVehiclesFromXml(vehNodes);
            }

            // Each mod list has its own try/catch. A parse error logs a warning and ends that
            // list, but vehicles parsed from it before the error stay loaded.
            foreach (XmlNodeList modVehicle in VehiclesXMLs.vehiclesList)
            {
                try
                {
                    LoadVehiclesFromXml(modVehicle);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Error trying to load vehicles from the mods: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds one VehicleType per element and merges it into both vehicle lists by Id.
        /// </summary>
        public void LoadVehiclesFromXml(XmlNodeList vehNodes)
        {
            foreach (var node in vehNodes)
            {
                XmlElement xVeh = node as XmlElement;
                // Skips comment and other non-element children of the root.
                if (xVeh == null)
                {
                    continue;
                }
                // GetAttribute returns an empty string for a missing attribute, so every
                // int.Parse, bool.Parse, Enum.Parse and ParseFloat here throws when its attribute
                // is absent. Only these have defaults: waterCapacity and spawnChance are 0,
                // unlockOnDuty is -1, onsiteModel is the id, and deployInto is "NONE", otherwise
                // upper-cased. Patrols is true only for the exact text "YES". Name and description
                // are left empty.
                VehicleType vehType = new VehicleType.VehicleBuilder()
                    .SetId(xVeh.GetAttribute("id"))
                    .SetName(string.Empty)
                    .SetType((ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType), xVeh.GetAttribute("type")))
                    .SetDescription(string.Empty)
					.SetArmour(ParseFloat(xVeh.GetAttribute("armour")))
                    .SetTeammembersSeats(int.Parse(xVeh.GetAttribute("teammembersSeats")))
                    .SetTransportSeats(int.Parse(xVeh.GetAttribute("transportSeats")))
                    .SetIcon(Resources.Load<Sprite>("Graphics/Icons/Vehicles/Combined/" + xVeh.GetAttribute("id")))
                .SetMaxSpeed(ParseFloat(xVeh.GetAttribute("maxSpeed")))
                .SetAcceleration(ParseFloat(xVeh.GetAttribute("acceleration")))
					.SetOffroadSpeedModif(ParseFloat(xVeh.GetAttribute("offroadSpeedModif")))
                    .SetTrafficSpeedModif(ParseFloat(xVeh.GetAttribute("trafficSpeedModif")))
                    .SetTerrain(xVeh.GetAttribute("terrain"))
					.SetVisibility(ParseFloat(xVeh.GetAttribute("visibility")))
                    .SetPatrols(xVeh.GetAttribute("patrols") == "YES")
                    .SetPrice(int.Parse(xVeh.GetAttribute("price")))
                    .SetBonus(xVeh.GetAttribute("bonuses"))
                    .SetImmobilizedBy(xVeh.GetAttribute("immobilizedBy"))
                    .SetUpkeep(int.Parse(xVeh.GetAttribute("upkeep")))
                    .SetWaterCapacity(xVeh.GetAttribute("waterCapacity").Length != 0 ? ParseFloat(xVeh.GetAttribute("waterCapacity")) : 0)
                    .SetSpawnChance(!string.IsNullOrEmpty(xVeh.GetAttribute("spawnChance")) ? ParseFloat(xVeh.GetAttribute("spawnChance")) : 0)
                    .SetAllDrive(bool.Parse(xVeh.GetAttribute("allDrive")))
				    .SetChaseProficiency(ParseFloat(xVeh.GetAttribute("chaseProficiency")))
                    .SetUnlockOnDuty(int.Parse(!xVeh.HasAttribute("unlockOnDuty") ? "-1" : xVeh.GetAttribute("unlockOnDuty")))
                    .SetOnsiteModel(!xVeh.HasAttribute("onsiteModel") ? xVeh.GetAttribute("id") : xVeh.GetAttribute("onsiteModel"))
                    .SetDeployInto(!xVeh.HasAttribute("deployInto") ? "NONE" : xVeh.GetAttribute("deployInto").ToUpper())
                    .Build();

                // Replacing in place keeps the vehicle's original position in the list when a
                // later source redefines it.
                int tmpIndex = allTypeVehicle.AnyIndex(v => v.Id == vehType.Id);
                if (tmpIndex >= 0)
                {
                    allTypeVehicle[tmpIndex] = vehType;
                }
                else
                {
                    allTypeVehicle.Add(vehType);
                }

                // Example: a base file defines id "X" with a buyable type, and a mod redefines "X"
                // as CIVILIAN. "X" is then removed from this list but stays in allTypeVehicle with
                // the mod's data.
                tmpIndex = allTypeVehicleCanBeUnlockToBuy.AnyIndex(v => v.Id == vehType.Id);
                if (tmpIndex >= 0)
                {
                    if (vehType.Type == ManagementObject.ObjectType.ARMY || vehType.Type == ManagementObject.ObjectType.CIVILIAN)
                    {
                        allTypeVehicleCanBeUnlockToBuy.RemoveAt(tmpIndex);
                    }
                    else
                    {
                        allTypeVehicleCanBeUnlockToBuy[tmpIndex] = vehType;
                    }
                }
                else
                {
                    if (vehType.Type != ManagementObject.ObjectType.ARMY && vehType.Type != ManagementObject.ObjectType.CIVILIAN)
                    {
                        allTypeVehicleCanBeUnlockToBuy.Add(vehType);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike vehicles, this neither clears the list first nor reads mod lists, so calling it
        /// twice doubles every entry.
        /// </summary>
        private void LoadEquipment()
        {
            var equipNodes = GetXmlNodes("equipmentTypes");
            LoadEquipmentFromXml(equipNodes);

            if (DLCInfo.FACILITIES)
            {
                equipNodes = GetXmlNodes("facilitiesEquipment");
                LoadEquipmentFromXml(equipNodes);
            }
            if (DLCInfo.PANDEMIC)
            {
                equipNodes = GetXmlNodes("pandemicEquipment");
                LoadEquipmentFromXml(equipNodes);
            }
        }

        /// <summary>
        /// The foreach casts every child to XmlElement, so the file must hold only element
        /// children. A comment node throws InvalidCastException here, unlike in the vehicle loader.
        /// </summary>
        public void LoadEquipmentFromXml(XmlNodeList equipNodes)
        {
            foreach (XmlElement element in equipNodes)
            {
                // Missing or empty hatType and maskType default to HatType.NONE and MaskType.none.
                // Any other text must match an enum name exactly.
                HatType hatType = string.IsNullOrEmpty(element.GetAttribute("hatType")) ? HatType.NONE : (HatType)Enum.Parse(typeof(HatType), element.GetAttribute("hatType"));
                MaskType maskType = string.IsNullOrEmpty(element.GetAttribute("maskType")) ? MaskType.none : (MaskType)Enum.Parse(typeof(MaskType), element.GetAttribute("maskType"));
                // Name and description come from the localization keys text.names.{id} and
                // text.descriptions.{id}. Accuracy defaults to 0 when empty and unlockOnDuty to -1
                // when absent. Every other attribute is required.
                var equipmentType = new EquipmentType.EquipmentBuilder()
                    .SetId(element.GetAttribute("id"))                    
                    .SetName(LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", element.GetAttribute("id"))))
                    .SetDescription(LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", element.GetAttribute("id"))))
                    .SetType((ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType), element.GetAttribute("type")))
                    .SetBonus(element.GetAttribute("bonus"))
                    .SetPrice(int.Parse(element.GetAttribute("price")))
                    .SetIcon(LoadEquipmentSprite(element.GetAttribute("id")))
                    .SetDamage(int.Parse(element.GetAttribute("damage")))
                    .SetFireRate(ParseFloat(element.GetAttribute("fireRate")))
                    .SetRange(ParseFloat(element.GetAttribute("range")))
                    .SetAccuracy(element.GetAttribute("accuracy").Length != 0 ? ParseFloat(element.GetAttribute("accuracy")) : 0)
                    .SetPriority(int.Parse(element.GetAttribute("priority")))
                    .SetIsDangers(bool.Parse(element.GetAttribute("isDangers")))
                    .SetBulletColor(element.GetAttribute("hexColor"))
                    .SetUnlockOnDuty(!element.HasAttribute("unlockOnDuty") ? -1 : int.Parse(element.GetAttribute("unlockOnDuty")))
                    .SpecifyEquipmentSlot((EquipmentSlotType)Enum.Parse(typeof(EquipmentSlotType), element.GetAttribute("equipmentSlotType")))
                    .SpecifyGearHat(hatType)
                    .SpecifyGearMask(maskType)
                    .Build();

                // No duplicate check, so for a repeated id GetEquipmentTypeById finds the first
                // entry.
                allTypeEquipent.Add(equipmentType);
            }
        }

        /// <summary>
        /// Tries Resources first, then falls back to StreamingAssets/Vehicles/{id}.png. Returns
        /// null when neither gives a usable image.
        /// </summary>
        public Sprite LoadEquipmentSprite(string id)
        {
            Sprite back = Resources.Load<Sprite>(EquipmentIconsFolderPath + id);

            if (back == null)
            {
                string iconFilePath = Application.streamingAssetsPath + @"/Vehicles/" + id + ".png";
                if (File.Exists(iconFilePath))
                {

                    byte[] imageBytes;

                    imageBytes = File.ReadAllBytes(iconFilePath);

                    // Texture2D.LoadImage resizes this 8x8 placeholder to the decoded image size.
                    Texture2D tmpTexture2D = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                    if (tmpTexture2D.LoadImage(imageBytes))
                    {
                        Sprite tmpSprite = Sprite.Create(tmpTexture2D, new Rect(0.0f, 0.0f, tmpTexture2D.width, tmpTexture2D.height), new Vector2(0.5f, 0.5f));
                        tmpSprite.name = Path.GetFileNameWithoutExtension(iconFilePath);
                        // A width or height still equal to 8 counts as not loaded. Example: a
                        // 64x64 PNG is used, while a 16x8 PNG is rejected and the method returns
                        // null.
                        if (tmpSprite != null && tmpTexture2D.width != 8 && tmpTexture2D.height != 8)
                        {
                            back = tmpSprite;
                        }
                    }
                }
            }

            return back;
        }

        /// <summary>
        /// GearType is tested before EquipmentType. Any other ManagementObject logs an error and
        /// returns null.
        /// </summary>
        public Sprite GetSprite(ManagementObject mo)
        {
            if (mo is GearType)
            {
                return GetSpriteGearType(mo as GearType);
            }
            else if (mo is EquipmentType)
            {
                return GetSpriteGearType(mo as EquipmentType);
            }

            Debug.LogError("add Here Code sprite is null");
            return null;
        }

        /// <summary>
        /// Matches by Id in allTypeEquipent and uses that stored entry's IconName, not the
        /// argument's, with the same StreamingAssets fallback and 8-pixel rejection as
        /// LoadEquipmentSprite. An id not in the list logs an error and returns null.
        /// </summary>
        private Sprite GetSpriteGearType(EquipmentType equipmentType)
        {
            Sprite sprite = null;
            foreach (var item in allTypeEquipent)
            {
                if (item.Id == equipmentType.Id)
                {
                    sprite = Resources.Load<Sprite>(EquipmentIconsFolderPath + item.IconName);
                    if (sprite == null)
                    {
                        string iconFilePath = Application.streamingAssetsPath + @"/Vehicles/" + item.IconName + ".png";
                        if (File.Exists(iconFilePath))
                        {

                            byte[] imageBytes;

                            imageBytes = File.ReadAllBytes(iconFilePath);

                            Texture2D tmpTexture2D = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                            if (tmpTexture2D.LoadImage(imageBytes))
                            {
                                Sprite tmpSprite = Sprite.Create(tmpTexture2D, new Rect(0.0f, 0.0f, tmpTexture2D.width, tmpTexture2D.height), new Vector2(0.5f, 0.5f));
                                tmpSprite.name = Path.GetFileNameWithoutExtension(iconFilePath);
                                if (tmpSprite != null && tmpTexture2D.width != 8 && tmpTexture2D.height != 8)
                                {
                                    sprite = tmpSprite;
                                }
                            }
                        }
                    }
                    return sprite;
                }
            }
            Debug.LogError("gearType not exists in list allTypeEquipent");
            return null;
        }

        /// <summary>
        /// Gear icons come only from Resources, with no StreamingAssets fallback; null means the
        /// sprite is missing or the id isn't in allTypeGear.
        /// </summary>
        private Sprite GetSpriteGearType(GearType gearType)
        {
            Sprite sprite = null;
            foreach (var item in allTypeGear)
            {
                if (item.Id == gearType.Id){
                    sprite = Resources.Load<Sprite>(EquipmentIconsFolderPath + item.IconName);
                    return sprite;
                }
            }
            Debug.LogError("gearType not exists in list allTypeGear");
            return null;
        }


        /// <summary>
        /// Appends to allTypeGear without clearing it, base file first, then each enabled DLC file.
        /// </summary>
        public void LoadGears()
        {
            var gearNodes = GetXmlNodes("gearTypes");
            LoadGearsFromXml(gearNodes);
            
            if (DLCInfo.FACILITIES)
            {
                gearNodes = GetXmlNodes("facilitiesGears");
                LoadGearsFromXml(gearNodes);
            } 
            if (DLCInfo.PANDEMIC)
            {
                gearNodes = GetXmlNodes("pandemicGears");
                LoadGearsFromXml(gearNodes);
            }
        }

        /// <summary>
        /// A gear element's first child lists its equipment pieces by ofTypeId. The gear takes its
        /// icon from the piece with the highest EquipmentType.Priority.
        /// </summary>
        private void LoadGearsFromXml(XmlNodeList gearNodes)
        {
            foreach (XmlElement gearElement in gearNodes)
            {
                List<EquipmentInstance> eqpInsts = new List<EquipmentInstance>();
                EquipmentInstance greaterPriority = null;
                foreach (var nodeFirst in gearElement.FirstChild)
                {
                    if (nodeFirst is XmlElement)
                    {
                        XmlElement gearEquip = (XmlElement)nodeFirst;
                        EquipmentInstance tmpEquipInst = new EquipmentInstance(gearEquip.GetAttribute("ofTypeId"));
                        eqpInsts.Add(tmpEquipInst);
                        // The comparison is strict, so ties keep the earlier piece. With
                        // priorities 2, 5, 5 the first 5 wins.
                        if (greaterPriority == null || tmpEquipInst.EquipmentType.Priority > greaterPriority.EquipmentType.Priority)
                        {
                            greaterPriority = tmpEquipInst;
                        }
                    }
                }

                // If the first child holds no element, greaterPriority stays null and this line
                // throws. A missing icon is only logged, and the gear is still added with a null
                // icon.
                Sprite icon = GetSpriteGearType(greaterPriority.EquipmentType);
                if (icon == null)
                {
                    Debug.LogErrorFormat("Equipment with id: {0}, don't have icon  FOLDER WITH ICONS: {1}", greaterPriority.EquipmentType.Id, string.Format("{0}{1}", @"Resources/",GameContent.EquipmentIconsFolderPath));
                } 
                // The id is read from the element's first attribute whatever its name, so
                // attribute order in the XML matters. hiddenInShop defaults to false and
                // unlockOnDuty to -1.
                allTypeGear.Add(new GearType.GearTypeBuilder()
                    .SetId(gearElement.Attributes[0].Value)
                    .SetType((ManagementObject.ObjectType)Enum.Parse(typeof(ManagementObject.ObjectType), gearElement.GetAttribute("type")))
                    .SetHatType(string.IsNullOrEmpty(gearElement.GetAttribute("hatType")) ? HatType.NONE : (HatType)Enum.Parse(typeof(HatType), gearElement.GetAttribute("hatType")))
                    .SetGearEquipment(eqpInsts)
                    .SetHiddenInShop(ParseOptionalBool(gearElement.GetAttribute("hiddenInShop")))
                    .SetUnlockOnDuty(!gearElement.HasAttribute("unlockOnDuty") ? -1 : int.Parse(gearElement.GetAttribute("unlockOnDuty")))
                    .SetIcon(icon)
                    .Build());
            }
        }

        /// <summary>
        /// Null or empty gives false. Otherwise bool.Parse accepts "true" or "false" in any letter
        /// case and throws on other text.
        /// </summary>
        bool ParseOptionalBool(string v)
        {
            if (string.IsNullOrEmpty(v)) return false;
            return bool.Parse(v);
        }

        /// <summary>
        /// Replaces the whole list with the deserialized asset, so earlier contents are dropped. A
        /// missing asset makes txt null and throws.
        /// </summary>
        private void LoadReinforcements()
        {
            TextAsset txt = Resources.Load<TextAsset>("reinforcementsSquads");
            var stream = new MemoryStream(txt.bytes);

            XmlSerializer serializer = Serializer.GetVerboseXmlParser(typeof(List<PredefinedSquad>), "reinforcementsSquads");
            reinforcements = (List<PredefinedSquad>)serializer.Deserialize(stream);
        }

        private void LoadPredefinedSquads()
        {
            // Same pattern as reinforcements, read from PREDEFINED_SQUADS_FILENAME.
            TextAsset txt = Resources.Load<TextAsset>(PREDEFINED_SQUADS_FILENAME);
            var stream = new MemoryStream(txt.bytes);

            XmlSerializer serializer = Serializer.GetVerboseXmlParser(typeof(List<PredefinedSquad>), PREDEFINED_SQUADS_FILENAME);
            predefinedSquads = (List<PredefinedSquad>)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Returns the root's direct child nodes, which can include comments. A missing resource,
        /// or one that isn't a TextAsset, leaves textAsset null and throws.
        /// </summary>
        private XmlNodeList GetXmlNodes(string resourcePath)
        {
            XmlDocument xml = new XmlDocument();

            TextAsset textAsset = Resources.Load(resourcePath) as TextAsset;
            xml.LoadXml(textAsset.text);

            XmlElement root = xml.DocumentElement;
            return root.ChildNodes;
        }

        /// <summary>
        /// Returns null without logging when no vehicle matches, unlike the equipment and gear
        /// lookups.
        /// </summary>
        public VehicleType GetVehicleTypeById(string ofTypeId)
        {
            return allTypeVehicle.Find(x => x.Id == ofTypeId);
        }

        /// <summary>
        /// Exact, case-sensitive id match; logs an error and returns null when nothing matches.
        /// </summary>
        public EquipmentType GetEquipmentTypeById(string ofTypeId)
        {
            EquipmentType eqType = allTypeEquipent.Find(x => x.Id == ofTypeId);
            if (eqType == null)
            {
                Debug.LogErrorFormat("No equipment with id = '{0}'", ofTypeId);
                return null;
            }
            return eqType;
        }

        /// <summary>
        /// Lazy query over the live list, evaluated on each enumeration, so it reflects equipment
        /// added after this call.
        /// </summary>
        public IEnumerable<EquipmentType> GetEquipmentsBySlot(EquipmentSlotType equipmentSlotType)
        {
            return allTypeEquipent.Where(x => x.EquipmentSlotType == equipmentSlotType);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<PredefinedSquad> GetReinforcements()
        {
            return this.reinforcements;
        }

        public List<PredefinedSquad> GetPredefinedSquads()
        {
            return this.predefinedSquads;
        }

        /// <summary>
        /// Searches the catalogue with an exact match first, then the gears unlocked in progress
        /// data with a case-insensitive match. Example: "Riot" misses a catalogue entry "riot" but
        /// still finds an unlocked gear "riot".
        /// </summary>
        public GearType GetGearTypeById(string ofTypeId)
        {
            var gt = allTypeGear.Find(x => x.Id == ofTypeId);

            if (gt != null) return gt;

            var ggt = LevelDataHelper.GetProgressData().unlockedGears.FirstOrDefault(g => g.Id.Equals(ofTypeId, StringComparison.OrdinalIgnoreCase));

            if (ggt != null) return ggt;


            Debug.LogErrorFormat("No gear with id = {0}", ofTypeId);
            return null;
        }

        /// <summary>
        /// Exact match on the squad's id; logs and returns null when absent.
        /// </summary>
        public PredefinedSquad GetPredefinedSquadById(string id)
        {
            PredefinedSquad ps = predefinedSquads.Find(x => x.id == id);
            if (ps == null) Debug.LogErrorFormat("No predefined squad with id = {0}", id);
            return ps;
        }

        /// <summary>
        /// Returns false for every argument.
        /// </summary>
        public bool IsDlcEnabledByCode(string dlc)
        {
            return false;
        }

        /// <summary>
        /// Lazy projection over the live gear list.
        /// </summary>
        public IEnumerable<string> GetAllGearIds()
        {
            return allTypeGear.Select(g => g.Id);
        }

        public List<GearType> GetAllGears()
        {
            return allTypeGear;
        }

        /// <summary>
        /// First mail type whose id matches exactly, or null.
        /// </summary>
        public MailType GetMailOfType(string mailType)
        {
            return allMailTypes.Where(mt => mt.id == mailType).FirstOrDefault();
        }

        public List<VehicleType> GetAllVehicles()
        {
            return allTypeVehicle;
        }
        public List<VehicleType> GetAllVehiclesCanBeUnlockToBuy()
        {
            return allTypeVehicleCanBeUnlockToBuy;
        }

        /// <summary>
        /// Enumerable.Max throws InvalidOperationException when allTypeGear is empty, and so do the
        /// other Max and Min methods below.
        /// </summary>
        public float GetMaxDamageGear()
        {

            return allTypeGear.Max(g => g.GetDamage());
        }

        public float GetMaxAccuracyGear()
        {

            return allTypeGear.Max(g => g.GetAccuracy());
        }

        public float GetMaxFireRateGear()
        {
           
            return allTypeGear.Max(g => g.GetMaxFireRate());
        }

        public float GetMinFireRateGear()
        {

           
            // A gear whose minimum fire rate is 0 counts as 1000, so it can't become the minimum.
            // Example: rates 0, 0.5 and 2 give 0.5; if every rate is 0 the result is 1000.
            return allTypeGear.Min(g => (g.GetMinFireRate() != 0) ?  g.GetMinFireRate() : 1000);
        }

        /// <summary>
        /// Invariant culture means "1.5" parses as 1.5 on every system locale, while "1,5" does
        /// not.
        /// </summary>
        private float ParseFloat(string v)
        {
            return float.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Skips a gear already present as judged by List.Contains, which uses GearType's equality.
        /// </summary>
        public void AddGear(GearType gear)
        {
            if (allTypeGear.Contains(gear)) return;

            allTypeGear.Add(gear);
        }

        /// <summary>
        /// Each added gear is visible to the next Contains check, so duplicates within gearTypes
        /// itself are also added only once.
        /// </summary>
        public void AddGearsDistinct(IEnumerable<GearType> gearTypes)
        {
            foreach (GearType gt in gearTypes)
            {
                if (!allTypeGear.Contains(gt))
                {
                    allTypeGear.Add(gt);
                }
            }
        }
    }
}
