/*
 * Provides ScriptCallable helpers for mail templates: sender addresses and initials built from
 * names, and localized names plus TextMeshPro rich-text description blocks for vehicles and gears.
 * Names and descriptions come from the localization keys "text.names.<id>" and
 * "text.descriptions.<id>". An inline sprite is added only when the mail sprite table holds a
 * sprite with the matching name.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class MailFuncLibrary
    {
        [ScriptCallable]
        public string MailAddressFull(string name)
        {
            // Produces "<name> address", with the display name in angle brackets before the
            // generated address.
            return string.Format("<{0}> {1}", name, MakeAddressForName(name, "alarm.gov"));
        }

        [ScriptCallable]
        public string MailAddress(string name)
        {
            return MakeAddressForName(name, "alarm.gov");
        }

        [ScriptCallable]
        public string MailAddressPriv(string name)
        {
            return MakeAddressForName(name, "privatemail.example");

        }

        private string MakeAddressForName(string name, string domain)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
            {
                return "[unknown sender]";
            }

            name = name.Trim();
            var splitName = name.Split(' ');

            var result = new System.Text.StringBuilder();

            if (splitName.Length < 1)
            {
                UnityEngine.Debug.LogError("MakeAddressForName with 0 sections for name: " + name);
            }

            foreach (var nameSection in splitName.Take(splitName.Count() - 1))
            {
                result.Append(nameSection.ToLower()[0]);
            }

            result.Append(splitName[splitName.Count() - 1].ToLower());
            result.Append("@");
            result.Append(domain);

            return result.ToString();
        }

        [ScriptCallable]
        public string NameInitials(string name)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
            {
                return string.Empty;
            }

            name = name.Trim();
            var splitName = name.Split(' ');

            if (splitName.Count() == 1)
            {
                return splitName[0].ToUpper()[0] + ".";
            }

            return string.Format("{0}. {1}.", splitName[0].ToUpper()[0], splitName[splitName.Count() - 1].ToUpper()[0]);
        }

        [ScriptCallable]
        public string GetNameOfVehicle(VehicleInstance vehicleInstance)
        {
            return LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", vehicleInstance.ofTypeId));
        }

        [ScriptCallable]
        public string GetDescriptionOfVehicle(List<VehicleInstance> vehicleInstances)
        {
            var result = string.Empty;
            foreach (var vehicleInstance in vehicleInstances)
            {
                result += GetDescriptionOfSingleVehicle(vehicleInstance);
            }

            return result;
        }

        [ScriptCallable]
        public string GetDescriptionOfSingleVehicle(VehicleInstance vehicleInstance)
        {
            return (MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailSprites.spriteCharacterTable.ContainsBy(s => s.name == vehicleInstance.ofTypeId) ? "<margin=1em><size=300%><sprite name=\"" + vehicleInstance.ofTypeId + "\"></size></margin>" : string.Empty) + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + GetNameOfVehicle(vehicleInstance) + System.Environment.NewLine + LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", vehicleInstance.ofTypeId)) + System.Environment.NewLine;
        }

        [ScriptCallable]
        public string GetNameOfGear(GearType gearType)
        {
            return LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", gearType.Id));
        }

        [ScriptCallable]
        public string GetDescriptionOfGears(List<GearType> gearTypes)
        {
            var result = string.Empty;
            foreach (var gearType in gearTypes)
            {
                result += GetDescriptionOfSingleGear(gearType);
            }

            return result;
        }

        [ScriptCallable]
        public string GetDescriptionOfSingleGear(GearType gearType)
        {
            return (MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailSprites.spriteCharacterTable.ContainsBy(s => s.name == gearType.Icon.name) ? "<margin=2em><size=300%><sprite name=\"" + gearType.Icon.name + "\"></size></margin>" : string.Empty) + System.Environment.NewLine + System.Environment.NewLine + GetNameOfGear(gearType) + System.Environment.NewLine + LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", gearType.Id)) + System.Environment.NewLine;
        }
    }
}
