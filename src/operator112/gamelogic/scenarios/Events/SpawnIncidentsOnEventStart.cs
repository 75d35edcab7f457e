/*
 * Spawns a cluster of incidents whose count grows with the city's career points. InitParams reads
 * an event name and a cost from the first parameter and divides career points by that cost. It
 * then fills the weighted incident types for that name and queues one cluster spawn. StartEvent
 * runs the same path with a fixed earthquake parameter and a cost of 1. If the count comes out at
 * zero or below, the event is stopped instead.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
  public class SpawnIncidentsOnEventStart : ScenarioEvent
  {
    public SpawnIncidentsOnEventStart(string eventId, string callId = null)
      : base(eventId, callId)
    {
    }

    public override void StartEvent()
    {
      InitParams(new EventParam[1]
      {
        new EventParam { value = "event_earthquake", x = 1f }
      });
    }

    public override ScenarioEvent InitParams(EventParam[] customParams)
    {
      string eventName = customParams[0].value;
      // The tornado event ignores the passed x and always uses a cost of 8.
      float cpIncidentCost = eventName != "event_tornado" ? customParams[0].x : 8f;
      List<GenericObjective> allObjectives = LevelDataHelper.GetLevelData().allObjectives;
      // The division is done in float and then rounded. Example: 20 career points at cost 8 gives
      // 2.5, and Mathf.RoundToInt rounds that to the even value 2. At cost 1 the count equals the
      // career points.
      int incidentCount = Mathf.RoundToInt((float) GameManager.instance.CityArea.CareerPoints / cpIncidentCost);
      // For the quarantine-check event, an in-progress mission_pand_return objective replaces the
      // computed count with exactly 2, even when career points alone would give zero.
      if (eventName == "event_checkquarantine")
      {
        foreach (GenericObjective genericObjective in allObjectives)
        {
          if (genericObjective.CompletionState == ObjectiveCompletionState.IN_PROGRESS && genericObjective.id == "mission_pand_return")
          {
            incidentCount = 2;
            break;
          }
        }
      }
      if (incidentCount <= 0)
      {
        Debug.LogWarningFormat("SpawnIncidentsOnEventStart will not spawn incident, because CareerPoints is {0} and cpIncidentCost is {1}", GameManager.instance.CityArea.CareerPoints, cpIncidentCost);
        StopScenarioEvent();
        return base.InitParams(customParams);
      }else
      {
        FillIncidentToSpawn(eventName);
        WeightedSet<IncidentType> incidentTypes = incidentsToSpawnList[eventName];
        {
          int? amount = new int?(incidentCount);
          // The whole count goes into a single cluster spawn, drawn from the weighted set just
          // filled for this event name.
          EnqueueEvent(new SpawnIncidentClusterEventAction(incidentTypes, null, 1f, amount, 0f, null));
          return base.InitParams(customParams);
        }
      }
    }

    public override int GetCallCount()
    {
      return 0;
    }
  }
}
