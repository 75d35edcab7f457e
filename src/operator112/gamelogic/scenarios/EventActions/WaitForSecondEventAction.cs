/*
 * Pauses a scenario for a fixed span of gameplay time, with optional callbacks on either side.
 * Execute starts a coroutine on the shared runner that runs the start callback at once, waits
 * through Utils.WaitByGameplayTime, and then runs the end callback. WaitForFinish defaults to
 * true, so later actions can wait for the pause to end.
 */
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
  public class WaitForSecondEventAction : IEventAction, ICallSource
  {
    private readonly float  _timeToWait;
    private readonly Action _actionOnStart;
    private readonly Action _actionOnEnd;

    public WaitForSecondEventAction(float timeToWait, object delayBeforeExecution = null, bool waitForFinish = true, Action actionOnStart = null, Action actionOnEnd = null)
    {
      _timeToWait = timeToWait;
      DelayBeforeExecution = delayBeforeExecution;
      WaitForFinish = waitForFinish;
      _actionOnStart = actionOnStart;
      _actionOnEnd = actionOnEnd;
    }

    public Coroutine ActionCoroutine { get; set; }

    public object DelayBeforeExecution { get; set; }

    public bool WaitForFinish { get; private set; }

    public void Execute()
    {
      ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitGivenTime());
    }

    public void UnhookStaticEvent()
    {
            
    }
    
    private IEnumerator WaitGivenTime()
    {
      // Either callback may be null, and a null one is simply skipped.
      if(_actionOnStart!=null) _actionOnStart();
      yield return Utils.WaitByGameplayTime(_timeToWait);
      if(_actionOnEnd!=null) _actionOnEnd();
    }

    public int GetCallCount()
    {
      return 0;
    }
  }
}
