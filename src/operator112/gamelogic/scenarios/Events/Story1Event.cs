/*
 * Queues a story call sequence built from the parameters. The order is: every call_pre value, the
 * story call c_sm_story1, its follow-up c_sm_story1b, then every call_post value. The pre calls,
 * post calls and the main story call each wait an equal slice of duty time, while the follow-up
 * waits a fixed 5 of gameplay time. All of this happens in InitParams, and StartEvent does
 * nothing.
 */
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.utilities;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
  public class Story1Event : ScenarioEvent
  {
    public Story1Event(string eventId, string callId = null)
      : base(eventId, callId)
    {
    }

    public override ScenarioEvent InitParams(storyModules.EventParam[] customParams)
    {
      // Null parameters are dropped before the names are matched, and the matching values keep
      // their order in the array.
      string[] preCalls = customParams.Where<storyModules.EventParam>((storyModules.EventParam n) => n != null).Where<storyModules.EventParam>((storyModules.EventParam n) => n.name == "call_pre").Select<storyModules.EventParam, string>((storyModules.EventParam n) => n.value).ToArray<string>();
      string[] postCalls = customParams.Where<storyModules.EventParam>((storyModules.EventParam n) => n != null).Where<storyModules.EventParam>((storyModules.EventParam n) => n.name == "call_post").Select<storyModules.EventParam, string>((storyModules.EventParam n) => n.value).ToArray<string>();
      // Duty time is split into pre + post + 2 equal parts. For example, 2 pre calls and 1 post
      // call with a duty time of 600 give 600 / 5 = 120 per delay.
      float callDelay = TimeController.DutyTime / (float) (preCalls.Length + postCalls.Length + 2);
      foreach (string preCallId in preCalls)
      {
        // Each call gets its own wait coroutine, because an enumerator is used up once it has run.
        System.Collections.IEnumerator preCoroutine = Utils.WaitByGameplayTime(callDelay);
        EnqueueEvent(new StartCallEventAction(preCallId, null, "1", preCoroutine, false, true));
      }
      string storyCallId = "c_sm_story1";
      System.Collections.IEnumerator storyCoroutine = Utils.WaitByGameplayTime(callDelay);
      // The story call and its follow-up pass true as the fifth argument, where the pre and post
      // calls pass false. The follow-up alone passes false as the last argument.
      EnqueueEvent(new StartCallEventAction(storyCallId, null, "1", storyCoroutine, true, true));
      string followUpCallId = "c_sm_story1b";
      System.Collections.IEnumerator followUpCoroutine = Utils.WaitByGameplayTime(5f);
      EnqueueEvent(new StartCallEventAction(followUpCallId, null, "1", followUpCoroutine, true, false));
      foreach (string postCallId in postCalls)
      {
        System.Collections.IEnumerator postCoroutine = Utils.WaitByGameplayTime(callDelay);
        EnqueueEvent(new StartCallEventAction(postCallId, null, "1", postCoroutine, false, true));
      }
      return base.InitParams(customParams);
    }

    public override void StartEvent()
    {
    }

    public override int GetCallCount()
    {
      // Counts only the story call and its follow-up, not the pre and post calls.
      return 2;
    }
  }
}
