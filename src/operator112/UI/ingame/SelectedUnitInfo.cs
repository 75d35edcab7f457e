using System.Collections.Generic;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
  /// <summary>
  /// <strong><em>Only for Vehicles</em></strong><br/> Should be used if the selected unit information should be displayed in the bottom of the scene.<br/> 
  /// System will be initialized by the parent and will displayed the vehicle, gear, status and seats. If gear is empty the previous empty data will not be removed.
  /// </summary>
  public class SelectedUnitInfo : UnitInfo
  {
    /// <summary>
    /// Will setup a <see cref="UnitInfo"/> and only display the vehicle. <br/>
    /// Values that will <u>change</u> for the setup:
    /// <list type="bullet">
    /// <item>
    /// <term><see cref="Image"/> <strong><c>background</c></strong></term>
    /// <description>Will be disabled</description>
    /// </item>
    /// <item>
    /// <term><see cref="RectTransform"/> <strong><c>pivot</c></strong></term>
    /// <description>Is sett the the top center</description>
    /// </item>
    /// <item>
    /// <term><see cref="RectTransform"/> <strong><c>anchorMax, anchorMin</c></strong></term>
    /// <description>Is sett to the top center for both</description>
    /// </item>
    /// <item>
    /// <term><see cref="RectTransform"/> <strong><c>anchoredPosition</c></strong></term>
    /// <description>Is sett to (15, 0) for both components. If an anchor is changed make sure that the second is also adjusted for a desired outcome</description>
    /// </item>
    /// <item>
    /// <term><see cref="Hover"/> <strong><c>tooltipTrigger.icon, tooltipTrigger.icon2, tooltipTrigger.color, tooltipTrigger.nameText</c></strong></term>
    /// <description>The icon, iconBackground, icon color are loaded from the selected <see cref="Unit"/> and the icon name is created. Also, the tooltip is disabled</description>
    /// </item>
    /// <item>
    /// <term><see cref="Hover"/> <strong><c>tooltipTrigger.skills</c></strong></term>
    /// <description>The top speed will be added + bonuses, water capacity, armour and transport seats</description>
    /// </item>
    /// </list>
    /// </summary>
    public void SetForSelectedUnit()
    {
      background.enabled = false;
      memberSeats.SetActive(false);
      var rect = this.gameObject.GetComponent<RectTransform>();
      rect.pivot = new Vector2(0.5f, 1f);
      rect.anchorMax = new Vector2(0.5f, 1f);
      rect.anchorMin = new Vector2(0.5f, 1f);
      rect.anchoredPosition = new Vector2(15f, 0f);
      tooltipTrigger.icon = vehicleBackground;
      tooltipTrigger.icon2 = vehicleIcon.Icon.sprite;
      tooltipTrigger.color = vehicleIcon.color;
      // The localization key is built from the vehicle type id.
      tooltipTrigger.nameText = LEManager.Get($"text.names.{Element.Squad.vehicle.VehicleType.Id}");
      
      List<Skill> skills = new List<Skill>
      {
        new Skill(LEManager.Get("text.descriptions.Top speed"), Element.Squad.vehicle.VehicleType.MaxSpeed, 300f, false)
      };

      // Optional stats are listed only when they are positive, so absent capabilities produce no
      // row.
      if (Element.Squad.VehicleType.TransportSeats > 0)
      {
        skills.Add(new Skill(LEManager.Get("text.descriptions.Transport seats"), (float)Element.Squad.vehicle.VehicleType.TransportSeats, 6));
      }

      if (Element.Squad.vehicle.VehicleType.WaterCapacity > 0)
      {
        skills.Add(new Skill(LEManager.Get("text.descriptions.Water capacity"), Element.Squad.vehicle.VehicleType.WaterCapacity, 40));
      }

      if (Element.Squad.vehicle.VehicleType.Armour > 0)
      {
        skills.Add(new Skill(LEManager.Get("text.descriptions.ARMOR"), Element.Squad.vehicle.VehicleType.Armour, 1));
      }

      // Bonus keys are ints compared against VehicleBonus values. Any key without a case throws, so
      // adding a bonus type means adding a case here.
      foreach (var keyValuePair in Element.Squad.vehicle.VehicleType.Bonuses)
      {
        string skillName = string.Empty;
        switch (keyValuePair.Key)
        {
          case (int) VehicleBonus.SEARCH:
            skillName = LEManager.Get("text.descriptions.Search bonus");
            break;
          case (int)VehicleBonus.INJURED:
            skillName = LEManager.Get("text.descriptions.Help injured bonus");
            break;
          case (int)VehicleBonus.FIRE:
            skillName = LEManager.Get("text.descriptions.Extinguish fire bonus");
            break;
          case (int)VehicleBonus.TECH:
            skillName = LEManager.Get("text.descriptions.Technical work bonus");
            break;
          case (int)VehicleBonus.TALL:
            skillName = LEManager.Get("text.descriptions.High altitude work bonus");
            break;
          case (int)VehicleBonus.DYING:
            skillName = LEManager.Get("text.descriptions.Critical injury stabilization bonus");
            break;
          case (int)VehicleBonus.VB_Stun:
            skillName = LEManager.Get("text.descriptions.STUN");
            break;
          default:
            throw new System.ArgumentOutOfRangeException();
        }
        skills.Add(new Skill(skillName, keyValuePair.Value, 1f));
      }
      tooltipTrigger.skills = skills;
      // Setting status to "hide" is what disables the tooltip, as described in the summary above.
      tooltipTrigger.status = "hide";
    }
  }
}
