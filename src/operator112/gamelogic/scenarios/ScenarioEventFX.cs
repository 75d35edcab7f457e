/*
 * Scene singleton that plays scenario-event sounds through one AudioSource, fetching clips by path
 * from the audio library. It subscribes to both volume-change events on Start and unsubscribes on
 * destroy.
 */
using UnityEngine;
using com.drarezo.operator112.UI.menu.options;

namespace com.drarezo.operator112.gamelogic.scenarios
{
    public class ScenarioEventFX : MonoBehaviourSingleton<ScenarioEventFX>
    {
        [SerializeField] AudioSource audioSource;

        private void Start()
        {
            AudioMixer.MainVolumeChanged += AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged += AudioVolumeChanged;
            AudioVolumeChanged();
        }

        protected override void OnDestroy()
        {
            AudioMixer.MainVolumeChanged -= AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged -= AudioVolumeChanged;
            base.OnDestroy();
        }

        public void AudioVolumeChanged()
        {
            // Volume is the product of main and background levels; for example, 0.8 and 0.5 give
            // 0.4.
            audioSource.volume = AudioMixer.Main * AudioMixer.Background;
        }

        /// <summary>
        /// Each call replaces the clip on the single source, so a new sound takes over from the
        /// current one.
        /// </summary>
        public void Play(string audioFilePath, bool loop = false)
        {
            audioSource.clip = ScriptableObjectLibrary.instance.audioLibrary.Get(audioFilePath);
            audioSource.loop = loop;
            audioSource.Play();
        }

        public bool IsPlaying { get { return audioSource.isPlaying; } }
    }
}
