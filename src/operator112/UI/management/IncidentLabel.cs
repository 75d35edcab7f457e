/*
 * A label for one incident. It shows the incident type's id, and a click asks the DutySummary
 * singleton to show that incident's details.
 */
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using TMPro;


namespace com.drarezo.operator112.UI.management
{
    public class IncidentLabel : Label
    {
        public Text incidentIdText;

        private IncidentInstance incident;
        public void SetIncident(IncidentInstance incident)
        {
            // The incident is kept so the click handler can pass it on.
            this.incident = incident;
            incidentIdText.text = incident.Type.id;
        }

        protected override void ButtonAction()
        {
            MonoBehaviourSingleton<DutySummary>.instance.DisplayIncidentDetails(incident);
        }
    }
}
