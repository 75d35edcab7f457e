/*
 * Each time the object is enabled it stops the timeline, loads a WAV file from the streaming
 * assets folder, assigns it to every clip on every audio track of the director's timeline, then
 * rebuilds and plays the director.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace com.drarezo.operator112.animation
{
    public class AudioClipLoader : MonoBehaviour
    {
        public PlayableDirector director;

        private void OnEnable()
        {
            // Stopped first so the timeline does not play with the old audio while the file loads.
            director.Stop();
            StartCoroutine(LoadClip());
        }

        public IEnumerator LoadClip()
        {
            TimelineAsset timelineAsset = director.playableAsset as TimelineAsset;
            AudioClip clip = null;

            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(Application.streamingAssetsPath + "/last_duty_end.wav", AudioType.WAV);
            yield return request.SendWebRequest();

            // On a network error the warning is logged and clip stays null, and the loop below
            // still assigns that null to the clips.
            if (request.isNetworkError)
            {
                Debug.LogWarning(request.error);
            }
            else
            {
                clip = DownloadHandlerAudioClip.GetContent(request);
            }

            // Only audio tracks are changed; every clip on them gets the same loaded clip.
            foreach (TrackAsset track in timelineAsset.GetOutputTracks())
            {
                AudioTrack audioTrack = track as AudioTrack;

                if (audioTrack == null)
                {
                    continue;
                }

                var clips = audioTrack.GetClips();

                foreach (TimelineClip c in clips)
                {
                    //Get the playable asset (in this case, an AudioPlayable Asset)
                    var audAsset = c.asset as AudioPlayableAsset;
                    //Set the clip!
                    audAsset.clip = clip;
                }
            }

            director.Evaluate();
            // The graph is rebuilt so the playing director uses the newly assigned clips.
            director.RebuildGraph();
            director.Play();
        }
    }
}
