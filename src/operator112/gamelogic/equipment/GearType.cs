/*
 * Describes a gear loadout built from a list of equipment instances, with hat and mask looks, shop
 * visibility, unlock duty and derived stats. The stat getters take the maximum or minimum over the
 * equipment. SumBonus adds up bonus values across items, except ARMOR_SICKNESS, which takes the
 * highest and counts only with the pandemic DLC flag. The type also serves as a comparer, sorting
 * by GearPanel's static sort order with NONE-typed gear first. The builder sets the price to the
 * sum of the equipment prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.UI.management;
using FullSerializer;
using LocalizationEditor;
using System.Xml.Serialization;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.equipment
{
    public class GearType : ManagementObject, IComparer<GearType>, IEquatable<GearType>
    {

        [XmlAttribute]
        public HatType HatType { get; protected set; }

        [XmlAttribute]
        public MaskType MaskType { get; protected set; }

        /// <summary>
        /// The list is held by reference: the builder and TryCopyValues assign the same list
        /// object.
        /// </summary>
        public List<EquipmentInstance> EquipmentList { get; protected set; }

        public bool HiddenInShop;

        public bool IsCustomGear;

        public int UnlockOnDuty { get; protected set; }

        /// <summary>
        /// True as soon as any equipment type is marked IsDangers.
        /// </summary>
        public bool ContainsGun
        {
            get
            {
                foreach (var eq in EquipmentList)
                {
                    if (eq.EquipmentType.IsDangers)
                        return true;
                }
                return false;
            }
        }

        public float GetDamage()
        {
            // Enumerable.Max throws on an empty list, so these getters need at least one equipment
            // item.
            return EquipmentList.Max(e => e.EquipmentType.Damage);
        }

        public float GetAccuracy()
        {
            // An item counts its accuracy only if its type IsDangers; all other items count as 0.
            return EquipmentList.Max(e => e.EquipmentType.IsDangers ? e.EquipmentType.Accuracy : 0);
        }

        public float GetMaxFireRate()
        {
            return EquipmentList.Max(e => e.EquipmentType.FireRate);
        }

        public float GetMinFireRate()
        {
            return EquipmentList.Min(e => e.EquipmentType.FireRate);
        }

        /// <summary>
        /// Example: items with FIRE 0.2 and 0.3 give 0.5. ARMOR_SICKNESS with the same values gives
        /// 0.3, the highest, because that bonus does not stack. Every equipment type's bonuses map
        /// must be non-null.
        /// </summary>
        public float SumBonus(EquipmentBonus bonus)
        {
            float sum = 0;
            if (bonus == EquipmentBonus.ARMOR_SICKNESS)
            {
                // With the DLC flag off, ARMOR_SICKNESS always reports 0.
                if (DLCInfo.PANDEMIC)
                {
                    for (int i = 0; i < EquipmentList.Count; i++)
                    {
                        // sum starts at 0, so only positive values can replace it.
                        if (EquipmentList[i].EquipmentType.bonuses.ContainsKey((int)bonus) && sum < EquipmentList[i].EquipmentType.bonuses[(int)bonus])
                        {
                            sum = EquipmentList[i].EquipmentType.bonuses[(int)bonus];
                        }
                    }
                }
                else
                {
                    sum = 0;
                }
            }
            else
            {
                for (int i = 0; i < EquipmentList.Count; i++)
                {
                    if (EquipmentList[i].EquipmentType.bonuses.ContainsKey((int)bonus))
                    {
                        sum += EquipmentList[i].EquipmentType.bonuses[(int)bonus];
                    }
                }
            }
            return sum;
        }

        public float GetEquipmentBonusEfficiency(OnsiteItemType onsiteItem)
        {
            // The onsite item is mapped to a nullable bonus. Items with no matching bonus give 0.
            var equipmentBonus = OnsiteItemTypeMethods.GetEquimentBonus(onsiteItem);
            if (equipmentBonus != null)
            {
                return SumBonus((EquipmentBonus)equipmentBonus);
            }
            return 0;
        }

        public GearInstance MakeInstance()
        {
            return new GearInstance(Id);
        }

        /**
         * SORTING RELATED
         */
        public int Compare(GearType x, GearType y)
        {
            if (x == null || y == null)
            {
                return 1;
            }

            if (x.Type == ObjectType.NONE && y.Type == ObjectType.NONE)
            {
                return 0;
            }

            if (x.Type == ObjectType.NONE)
            {
                return -1;
            }

            if (y.Type == ObjectType.NONE)
            {
                return 1;
            }
            // The static UI sort order is read on every call, so results follow whatever the gear
            // panel has selected at the time.
            switch (GearPanel.GearSortOrder)
            {
                // Descending by price: for prices 100 (x) and 300 (y) it returns 200, placing x
                // after y.
                case GearPanel.SortOrder.Price: return y.Price - x.Price;
                // Ascending by ObjectType enum value.
                case GearPanel.SortOrder.Type: return x.Type - y.Type == 0 ? x.Type - y.Type : x.Type - y.Type;
                // Bonus orders go through Compere, so gear with the larger summed bonus comes
                // first.
                case GearPanel.SortOrder.CRIMINAL: return Compere(x.SumBonus(EquipmentBonus.CRIMINAL), y.SumBonus(EquipmentBonus.CRIMINAL));
                case GearPanel.SortOrder.HANDCUFFS: return Compere(x.SumBonus(EquipmentBonus.HANDCUFFS), y.SumBonus(EquipmentBonus.HANDCUFFS));
                case GearPanel.SortOrder.STUN: return Compere(x.SumBonus(EquipmentBonus.STUN), y.SumBonus(EquipmentBonus.STUN));
                case GearPanel.SortOrder.INJURED: return Compere(x.SumBonus(EquipmentBonus.INJURED), y.SumBonus(EquipmentBonus.INJURED));
                case GearPanel.SortOrder.INJURED_HEAVY: return Compere(x.SumBonus(EquipmentBonus.INJURED_HEAVY), y.SumBonus(EquipmentBonus.INJURED_HEAVY));
                case GearPanel.SortOrder.BOMB: return Compere(x.SumBonus(EquipmentBonus.BOMB), y.SumBonus(EquipmentBonus.BOMB));
                case GearPanel.SortOrder.FIRE: return Compere(x.SumBonus(EquipmentBonus.FIRE), y.SumBonus(EquipmentBonus.FIRE));
                case GearPanel.SortOrder.TECH: return Compere(x.SumBonus(EquipmentBonus.TECH), y.SumBonus(EquipmentBonus.TECH));
                case GearPanel.SortOrder.SEARCH: return Compere(x.SumBonus(EquipmentBonus.SEARCH), y.SumBonus(EquipmentBonus.SEARCH));
                case GearPanel.SortOrder.ARMOR: return Compere(x.SumBonus(EquipmentBonus.ARMOR), y.SumBonus(EquipmentBonus.ARMOR));
                case GearPanel.SortOrder.ARMOR_LIGHT: return Compere(x.SumBonus(EquipmentBonus.ARMOR_LIGHT), y.SumBonus(EquipmentBonus.ARMOR_LIGHT));
                case GearPanel.SortOrder.ARMOR_BOMB: return Compere(x.SumBonus(EquipmentBonus.ARMOR_BOMB), y.SumBonus(EquipmentBonus.ARMOR_BOMB));
                case GearPanel.SortOrder.ARMOR_FIRE: return Compere(x.SumBonus(EquipmentBonus.ARMOR_FIRE), y.SumBonus(EquipmentBonus.ARMOR_FIRE));
                case GearPanel.SortOrder.ARMOR_CHEM: return Compere(x.SumBonus(EquipmentBonus.ARMOR_CHEM), y.SumBonus(EquipmentBonus.ARMOR_CHEM));
                case GearPanel.SortOrder.DYING: return Compere(x.SumBonus(EquipmentBonus.DYING), y.SumBonus(EquipmentBonus.DYING));
                case GearPanel.SortOrder.ARMOR_SICKNESS: return Compere(x.SumBonus(EquipmentBonus.ARMOR_SICKNESS), y.SumBonus(EquipmentBonus.ARMOR_SICKNESS));
                
            }
            // Sort orders with no case here fall back to ascending ObjectType value.
            return x.Type - y.Type == 0 ? x.Type - y.Type : x.Type - y.Type;
        }

        /// <summary>
        /// Descending float comparison: a larger x returns -1 so it sorts first, equal values
        /// return 0, and any comparison with NaN also returns 0.
        /// </summary>
        private int Compere(float x, float y)
        {
            if (x > y)
            {
                return -1;
            }
            if (x < y)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Copies values only between gear of the same Type. Otherwise it returns false and changes
        /// nothing. Id and IconName are kept, and EquipmentList becomes the same list object as in
        /// gear.
        /// </summary>
        public bool TryCopyValues(GearType gear)
        {
            if (Type != gear.Type)
            {
                return false;
            }
            HiddenInShop = gear.HiddenInShop;
            Price = gear.Price;
            Icon = gear.Icon;
            EquipmentList = gear.EquipmentList;
            Name = gear.Name;
            Description = gear.Description;
            IsCustomGear = gear.IsCustomGear;
            HatType = gear.HatType;
            MaskType = gear.MaskType;
            UnlockOnDuty = gear.UnlockOnDuty;
            return true;
        }

        /// <summary>
        /// Equality rests on Id alone, and a null other is never equal.
        /// </summary>
        public bool Equals(GearType other)
        {
            if (other == null)
            {
                return false;
            }
            return Id.Equals(other.Id);
        }

        public class GearTypeBuilder : ManagementObjectBuilder<GearType, GearTypeBuilder>
        {
            /// <summary>
            /// Starts as an empty list, which SetGearEquipment replaces by reference without
            /// copying.
            /// </summary>
            private List<EquipmentInstance> equipmentList = new List<EquipmentInstance>();
            private HatType hatType;
            private MaskType maskType;
            private bool hiddenInShop;
            private bool isCustomGear;
            private int unlockOnDuty;

            public GearTypeBuilder()
            {
            }

            /// <summary>
            /// Price is fixed here from the current equipment prices; later changes to those types
            /// do not update it. Each item's type is resolved through GameContent, so content must
            /// be loaded before Build.
            /// </summary>
            public override GearType Build()
            {
                GearType gearType = new GearType();
                gearType.Id = id;
                gearType.Icon = icon;
                gearType.IconName = iconName;
                gearType.EquipmentList = equipmentList;
                gearType.Price = GetPrice();
                gearType.Type = type;
                gearType.HatType = hatType;
                gearType.HiddenInShop = hiddenInShop;
                gearType.IsCustomGear = isCustomGear;
                gearType.Name = name;
                gearType.Description = description;
                gearType.UnlockOnDuty = unlockOnDuty;
                gearType.MaskType = maskType;
                return gearType;
            }

            public GearTypeBuilder SetHatType(HatType hatType)
            {
                this.hatType = hatType;
                return this;
            }

            public GearTypeBuilder SetMaskType(MaskType maskType)
            {
                this.maskType = maskType;
                return this;
            }

            /// <summary>
            /// Example: items priced 50 and 120 give 170, and an empty list gives 0.
            /// </summary>
            private int GetPrice()
            {
                return equipmentList.Sum(e => e.EquipmentType.Price);
            }

            public GearTypeBuilder SetGearEquipment(List<EquipmentInstance> equipGear)
            {
                equipmentList = equipGear;
                return this;
            }

            public GearTypeBuilder SetHiddenInShop(bool v)
            {
                hiddenInShop = v;
                return this;
            }

            public GearTypeBuilder SetIsCustomGear(bool isCustom)
            {
                isCustomGear = isCustom;
                return this;
            }

            public GearTypeBuilder SetUnlockOnDuty(int unlockOnDuty)
            {
                this.unlockOnDuty = unlockOnDuty;
                return this;
            }
        }
    }
}
