/*
 * Defines a Timeline track bound to a TextMeshPro UGUI text whose clips reveal text letter by
 * letter. The asset copies its fields into a behaviour created for each clip. On its first
 * processed frame the behaviour picks the text and caches it: empty when clearText is set, the
 * component's current text when no key is given, or else the lookup for the key. It then shows a
 * prefix whose length grows with clip time, and writes the full text back when the clip pauses.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using LocalizationEditor;
using TMPro;

namespace com.drarezo.utilities.visual.cinematic
{
    [System.Serializable]
    [TrackClipType(typeof(DisplayTextProAsset))]
    [TrackBindingType(typeof(TextMeshProUGUI))]
    public class DisplayTextProTrack : TrackAsset 
    {
    }

    public class DisplayTextProAsset : PlayableAsset, ITimelineClipAsset
    {
        public string leTextKey = string.Empty;
        public float displayFraction = 1;
        public bool clearText = false;

        public ClipCaps clipCaps
        {
            // Clips do not blend, loop or extrapolate.
            get { return ClipCaps.None; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<DisplayTextProBehaviour>.Create(graph);
            var textBehaviour = playable.GetBehaviour();
            textBehaviour.leTextKey = leTextKey;
            textBehaviour.displayFraction = displayFraction;
            textBehaviour.clearText = clearText;
            return playable;
        }
    }

    public class DisplayTextProBehaviour : PlayableBehaviour
    {
        public string leTextKey = string.Empty;
        public float displayFraction = 1;
        public bool clearText = false;

        private TextMeshProUGUI textPro;
        private bool firstFramePlayed = false;
        private string text;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            textPro = playerData as TextMeshProUGUI;

            if (textPro == null) { return; }

            // Caching once keeps later frames from reading back the partly revealed text.
            if (!firstFramePlayed)
            {
                text = GetText(textPro);
                firstFramePlayed = true;
            }

            if (text.Length > 0)
            {
                double time = playable.GetTime();
                // Example: a 4 s clip with displayFraction 0.5 is complete at 2 s. At 1 s, 10
                // characters give fraction 0.5 and 5 characters shown.
                double duration = playable.GetDuration() * displayFraction;
                var fraction = Mathf.Clamp01((float)(time / duration));
                var strPos = Mathf.RoundToInt(fraction * text.Length);
                textPro.text = text.Substring(0, strPos);
            }
            else
            {
                textPro.text = text;
            }
        }

        private string GetText(TextMeshProUGUI textPro)
        {
            if (clearText)
            {
                return string.Empty;
            }
            else if (string.IsNullOrEmpty(leTextKey))
            {
                return textPro.text;
            }
            else
            {
                return LEManager.Get(leTextKey);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (textPro != null)
            {
                textPro.text = text;
            }
        }
    }
}
