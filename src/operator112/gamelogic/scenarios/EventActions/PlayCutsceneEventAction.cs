/*
 * Plays a named cutscene once the call window stops rolling a conversation. If WaitForFinish is
 * set, which is the default, the coroutine also waits for the cutscene to end. The callback passed
 * to the constructor is handed to Cutscenes.RunCutscene along with the name.
 */
using System.Collections;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class PlayCutsceneEventAction : IEventAction, ICallSource
    {
        private readonly string cutsceneName;
        private readonly System.Action afterCutsceneEnd;

        public PlayCutsceneEventAction(string cutsceneName, System.Action afterCutsceneEnd = null,
            object delayBeforeExecution = null, bool waitForEnd = true)
        {
            this.cutsceneName = cutsceneName;
            this.afterCutsceneEnd = afterCutsceneEnd;
            DelayBeforeExecution = delayBeforeExecution;
            WaitForFinish = waitForEnd;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitForCutsceneEnd());
        }

        private IEnumerator WaitForCutsceneEnd()
        {
            // Delays the start until no conversation is rolling in the call window.
            yield return new WaitUntil(() => !GameManager.instance.incidentInfo.CallWindow.IsRollingConversation);

            Cutscenes.RunCutscene(cutsceneName, afterCutsceneEnd, false);

            if (WaitForFinish)
            {
                // Waits first for the instance to disappear, or to stop running when the cutscene
                // keeps its instance, then while a running instance exists.
                yield return new WaitUntil(() => Cutscenes.instance == null || !Cutscenes.instance.IsCutsceneRunning());
                yield return new WaitWhile(() => Cutscenes.instance != null && Cutscenes.instance.IsCutsceneRunning());
            }
        }

        public int GetCallCount() { return 0;}

        public void UnhookStaticEvent()
        {

        }
    }
}
