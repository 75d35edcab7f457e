// Stand-in for UnityEngine.Playables' PlayableExtensions: time, duration and play state of a playable.
namespace UnityEngine.Playables
{
    /// <summary>
    /// A playable without a node reads as time 0, duration 0 and paused, and Play and Pause leave
    /// it unchanged.
    /// </summary>
    public static class PlayableExtensions
    {
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => playable.Node?.time ?? 0;
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => playable.Node?.duration ?? 0;
        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable => playable.Node?.state ?? PlayState.Paused;

        public static void Play<U>(this U playable) where U : struct, IPlayable
        {
            if (playable.Node != null) playable.Node.state = PlayState.Playing;
        }

        public static void Pause<U>(this U playable) where U : struct, IPlayable
        {
            if (playable.Node != null) playable.Node.state = PlayState.Paused;
        }
    }
}
