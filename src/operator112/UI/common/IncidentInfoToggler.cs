using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.UI.common
{
    public class IncidentInfoToggler : UiToggler
    {
        protected override bool ToggleCondition
        {
            get
            {
                // Not opening Incident Info if open computer terminal is still rolling
                // Kol prizigejam prie kompo, informacijos langas kurį reikia toglint būna dar nuorolintas lig galo. Kol jis ne galqje, prisjungt negalima
                return !GameManager.instance.incidentInfo.CallWindow.IsRollingConversation;
            }
        }
    }
}
