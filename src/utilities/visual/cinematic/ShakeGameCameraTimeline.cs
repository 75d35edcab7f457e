/*
 * Defines a Timeline track whose clips jitter a chosen object's local position around where it
 * started. The asset resolves the exposed object through the graph's resolver and copies its
 * settings into the behaviour. When the graph starts, the behaviour records the local position.
 * Each frame within the clip it adds a random offset per axis, in the range minus to plus the
 * amplitude, scaled by a strength curve chosen by mode. When the graph stops, it restores the
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace com.drarezo.utilities.visual.cinematic
{
    [TrackClipType(typeof(ShakeGameCameraAsset))]
    [Serializable]
    public class ShakeGameCameraTrack : TrackAsset
    {
    }

    public class ShakeGameCameraAsset : PlayableAsset, ITimelineClipAsset
    {
        public float strength = 0;
        public ScreenShakeMode mode;
        public ExposedReference<GameObject> shakeObject;
        public Vector3 shakeAmplitude;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.None; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<ShakeGameCameraBehaviour>.Create(graph);
            var shakeBehaviour = playable.GetBehaviour();
            shakeBehaviour.strength = strength;
            shakeBehaviour.mode = this.mode;
            // The exposed reference must resolve against this graph's resolver to find the scene
            // object.
            shakeBehaviour.shakeObject = this.shakeObject.Resolve(graph.GetResolver());
            shakeBehaviour.shakeAmplitude = this.shakeAmplitude;
            return playable;
        }
    }

    public class ShakeGameCameraBehaviour : PlayableBehaviour
    {
        public float strength = 0;
        public ScreenShakeMode mode;
        public GameObject shakeObject;
        public Vector3 shakeAmplitude;

        private Vector3 startingPosition;

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
            // Captured at graph start, not clip start, so all shakes in one graph return to the
            // same position.
            this.startingPosition = this.shakeObject.transform.localPosition;
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
            this.shakeObject.transform.localPosition = startingPosition;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // A mode without an entry in the table throws KeyNotFoundException here.
            Func<float, float, float> func = strengthModifierDictionary[this.mode];

            Vector3 amplitude;
            double time = playable.GetTime();
            double duration = playable.GetDuration();
            // Once time reaches the duration the object keeps its last offset until the graph
            // stops.
            if (time < duration)
            {
                amplitude = func(strength, (float)(time / duration)) * this.shakeAmplitude;
                this.shakeObject.transform.localPosition = new Vector3(
                         this.startingPosition.x + UnityEngine.Random.Range(-1f, 1f) * amplitude.x,
                         this.startingPosition.y + UnityEngine.Random.Range(-1f, 1f) * amplitude.y,
                         this.startingPosition.z + UnityEngine.Random.Range(-1f, 1f) * amplitude.z);
            }
        }

        /// <summary>
        /// Example with strength 2 at progress 0.25: CONSTANT gives 2, EASE_OUT 1.5, EASE_IN 0.5.
        /// EASE_IN_OUT gives 2 − 0.25 × 2 = 1.5; it is zero at both ends and peaks at progress 0.5.
        /// </summary>
        static private Dictionary<ScreenShakeMode, Func<float, float, float>> strengthModifierDictionary = new Dictionary<ScreenShakeMode, Func<float, float, float>>
        {
            { ScreenShakeMode.CONSTANT, (strength, progress) => strength },
            { ScreenShakeMode.EASE_OUT, (strength, progress) => strength - strength * progress },
            { ScreenShakeMode.EASE_IN, (strength, progress) => strength * progress },
            { ScreenShakeMode.EASE_IN_OUT, (strength, progress) => strength - Mathf.Pow((progress*2-1),2) * strength},
        };
    }
}
