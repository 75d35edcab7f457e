// Stand-in for UnityEngine's legacy Animation component: keeps its clips by name and which one plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        string playing;

        public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;

        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation)) return false;
            playing = animation;
            return true;
        }
    }
}
