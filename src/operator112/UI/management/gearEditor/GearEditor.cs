/*
 * Runs the screen where the player builds a custom gear from equipment slots, or edits an existing
 * one. OpenGearEditor clears edit state and wires the slots and buttons once. It then selects a
 * type through the type dropdown, whose change event clears every slot and refills its options.
 * Each slot change recomputes the equipment flag, the skill bars and the prices, and the name
 * flag, the equipment flag and the affordability check together decide the save button. Saving
 * builds a new GearType, charges or refunds the edit cost in edit mode, registers the gear when
 * level data is loaded, and reassigns or replaces gears already in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using ObjectType = com.drarezo.operator112.gamelogic.ManagementObject.ObjectType;

namespace com.drarezo.operator112.UI.management.gearEditor
{
    public partial class GearEditor : MonoBehaviour
    {
        [SerializeField] private List<EquipmentSlot> equipmentSlots;
        [SerializeField] private Transform equipmentLabelsHolder;
        [SerializeField] private Button saveGearButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private TextMeshProUGUI gearPriceText;
        [SerializeField] private TextMeshProUGUI editCostText;
        [SerializeField] private GearTypeDropdown gearTypeDropdown;
        [SerializeField] private GearIconDropdown gearIconDropdown;
        [SerializeField] private TMP_InputField gearNameInputField;
        [SerializeField] private GameObject gearNameWarning;
        [SerializeField] private TMP_InputField gearDescriptionInputField;
        [SerializeField] private SkillList skillList;
        [SerializeField] private Button warningButton;

        /// <summary>
        /// Set from the type dropdown index plus one, or directly from a loaded gear. It decides
        /// which equipment LoadEquipmentLabel offers and is written into every built gear.
        /// </summary>
        private ObjectType gearType;
        /// <summary>
        /// Sum of the prices of the filled slots, refreshed by UpdateTotalGearPrice; CreateGear
        /// uses it as the new gear's price.
        /// </summary>
        private int gearPrice;
        /// <summary>
        /// Guards InitializeGearEditor so listeners and slot events are added only on the first
        /// open, not on every open.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Captured on first init so DisableWarningMessages can restore the colour after
        /// EnableWarningMessages turns it red.
        /// </summary>
        private Color defaultEditCostColor;

        private bool isNameOk;
        /// <summary>
        /// The setter re-evaluates the save button on every assignment, so the button follows each
        /// name edit.
        /// </summary>
        public bool IsNameOk
        {
            get { return isNameOk; }
            set
            {
                isNameOk = value;
                UpdateCreateButtonState();
            }
        }

        private bool isEquipmentListOk;
        /// <summary>
        /// Written by OnEquipmentTypeChanged; like IsNameOk, each write refreshes the save button.
        /// </summary>
        public bool IsEquipmentListOk
        {
            get { return isEquipmentListOk; }
            set
            {
                isEquipmentListOk = value;
                UpdateCreateButtonState();
            }
        }

        /// <summary>
        /// Starts with saving disabled and the warning button visible; the flags only enable saving
        /// once later name and slot changes set them.
        /// </summary>
        private void InitializeGearEditor()
        {
            if (isInitialized)
                return;
            isInitialized = true;
            defaultEditCostColor = editCostText.color;

            InitializeEquipmentSlots();
            SubscribeToEvents();
            warningButton.gameObject.SetActive(true);
            saveGearButton.interactable = false;
            ButtonAssignment.Assign(warningButton, EnableWarningMessages);
            ButtonAssignment.Assign(saveGearButton, CreateCustomGear);
            ButtonAssignment.Assign(cancelButton, ManagementController.instance.SelectLastGear);

            gearNameInputField.onValueChanged.AddListener(OnNameChanged);
        }

        private void InitializeEquipmentSlots()
        {
            foreach (EquipmentSlot equipmentSlot in equipmentSlots)
            {
                // Each slot gets a back reference to this editor and reports its changes through
                // OnEquipmentTypeChange, which drives the flags, bars and prices.
                equipmentSlot.Initialize(this);
                equipmentSlot.OnEquipmentTypeChange += OnEquipmentTypeChanged;
            }
        }

        private void OnNameChanged(string gearName)
        {
            // Only the length is checked, so a name made only of spaces still counts as present.
            IsNameOk = gearName.Length > 0;
        }

        private void SubscribeToEvents()
        {
            gearTypeDropdown.AddListenerToDropDown(OnGearTypeChange);
        }

        /// <summary>
        /// Clears edit state first, so a caller that wants to edit a gear must call
        /// MarkGearAsEdited after this. SetGearType then fires the type change that clears and
        /// refills the slots.
        /// </summary>
        public void OpenGearEditor()
        {
            ClearEditedGear();
            InitializeGearEditor();

            gearTypeDropdown.SetGearType(ViewData.CurrentFilterMode);

            UpdateTotalGearPrice();
        }

        /// <summary>
        /// Hiding the editor wipes its fields and slots, so the next open starts empty.
        /// </summary>
        private void OnDisable()
        {
            ClearGearEditor();
        }

        private void ClearGearEditor()
        {
            ClearEditedGear();
            // Passing false hides every warning regardless of the current flags.
            DisableWarningMessages(false);
            gearNameInputField.text = string.Empty;
            gearDescriptionInputField.text = string.Empty;

            foreach (EquipmentSlot equipmentSlot in equipmentSlots)
            {
                equipmentSlot.ClearEquipmentType();
            }
        }

        /// <summary>
        /// Dropdown indexes start at 0 but ObjectType has NONE at 0, so index 0 becomes 1, the
        /// first real type.
        /// </summary>
        private void OnGearTypeChange(int type)
        {
            type += 1; // ObjectType.NONE = 0
            gearType = (ObjectType)type;

            if (gearType == ObjectType.FIRE)
            {
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    // Fire gear hides the WEAPON_RANGE and WEAPON_MALE slots; other types show all
                    // slots again.
                    slot.gameObject.SetActive(slot.Slot != EquipmentSlotType.WEAPON_RANGE &&
                                              slot.Slot !=
                                              EquipmentSlotType.WEAPON_MALE); // fire gear can't contain those slots
                }
            }
            else
            {
                equipmentSlots.ForEach(e => e.gameObject.SetActive(true));
            }

            // Equipment picked for the old type is cleared, including in slots just hidden, so a
            // hidden slot can't carry equipment into fire gear.
            foreach (EquipmentSlot equipmentSlot in equipmentSlots.Where(slot => slot.EquipmentType != null))
            {
                equipmentSlot.ClearEquipmentType();
            }

            // Options are reloaded after gearType is set, because LoadEquipmentLabel filters by
            // it.
            foreach (EquipmentSlot dropdownLabel in equipmentSlots)
            {
                dropdownLabel.LoadDropdownOptions();
            }
        }

        /// <summary>
        /// Sets gearType directly without moving the dropdown. Each piece goes into the first empty
        /// slot of the matching slot type, so this expects cleared slots; pieces with no free
        /// matching slot are dropped.
        /// </summary>
        public void LoadGearType(GearType gearTypeToLoad)
        {
            gearType = gearTypeToLoad.Type;
            gearIconDropdown.SetSelectedIcon(gearTypeToLoad.Icon);
            gearNameInputField.text = GetGearName(gearTypeToLoad);
            gearDescriptionInputField.text = GetGearDescription(gearTypeToLoad);

            foreach (EquipmentInstance equipmentInstance in gearTypeToLoad.EquipmentList)
            {
                EquipmentSlot equipmentSlot =
                    equipmentSlots.FirstOrDefault(e => e.EquipmentType == null &&
                                                       e.Slot == equipmentInstance.EquipmentType
                                                           .EquipmentSlotType);
                if (equipmentSlot != null)
                {
                    equipmentSlot.SetEquipmentType(equipmentInstance.EquipmentType);
                }
            }
        }

        /// <summary>
        /// An item is offered if its type matches gearType or is NONE, and then if either it
        /// belongs to some gear in game content and its UnlockOnDuty is at most
        /// dutyNumberWithStage, or it belongs to a gear already unlocked in progress data.
        /// &amp;&amp; binds before ||, so the unlock path ignores the duty check.
        /// </summary>
        public List<TMP_Dropdown.OptionData> LoadEquipmentLabel(EquipmentSlotType equipmentSlot,
            int dutyNumberWithStage)
        {
            List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();

            foreach (EquipmentType equipmentType in Singleton<GameContent>.instance
                         .GetEquipmentsBySlot(equipmentSlot)
                         .Where(e => e.Type == gearType || e.Type == ObjectType.NONE))
            {
                if (Singleton<GameContent>.instance.GetAllGears()
                        .Any(g => g.EquipmentList.Select(e => e.EquipmentType).Contains(equipmentType)) &&
                    equipmentType.UnlockOnDuty <= dutyNumberWithStage ||
                     LevelDataHelper.GetProgressData().unlockedGears
                        .Any(g => g.EquipmentList.Select(i => i.EquipmentType).Contains(equipmentType)))
                {
                    list.Add(new EquipmentOptionData(equipmentType));
                }
            }

            return list;
        }

        private void OnEquipmentTypeChanged()
        {
            // True when at least one slot is filled. The bars and prices are then rebuilt from the
            // current slots.
            IsEquipmentListOk = equipmentSlots.Count(e => e.EquipmentType != null) > 0;
            UpdateSkillsList();
            UpdateTotalGearPrice();
        }

        /// <summary>
        /// Adds bars only for non-zero stats. Damage is divided by the highest gear damage in
        /// content. Fire rate is inverted, so with a minimum of 0.5 and this gear's max of 1.0 the
        /// bar is 0.5. Float division by a zero max gives infinity rather than an exception, so the
        /// result is reset to 0 and skipped.
        /// </summary>
        private void AddWeaponStatsForGear(List<Skill> skills, GearType gear)
        {
            float damageVal = gear.GetDamage() / Singleton<GameContent>.instance.GetMaxDamageGear();
            if (damageVal != 0f)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Damage"), damageVal, 1f));
            }

            float accuracyVal = gear.GetAccuracy();
            if (accuracyVal != 0f)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Accuracy"), accuracyVal, 1f));
            }

            float fireRateMult = 1.0f;
            float fireRateVal = Singleton<GameContent>.instance.GetMinFireRateGear() / gear.GetMaxFireRate();
            if (gear.GetMaxFireRate() == 0f)
            {
                fireRateVal = 0f;
            }

            if (fireRateVal != 0f)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Fire Rate"), fireRateVal, fireRateMult));
            }
        }

        /// <summary>
        /// Shows the bars of the gear as it stands in the slots: weapon stats first, then every
        /// non-zero bonus, clamped to 0..1 as in the gear tooltip.
        /// </summary>
        private void UpdateSkillsList()
        {
            // Built without validation, so bars show before a name is entered; this throwaway gear
            // gets its own fresh id.
            GearType gear = CreateGear(false);
            List<Skill> skills = new List<Skill>();
            AddWeaponStatsForGear(skills, gear);

            foreach (EquipmentBonus equipmentBonus in Enum.GetValues(typeof(EquipmentBonus)))
            {
                float value = gear.SumBonus(equipmentBonus);
                // The first enum value and zero-valued bonuses are left out, as in GearLabel.
                if (equipmentBonus == EquipmentBonus.NONE || value == 0)
                    continue;

                string locString = LEManager.Get("text.descriptions." + equipmentBonus);
                if (string.IsNullOrEmpty(locString))
                {
                    Debug.LogError("no translation for equipment bonus: " + equipmentBonus);
                    continue;
                }
                // Clamped so, for example, a summed bonus of 1.4 shows as a full bar.
                skills.Add(new Skill(locString, Mathf.Clamp01(value), 1, false, null));
            }

            skillList.UpdateList(skills);
        }

        private void UpdateTotalGearPrice()
        {
            gearPrice = equipmentSlots.Where(e => e.EquipmentType != null).Sum(e => e.EquipmentType.Price);
            // The edit cost is computed only while an edited gear is present; otherwise it is kept
            // at 0.
            TotalPriceForEdit = !IsEditedGearPresent ? 0 : GetTotalPriceForEditingGear(editedGear);
            gearPriceText.text = $"{LEManager.Get("text.descriptions.Price")} : {CurrencyCharacters.GetFormattedAmount(gearPrice)}";
            if (IsEditedGearPresent)
            {
                string text = TotalPriceForEdit < 0
                    ? LEManager.Get("text.descriptions.Profit")
                    : LEManager.Get("text.descriptions.Cost");
                // A negative edit total is a refund, so -30 is shown as "Profit : 30".
                int formatterPrice = Mathf.Abs(TotalPriceForEdit);
                editCostText.text = $"{text} : {CurrencyCharacters.GetFormattedAmount(formatterPrice)}";
            }

            // Runs last because HaveEnoughMoneyToEdit reads the TotalPriceForEdit set just above.
            UpdateCreateButtonState();
        }

        private void CreateCustomGear()
        {
            GearType gear = CreateGear(true);
            if (gear == null) return;
            // An edited custom gear takes the new values in place and is kept as the saved object,
            // so its identity is preserved. An edited built-in gear is only hidden from the shop,
            // and the new gear is saved alongside it.
            if (IsEditedGearPresent)
            {
                if (editedGear.IsCustomGear)
                {
                    if (!editedGear.TryCopyValues(gear))
                    {
                        Debug.LogError("Can't copy gear");
                        return;
                    }
                }
                else
                {
                    editedGear.HiddenInShop = true;
                }

                // Charges or refunds the total computed by UpdateTotalGearPrice, which covers
                // every owned copy.
                HandleMoney(TotalPriceForEdit);
                if (editedGear.IsCustomGear)
                {
                    gear = editedGear;
                }
            }

            LevelData levelData = LevelDataHelper.GetLevelData();
            // Registration happens only when level data and its progress data are loaded; without
            // them the gear is built but not stored.
            if (levelData != null && levelData.progressData != null)
            {
                Singleton<GameContent>.instance.AddGear(gear);
                levelData.progressData.AddCustomGear(gear);
            }

            if (IsEditedGearPresent)
            {
                if (editedGear.IsCustomGear)
                {
                    // A custom gear is reassigned as the same object. A built-in gear has every
                    // equipped copy swapped for the new one.
                    LevelDataHelper.ReAssigneeGear(gear);
                }
                else
                {
                    LevelDataHelper.ReplaceAllEquippedGears(editedGear, gear);
                }

                LevelDataHelper.UpdateSquadList();
            }

            ManagementController.instance.SelectLastGear();
        }

        /// <summary>
        /// Each filled slot gives a new equipment instance. With validate, the method returns null
        /// when no slot is filled or when CanGearBeCreated fails. Hat and mask types come from the
        /// CHEST slot's equipment, or NONE/none when it is empty. The id gets a new Guid on each
        /// call.
        /// </summary>
        private GearType CreateGear(bool validate)
        {
            List<EquipmentInstance> list = new List<EquipmentInstance>();

            foreach (EquipmentSlot equipmentSlot in equipmentSlots)
            {
                if (equipmentSlot.EquipmentType == null) continue;
                list.Add(equipmentSlot.EquipmentType.MakeInstance());
            }

            if (validate)
            {
                if (list.Count == 0)
                {
                    Debug.Log("Gear need to contain at least one equipment");
                    return null;
                }

                if (!CanGearBeCreated())
                {
                    Debug.Log("Gear need to have name");
                    return null;
                }
            }

            var clothes =
                equipmentSlots.FirstOrDefault(slot => slot.Slot == EquipmentSlotType.CHEST).EquipmentType;

            return new GearType.GearTypeBuilder()
                .SetHiddenInShop(false)
                .SetId($"ge_custom_{Guid.NewGuid()}")
                .SetPrice(gearPrice)
                .SetIcon(gearIconDropdown.GetSelectedIcon())
                .SetType(gearType)
                .SetGearEquipment(list)
                .SetName(gearNameInputField.text)
                .SetDescription(gearDescriptionInputField.text)
                .SetIsCustomGear(true)
                .SetUnlockOnDuty(9999)
                .SetHatType(clothes == null ? gamelogic.people.HatType.NONE : clothes.HatType)
                .SetMaskType(clothes == null ? gamelogic.people.MaskType.none : clothes.MaskType)
                .Build();
        }

        /// <summary>
        /// Only POLICE, MEDICAL and FIRE pass, so ARMY or NONE block saving even with a name.
        /// </summary>
        private bool CanGearBeCreated()
        {
            bool isTypeNotNone = gearType == ObjectType.POLICE || gearType == ObjectType.MEDICAL || gearType == ObjectType.FIRE;
            bool hasName = gearNameInputField.text.Length > 0;

            return isTypeNotNone && hasName;
        }

        private void UpdateCreateButtonState()
        {
            DisableWarningMessages(true);
            // Saving needs all three checks; whenever it is blocked, the warning button shows
            // instead so the player can ask what is missing.
            saveGearButton.interactable = IsNameOk && IsEquipmentListOk && HaveEnoughMoneyToEdit;
            warningButton.gameObject.SetActive(!saveGearButton.interactable);
        }

        /// <summary>
        /// Compares with ==, while IsEquipmentTypeInSlot uses Equals.
        /// </summary>
        public bool IsEquipmentEquipped(EquipmentType eqType)
        {
            return equipmentSlots.Any(e => e.EquipmentType == eqType);
        }

        /// <summary>
        /// Shows a marker for each failing check: the name warning, every slot's warning holder, or
        /// a red edit cost.
        /// </summary>
        private void EnableWarningMessages()
        {
            if (!isNameOk)
            {
                gearNameWarning.gameObject.SetActive(true);
            }

            if (!isEquipmentListOk)
            {
                foreach (EquipmentSlot equipmentSlot in equipmentSlots)
                {
                    equipmentSlot.WarningHolder.SetActive(true);
                }
            }


            if (!HaveEnoughMoneyToEdit)
            {
                editCostText.color = Color.red;
            }
        }

        /// <summary>
        /// With false, every warning is hidden and the edit cost colour is restored; with true,
        /// only the parts whose check currently fails are reset.
        /// </summary>
        private void DisableWarningMessages(bool onlyIfCan)
        {
            if (!onlyIfCan || !isNameOk)
            {
                gearNameWarning.gameObject.SetActive(false);
            }

            if (!onlyIfCan || !isEquipmentListOk)
            {
                foreach (EquipmentSlot equipmentSlot in equipmentSlots)
                {
                    equipmentSlot.WarningHolder.SetActive(false);
                }
            }

            if (!onlyIfCan || !HaveEnoughMoneyToEdit)
            {
                editCostText.color = defaultEditCostColor;
            }
        }

        private string GetGearName(GearType gearType)
        {
            // Custom gears carry their own name; content gears fall back to localized text keyed
            // by their id.
            return string.IsNullOrEmpty(gearType.Name) ? LEManager.Get($"text.names.{gearType.Id}") : gearType.Name;
        }

        private string GetGearDescription(GearType gearType)
        {
            return string.IsNullOrEmpty(gearType.Description)
                ? LEManager.Get($"text.descriptions.{gearType.Id}")
                : gearType.Description;
        }

        public bool IsEditedGearPresent => editedGear != null;
        /// <summary>
        /// Always true outside edit mode; in edit mode it asks LevelDataHelper.CanBuy about the
        /// full edit total.
        /// </summary>
        public bool HaveEnoughMoneyToEdit => !IsEditedGearPresent || LevelDataHelper.CanBuy(TotalPriceForEdit);
        public int TotalPriceForEdit { get; set; }

        private GearType editedGear;

        /// <summary>
        /// Locks the type dropdown so the edited gear keeps its type, and shows the edit cost. This
        /// must follow OpenGearEditor, which clears editedGear, and LoadGearType needs the slots it
        /// fills to be empty.
        /// </summary>
        public void MarkGearAsEdited(GearType gearType)
        {
            gearTypeDropdown.Interactable = false;
            editCostText.gameObject.SetActive(true);
            editedGear = gearType;
            LoadGearType(gearType);
        }

        public void ClearEditedGear()
        {
            gearTypeDropdown.Interactable = true;
            editCostText.gameObject.SetActive(false);
            editedGear = null;
        }

        /// <summary>
        /// Each original piece no longer in any slot refunds half its price, with integer division,
        /// so 25 refunds 12. Each slotted piece the original lacks costs full price. Removing a 100
        /// piece and adding a 60 piece gives -50 + 60 = 10, and with two equipped and one
        /// unassigned copy the total is 30. Returns int.MaxValue when no level data is loaded.
        /// </summary>
        private int GetTotalPriceForEditingGear(GearType gearType)
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            if (levelData == null) return int.MaxValue;

            int numberOfEquipped = LevelDataHelper.EquippedGearCount(gearType);
            int numberOfUnassigned = LevelDataHelper.UnassignedGearCount(gearType);

            int price = 0;
            foreach (EquipmentInstance equipmentInstance in gearType.EquipmentList)
            {
                if (!IsEquipmentTypeInSlot(equipmentInstance.EquipmentType))
                {
                    price -= equipmentInstance.EquipmentType.Price / 2;
                }
            }

            foreach (EquipmentSlot slot in equipmentSlots)
            {
                if (slot.EquipmentType != null)
                {
                    if (!gearType.EquipmentList.ContainsBy<EquipmentInstance>(e => e.EquipmentType.Equals(slot.EquipmentType)))
                    {
                        price += slot.EquipmentType.Price;
                    }
                }
            }

            return (numberOfEquipped + numberOfUnassigned) * price;
        }

        /// <summary>
        /// Returns true when any filled slot holds an equal equipment type; empty slots are
        /// skipped.
        /// </summary>
        private bool IsEquipmentTypeInSlot(EquipmentType equipmentType)
        {
            foreach (EquipmentSlot equipmentSlot in equipmentSlots)
            {
                if (equipmentSlot.EquipmentType == null) continue;
                if (equipmentSlot.EquipmentType.Equals(equipmentType))
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleMoney(int priceForEdit)
        {
            // A positive total is paid; zero or negative is added back as its absolute value, so 0
            // calls AddMoney(0).
            if (priceForEdit > 0)
            {
                LevelDataHelper.SubtractMoney(priceForEdit);
            }
            else
            {
                LevelDataHelper.AddMoney(Mathf.Abs(priceForEdit));
            }
        }
    }
}
