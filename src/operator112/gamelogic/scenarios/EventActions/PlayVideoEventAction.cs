/*
 * Plays a named video through the game's video manager. The coroutine then polls every frame until
 * the manager reports that no video is playing, so ActionCoroutine ends when the video ends.
 * WaitForFinish defaults to true and has a public setter.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class PlayVideoEventAction : IEventAction, ICallSource
    {
        public PlayVideoEventAction(string videoName, object delayBeforeExecution = null, bool waitForFinish = true)
        {
            VideoName = videoName;
            DelayBeforeExecution = delayBeforeExecution;
            WaitForFinish = waitForFinish;
        }

        private string VideoName { get; set; }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(PlayVideo());
        }

        private IEnumerator PlayVideo()
        {
            // Starts playback with a null second argument. IsVideoPlaying is then checked in the
            // same frame before the first yield.
            GameManager.instance.VideoManager.PlayVideo(VideoName, null);
            while (GameManager.instance.VideoManager.IsVideoPlaying())
            {
                yield return null;
            }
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
