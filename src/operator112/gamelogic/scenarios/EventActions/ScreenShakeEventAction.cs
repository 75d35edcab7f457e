/*
 * Shakes the screen with a fixed strength, duration and mode by running the ScreenShake coroutine
 * on the shared coroutine runner. The mode defaults to CONSTANT. The started coroutine is stored
 * in ActionCoroutine, and the caller chooses whether WaitForFinish is set.
 */
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.visual;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class ScreenShakeEventAction : IEventAction, ICallSource
    {
        private float strength;
        private float duration;
        private ScreenShakeMode mode;

        public ScreenShakeEventAction(float strength, float duration, ScreenShakeMode mode = ScreenShakeMode.CONSTANT,
            object delayBeforeExecution = null, bool waitForFinish = false)
        {
            this.strength = strength;
            this.duration = duration;
            this.mode = mode;
            DelayBeforeExecution = delayBeforeExecution;
            WaitForFinish = waitForFinish;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(ScreenShake.ShakeCoroutine(strength, duration, mode));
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
