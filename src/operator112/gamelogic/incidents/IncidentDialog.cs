/*
 * Holds a branching dialog of option templates keyed by id: Start returns the option with id "1",
 * and Next follows the chosen branch, 1 to 3, to the option whose id that branch names.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.General;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentDialog
    {
        private NiceDictionary<string, IncidentDialogOptionTemplate> options = new NiceDictionary<string, IncidentDialogOptionTemplate>();

        public IncidentDialog(IEnumerable<IncidentDialogOptionTemplate> dialogOptions)
        {
            foreach (var opt in dialogOptions)
                options[opt.id] = opt;
        }

        public IncidentDialogOptionTemplate Start()
        {
            return options["1"];
        }

        public IEnumerable<IncidentDialogOptionTemplate> AllOptions()
        {
            return options.Values;
        }

        /// <summary>
        /// Choice 3, 2 or 1 reads option3, option2 or option1; any other value logs a warning and
        /// follows option1. Example: choice 5 on an option whose option1 is "4" returns option "4".
        /// </summary>
        public IncidentDialogOptionTemplate Next(IncidentDialogOptionTemplate current, int choice)
        {
            string next = null;
            
            switch(choice) {
                case 3:
                    next = current.option3;
                    break;
                case 2:
                    next = current.option2;
                    break;
                case 1:
                    next = current.option1;
                    break;
                default:
                    Debug.LogWarningFormat("Invalid dialog option {0} - using default", choice);
                    next = current.option1;
                    break;
            }
            
            return options[next]; 
        }
    }
}
