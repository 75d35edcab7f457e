/*
 * Waits until the call window shows the conversation with the given id, then until that call's
 * scene is ready (or its incident, when asked), and then fires a callback. Execute starts the
 * polling coroutine on the shared runner. WaitForFinish defaults to true, so the scenario can hold
 * later actions until the callback has run.
 */
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
  public class WaitForCallSceneEventAction : IEventAction, ICallSource
  {
    private string           callId;
    private Action           onCallSceneAvailable;
    private bool             waitForIncident;

    public WaitForCallSceneEventAction(string callId, Action onCallSceneAvailable, bool waitForIncident = false, object delayBeforeExecution = null, bool waitForFinish = true)
    {
      this.callId = callId;
      this.DelayBeforeExecution = delayBeforeExecution;
      this.WaitForFinish = waitForFinish;
      this.onCallSceneAvailable = onCallSceneAvailable;
      this.waitForIncident = waitForIncident;
    }
        
    public Coroutine ActionCoroutine { get; set; }

    public object DelayBeforeExecution { get; set; }

    public bool WaitForFinish { get; private set; }

    public void Execute()
    {
      ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitForCallScene());
    }
        
    public void UnhookStaticEvent()
    {
            
    }

    private IEnumerator WaitForCallScene()
    {
      // Polled once per frame. The null check on currentConv comes first so that the id comparison
      // never runs on an absent conversation.
      while (true)
      {
        if (GameManager.instance.incidentInfo.CallWindow.currentConv != null && GameManager.instance.incidentInfo.CallWindow.currentConv.id.Equals(callId))
        {
          break;
        }
        yield return null;
      }

      Debug.LogFormat("Current conversation id: {0}", GameManager.instance.incidentInfo.CallWindow.currentConv.id);

      // waitForIncident decides which call window field must become non-null before the callback
      // runs: callIncident when true, currentConversationScene otherwise.
      if (waitForIncident)
      {
        yield return new WaitWhile(() => GameManager.instance.incidentInfo.CallWindow.callIncident == null);
      }
      else
      {
        yield return new WaitWhile(() => GameManager.instance.incidentInfo.CallWindow.currentConversationScene == null);
      }

      onCallSceneAvailable?.Invoke();

      yield return null;
    }

    public int GetCallCount()
    {
      return 0;
    }
  }
}
