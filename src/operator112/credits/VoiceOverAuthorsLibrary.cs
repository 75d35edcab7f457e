/*
 * ScriptableObject asset that holds voice-over author groups, each a serializable array of names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.credits
{

    public class VoiceOverAuthorsLibrary : ScriptableObject
    {
        public List<VoiceoverAuthors> voiceoverAuthors;
    }

    [System.Serializable]
    public class VoiceoverAuthors
    {
        public string[] names;
    }
}
