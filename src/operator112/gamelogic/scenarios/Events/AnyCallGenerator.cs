/*
 * Queues "any" call-starting actions until the level's calls reach its anyCallLimit, and reports
 * how many it queued as its call count. With no level data it logs an error and queues nothing.
 */
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
  public class AnyCallGenerator : ScenarioEvent
  {
    private readonly int startedAnyCalls;

    public AnyCallGenerator() : base(null,null)
    {
      int val = 0;
      LevelData data = LevelDataHelper.GetLevelData();

      if (data != null)
      {
        val = data.anyCallLimit;
      }
      else
      {
        Debug.LogError("Level data is null, any call will not be added");
        return;
      }

      // Counting starts from the calls already in the level data. With a limit of 5 and 2 existing
      // calls, 3 actions are queued and startedAnyCalls becomes 3.
      for (int i = data.GetCallCount();  i < val; i++)
      {
        startedAnyCalls++;
        EnqueueEvent(new StartCallEventAction("any",null, "1", 0f, true, true));
      }
    }

    public override void StartEvent()
    {
      
    }

    public override int GetCallCount()
    {
      return startedAnyCalls;
    }
  }
}
