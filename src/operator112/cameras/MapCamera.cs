/*
 * Shared map-camera behaviour: panning by mouse drag, by keyboard or by following a target, plus
 * zoom and position change events. Subclasses supply the cursor's world point, clamping and reset.
 * Move picks one motion source per frame, checking drag, then keys, then target, and both manual
 * inputs drop the follow target. Listeners are cleared on destroy, and VerifyHandlers checks that
 * none remain hooked, except the game camera on zoom.
 */
using System;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker;
using UnityEngine;

namespace com.drarezo.operator112.cameras
{
    public abstract class MapCamera : CameraBase
    {
        public delegate void ZoomChanged(float camY);

        public delegate void PositionChanged(Rect view, Vector3 position);

        public const float WSAD_MOVEMENT_MOD = 7f;

        private float maxSpeed = 5f;

        protected ControlsOptions controlsSettings;

        protected Transform target;

        /// <summary>
        /// Cursor world point from the previous drag step, set on the left press and read by Move
        /// whenever moving is true.
        /// </summary>
        protected Vector3? lastMousePosition;

        protected bool moving;

        private Vector2 wsadMovement = Vector2.zero;

        protected Vector3 mousePosition;

        private GameObject fakeTarget;

        private ZoomChanged onZoomChangedEvent;

        private PositionChanged onPositionChangedEvent;

        /// <summary>
        /// Holds the last value passed to TriggerOnZoomChanged, and scales keyboard pan speed so
        /// that panning covers more ground at a larger distance.
        /// </summary>
        public float CurrentCameraDistance
        {
            get;
            private set;
        }

        public Rect CameraView
        {
            get;
            protected set;
        }

        public event ZoomChanged OnZoomChanged
        {
            add
            {
                onZoomChangedEvent = (ZoomChanged)Delegate.Combine(onZoomChangedEvent, value);
            }
            remove
            {
                onZoomChangedEvent = (ZoomChanged)Delegate.Remove(onZoomChangedEvent, value);
            }
        }

        public event PositionChanged OnPositionChanged
        {
            add
            {
                onPositionChangedEvent = (PositionChanged)Delegate.Combine(onPositionChangedEvent, value);
            }
            remove
            {
                onPositionChangedEvent = (PositionChanged)Delegate.Remove(onPositionChangedEvent, value);
            }
        }

        public void Follow(Transform target, float maxSpeed = 5f)
        {
            this.target = target;
            this.maxSpeed = maxSpeed;
        }

        public void Follow(Vector3 target, float maxSpeed = 5f)
        {
            // Created on first use and then only repositioned, so repeated calls reuse the same
            // hidden object as the follow target.
            if (fakeTarget == null)
            {
                fakeTarget = new GameObject();
                fakeTarget.name = "fakeTarget";
            }
            fakeTarget.transform.position = target;
            this.target = fakeTarget.transform;
            this.maxSpeed = maxSpeed;
        }

        public void TriggerOnZoomChanged(float y)
        {
            CurrentCameraDistance = y;
            if (onZoomChangedEvent != null)
            {
                onZoomChangedEvent(y);
            }
        }

        protected void TriggerOnPositionChanged(Rect view, Vector3 position)
        {
            if (onPositionChangedEvent != null)
            {
                onPositionChangedEvent(view, position);
            }
            // The tile material is notified even when no listener is subscribed.
            CityTileMaterial.OnCameraPositionChangedStatic(view, position);
        }

        public abstract Vector3 GetMousePosition();

        public abstract void ClampCamera();

        public abstract void ResetPosition();

        protected virtual void InitScroll()
        {
            controlsSettings = Singleton<Config>.instance.playerConfig.options.controls;
        }

        protected virtual void Move()
        {
            if (moving)
            {
                // Dragging translates by the change in the cursor's world point since the last
                // step, then re-reads the point, because moving the camera shifts what lies under
                // the cursor.
                Vector3 delta = lastMousePosition.Value - mousePosition;
                base.transform.Translate(delta.x, 0f, delta.z);
                lastMousePosition = GetMousePosition();
                target = null;
            }
            else if (wsadMovement.sqrMagnitude > 0.01 && UserInput.keyInputEnabled)
            {
                base.transform.Translate(wsadMovement.x * Time.deltaTime * CurrentCameraDistance, 0f, wsadMovement.y * Time.deltaTime * CurrentCameraDistance);
                target = null;
            }
            else if (target != null)
            {
                Vector3 targetPosition = new Vector3(target.position.x, base.transform.position.y, target.position.z);
                // The lerp factor maxSpeed·deltaTime closes a fraction of the remaining gap each
                // frame; for example, 5 × 0.02 s closes 10%. The camera keeps its own height.
                base.transform.position = Vector3.Lerp(base.transform.position, targetPosition, maxSpeed * Time.deltaTime);
                ClampCamera();
            }
        }

        public void SetKeyboardMovement(float x, float y)
        {
            wsadMovement.x = x;
            wsadMovement.y = y;
        }

        public void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(onPositionChangedEvent, "OnPositionChanged");
            VerifyEventHandlers.VerifyUnhookedWithExpectedObjects(onZoomChangedEvent, "OnZoomChanged", MonoBehaviourSingleton<CameraManager>.instance.GameCamera);
        }

        /// <summary>
        /// Clears both invocation lists so that no subscriber is called or kept referenced after
        /// the camera is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            onPositionChangedEvent = null;
            onZoomChangedEvent = null;
        }
    }
}
