// Stand-in for UnityEngine.Video's VideoPlayer: shows nothing; prepares on the next frame, plays for the clip's length in unscaled game time and raises its events then. A url source has length 0 and ends on the next frame.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        VideoClip _clip;
        string _url;
        bool preparing, ticking;
        float lastTick;

        public VideoClip clip { get => _clip; set { _clip = value; Unprepare(); } }
        public string url { get => _url; set { _url = value; Unprepare(); } }
        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Texture texture => isPrepared ? (Texture)targetTexture : null;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => source == VideoSource.Url ? 0 : _clip != null ? _clip.length : 0;
        /// <summary>
        /// Unity reports the url media's own frame rate; this stub always gives 30 for a url source
        /// or when no clip is set.
        /// </summary>
        public double frameRate => source == VideoSource.Url || _clip == null ? 30 : _clip.frameRate;
        public long frame => (long)System.Math.Floor(time * frameRate + 1e-6);

        bool HasSource => source == VideoSource.Url ? !string.IsNullOrEmpty(_url) : _clip != null;

        void Unprepare()
        {
            isPrepared = isPlaying = preparing = false;
            time = 0;
        }

        public void Prepare()
        {
            if (isPrepared || !HasSource) return;
            preparing = true;
            StartTicking();
        }

        public void Play()
        {
            if (!HasSource) return;
            isPlaying = true;
            if (!isPrepared) preparing = true;
            StartTicking();
        }

        public void Pause()
        {
            if (!HasSource) return;
            if (!isPrepared) preparing = true;
            isPlaying = false;
        }

        public void Stop()
        {
            Unprepare();
            StopTicking();
        }

        /// <summary>
        /// Unity enables the audio track and routes it to the AudioSource; here both calls do
        /// nothing, so no sound plays.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        void StartTicking()
        {
            if (ticking) return;
            ticking = true;
            lastTick = Time.unscaledTime;
            Host.FrameStarted += Tick;
        }

        void StopTicking()
        {
            ticking = false;
            Host.FrameStarted -= Tick;
        }

        void Tick()
        {
            try { Advance(); } catch (System.Exception e) { Debug.LogException(e); }
        }

        void Advance()
        {
            if (this == null) { StopTicking(); return; }
            float now = Time.unscaledTime, dt = now - lastTick;
            lastTick = now;
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying) return;
            time += dt;
            if (time < length) return;
            if (isLooping) time = length > 0 ? time % length : 0;
            else
            {
                time = length;
                isPlaying = false;
                StopTicking();
            }
            loopPointReached?.Invoke(this);
        }
    }
}
