// Stand-in for UnityEngine's AudioSource: plays nothing, but is playing until the clip's length has passed in unscaled game time.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        bool playing, paused;
        float startTime, pausedAt, oneShotEnd = float.NegativeInfinity;

        static float Now => Time.unscaledTime;

        float Length(AudioClip c) => c.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f);

        public bool isPlaying
        {
            get
            {
                if (Now < oneShotEnd) return true;
                if (!playing || paused || clip == null || !isActiveAndEnabled) return false;
                if (loop || Now - startTime < Length(clip)) return true;
                playing = false;
                return false;
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            // A missing clip or an inactive source is ignored silently; Unity logs a warning when
            // asked to play a disabled source.
            if (clip == null || !isActiveAndEnabled) return;
            playing = true;
            paused = false;
            startTime = Now + delay;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Now + Length(clip));
        }

        public void Stop()
        {
            playing = paused = false;
            oneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!playing || paused) return;
            paused = true;
            pausedAt = Now;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startTime += Now - pausedAt;
        }
    }
}
