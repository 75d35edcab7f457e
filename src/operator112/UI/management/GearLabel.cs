/*
 * Shows one gear type as a list entry with its icon, localized name, stock count and an info
 * tooltip. Clicking the entry assigns the gear and the optional sell button sells it, both through
 * ManagementController. The stock text is kept current in three ways: the global GearUpdated
 * event, a read when the label is enabled, and a second read one frame later from a coroutine.
 * UpdateElementData builds the tooltip text and a list of skill bars from the gear's weapon stats
 * and its summed equipment bonuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace com.drarezo.operator112.UI.management
{
    public class GearLabel : ClickableListElement<GearType>
    {
        public Button sellBtn;

        public Image gearIcon;
        public TextMeshProUGUI gearType;
        public TextMeshProUGUI gearCount;

        public TooltipTrigger infoTooltipTrigger;
        public TooltipTrigger sellForTooltipTrigger;

        /// <summary>
        /// Copy of the element set in UpdateElementData, used to read the reserve count when the
        /// label is enabled.
        /// </summary>
        private GearType gearTypeAssigned;

        /// <summary>
        /// Frame in which the delayed refresh coroutine was last started, so OnEnable and OnDisable
        /// in that same frame leave the new coroutine running.
        /// </summary>
        private int frameCountWhenStartCorutine;
        private Coroutine cSetGearCountAfterFrame = null;

        void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the label keeps hearing count
            // changes while it is disabled.
            LevelDataHelper.GearUpdated += UpdateGearCount;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LevelDataHelper.GearUpdated -= UpdateGearCount;
        }

        protected override void ButtonAction()
        {
            ManagementController.instance.Assign(Element);
        }

        protected override void Start()
        {
            base.Start();
            if (sellBtn != null)
            {
                // The sell button is optional, and its click goes through ButtonAssignment with
                // the BUY click type.
                ButtonAssignment.Assign(sellBtn, SellButtonAction, ClickType.BUY);
            }
        }

        void SellButtonAction()
        {
            ManagementController.instance.Sell(Element);
        }

        void OnEnable()
        {
            CustomOnEnable();
            // Reads the reserve count right away, then schedules a second read one frame later to
            // pick up changes made after this call.
            SetGearCount(LevelDataHelper.GetGearReserveCount(gearTypeAssigned));

            // A coroutine that is still pending from an earlier frame is stopped before a new one
            // starts, but one started in this frame is kept.
            if (frameCountWhenStartCorutine != Time.frameCount && cSetGearCountAfterFrame != null)
            {
                StopCoroutine(cSetGearCountAfterFrame);
            }
            // The coroutine is hosted by the ManagementUI instance instead of this label.
            cSetGearCountAfterFrame = ManagementUI.instance.StartCoroutine(SetGearCountAfterFrame());
            frameCountWhenStartCorutine = Time.frameCount;
        }

        public virtual void CustomOnEnable()
        {
            // To override by children
        }

        void OnDisable()
        {
            if (frameCountWhenStartCorutine != Time.frameCount && cSetGearCountAfterFrame != null)
            {
                StopCoroutine(cSetGearCountAfterFrame);
                cSetGearCountAfterFrame = null;
            }
        }

        IEnumerator SetGearCountAfterFrame()
        {
            // Waits one frame before reading the count again.
            yield return null;
            SetGearCount(LevelDataHelper.GetGearReserveCount(gearTypeAssigned));
            // Clearing the handle tells OnEnable and OnDisable that nothing is pending.
            cSetGearCountAfterFrame = null;
        }

        protected virtual void UpdateGearCount(GearType gearType, int count)
        {
            // GearUpdated fires for every gear type, so only the event for this label's element
            // changes its text.
            if (gearType == Element)
            {
                SetGearCount(count);
            }
        }

        protected override void UpdateElementData(GearType gear)
        {
            gearTypeAssigned = gear;

            gearIcon.sprite = gear.Icon;
            string localizedName = LEManager.Get($"text.names.{gear.Id}");
            gearType.text = !string.IsNullOrEmpty(localizedName) ? localizedName : gear.Name;

            // The tooltip starts with a centered, enlarged title. It uses the localized name and
            // falls back to gear.Name when no translation exists.
            string locNameString = LEManager.Get($"text.names.{gear.Id}");
            string locDescripString = LEManager.Get($"text.descriptions.{gear.Id}");
            string locDescription = new TmpRichTextBuilder(!string.IsNullOrEmpty(locNameString) ? locNameString : gear.Name)
                .ChangeLineAlignment("center")
                .ChangeSize(120)
                .GetResult();

            string description = !string.IsNullOrEmpty(locDescripString) ? locDescripString : gear.Description;

            string bonuses = new TmpRichTextBuilder(LEManager.Get("text.descriptions.Bonuses"))
                .ChangeLineAlignment("center")
                .ChangeSize(120)
                .GetResult();

            // The order is title, a small blank line (size 30), the description, then the centered
            // "Bonuses" heading, which sits above the skill bars set at the end of this method.
            string tooltipText = $"{locDescription}{Environment.NewLine}{new TmpRichTextBuilder(Environment.NewLine).ChangeSize(30).GetResult()}{description}{Environment.NewLine}{bonuses}";
            infoTooltipTrigger.SetTooltip(new TooltipText(tooltipText), "hide");

            if (sellForTooltipTrigger != null)
            {
                SetSellBtnTooltip(gear.Id);
            }

            List<Skill> skills = new List<Skill>();
            Dictionary<int, float> bonus = new Dictionary<int, float>();
            GearType g = Element;
            // Sums each EquipmentBonus value over the gear. If two enum members share a number,
            // the later sum overwrites the earlier one under the same key.
            foreach (EquipmentBonus equipmentBonus in Enum.GetValues(typeof(EquipmentBonus)))
            {
                float value = g.SumBonus(equipmentBonus);
                int key = (int)equipmentBonus;
                if (bonus.ContainsKey(key))
                {
                    bonus[key] = value;
                }
                else
                {
                    bonus.Add(key, value);
                }
            }
            // Weapon stat bars are added before the bonus bars, so they show first.
            AddWeaponStatsForGear(skills, gear, gear.Type);

            foreach(KeyValuePair<int, float> pair in bonus)
            {
                // Key 0 and zero sums produce no bar.
                if (pair.Key == 0 || pair.Value == 0)
                    continue;

                string locString;
                EquipmentBonus equip = (EquipmentBonus)pair.Key;

                locString = equip.ToString();
                locString = LEManager.Get("text.descriptions." + locString);
                
                // A bonus without a translated label is logged and skipped instead of being shown
                // with an empty name.
                if (string.IsNullOrEmpty(locString))
                {
                    Debug.LogError("no translation for equipment bonus: " + ((EquipmentBonus)(pair.Key)));
                    continue;
                }
                // The bar value is clamped to 0..1, so a summed bonus of 1.4 shows as a full bar.
                skills.Add(new Skill(locString, Mathf.Clamp01(pair.Value), 1, false, null));
            }


            
            infoTooltipTrigger.skills = skills;
        }

        void SetSellBtnTooltip(string gearTypeId)
        {
            // The sell price is half of the price of the gear type looked up by id, so a price of
            // 300 shows as 150.
            var sellPrice = CurrencyCharacters.GetFormattedAmount(Singleton<GameContent>.instance.GetGearTypeById(gearTypeId).Price / 2);
            var sellForText = LEManager.GetFormat("text.descriptions.sellfor", sellPrice);
            var tooltipText = new TooltipText(sellForText, "#FFFFFF", 12, TextAlignmentOptions.Center);
            sellForTooltipTrigger.SetTooltip(tooltipText, "hide");
        }
        

        /// <summary>
        /// Adds Damage, Accuracy and Fire Rate bars only for POLICE and ARMY gear, and skips any
        /// stat that comes out zero. Damage is divided by the largest gear damage in the game
        /// content. Fire rate is the content's minimum fire rate divided by this gear's maximum
        /// fire rate.
        /// </summary>
        public static void AddWeaponStatsForGear(List<Skill> skills, GearType gear, ObjectType type)
        {
            if (type == ObjectType.POLICE || type == ObjectType.ARMY)
            {
                float damage = gear.GetDamage() / Singleton<GameContent>.instance.GetMaxDamageGear();
                if (damage != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Damage"), damage));
                }
                float acc = gear.GetAccuracy();
                if (acc != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Accuracy"), acc));
                }
                float fr = Singleton<GameContent>.instance.GetMinFireRateGear() / gear.GetMaxFireRate();
                // A zero maximum fire rate would make the ratio infinite, so it is forced to zero
                // and no bar is added.
                if (gear.GetMaxFireRate() == 0)
                {
                    fr = 0;
                }
                if (fr != 0)
                {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Fire Rate"), fr));
                }
            }
        }

        /// <summary>
        /// Writes the localized "in stock" text and makes the main button clickable only when the
        /// count is above zero. Labels without a button get only the text.
        /// </summary>
        public virtual void SetGearCount(int count)
        {
            SetContents(LEManager.GetFormat("text.descriptions.in stock", count));
            if (button == null) { return; }
            button.interactable = count > 0 ? true : false;
        }

        private void SetContents(string gearCountText)
        {
            gearCount.text = gearCountText;
        }
    }
}
