/*
 * Central audio controller: it keeps a set of mute reasons as bit flags and mutes or unmutes the
 * background, event, chatter, radio voice and call sources from them, so one reason for silence
 * cannot undo another. Start wires it to duty and management events, call window events, mixer
 * volume changes and weather time changes, then starts the radio chatter loop and begins muted for
 * the management UI. Radio voice clips are played either directly or by looking up numbered
 * variants in the audio library, and a coroutine restores sound once the playing source stops.
 * Crossfades run on the shared coroutine runner and are tracked per source, so a volume change or
 * a new crossfade can cancel them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.audio
{
    public class AudioManager : MonoBehaviourSingleton<AudioManager>
    {
        /// <summary>
        /// Each reason is its own bit, so several can be active at once in muted; all of them must
        /// be cleared before sound comes back.
        /// </summary>
        [Flags]
        public enum MuteReason
        {
            NONE = 0,
            MANAGEMENT_UI = 1,
            CALL = 1 << 1,
            TUTORIAL = 1 << 2,
            ESC_MENU = 1 << 3,
            RVOICE = 1 << 4,
            EVENT = 1 << 5,
            UNIT = 1 << 6,
            CUTSCENE = 1 << 7
        }

        private MuteReason muted = MuteReason.NONE;

        /// <summary>
        /// Pairs a running crossfade with the volume the source had when it began, so an
        /// interrupted fade can put the volume back.
        /// </summary>
        private class FadeCoroutine
        {
            public readonly Coroutine coroutine;
            public readonly float finalVolume;
            

            public FadeCoroutine(float finalVolume, Coroutine coroutine)
            {
                this.coroutine = coroutine;
                this.finalVolume = finalVolume;
            }
        }

        /// <summary>
        /// At most one tracked crossfade per source; the crossfade coroutine removes its entry when
        /// it finishes, and AudioVolumeChanged clears them all.
        /// </summary>
        private Dictionary<AudioSource, FadeCoroutine> fadeCoroutines = new Dictionary<AudioSource, FadeCoroutine>();
        
        /// <summary>
        /// Seconds of real time after a tracked one-shot radio message during which
        /// IsPlayingSameOneShotRadioMessage reports any message as already playing.
        /// </summary>
        private const float RADIO_MESSAGE_DELAY = 0.7f;

        [SerializeField]
        private AudioSource background;
        [SerializeField]
        private AudioSource backgroundEvent;
        [SerializeField]
        private AudioSource callAudio;
        [SerializeField]
        private AudioSource rvoice;
        [SerializeField]
        private AudioSource chatterAudioSource;
        [SerializeField]
        private AudioSource managementAudioSource;

        private RadioMessage lastPlayedRadioMassage;

        public RadioChatter radioChatter;
        public WeatherSound weatherSound;

        public AudioClip explosionClip;

        public AudioSource BackgroundEvent { get { return backgroundEvent; } }
        
        /// <summary>
        /// weatherSound must exist before its UpdateSounds is subscribed below. Volumes are applied
        /// once from the mixer, and the final DutyMute leaves the background sources muted under
        /// MANAGEMENT_UI until DutyStarted triggers DutyUnMute.
        /// </summary>
        private void Start()
        {
            Debug.Log("AudioManager Start");
            radioChatter = new RadioChatter(chatterAudioSource);
            weatherSound = new WeatherSound(background);

            MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(radioChatter.UpdateRadioChatter());

            rvoice.volume = 1;

            GameManager.instance.DutyStarted += DutyUnMute;
            GameManager.instance.DutyEnded += DutyMute;

            GameManager.instance.DutyStarted += ManagementMute;
            GameManager.instance.ManagementStarted += ManagementUnmute;

            CallWindow.CallStarted += CallStarted;
            CallWindow.CallPickedUp += CallPickedUp;
            CallWindow.CallEnded += CallEnded;

            CallWindow.OnCallPickUpDeadline += OnCallPickUpDeadline;

            AudioMixer.MainVolumeChanged += AudioVolumeChanged;
            AudioMixer.AmbientVolumeChanged += AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged += AudioVolumeChanged;
            AudioMixer.DialogsVolumeChanged += AudioVolumeChanged;

            Debug.Log("AudioManager Start2");

            LevelDataHelper.WeatherTimeChanged += weatherSound.UpdateSounds;

            AudioVolumeChanged();

            DutyMute();
        }

        /// <summary>
        /// Removes the subscriptions made in Start; GameManager events are skipped when its
        /// instance is already gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameManager.instance != null)
            {
                GameManager.instance.DutyStarted -= DutyUnMute;
                GameManager.instance.DutyEnded -= DutyMute;

                GameManager.instance.DutyStarted -= ManagementMute;
                GameManager.instance.ManagementStarted -= ManagementUnmute;
            }

            CallWindow.CallStarted -= CallStarted;
            CallWindow.CallPickedUp -= CallPickedUp;
            CallWindow.CallEnded -= CallEnded;

            CallWindow.OnCallPickUpDeadline -= OnCallPickUpDeadline;

            AudioMixer.MainVolumeChanged -= AudioVolumeChanged;
            AudioMixer.AmbientVolumeChanged -= AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged -= AudioVolumeChanged;
            AudioMixer.DialogsVolumeChanged -= AudioVolumeChanged;

            LevelDataHelper.WeatherTimeChanged -= weatherSound.UpdateSounds;
        }

        /// <summary>
        /// DutyStarted silences the management source and ManagementStarted brings it back; these
        /// set mute directly and do not touch the reason flags, and the duty number passed to
        /// ManagementUnmute is ignored.
        /// </summary>
        private void ManagementMute()
        {
            managementAudioSource.mute = true;
        }

        private void ManagementUnmute(int duty)
        {
            managementAudioSource.mute = false;
        }

        /// <summary>
        /// Duty end and start map onto the MANAGEMENT_UI reason, so outside a duty the background
        /// sources stay muted.
        /// </summary>
        private void DutyMute()
        {
            Mute(MuteReason.MANAGEMENT_UI);
        }

        private void DutyUnMute()
        {
            UnMute(MuteReason.MANAGEMENT_UI);
        }

        /// <summary>
        /// Tracked crossfades are stopped first because a fade left running would keep overwriting
        /// the volumes set here as it lerps. Background, event, radio voice and call sources take
        /// Main × Background, the chatter source Main × Ambient.
        /// </summary>
        public void AudioVolumeChanged()
        {
            foreach (var data in fadeCoroutines)
            {
                if (data.Value.coroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StopCoroutine(data.Value.coroutine);
                }
            }
            
            fadeCoroutines.Clear();
            
            backgroundEvent.volume = AudioMixer.Main * AudioMixer.Background;
            background.volume = AudioMixer.Main * AudioMixer.Background;
            rvoice.volume = AudioMixer.Main * AudioMixer.Background;
            callAudio.volume = AudioMixer.Main * AudioMixer.Background;
            chatterAudioSource.volume = AudioMixer.Main * AudioMixer.Ambient;
            
            SetManagementAudioVolume();
        }

        /// <summary>
        /// Management audio follows Main × Ambient but is capped at 0.6: Main 1 and Ambient 0.8
        /// give 0.6, while Main 0.5 and Ambient 0.8 give 0.4.
        /// </summary>
        private void SetManagementAudioVolume()
        {
            float musicVolume = AudioMixer.Main * AudioMixer.Ambient;
            musicVolume = musicVolume >= 0.6f ? 0.6f : musicVolume;
            managementAudioSource.volume = musicVolume;
        }

        public void CallStarted()
        {
            callAudio.Play();
        }

        /// <summary>
        /// Picking up stops the call source and adds the CALL reason; CallEnded removes it, and
        /// sound returns only if no other reason remains.
        /// </summary>
        public void CallPickedUp()
        {
            callAudio.Stop();
            Mute(MuteReason.CALL);
        }

        public void CallEnded()
        {
            UnMute(MuteReason.CALL);
        }

        private void OnCallPickUpDeadline()
        {
            callAudio.Stop();
        }

        /// <summary>
        /// True when any bit of reason is set, so a combined value matches if just one of its
        /// reasons is active.
        /// </summary>
        public bool IsMutedBy(MuteReason reason)
        {
            return (muted & reason) != 0;
        }

        public bool IsCallPlaying()
        {
            return callAudio.isPlaying;
        }

        /// <summary>
        /// Every call mutes the four background sources, whatever the reason.
        /// </summary>
        public void Mute(MuteReason reason)
        {
            muted |= reason;

            background.mute = true;
            backgroundEvent.mute = true;
            chatterAudioSource.mute = true;
            rvoice.mute = true;
            // The call source is muted only for exactly ESC_MENU; a combined value that includes
            // ESC_MENU fails this equality.
            if (reason == MuteReason.ESC_MENU)
            {
                callAudio.mute = true;
            }
        }

        /// <summary>
        /// Clears only the given bits. Example: after Mute(CALL) and Mute(ESC_MENU), UnMute(CALL)
        /// leaves ESC_MENU set, so nothing is unmuted until UnMute(ESC_MENU).
        /// </summary>
        public void UnMute(MuteReason reason)
        {
            muted = muted & ~reason;

            // Only with no reason left are the sources unmuted, the call source included.
            if (muted == MuteReason.NONE)
            {
                background.mute = false;
                backgroundEvent.mute = false;
                chatterAudioSource.mute = false;
                rvoice.mute = false;
                callAudio.mute = false;
            }
        }

        /// <summary>
        /// Reports true in two cases: within RADIO_MESSAGE_DELAY seconds of the last tracked
        /// one-shot, whatever the message, or while the radio voice source plays and message equals
        /// the last tracked one. Example: tracked at 10.0 s, a call at 10.5 s returns true; at 10.8
        /// s it depends on the second check.
        /// </summary>
        public bool IsPlayingSameOneShotRadioMessage(RadioMessage message)
        {
            // realtimeSinceStartup ignores time scale. lastMessageTime starts at 0, so this also
            // holds during the first 0.7 s of real time.
            if (Time.realtimeSinceStartup < lastMessageTime + RADIO_MESSAGE_DELAY)
            {
                return true;
            }

            if (rvoice.isPlaying && message == lastPlayedRadioMassage)
            {
                return true;
            }

            return false;
        }

        public bool IsRvoicePlaying()
        {
            return rvoice.isPlaying;
        }

        /// <summary>
        /// Set only by PlayAudio, for one-shots that carry a radio message.
        /// </summary>
        private float lastMessageTime;

        /// <summary>
        /// Mutes before playing and starts the unmute watcher only after playback has begun: the
        /// watcher polls rvoice.isPlaying, and if started earlier it would find the source idle and
        /// unmute at once. The watcher runs on this component, not on the shared coroutine runner.
        /// </summary>
        public void PlayAudio(AudioClip clip, MuteReason muteReason, bool muteBackground = true,
            bool playAsOneShot = false, RadioMessage radioMessage = null)
        {
            AudioClip audioClip = clip;

            if (muteBackground)
            {
                Mute(muteReason);
            }

            if (playAsOneShot)
            {
                if (radioMessage != null)
                {
                    lastPlayedRadioMassage = radioMessage;
                    lastMessageTime = Time.realtimeSinceStartup;
                }

                rvoice.PlayOneShot(audioClip);
            }
            else
            {
                rvoice.clip = audioClip;
                rvoice.Play();
            }

            if (muteBackground)
            {
                StartCoroutine(UnmuteOnEnd(muteReason));
            }
        }

        /// <summary>
        /// Looks up "Audio/Radio/{soundFolder}/{id}{n}" with n picked from 1 to 3, retrying until a
        /// clip is found, then plays it and writes n into resultId. A null folder becomes "voice1",
        /// because appending to null yields just the appended text.
        /// </summary>
        public IEnumerator PlaySound(string id, string soundFolder, CoroutineResponse<int> resultId,
            MuteReason muteReason, bool muteBackground = true, bool playAsOneShot = false)
        {
            if (soundFolder == null)
            {
                soundFolder += "voice1";
            }

            AudioClip audioClip = null;
            int tries = 0;
            int randomIndex = 0;

            // Up to six lookups are made: tries is compared before it is incremented, so the check
            // first passes on the seventh pass (6 > 5), which logs an error, sets resultId to 1
            // and ends without playing.
            while (audioClip == null)
            {
                if (tries++ > 5)
                {
                    Debug.LogError("No sound! " + id);
                    resultId.responseObject = 1;
                    yield break;
                }

                int randomIndex2 = UnityEngine.Random.Range(1, 4);

                // The fourth lookup always uses suffix 1, so a sound with only variant 1 is found
                // there at the latest.
                if (tries == 4)
                {
                    randomIndex2 = 1;
                }

                audioClip =
                    MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.audioLibrary.Get(
                        "Audio/Radio/" + soundFolder + "/" + id + randomIndex2);
                randomIndex = randomIndex2;
            }

            if (muteBackground)
            {
                Mute(muteReason);
            }

            if (playAsOneShot)
            {
                rvoice.PlayOneShot(audioClip);
            }
            else if (muteReason == MuteReason.EVENT)
            {
                backgroundEvent.clip = audioClip;
                backgroundEvent.Play();
            }
            else
            {
                rvoice.clip = audioClip;
                rvoice.Play();
            }

            if (muteBackground)
            {
                // Non-one-shot EVENT sounds play on the event source, so the watcher polls
                // whichever source actually plays and releases the reason when that clip ends.
                AudioSource playingSource = !playAsOneShot && muteReason == MuteReason.EVENT ? backgroundEvent : rvoice;
                StartCoroutine(UnmuteOnSourceEnd(muteReason, playingSource));
            }

            // randomIndex is the suffix of the clip that was found, telling the caller which
            // variant played.
            resultId.responseObject = randomIndex;
        }

        /// <summary>
        /// Crossfades the event source to no clip: a playing clip fades out over half a second and
        /// is replaced by null; an idle source gets a null clip at once.
        /// </summary>
        public void StopPlayingSoundBackgroundEvent()
        {
            Debug.Log("StopPlayingSoundBackgroundEvent");
            CrossFadeBetweenClips(backgroundEvent, null);
        }

        /// <summary>
        /// Checks once per frame until the radio voice source stops, then removes muteReason.
        /// </summary>
        public IEnumerator UnmuteOnEnd(MuteReason muteReason)
        {
            while (rvoice.isPlaying)
            {
                yield return null;
            }

            UnMute(muteReason);
            Debug.Log("PlaySound UnMute  = " + muteReason);
        }

        private IEnumerator UnmuteOnSourceEnd(MuteReason muteReason, AudioSource source)
        {
            while (source.isPlaying)
            {
                yield return null;
            }

            UnMute(muteReason);
            Debug.Log("PlaySound UnMute  = " + muteReason);
        }

        /// <summary>
        /// If a fade on this source is already running, it is stopped and the volume reset to the
        /// one recorded when that fade began, so the new fade does not capture a half-faded level
        /// as its target.
        /// </summary>
        public void CrossFadeBetweenClips(AudioSource audioSource, AudioClip clipToPlay)
        {
            if (fadeCoroutines.ContainsKey(audioSource))
            {
                if (fadeCoroutines[audioSource].coroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StopCoroutine(fadeCoroutines[audioSource].coroutine);
                }

                audioSource.volume = fadeCoroutines[audioSource].finalVolume;
                fadeCoroutines[audioSource] = new FadeCoroutine(audioSource.volume, MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(CrossFadeBetweenClipsCoroutine(audioSource, clipToPlay)));
            }
            else
            {
                // In both branches, when the source is idle the coroutine completes inside
                // StartCoroutine before the entry is stored, so its removal finds nothing and the
                // entry stays until the next crossfade on that source or AudioVolumeChanged.
                fadeCoroutines.Add(audioSource, new FadeCoroutine(audioSource.volume, MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(CrossFadeBetweenClipsCoroutine(audioSource, clipToPlay))));
            }
        }

        /// <summary>
        /// A playing source fades to silence over 0.5 s, switches clip, then fades back over 0.5 s
        /// to the volume it had at the start, about one second in all. An idle source just switches
        /// clip and plays.
        /// </summary>
        private IEnumerator CrossFadeBetweenClipsCoroutine(AudioSource audioSource, AudioClip clipToPlay)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.clip = clipToPlay;
                audioSource.Play();
                if (fadeCoroutines.ContainsKey(audioSource))
                {
                    fadeCoroutines.Remove(audioSource);    
                }
                yield break;
            }
            
            float finalVolume = audioSource.volume;

            yield return fadeSource(audioSource, 0.5f, 0f);

            audioSource.clip = clipToPlay;
            audioSource.Play();

            yield return fadeSource(audioSource, 0.5f, finalVolume);
            if (fadeCoroutines.ContainsKey(audioSource))
            {
                fadeCoroutines.Remove(audioSource);    
            }
        }

        /// <summary>
        /// Lerps from the current volume to endVolume using scaled Time.time, so it stalls while
        /// time scale is 0. Example: from 0.8 toward 0 over 0.5 s, after 0.25 s the volume is 0.4.
        /// </summary>
        private IEnumerator fadeSource(AudioSource sourceToFade, float duration, float endVolume = 0f)
        {
            var startTime = Time.time;
            var startVolume = sourceToFade.volume;
            while (true)
            {
                if (duration == 0)
                {
                    sourceToFade.volume = endVolume;
                    break;
                }

                var elapsed = Time.time - startTime;
                sourceToFade.volume = Mathf.Clamp01(Mathf.Lerp(startVolume, endVolume, elapsed / duration));

                // Mathf.Lerp clamps its factor at 1, so for an endVolume between 0 and 1 the
                // volume lands exactly on it once duration has passed and the loop ends.
                if (sourceToFade.volume == endVolume)
                {
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Played as a one-shot on the chatter source, so it takes that source's volume and mute
        /// state.
        /// </summary>
        public void PlayBombExplosion()
        {
            if (explosionClip != null)
            {
                chatterAudioSource.PlayOneShot(explosionClip);
            }
            else
            {
                Debug.LogError("explosion clip is null");
            }
        }
    }
}
