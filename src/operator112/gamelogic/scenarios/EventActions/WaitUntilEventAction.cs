/*
 * Holds the scenario until a predicate turns true, then runs an end callback. The check uses
 * Unity's WaitUntil on a coroutine that Execute starts on the shared runner.
 */
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
  public class WaitUntilEventAction : IEventAction, ICallSource
  {
    public WaitUntilEventAction(Func<bool> predicate, Action actionOnEnd = null, bool waitForFinish = true)
    {
      this.Predicate = predicate;
      this.WaitForFinish = waitForFinish;
      this.ActionOnEnd = actionOnEnd;
    }

    private Func<bool> Predicate { get; set; }

    private Action ActionOnEnd { get; set; }

    public Coroutine ActionCoroutine { get; set; }

    /// <summary>
    /// The constructor never sets this, so it stays null unless something outside assigns it.
    /// </summary>
    public object DelayBeforeExecution { get; set; }

    public bool WaitForFinish { get; private set; }

    public void Execute()
    {
      ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitUntilCoroutine());
    }

    private IEnumerator WaitUntilCoroutine()
    {
      yield return new WaitUntil(Predicate);
      ActionOnEnd();
      // One more frame passes after the callback before the coroutine ends.
      yield return null;
    }

    public void UnhookStaticEvent()
    {
            
    }

    public int GetCallCount()
    {
      return 0;
    }
  }
}
