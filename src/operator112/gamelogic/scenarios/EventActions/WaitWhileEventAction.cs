/*
 * Holds the scenario while a predicate stays true, using Unity's WaitWhile on a coroutine that
 * Execute starts on the shared runner. The coroutine ends on the first frame the predicate returns
 * false.
 */
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
  public class WaitWhileEventAction : IEventAction, ICallSource
  {
    public WaitWhileEventAction(Func<bool> predicate, bool waitForFinish = true)
    {
      this.Predicate = predicate;
      this.WaitForFinish = waitForFinish;
    }

    private Func<bool> Predicate { get; set; }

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
      yield return new WaitWhile(Predicate);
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
