/*
 * Orthographic top-down camera that renders into a UI Viewport's RawImage. Init sizes the map from
 * the grid, creates a render texture matching the panel and resets the view. Each Update then
 * eases zoom toward a target set by the scroll wheel, reads the cursor's world point, calls the
 * left and right mouse hooks for subclasses, pans and clamps. The background quad is rescaled
 * whenever Size is set, so it covers the view at its texture's aspect ratio.
 */
using com.drarezo.operator112.managers;
using UnityEngine;

namespace com.drarezo.operator112.cameras
{
    public class ViewportCamera : MapCamera
    {
        private const float MIN_VIEWPORT_SIZE = 1f;

        [SerializeField]
        protected GameObject background;

        protected Viewport viewport;

        protected LayerMask viewportMask;

        private Vector3 screenBotLeft = Vector3.zero;

        protected float mapWidth;

        protected float mapHeight;

        private Vector3 backgroundScale = Vector3.zero;

        /// <summary>
        /// Zoom goal in orthographic size units; ZoomLerp moves Size toward it and ClampCamera
        /// limits the result.
        /// </summary>
        protected float targetZoom;

        /// <summary>
        /// Margin allowed beyond the map edge; with the 0 set in Init, clamping keeps the view
        /// inside the map.
        /// </summary>
        private float viewportOffset;

        /// <summary>
        /// Largest orthographic size at which the view still fits the map, computed by GetMaxSize.
        /// </summary>
        private float maxViewportSize;

        private float clickStart;

        private Vector3 botLeft;

        private Vector3 topRight;

        private Vector3 screenTopRight;

        private float backgroundTextureRatio;
        private RenderTexture rtLast;

        protected float Size
        {
            get
            {
                return Cam.orthographicSize;
            }
            set
            {
                // Every size change passes through here, so the background is rescaled along with
                // it.
                Cam.orthographicSize = value;
                AdjustBackground();
            }
        }

        protected virtual void Init(Viewport target, int gridW, int gridH, float quadSize)
        {
            base.InitScroll();
            // The map spans x from 0 to mapWidth and z from -mapHeight to 0, and ResetPosition and
            // ClampCamera both rely on this layout.
            mapWidth = gridW * quadSize;
            mapHeight = gridH * quadSize;
            viewportOffset = 0f;
            Cam.targetTexture = GetTargetTexture(target);
            base.transform.parent = MonoBehaviourSingleton<CameraManager>.instance.transform;
            Cam.orthographic = true;
            viewport = target;
            target.RawImage.texture = Cam.targetTexture;
            target.RawImage.color = Color.white;
            // Every layer except "ViewportOnly".
            viewportMask = ~(1 << LayerMask.NameToLayer("ViewportOnly"));
            maxViewportSize = GetMaxSize();
            screenTopRight = new Vector3(Cam.pixelWidth, Cam.pixelHeight);
            // Width-to-height ratio of the background texture, which AdjustBackground keeps when
            // scaling.
            backgroundTextureRatio = (float)background.GetComponent<Renderer>().material.mainTexture.width / ((float)background.GetComponent<Renderer>().material.mainTexture.height * 1f);
            ResetPosition();
        }

        protected virtual void Update()
        {
            float axis = Mathf.Clamp(Input.GetAxis("Mouse ScrollWheel"), -0.1f, 0.1f);
            if (axis != 0f && viewport.IsMouseOver)
            {
                // A larger scroll value shrinks Size, which zooms in. For example, Size 20, axis
                // 0.1 and scrollSpeed 5 give 20 − 0.1·20·5/10 = 19.
                targetZoom = Size - axis * Size * controlsSettings.scrollSpeed / 10f;
            }
            ZoomLerp();
            mousePosition = GetMousePosition();
            if (Input.GetMouseButtonDown(0) && viewport.IsMouseOver && !moving)
            {
                LmbClicked();
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A release within 0.15 s of the press counts as a click; after a longer hold the
                // release only ends the drag.
                if (Time.time - clickStart < 0.15f)
                {
                    LmbReleased();
                }
                moving = false;
            }
            // Fires every frame while the right button is held, not just on the press, and without
            // the IsMouseOver check used for the left button.
            if (Input.GetMouseButton(1))
            {
                RmbClicked();
            }
            Move();
            ClampCamera();
        }

        public void AdjustBackground()
        {
            botLeft = Cam.ScreenToWorldPoint(screenBotLeft);
            topRight = Cam.ScreenToWorldPoint(screenTopRight);
            backgroundScale.x = Mathf.Abs(botLeft.x - topRight.x);
            backgroundScale.y = Mathf.Abs(botLeft.z - topRight.z);
            // Enlarges the shorter side so the background covers the view at the texture's aspect.
            // For example, a 40×20 view with ratio 1.5 gives 2 > 1.5, so the height becomes 40/1.5
            // ≈ 26.7.
            if (backgroundScale.x / backgroundScale.y > backgroundTextureRatio)
            {
                backgroundScale.y = backgroundScale.x / backgroundTextureRatio;
            }
            else
            {
                backgroundScale.x = backgroundScale.y * backgroundTextureRatio;
            }
            background.transform.localScale = backgroundScale;
        }

        private void ZoomLerp()
        {
            // Each frame closes 30% of the gap and stops once the gap is within 0.1, so Size ends
            // near the target rather than exactly on it.
            if (Mathf.Abs(Size - targetZoom) > 0.1f)
            {
                Size = Mathf.Lerp(Size, targetZoom, 0.3f);
            }
        }

        private RenderTexture GetTargetTexture(Viewport target)
        {
            int width = (int)target.RectTransform.rect.width;
            int height = (int)target.RectTransform.rect.height;
            // Destroys the texture this camera created last before making a new one, so repeated
            // calls do not pile up render textures.
            if (rtLast != null)
            {
                Destroy(rtLast);
                rtLast = null;
            }
            // Uses the panel rect truncated to whole pixels, with a 24-bit depth buffer.
            RenderTexture renderTexture = new RenderTexture(width, height, 24);
            renderTexture.name = "RenderTextureVieportCamera";
            rtLast = renderTexture;
            return renderTexture;
        }

        /// <summary>
        /// Maps the screen cursor to world x/z. The factor pixelsPerUnit is pixels per world unit:
        /// panel height / (2·Size). The offset is measured from the panel's pivot, which sits at the
        /// camera centre.
        /// </summary>
        public override Vector3 GetMousePosition()
        {
            Vector3 size = ((RectTransform)viewport.transform).rect.size;
            float pixelsPerUnit = size.y / (Size * 2f);
            Vector3 pixelOffset = Input.mousePosition - viewport.transform.position;
            // Dividing by lossyScale turns screen pixels into panel-local pixels before they are
            // converted to world units.
            Vector3 worldOffset = new Vector3(pixelOffset.x / viewport.transform.lossyScale.x, 0f, pixelOffset.y / viewport.transform.lossyScale.y) / pixelsPerUnit;
            return new Vector3(Cam.transform.position.x + worldOffset.x, 0f, Cam.transform.position.z + worldOffset.z);
        }

        public override void ResetPosition()
        {
            base.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
            // Centre of the map at height 50, looking straight down after the 90° x rotation.
            base.transform.position = new Vector3(mapWidth / 2f, 50f, (0f - mapHeight) / 2f);
            Size = maxViewportSize;
            ClampCamera();
            targetZoom = Size;
        }

        public override void ClampCamera()
        {
            // A minimum of 1 stops further zooming in. x and z are then limited so the view's
            // half-extents stay inside the map; for example, width 100, Size 10 and aspect 1.5
            // limit x to 15..85.
            Size = Mathf.Clamp(Size, 1f, maxViewportSize);
            float halfWidth = Size * Cam.aspect;
            float halfHeight = Size;
            float x = Mathf.Clamp(Cam.transform.position.x, halfWidth - viewportOffset, mapWidth - halfWidth + viewportOffset);
            float z = Mathf.Clamp(Cam.transform.position.z, (0f - mapHeight) + halfHeight - viewportOffset, 0f - halfHeight + viewportOffset);
            Cam.transform.position = new Vector3(x, Cam.transform.position.y, z);
        }

        protected virtual void LmbClicked()
        {
            clickStart = Time.time;
            moving = true;
            lastMousePosition = mousePosition;
        }

        protected virtual void LmbReleased()
        {
        }

        protected virtual void RmbClicked()
        {
        }

        protected float GetMaxSize()
        {
            float halfWidth = (mapWidth + viewportOffset) / 2f;
            float halfHeight = (mapHeight + viewportOffset) / 2f;
            // Fits the view along the tighter axis. For a 100×50 map, aspect 2 gives 2·25 = 50,
            // not > 50, so 25 is returned; aspect 3 gives 75 > 50, so 50/3 ≈ 16.7.
            if (Cam.aspect * halfHeight > halfWidth)
            {
                return halfWidth / Cam.aspect;
            }
            return halfHeight;
        }
    }
}
