/*
 * Switches the menu room between Cinemachine virtual cameras by giving the chosen one a high
 * priority and dropping the previous one to zero, which lets the CinemachineBrain blend between
 * them. CenterOnScreen moves from the animated idle shot to the screen camera. MakeIdle goes back
 * along a dolly track when the camera sits at the screen camera, and directly otherwise. Both run
 * as coroutines and stop any running one first. SafeMovement switches to a safe camera while a
 * physics hit blocks the straight line to the target.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.utilities.math;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class MainMenuRoomCamera : MonoBehaviour
    {
        public const int SHOW_CAM_PRIORITY = 50;

        [SerializeField] CinemachineVirtualCamera screenCamera;
        [SerializeField] CinemachineVirtualCamera safeCamera;
        [SerializeField] CinemachineVirtualCamera idleCamera;
        [SerializeField] CinemachineVirtualCamera trackCamera;
        [SerializeField] CinemachineVirtualCamera transitionCamera;

        [SerializeField] Animator idleAnimator;
        [SerializeField] float trackCameraSpeed;
        [SerializeField] CinemachineBlenderSettings blenderSettings;

        private CinemachineBrain brain;
        private CinemachineTrackedDolly track;

        CinemachineVirtualCamera current;

        void Awake()
        {

        }

        void Start()
        {
            brain = GetComponent<CinemachineBrain>();
            track = trackCamera.GetCinemachineComponent<CinemachineTrackedDolly>();

            SetCamera(idleCamera);
        }

        public void MakeIdle()
        {
            // An enabled animator means the idle shot is already running, so nothing is restarted.
            if (!idleAnimator.enabled)
            {
                StopAllCoroutines();
                StartCoroutine(BackToIdle());
            }
        }

        public void CenterOnScreen()
        {
            StopAllCoroutines();
            StartCoroutine(ShowScreen());
        }

        IEnumerator ShowScreen()
        {
            // Rewinds the dolly so a later BackByTrack starts from the beginning of the track.
            track.m_PathPosition = 0;
            idleAnimator.enabled = false;

            yield return SafeMovement(screenCamera.transform);
            SetCamera(screenCamera);
        }

        IEnumerator SafeMovement(Transform target)
        {
            Ray ray = new Ray(transform.position, target.position - transform.position);

            if (Physics.Raycast(ray, Vector3.Distance(transform.position, target.position)))
            {
                SetCamera(safeCamera);

                // Waits frame by frame, rebuilding the ray from the camera's current position,
                // until nothing blocks the line to the target.
                while (Physics.Raycast(ray, Vector3.Distance(transform.position, target.position)))
                {
                    ray = new Ray(transform.position, target.position - transform.position);
                    yield return null;
                }
            }
        }

        IEnumerator BackToIdle()
        {
            // A position within 0.0001 of the screen camera's means the screen shot was reached,
            // so the return follows the track.
            if (MathUtils.CompareVector3(transform.position, screenCamera.transform.position, 0.0001f))
            {
                yield return BackByTrack();
            }
            else
            {
                yield return SafeMovement(idleCamera.transform);
                SetCamera(idleCamera);

                idleAnimator.enabled = true;
                idleAnimator.Rebind();
            }
        }

        IEnumerator BackByTrack()
        {
            track = trackCamera.GetCinemachineComponent<CinemachineTrackedDolly>();

            float trackMax = track.m_Path.MaxUnit(track.m_PositionUnits);


            SetCamera(trackCamera);

            // Advances trackCameraSpeed per second, in the track's position units, until the end
            // of the path; a speed of zero or less never reaches it.
            while (track.m_PathPosition < trackMax)
            {
                track.m_PathPosition += trackCameraSpeed * Time.deltaTime;

                yield return null;
            }

            SetCamera(transitionCamera);

            // Waits for the length of the second custom blend so the transition can finish before
            // the idle shot takes over; this needs at least two custom blends.
            yield return new WaitForSeconds(blenderSettings.m_CustomBlends[1].m_Blend.m_Time);


            SetCamera(idleCamera);

            idleAnimator.enabled = true;
            idleAnimator.Rebind();

            track.m_PathPosition = 0;
        }

        /// <summary>
        /// Holding a reference to the current camera lets the next switch lower only that one,
        /// keeping a single camera at SHOW_CAM_PRIORITY.
        /// </summary>
        public void SetCamera(CinemachineVirtualCamera cam)
        {
			if (current != null)
			{
				current.Priority = 0;
			}

            current = cam;
            current.Priority = SHOW_CAM_PRIORITY;
        }
    }
}
