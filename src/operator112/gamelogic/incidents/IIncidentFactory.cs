/*
 * Coroutine contract for making incidents: one yields a single incident into a response holder,
 * the other generates incidents over time.
 */
using System.Collections;
using com.drarezo.utilities.templates;

namespace com.drarezo.operator112.gamelogic.incidents {
    public interface IIncidentFactory {
        IEnumerator GenerateIncident(CoroutineResponse<Incident> resultIncident);
        IEnumerator GenerateIncidentsOverTime();
    }
}
