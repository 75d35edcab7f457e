/*
 * Plays a sound from the "Scenarios" folder in one of two modes. In one-shot mode it waits until
 * audio is no longer muted for a call and then plays the sound once. Otherwise it plays the sound
 * through the background event, which loops only when a stop condition was given. In that case the
 * coroutine waits on that condition and then stops the background sound. OnStopScenario stops the
 * same background sound early, but only when such a condition exists.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class PlaySoundEventAction : IEventAction, ICallSource
    {
        private const string EVENT_SOUND_FOLDER = "Scenarios";
        private string soundId;
        private bool playAsOneShoot;

        public PlaySoundEventAction(string soundId, IEnumerator whenToStopPlayingSound = null, bool playAsOneShoot = false, object delayBeforeExecution = null)
        {
            this.DelayBeforeExecution = delayBeforeExecution;
            this.soundId = soundId;
            WhenToStopPlayingSound = whenToStopPlayingSound;
            this.playAsOneShoot = playAsOneShoot;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        /// <summary>
        /// Holds the enumerator passed to the constructor. Yielding it inside the coroutine runs it
        /// as a nested coroutine, so playback stops once that enumerator completes.
        /// </summary>
        private object WhenToStopPlayingSound { get; set; }

        public bool WaitForFinish => false;

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(playAsOneShoot ? PlayAsOneShoot() : PlaySound());
        }

        public void UnhookStaticEvent()
        {

        }

        public void OnStopScenario()
        {
            if (WhenToStopPlayingSound != null)
            {
                AudioManager.instance.StopPlayingSoundBackgroundEvent();
            }
        }

        public IEnumerator PlaySound()
        {
            // Looping is enabled only when there is a stop condition. Without one, the sound is
            // expected to play through once.
            AudioManager.instance.BackgroundEvent.loop = WhenToStopPlayingSound != null;
            yield return AudioManager.instance.PlaySound(soundId, EVENT_SOUND_FOLDER, new CoroutineResponse<int>(), AudioManager.MuteReason.EVENT, true, false);
            if (WhenToStopPlayingSound != null)
            {
                // Reached only after PlaySound's own coroutine has completed, and waits for the
                // stop condition to finish.
                yield return WhenToStopPlayingSound;
                AudioManager.instance.StopPlayingSoundBackgroundEvent();
            }
        }

        public IEnumerator PlayAsOneShoot()
        {
            // Polls every frame while the CALL mute reason is active, so a one-shot sound is held
            // back during calls rather than lost.
            while (AudioManager.instance.IsMutedBy(AudioManager.MuteReason.CALL))
            {
                yield return null;
            }
            yield return AudioManager.instance.PlaySound(soundId, EVENT_SOUND_FOLDER, new CoroutineResponse<int>(), AudioManager.MuteReason.EVENT, false, true);
        }
        
        public int GetCallCount()
        {
            return 0;
        }
    }
}
