/*
 * Plays the menu's sounds. The short effect sources play on demand, while the looping background
 * and music sources fade toward target levels that callers set. Each looping source's volume is a
 * fade level kept here multiplied by a mixer level taken from the static AudioMixer. Start
 * subscribes to the mixer's Main, Ambient and Background change events, and Update moves the fades
 * each frame and reapplies both products. The object survives scene loads, so the same sources
 * keep playing from one scene to the next.
 */
using UnityEngine;
using com.drarezo.operator112.UI.menu.options;
using System;

namespace com.drarezo.operator112.UI.menu
{
    public class MenuAudio : MonoBehaviourSingleton<MenuAudio>
    {
        [SerializeField] AudioSource audioSourceBackground;
        [SerializeField] AudioSource audioSourceMusic;
        [SerializeField] AudioClip menuAudioClip;
        [SerializeField] AudioSource audioSourceButtonClick;
        [SerializeField] AudioSource audioSourcePanelShow;
        [SerializeField] AudioSource audioSourcePanelHide;
        [SerializeField] AudioSource audioSourceClickWrong;
        [SerializeField] AudioSource audioSourceClickBuy;

        /// <summary>
        /// Mixer-side multipliers, refreshed in AudioVolumeChanged; both are Main times Ambient.
        /// </summary>
        float musicMixerVolume;
        float backgroundMixerVolume;

        /// <summary>
        /// Fade levels in 0..1 that Update moves toward the targets. They start at 0, so music and
        /// background stay silent until SetMusicVolume or SetBackgroundVolume gives them a nonzero
        /// target.
        /// </summary>
        float musicGameVolume;
        float backgroundGameVolume;

        float musicTargetVolume;
        float backgroundTargetVolume;

        void Start()
        {
            AudioMixer.MainVolumeChanged += AudioVolumeChanged;
            AudioMixer.AmbientVolumeChanged += AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged += AudioVolumeChanged;

            // Applies the current mixer values once, because the events only fire on later
            // changes.
            AudioVolumeChanged();

            DontDestroyOnLoad(gameObject);
        }

        void Update()
        {
            // Each step is Time.deltaTime, so a fade moves about one unit per second: going from 0
            // to a target of 1 takes roughly a second at any frame rate.
            if (musicGameVolume > musicTargetVolume)
            {
                musicGameVolume -= Time.deltaTime;
            }
            else if (musicGameVolume < musicTargetVolume)
            {
                musicGameVolume += Time.deltaTime;
            }

            if (backgroundGameVolume > backgroundTargetVolume)
            {
                backgroundGameVolume -= Time.deltaTime;
            }
            else if (backgroundGameVolume < backgroundTargetVolume)
            {
                backgroundGameVolume += Time.deltaTime;
            }

            // Keeps the fade levels within 0..1 even if a caller sets a target outside that range.
            musicGameVolume = Mathf.Clamp(musicGameVolume, 0, 1);
            backgroundGameVolume = Mathf.Clamp(backgroundGameVolume, 0, 1);

            CalculateBackgroundVolume();
            CalculateMusicVolume();
        }

        /// <summary>
        /// The effect sources have no fade, so their volume is Main times Background set directly;
        /// for example Main 0.8 and Background 0.5 give 0.4. The two looping sources are then
        /// recomputed with the new multipliers.
        /// </summary>
        public void AudioVolumeChanged()
        {
            musicMixerVolume = AudioMixer.Main * AudioMixer.Ambient;
            backgroundMixerVolume = AudioMixer.Main * AudioMixer.Ambient;

            audioSourceButtonClick.volume = AudioMixer.Main * AudioMixer.Background;
            audioSourcePanelHide.volume = AudioMixer.Main * AudioMixer.Background;
            audioSourcePanelShow.volume = AudioMixer.Main * AudioMixer.Background;
            audioSourceClickBuy.volume = AudioMixer.Main * AudioMixer.Background;
            audioSourceClickWrong.volume = AudioMixer.Main * AudioMixer.Background;

            CalculateBackgroundVolume();
            CalculateMusicVolume();
        }

        public void CalculateBackgroundVolume()
        {
            audioSourceBackground.volume = backgroundGameVolume * backgroundMixerVolume;
        }

        public void CalculateMusicVolume()
        {
            audioSourceMusic.volume = musicGameVolume * musicMixerVolume;
        }

        public void SetBackgroundVolume(float value, bool immediately = false)
        {
            backgroundTargetVolume = value;

            // Skips the fade: the level jumps to the target now, so Update has nothing left to
            // move.
            if (immediately)
            {
                backgroundGameVolume = value;
            }
        }

        public void SetMusicVolume(float value, bool immediately = false)
        {
            musicTargetVolume = value;

            if (immediately)
            {
                musicGameVolume = value;
            }
        }

        public void PauseAmbient()
        {
            audioSourceBackground.Pause();
        }

        public void UnPauseAmbient()
        {
            audioSourceBackground.UnPause();
        }

        public void SetMusic(AudioClip clip)
        {
            // Assigning a clip and then calling Play starts it from the beginning, even if the
            // same clip was already playing.
            audioSourceMusic.clip = clip;
            audioSourceMusic.Play();
        }

        public void SetMainMusic()
        {
            audioSourceMusic.clip = menuAudioClip;
            audioSourceMusic.Play();
        }

        public void ButtonClicked(Func<bool> playCondition = null)
        {
            // A null condition means the sound always plays; otherwise it plays only when the
            // condition returns true.
            if (playCondition == null || playCondition())
            {
                audioSourceButtonClick.Play();
            }
        }

        public void PanelShowed()
        {
            audioSourcePanelShow.Play();
        }

        public void PanelHide()
        {
            audioSourcePanelHide.Play();
        }

        public void WrongClick(Func<bool> playCondition = null)
        {
            if (playCondition == null || playCondition())
            {
                audioSourceClickWrong.Play();
            }
        }

        public void BuyClick(Func<bool> playCondition = null)
        {
            if (playCondition == null || playCondition())
            {
                audioSourceClickBuy.Play();
            }
        }
    }
}
