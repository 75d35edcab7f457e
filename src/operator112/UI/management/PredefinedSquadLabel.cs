/*
 * Shows one predefined squad as a shop card: its name, price, members, vehicle statistics and
 * tooltips, plus a button that buys the squad. The card rebuilds all of this in UpdateElementData,
 * which runs when its list assigns it a squad and whenever LevelDataHelper raises
 * PredefinedSquadUpdated for that same squad. Each rebuild picks real buyable team members for the
 * squad's member slots and keeps them in teamMembers. The price, the buyable flag and the member
 * list all come from that selection. BuySquad and CanBuySquad pass the same list to
 * ManagementController, so they depend on the last rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class PredefinedSquadLabel : SquadLabelTemplate<PredefinedSquad>
    {
        /// <summary>
        /// Set only by SetBuyable; PredefinedSquadsPanel reads it to move unbuyable cards to the
        /// end of the list.
        /// </summary>
        public bool buyable = true;

        public TextMeshProUGUI squadName;
        public TextMeshProUGUI squadPrice;
        public GameObject unavailableLabel;
        public GameObject buyLabel;

        public List<PredefinedSquadTeamMember> teamMembers;

        public TooltipTrigger infoTooltipTrigger;
        public PredefinedSquadMembersList squadMembersList;

        public SwapGradientOnHover buttonSwapGradient;
        public Material defaultMaterial;
        public Material disabledGradient;

        [Header("Vehicle statistics")]
        public Image transportIcon;

        public TextMeshProUGUI speed;

        public TextMeshProUGUI transportText;

        public TextMeshProUGUI memberSeats;

        public Sprite policeTransportIcon;

        public Sprite medicalTransportIcon;

        public Sprite waterCapacityIcon;

        private void Awake()
        {
            // The event is reached through the type, and it is removed again in OnDestroy so a
            // destroyed card is never called back.
            LevelDataHelper.PredefinedSquadUpdated += UpdateElementData;
        }

        private void OnDestroy()
        {
            LevelDataHelper.PredefinedSquadUpdated -= UpdateElementData;
        }

        protected override void Start()
        {
            base.Start();

            // CanBuySquad is passed in beside BuySquad, so the purchase check uses the member
            // selection made by the latest UpdateElementData.
            ButtonAssignment.Assign(button, BuySquad, ClickType.BUY, CanBuySquad);
        }

        /// <summary>
        /// Rebuilds the whole card from scratch on each call, so nothing from an earlier squad or
        /// selection carries over.
        /// </summary>
        protected override void UpdateElementData(PredefinedSquad element)  // This method updates the squad info
        {
            // The update event is raised for any squad, so each card ignores the ones that are not
            // its own.
            if (element != Element)
                return;
            
            // Set price
            Element.SetPrice(0);

            // Update vehicle icon
            vehicleIcon.SetPredefinedSquad(element);

            // Name
            var str = LEManager.Get($"text.names.{Element.id}");
            squadName.text = str;

            // Members
            teamMembers = new List<PredefinedSquadTeamMember>();
            foreach (var member in Element.members)
            {
                // Takes the first buyable member whose exact runtime type matches the slot and who
                // is not already taken by an earlier slot. GetType() equality does not match
                // subclasses. Two POLICEMAN slots therefore need two different Policeman
                // instances.
                var teamMember = (TeamMember) LevelDataHelper.BuyableMembers.Find(tm => tm.GetType() == GetMemberClassType(member.memberType) &&
                                   !teamMembers.Select(ptm => ptm.teamMember).Contains(tm));
                
                // A slot with no matching free member is skipped; the shorter list later marks the
                // squad as not buyable.
                if (teamMember == null) continue;
                
                // The slot's own gear id wins; an empty or null id falls back to the chosen
                // member's default gear.
                var gearType = !String.IsNullOrEmpty(member.gearType)
                    ? GameContent.instance.GetGearTypeById(member.gearType)
                    : GameContent.instance.GetGearTypeById(teamMember.DefaultGear);
                
                teamMembers.Add(new PredefinedSquadTeamMember(teamMember,
                    GameContent.instance.GetVehicleTypeById(element.vehicleType), gearType));
            }

            var vehicleType = GameContent.instance.GetVehicleTypeById(Element.vehicleType);
            // Free seats are the vehicle's member seats minus the members actually found, e.g. 5
            // seats and 3 found members give 2.
            UpdateEmptySeats(vehicleType.TeammembersSeats - teamMembers.Count);
            squadMembersList.UpdateList(teamMembers);

            // Update the squad price
            Element.IncreasePrice(GameContent.instance.GetVehicleTypeById(Element.vehicleType).Price);

            foreach (var ptm in teamMembers)
            {
                Element.IncreasePrice(ptm.teamMember.GetPriceWithoutGear());
                Element.IncreasePrice(ptm.gearType.Price);
            }

            // Update label value
            try
            {
                // A failure while formatting the localized price text is only logged, and the
                // price label keeps its previous text.
                squadPrice.text = $"{LEManager.Get("text.descriptions.BUYSpecial") + CurrencyCharacters.GetFormattedAmountWithSpace(Element.Price)}";
            }
            catch
            {
                Debug.LogError("LEManager.Get string.Format");
            }

            //Check if the squad is buyable
            if (teamMembers.Count < Element.members.Length || LevelDataHelper.GetLevelData().lockEquipment)
            {
                SetBuyable(false);
            }
            else
            {
                SetBuyable(true);
            }

            //Vehicle statistics
            speed.text = $"{vehicleType.MaxSpeed}";
            memberSeats.text = $"{vehicleType.TeammembersSeats}";
            // Transport seats take priority over water capacity when a vehicle has both, and the
            // icon and text are hidden when it has neither.
            if (vehicleType.TransportSeats > 0 || vehicleType.WaterCapacity > 0f)
            {
                transportIcon.gameObject.SetActive(true);
                transportText.gameObject.SetActive(true);
                if (vehicleType.TransportSeats > 0)
                {
                    // Other vehicle types with transport seats keep whatever sprite the icon
                    // already had.
                    if (vehicleType.Type == ManagementObject.ObjectType.POLICE)
                        transportIcon.sprite = policeTransportIcon;
                    else if (vehicleType.Type == ManagementObject.ObjectType.MEDICAL)
                        transportIcon.sprite = medicalTransportIcon;
                    // Only the width changes (16 here, 13 for water) and the current height is
                    // kept.
                    transportIcon.rectTransform.sizeDelta = new Vector2(16,
                        transportIcon.rectTransform.sizeDelta.y);
                    transportText.text = $"{vehicleType.TransportSeats}";
                }
                else if (vehicleType.WaterCapacity > 0f)
                {
                    transportIcon.sprite = waterCapacityIcon;
                    transportIcon.rectTransform.sizeDelta =
                        new Vector2(13,
                            transportIcon.rectTransform.sizeDelta.y);
                    transportText.text = $"{vehicleType.WaterCapacity}";
                }
            }
            else
            {
                transportIcon.gameObject.SetActive(false);
                transportText.gameObject.SetActive(false);
            }

            // The tooltip body is the localized description keyed by the squad id, in white size
            // 12 left-aligned text.
            infoTooltipTrigger.SetTooltip(new TooltipText(
                LEManager.Get($"text.descriptions.{Element.id}"),
                "#FFFFFF",
                12,
                TextAlignmentOptions.Left), "hide");

            // Vehicle stats
            List<Skill> skills = new List<Skill>
            {
                //Top speed
                new Skill(LEManager.Get("text.descriptions.Top speed"), vehicleType.MaxSpeed, 300, false, null)
            };
            //Transport seats
            if (vehicleType.TransportSeats > 0)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Transport seats"),
                    vehicleType.TransportSeats, 6, false, null));
            }
            //Water capacity
            if (vehicleType.WaterCapacity > 0f)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Water capacity"),
                    vehicleType.WaterCapacity, 40, false, null));
            }
            //Armour
            if (vehicleType.Armour > 0)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.ARMOR"), vehicleType.Armour, 1, false, null));
            }
            //Bonuses
            foreach (var bonus in vehicleType.Bonuses)
            {
                var bonusString = string.Empty;
                switch (bonus.Key)
                {
                    case 0:
                        bonusString = LEManager.Get("text.descriptions.Search bonus");
                        break;
                    case 1:
                        bonusString = LEManager.Get("text.descriptions.Help injured bonus");
                        break;
                    case 2:
                        bonusString = LEManager.Get("text.descriptions.Extinguish fire bonus");
                        break;
                    case 3:
                        bonusString = LEManager.Get("text.descriptions.Technical work bonus");
                        break;
                    case 4:
                        bonusString = LEManager.Get("text.descriptions.High altitude work bonus");
                        break;
                    case 5:
                        bonusString = LEManager.Get("text.descriptions.Critical injury stabilization bonus");
                        break;
                    case 6:
                        bonusString = LEManager.Get("text.descriptions.STUN");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                skills.Add(new Skill(bonusString, bonus.Value, 1, false, null));
            }
            infoTooltipTrigger.skills = skills;
            // Applied last so the button look reflects the squad as just rebuilt.
            SetAssignButtonMaterial();
        }

        /// <summary>
        /// Keeps the flag and the two labels in step: exactly one of the unavailable and buy labels
        /// is shown.
        /// </summary>
        private void SetBuyable(bool buyable)
        {
            this.buyable = buyable;
            unavailableLabel.SetActive(!buyable);
            buyLabel.SetActive(buyable);
        }

        private void BuySquad()
        {
            Debug.Log("Bought " + Element.id);
            // Buys the squad with the member instances chosen in the latest rebuild, not a fresh
            // selection.
            MonoBehaviourSingleton<ManagementController>.instance.Buy(Element, teamMembers);
        }

        private bool CanBuySquad()
        {
            return MonoBehaviourSingleton<ManagementController>.instance.CanBuy(Element, teamMembers);
        }

        /// <summary>
        /// Maps a slot's MemberType to the TeamMember class searched for in BuyableMembers. An
        /// unhandled value logs an error and falls back to Policeman.
        /// </summary>
        private Type GetMemberClassType(MemberType memberType)
        {
            Type type = null;
            switch (memberType)
            {
                case MemberType.POLICEMAN:
                    type = typeof(Policeman);
                    break;

                case MemberType.FIREMAN:
                    type = typeof(Fireman);
                    break;

                case MemberType.MEDIC:
                    type = typeof(Medic);
                    break;

                case MemberType.POLICE_SERGEANT:
                    type = typeof(PoliceSergeant);
                    break;

                case MemberType.FIRE_SERGEANT:
                    type = typeof(FireSergeant);
                    break;

                case MemberType.DOCTOR:
                    type = typeof(Doctor);
                    break;

                case MemberType.DOG:
                    type = typeof(Dog);
                    break;

                case MemberType.ROBOT:
                    type = typeof(DefuseRobot);
                    break;

                default:
                    Debug.LogErrorFormat("Member type: {0} is not handel in GetMemberClassType, policeman will be used", memberType.ToString());
                    type = typeof(Policeman);
                    break;
            }

            return type;
        }

        /// <summary>
        /// Uses LevelDataHelper.CanBuy, separate from the buyable flag. When it fails, the hover
        /// gradient swap is turned off and the disabled material is applied. PredefinedSquadsPanel
        /// also calls this whenever money changes.
        /// </summary>
        public void SetAssignButtonMaterial()
        {
            var image = button.image;
            if (!LevelDataHelper.CanBuy(Element))
            {
                buttonSwapGradient.enabled = false;
                image.material = disabledGradient;
            }
            else
            {
                buttonSwapGradient.enabled = true;
                image.material = defaultMaterial;
            }
        }
    }
}
