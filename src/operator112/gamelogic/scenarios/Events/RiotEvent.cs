/*
 * Starts a riot scenario that raises three riot incidents, and the first of them is placed at the
 * hospital nearest the center of a randomly chosen city district. StartEvent looks up that
 * hospital through a coroutine. Once the lookup has a result, it calls StartRiotIncident three
 * times. Each of those calls queues a delayed spawn, then a wait for the spawned incident, then an
 * action that keeps spawning more incidents tied to that incident.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using System;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
  public class RiotEvent : ScenarioEvent
  {
    private string riotIncidentId = "rep_riot";

    public RiotEvent(string eventId, string callId)
      : base(eventId, callId)
    {
    }

    public override void StartEvent()
    {
      CityArea cityArea = GameManager.instance.CityArea;
      Vector3 centerPoint = cityArea.Districts.RandomElement<District>().CenterPoint;
      CoroutineResponse<Vector3?> response = new CoroutineResponse<Vector3?>();
      CoroutineRunner.instance.StartCoroutine(cityArea.GetClosestPoiOfType(PoiType.HOSPITAL, centerPoint, response));
      // The hospital lookup runs as a coroutine, so the riots are queued only once it has filled
      // response.responseObject, and the first one spawns there.
      EnqueueEvent(new WaitUntilEventAction(() => response.responseObject != null, () =>
      {
        StartRiotIncident(response.responseObject);
        StartRiotIncident();
        StartRiotIncident();
      }, true));
    }

    /// <summary>
    /// With a null position the spawn action gets no position, which is the case for the second and
    /// third riots. The spawn action fills the out response, and the response is then passed by ref
    /// to the two actions after it, so both work on the incident this spawn produces.
    /// </summary>
    private void StartRiotIncident(Vector3? position = null)
    {
      CoroutineResponse<Incident> response;
      // The spawn waits a random 200 to 400 of gameplay time; the float overload of Random.Range
      // includes both ends.
      EnqueueEvent(new SpawnSingleIncidentEventAction(riotIncidentId, out response, null, position, null, Utils.WaitByGameplayTime(UnityEngine.Random.Range(200f, 400f)), false, 1f));
      EnqueueEvent(new WaitForResponseObjectEventAction<Incident>(ref response, null, true));
      // The int overload of Random.Range excludes its upper bound, so the int argument here is 50
      // to 99.
      EnqueueEvent(new KeepSpawningIncidentsEventAction(incidentsToSpawnList[eventId], ref response, UnityEngine.Random.Range(50, 100)));
    }

    /// <summary>
    /// Riots start only while the incident generator allows another rep_riot incident.
    /// </summary>
    public override bool CheckPrerequisites()
    {
      if (!GameManager.instance.IncidentsGenerator.CanSpawnIncident(riotIncidentId))
        return false;
      return base.CheckPrerequisites();
    }

    public override int GetCallCount()
    {
      return 0;
    }
  }
}
