/*
 * Describes a vehicle type for the management game. XML-attribute properties hold speed, armour,
 * seats, terrain and similar stats, alongside bonus and immobilization tables. A nested fluent
 * builder collects values through chained setters, parsing string forms for the deployment
 * facility, bonuses and immobilizing incident tags, and Build copies them into a new instance. The
 * icon is loaded lazily on first read, from a shared dictionary, a StreamingAssets PNG or a sprite
 * library, depending on configuration. Helper methods read bonus values and classify water
 * terrain.
 */
namespace com.drarezo.operator112.gamelogic
{
    using Assets.Scripts.General;
    using com.drarezo.operator112.gamelogic.incidents;
    using com.drarezo.operator112.gamelogic.onsite;
    using com.drarezo.operator112.util;
    using com.drarezo.operator112.webservices;
    using com.drarezo.utilities;
    using com.drarezo.utilities.workshop;
    using com.drarezo.utilities.workshop.mods;
    using com.drarezo.worldmaker.data;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using UnityEngine;

    /// <summary>
    /// Setters are protected, and the nested VehicleBuilder, as a nested type, is able to assign
    /// them.
    /// </summary>
    public class VehicleType : ManagementObject
    {
        /// <summary>
        /// This prefix is shared by the StreamingAssets file path and the sprite library key.
        /// </summary>
        private static readonly string VEHICLE_ICONS_PATH_STREAMINGASSETS = "/Vehicles/";

        [XmlAttribute]
        public float Visibility { get; protected set; }
        [XmlAttribute]
        public float Armour { get; protected set; }
        [XmlAttribute]
        public float MaxSpeed { get; protected set; }

        [XmlAttribute]
        public float Acceleration { get; protected set; }
        [XmlAttribute]
        public float OffroadSpeedModif { get; protected set; }
        [XmlAttribute]
        public float TrafficSpeedModif { get; protected set; }
        [XmlAttribute]
        public int TeammembersSeats { get; protected set; }
        [XmlAttribute]
        public int TransportSeats { get; protected set; }
        [XmlAttribute]
        public int Upkeep { get; protected set; }
        [XmlAttribute]
        public string Terrain { get; protected set; }
        [XmlAttribute]
        public bool Patrols { get; protected set; }
        [XmlAttribute]
        public float WaterCapacity { get; protected set; }
        [XmlAttribute]
        public float SpawnChance { get; protected set; }


        [XmlAttribute]
        public bool AllDrive { get; protected set; }

        [XmlAttribute]
        public float ChaseProficiency { get; protected set; }

        [XmlAttribute]
        public int UnlockOnDuty { get; protected set; }

        [XmlAttribute]
        public string OnsiteModel { get; protected set; }

        [XmlAttribute]
        public PoiType DeployInto { get; protected set; }

        /// <summary>
        /// Keys are VehicleBonus values cast to int; the table is filled by SetBonus.
        /// </summary>
        public NiceDictionary<int, float> Bonuses { get; protected set; }

        /// <summary>
        /// Maps incident tags to float values; the table is filled by SetImmobilizedBy.
        /// </summary>
        public NiceDictionary<IncidentTagType, float> ImmobilizedBy { get; protected set; }

        public VehicleType()
        {
            
        }

        public class VehicleBuilder : ManagementObjectBuilder<VehicleType, VehicleBuilder>
        {
            private float visibility;
            private float armour;
            private float maxSpeed;
            private float acceleration;
            private float offroadSpeedModif;
            private float trafficSpeedModif;
            private float chaseProficiency;
            private int maxInTeam;
            private int teammembersSeats;
            private int transportSeats;
            private int upkeep;
            private int unlockOnDuty;
            private float waterCapacity;
            private float spawnChance;
            private string terrain;
            private string onsiteModel;
            private bool patrols;
            private bool allDrive;
            private NiceDictionary<int, float> bonuses;
            private NiceDictionary<IncidentTagType, float> immobilizedBy;
            PoiType deployInto;
            public VehicleBuilder SetVisibility(float x) {
                visibility = x;
                return this;
            }
            public VehicleBuilder SetArmour(float x) {
                armour = x;
                return this;
            }
            public VehicleBuilder SetMaxSpeed(float x) {
                maxSpeed = x;
                return this;
            }
            public VehicleBuilder SetAcceleration(float x) {
                acceleration = x;
                return this;
            }
            public VehicleBuilder SetOffroadSpeedModif(float x) {
                offroadSpeedModif = x;
                return this;
            }
            public VehicleBuilder SetTrafficSpeedModif(float x) {
                trafficSpeedModif = x;
                return this;
            }
            public VehicleBuilder SetTeammembersSeats(int x) {
                teammembersSeats = x;
                return this;
            }
            public VehicleBuilder SetTransportSeats(int x) {
                transportSeats = x;
                return this;
            }
            public VehicleBuilder SetUpkeep(int x) {
                upkeep = x;
                return this;
            }
            public VehicleBuilder SetTerrain(string x)
            {
                terrain = x;
                return this;
            }
            public VehicleBuilder SetPatrols(bool x) {
                patrols = x;
                return this;
            }
            public VehicleBuilder SetWaterCapacity(float x) {
                waterCapacity = x;
                return this;
            }
            public VehicleBuilder SetSpawnChance(float x) {
                spawnChance = x;
                return this;
            }
            public VehicleBuilder SetChaseProficiency(float x) {
                chaseProficiency = x;
                return this;
            }
            public VehicleBuilder SetUnlockOnDuty(int x) {
                unlockOnDuty = x;
                return this;
            }
            public VehicleBuilder SetOnsiteModel(string x) {
                onsiteModel = x;
                return this;
            }
            /// <summary>
            /// The name is parsed into PoiType only when the facilities DLC flag is on; otherwise
            /// the value is NONE. A name that is not a PoiType member, or a null name, is caught:
            /// it logs a warning and also falls back to NONE.
            /// </summary>
            public VehicleBuilder SetDeployInto(string x) {
                try {
                    if (com.drarezo.utilities.dlc.DLCInfo.FACILITIES)
                        deployInto = (PoiType)Enum.Parse(typeof(PoiType), x);
                    else
                        deployInto = PoiType.NONE;
                } catch (Exception) { 
                    Debug.LogWarning("no poi of type: "+x);
                    deployInto= PoiType.NONE;
                }
                return this;
            }
            /// <summary>
            /// Parses a comma-separated list of Name=value pairs. For example, "VB_Stun=0.5" stores
            /// key (int)VehicleBonus.VB_Stun with value 0.5, and the invariant culture means the
            /// decimal separator is a dot. Any input containing NONE gives an empty table. An
            /// unknown name makes Enum.Parse throw, and a pair without '=' fails when indexing the
            /// second part.
            /// </summary>
            public VehicleBuilder SetBonus(string bonusesToParse)
            {
                NiceDictionary<int, float> finalTraits = new NiceDictionary<int, float>();
                if (!bonusesToParse.Contains("NONE"))
                {
                    string[] arr = bonusesToParse.Split(',');
                    foreach (string symbol in arr)
                    {
                        string[] strSplit = symbol.Split('=');
                        finalTraits.Add((int)(VehicleBonus)System.Enum.Parse(typeof(VehicleBonus), strSplit[0]), float.Parse(strSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture));
                    }
                }
                bonuses = finalTraits;
                return this;
            }
            /// <summary>
            /// Uses the same format and rules as SetBonus, but the keys are IncidentTagType values
            /// kept as the enum rather than cast to int.
            /// </summary>
            public VehicleBuilder SetImmobilizedBy(string immobilizeToParse)
            {
                NiceDictionary<IncidentTagType, float> finalTraits = new NiceDictionary<IncidentTagType, float>();
                if (!immobilizeToParse.Contains("NONE"))
                {
                    string[] arr = immobilizeToParse.Split(',');
                    foreach (string symbol in arr)
                    {
                        string[] strSplit = symbol.Split('=');
                        finalTraits.Add((IncidentTagType)System.Enum.Parse(typeof(IncidentTagType), strSplit[0]), float.Parse(strSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture));
                    }
                }
                immobilizedBy = finalTraits;
                return this;
            }
            public VehicleBuilder SetAllDrive(bool x)
            {
                allDrive = x;
                return this;
            }
            /// <summary>
            /// Copies the base builder's ManagementObject fields and this builder's own values into
            /// a new instance. The bonus and immobilization tables stay null unless their setters
            /// were called.
            /// </summary>
            public override VehicleType Build()
            {
                VehicleType Gear = new VehicleType();
                Gear.Id = this.id;
                Gear.Description = this.description;
                Gear.Name = this.name;
                Gear.Icon = this.icon;
                Gear.IconName = this.iconName;
                Gear.Price = this.price;
                Gear.Type = this.type;
                Gear.Terrain = this.terrain;
                Gear.Patrols = this.patrols;
                Gear.Acceleration = this.acceleration;
                Gear.Armour = this.armour;
                Gear.MaxSpeed = this.maxSpeed;
                Gear.TransportSeats = this.transportSeats;
                Gear.OffroadSpeedModif = this.offroadSpeedModif;
                Gear.TrafficSpeedModif = this.trafficSpeedModif;
                Gear.TeammembersSeats = this.teammembersSeats;
                Gear.Upkeep = this.upkeep;
                Gear.Visibility = this.visibility;
                Gear.WaterCapacity = this.waterCapacity;
                Gear.SpawnChance = this.spawnChance;
                Gear.Bonuses = this.bonuses;
                Gear.ImmobilizedBy = this.immobilizedBy;
                Gear.AllDrive = this.allDrive;
                Gear.ChaseProficiency = this.chaseProficiency;
                Gear.UnlockOnDuty = this.unlockOnDuty;
                Gear.OnsiteModel = this.onsiteModel;
                Gear.DeployInto = this.deployInto;
                return Gear;
            }
        }

        



        //icon propery
        

        private Sprite vehicleIcon;

        /// <summary>
        /// The icon is loaded on first read and cached in vehicleIcon. A null result is not cached,
        /// so the lookup runs again on the next read.
        /// </summary>
        public Sprite VehicleIcon
        {
            get
            {
                if (vehicleIcon == null)
                {
                    vehicleIcon = VehicleType.GetVehicleIcon(this.Id);
                }

                return vehicleIcon;
            }
        }

        /// <summary>
        /// Uses the sprite already stored in VehiclesXMLs.vehiclesIcons under this id when there is
        /// one; otherwise it falls back to LoadIcon.
        /// </summary>
        public static Sprite GetVehicleIcon(string id)
        {
            if (VehiclesXMLs.vehiclesIcons.ContainsKey(id))
            {
                return VehiclesXMLs.vehiclesIcons[id];
            }
            else
            {
                return VehicleType.LoadIcon(id);
            }
        }
        /// <summary>
        /// Reads StreamingAssets + /Vehicles/ + id + .png, unless the
        /// carsNotLoadingFromStreamingAssets flag is set and the sprite library holds /Vehicles/ +
        /// id. In that case the library's sprite is returned instead.
        /// </summary>
        private static Sprite LoadIcon(string vehicleId)
        {
            bool exist = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.stringToSprite.SpriteContains(VehicleType.VEHICLE_ICONS_PATH_STREAMINGASSETS + vehicleId);
            if (!Singleton<Config>.instance.devConfig.optimizationConfig.carsNotLoadingFromStreamingAssets || !exist)
            {
                string filePath = Application.streamingAssetsPath + VehicleType.VEHICLE_ICONS_PATH_STREAMINGASSETS + vehicleId + ".png";
                if (System.IO.File.Exists(filePath))
                {
                    filePath = Serializer.GetFileURL(filePath);
                    WWW www = new WWW(filePath);

                    // Spins until the request completes, so the sprite is ready before this method
                    // returns.
                    while (!www.isDone) { }
                    // An error is only logged; a sprite is still built from the texture the WWW
                    // request returns.
                    if (www.error != null)
                    {
                        Debug.LogFormat("Error while loading image: {0}", www.error);
                    }
                    // The sprite covers the whole texture and has its pivot at the centre (0.5,
                    // 0.5).
                    return Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                }
                // When the file is missing the method returns null, which VehicleIcon does not
                // cache.
                Debug.LogWarning("LoadIcon Not Exists filePath=" + filePath + " vehicleId=" + vehicleId);
                return null;
            }
            Sprite ss = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.stringToSprite.GetSprite(VehicleType.VEHICLE_ICONS_PATH_STREAMINGASSETS + vehicleId);
            return ss;
        }


        /// <summary>
        /// Returns the bonus for the item's VehicleBonus. It returns 0 when the item maps to no
        /// bonus or this vehicle lacks that key. For example, Bonuses {VB_Stun: 0.5} and an item
        /// whose bonus is VB_Stun give 0.5.
        /// </summary>
        public float GetVehicleBonusEfficiency(OnsiteItemType onsiteItem) {
            VehicleBonus? vehicleBonus = onsiteItem.GetVehicleBonus();
            if (vehicleBonus != null && Bonuses.ContainsKey((int)vehicleBonus))
                return Bonuses[(int)vehicleBonus];
            return 0f;
        }

        /// <summary>
        /// Does the same lookup fixed to VB_Stun, with 0 as the default.
        /// </summary>
        public float GetStunBonus()
        {
            if (Bonuses.ContainsKey((int)VehicleBonus.VB_Stun))
                return Bonuses[(int)VehicleBonus.VB_Stun];

            return 0;

        }

        /// <summary>
        /// Exact match: only the terrain "water" counts.
        /// </summary>
        public bool IsWaterVehicle() {
            return Terrain == "water";
        }

        /// <summary>
        /// Substring match, so any terrain string containing "water" counts, including "water"
        /// itself.
        /// </summary>
        public bool IsWaterRoadVehicle() {
            return Terrain.Contains("water");
        }
    }

}
