/*
 * Moves a Cinemachine virtual camera along its tracked dolly path as if walking.
 * WalkDistancePercent scales the path length to a base position. The path is split into StepsCount
 * equal steps, and StepProfile, sampled at the progress within the current step, adds a forward
 * offset and a vertical aim offset. Awake caches the components, the path length and the step
 * length.
 */
using UnityEngine;
using Cinemachine;

namespace com.drarezo.utilities.visual.cinematic
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class WalkDollyController : MonoBehaviour
    {
        public float WalkAmplitude;
        public float WalkDistancePercent;

        public int StepsCount;
        public float StepAmplitude;
        public AnimationCurve StepProfile;

        private float StepDistance;
        private float WalkDistanceMax;

        private CinemachineVirtualCamera virtualCam;
        private CinemachineTrackedDolly dolly;
        private CinemachineComposer aim;

        void Awake()
        {
            virtualCam = GetComponent<CinemachineVirtualCamera>();
            dolly = virtualCam.GetCinemachineComponent<CinemachineTrackedDolly>();
            aim = virtualCam.GetCinemachineComponent<CinemachineComposer>();
            var path = dolly.m_Path;
            WalkDistanceMax = path.PathLength;
            // The Max keeps a StepsCount of 0 from dividing by zero. StepDistance is fixed here,
            // so later changes to StepsCount are ignored.
            StepDistance = WalkDistanceMax / Mathf.Max(1, (float)StepsCount);
        }

        // Update is called once per frame
        void Update()
        {
            // compute horizontal position
            float absolutePosition = WalkDistancePercent * WalkDistanceMax;
            // Example: path length 100 and 4 steps give StepDistance 25. At 0.3 the base is 30, so
            // stepPosition is 5/25 = 0.2. A curve value of 0.1 there gives path position 32.5 and
            // an aim offset of 0.1 × WalkAmplitude.
            float stepPosition = (absolutePosition % StepDistance) / StepDistance;
            dolly.m_PathPosition = absolutePosition + StepProfile.Evaluate(stepPosition) * StepDistance;

            //compute vertical position 
            aim.m_TrackedObjectOffset = new Vector3(0, WalkAmplitude * StepProfile.Evaluate(stepPosition), 0);
        }
    }
}
