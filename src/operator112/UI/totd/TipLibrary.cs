/*
 * Asset that lists tips for the tips manager; an entry's video may be null, meaning the tip has
 * text only.
 */
using UnityEngine;
using UnityEngine.Video;

namespace com.drarezo.operator112.UI.totd
{
    [System.Serializable]
    public class TipDefinition
    {
        /// <summary>
        /// Only its file name without extension is used to build localization keys.
        /// </summary>
        public string Id;
        public VideoClip video;
    }

    [CreateAssetMenu(fileName = "TipLibrary", menuName = "ScriptableObjects/TipLibrary")]
    public class TipLibrary : ScriptableObject
    {
        public TipDefinition[] Tips;
    }
}
