/*
 * Holds the scenario until a coroutine response object carries a result, polling once per frame on
 * the shared coroutine runner. Execute starts the poll. The action counts as finished once both
 * the stored response and its inner responseObject are non-null.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
  public class WaitForResponseObjectEventAction<T> : IEventAction, ICallSource
  {
    private CoroutineResponse<T>   responseObject;

    public WaitForResponseObjectEventAction(ref CoroutineResponse<T> responeObject, object delayBeforeExecution = null, bool waitForFinish = true)
    {
      this.responseObject = responeObject;
      this.DelayBeforeExecution = delayBeforeExecution;
      this.WaitForFinish = waitForFinish;
    }

    public Coroutine ActionCoroutine { get; set; }

    public object DelayBeforeExecution { get; set; }

    public bool WaitForFinish { get; private set; }

    public void Execute()
    {
      ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitForResponeObject());
    }

    public void UnhookStaticEvent()
    {
            
    }

    private IEnumerator WaitForResponeObject()
    {
      while (responseObject == null)
      {
        yield return null;
      }

      // The inner responseObject is filled in elsewhere; when it turns non-null the coroutine
      // ends, and a waiting scenario moves on.
      while (responseObject.responseObject == null)
      {
        yield return null;
      }
    }

    public int GetCallCount()
    {
      return 0;
    }
  }
}
