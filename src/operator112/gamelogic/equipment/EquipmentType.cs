/*
 * Describes one kind of equipment: weapon stats, slot, hat and mask looks, unlock duty and a map
 * of bonus values. GetBonuses turns these into a list of display Skills with localized labels.
 * MakeInstance creates an EquipmentInstance that holds only the id. The nested builder collects
 * values through chained setters, including a parsed bonus string, and Build copies them into a
 * new EquipmentType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.UI.management;
using System.Xml.Serialization;
using com.drarezo.operator112.gamelogic.onsite;
using System.Linq;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112;
using Assets.Scripts.General;

namespace com.drarezo.operator112.gamelogic.equipment
{
    public class EquipmentType : ManagementObject
    {

        /// <summary>
        /// Keys are EquipmentBonus values cast to int. Filled only by EquipmentBuilder.SetBonus.
        /// </summary>
        public NiceDictionary<int, float> bonuses;

        [XmlAttribute]
        public HatType HatType;


        [XmlAttribute]
        public MaskType MaskType;

        [XmlAttribute]
        public EquipmentSlotType EquipmentSlotType { get; protected set; }


        [XmlAttribute]
        public int Damage { get; protected set; }

        [XmlAttribute]
        public float FireRate { get; protected set; }

        [XmlAttribute]
        public float Range { get; protected set; }

        [XmlAttribute]
        public float Accuracy { get; protected set; }

        [XmlAttribute]
        public int Priority { get; protected set; }

        [XmlAttribute]
        public bool IsDangers { get; protected set; }

        [XmlAttribute]
        public string HexColor { get; protected set; }

        [XmlAttribute]
        public int UnlockOnDuty { get; protected set; }

        public List<Skill> GetBonuses()
        {
            List<Skill> skills = new List<Skill>();
            // Values sharing a key are summed into a plain dictionary before being turned into
            // skills.
            Dictionary<int, float> skill = new Dictionary<int, float>();
            foreach (var kvp in bonuses)
            {
                if (skill.ContainsKey(kvp.Key))
                {
                    skill[kvp.Key] += kvp.Value;
                }
                else
                {
                    skill.Add(kvp.Key, kvp.Value);
                }
            }
            // The damage, accuracy and fire-rate entries are added only when at least one of them
            // is non-zero, and they always come before the bonus entries.
            if (Damage != 0 || Accuracy != 0 || FireRate != 0)
            {
                // Damage is scaled against the largest gear damage reported by GameContent.
                var damageVal = Damage / Singleton<GameContent>.instance.GetMaxDamageGear();
                if (damageVal != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Damage"), damageVal, 1));
                }

                // Accuracy is shown as stored, with no scaling.
                var accuracyVal = Accuracy;
                if (accuracyVal != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Accuracy"), accuracyVal, 1));
                }

                // FireRate is a float, so this is floating-point division: a lower FireRate gives
                // a larger value. Example: a minimum of 0.5 and a FireRate of 2 give 0.25.
                var firerateVal = Singleton<GameContent>.instance.GetMinFireRateGear() / FireRate;
                if (firerateVal == 0)
                {
                    firerateVal = 0;
                }

                if (firerateVal != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Fire Rate"), firerateVal, 1));
                }
            }

            foreach (var kvp in skill)
            {
                // Key 0 and zero-valued bonuses are left out of the list.
                if (kvp.Key == 0 || kvp.Value == 0)
                {
                    continue;
                }
                // The enum name builds the lookup key "text.descriptions.<NAME>". A missing
                // translation is logged and that bonus is skipped.
                string name = ((EquipmentBonus)kvp.Key).ToString();
                name = LEManager.Get("text.descriptions." + name);
                if (string.IsNullOrEmpty(name))
                {
                    Debug.LogError("no translation for equipment bonus: " + ((EquipmentBonus)kvp.Key).ToString());
                    continue;
                }
                // The label is the translation with its first letter upper-cased, the rest
                // lower-cased and underscores turned into spaces. Example: "HEAVY_ARMOR" becomes
                // "Heavy armor".
                var firstLetter = name.First();
                string iconName = firstLetter.ToString().ToUpper() + name.Substring(1).ToLower();
                iconName = iconName.Replace('_', ' ');
                skills.Add(new Skill(iconName, kvp.Value, 1));
            }

            return skills;
        }

        /// <summary>
        /// The new instance stores only this type's Id and resolves the type lazily later.
        /// </summary>
        public EquipmentInstance MakeInstance()
        {
            return new EquipmentInstance(Id);
        }

        /// <summary>
        /// Fluent builder. id, name, description, price, type and the icon fields come from the
        /// base builder, and each setter returns this for chaining.
        /// </summary>
        public class EquipmentBuilder : ManagementObjectBuilder<EquipmentType, EquipmentBuilder>
        {
            private EquipmentSlotType equipmentSlotType;
            private HatType hatType;
            private MaskType maskType;
            private int damage;
            private float fireRate;
            private float range;
            private float accuracy;
            private NiceDictionary<int, float> bonuses;
            private int priority;
            private string iconPath;
            private bool isDangers;
            private string hexColor;
            private int unlockOnDuty;

            public EquipmentBuilder()
            {
            }

            public EquipmentBuilder SetDamage(int damage)
            {
                this.damage = damage;
                return this;
            }

            public EquipmentBuilder SetFireRate(float fireRate)
            {
                this.fireRate = fireRate;
                return this;
            }

            public EquipmentBuilder SetRange(float range)
            {
                this.range = range;
                return this;
            }

            public EquipmentBuilder SetAccuracy(float accuracy)
            {
                this.accuracy = accuracy;
                return this;
            }

            public EquipmentBuilder SetPriority(int priority)
            {
                this.priority = priority;
                return this;
            }

            public EquipmentBuilder SetIsDangers(bool isDangers)
            {
                this.isDangers = isDangers;
                return this;
            }

            /// <summary>
            /// Stored as HexColor on the built type.
            /// </summary>
            public EquipmentBuilder SetBulletColor(string hexColor)
            {
                this.hexColor = hexColor;
                return this;
            }

            public EquipmentBuilder SpecifyEquipmentSlot(EquipmentSlotType equipmentSlotType)
            {
                this.equipmentSlotType = equipmentSlotType;
                return this;
            }

            public EquipmentBuilder SpecifyGearHat(HatType hatType)
            {
                this.hatType = hatType;
                return this;
            }
            public EquipmentBuilder SpecifyGearMask(MaskType maskType)
            {
                this.maskType = maskType;
                return this;
            }

            public EquipmentBuilder SetUnlockOnDuty(int unlockOnDuty)
            {
                this.unlockOnDuty = unlockOnDuty;
                return this;
            }

            /// <summary>
            /// Expects "NAME=value,NAME=value" with EquipmentBonus names, e.g. "FIRE=0.5,TECH=1".
            /// Any string containing "NONE" yields an empty map. Enum.Parse throws for an unknown
            /// name, a missing '=' causes an index error, and float.Parse follows the current
            /// culture's number format.
            /// </summary>
            public EquipmentBuilder SetBonus(string bonusesToParse)
            {
                // A new map is built on each call, replacing any earlier bonuses.
                NiceDictionary<int, float> bonuses = new NiceDictionary<int, float>();
                if (!bonusesToParse.Contains("NONE"))
                {
                    var bonusList = bonusesToParse.Split(',');
                    foreach (var bonus in bonusList)
                    {
                        var val = bonus.Split('=');
                        bonuses.Add((int)(EquipmentBonus)System.Enum.Parse(typeof(EquipmentBonus), val[0]), float.Parse(val[1]));
                    }
                }
                this.bonuses = bonuses;
                return this;
            }

            public override EquipmentType Build()
            {
                EquipmentType equipment = new EquipmentType();
                equipment.Id = id;
                // bonuses is set only by SetBonus, so without that call the built type has a null
                // map.
                equipment.bonuses = bonuses;
                equipment.Description = description;
                equipment.Damage = damage;
                equipment.FireRate = fireRate;
                equipment.Name = name;
                equipment.Price = price;
                equipment.Type = type;
                equipment.Range = range;
                equipment.Accuracy = accuracy;
                equipment.Priority = priority;
                equipment.Icon = icon;
                equipment.IconName = iconName;
                equipment.IsDangers = isDangers;
                equipment.HexColor = hexColor;
                equipment.EquipmentSlotType = equipmentSlotType;
                equipment.HatType = hatType;
                equipment.UnlockOnDuty = unlockOnDuty;
                equipment.MaskType = maskType;
                return equipment;
            }
        }
    }
}
