/*
 * Player camera for the city map. Init takes the grid size from the city object and replaces the
 * base minHeight with a serialized value. Update tracks drag starts, box selection while a select
 * key is held, digit keys that create unit groups, and a scroll zoom with momentum that pulls the
 * view toward the cursor. LateUpdate clamps the result and raises position and zoom events only
 * when those values changed. Zoom events drive RotateView, which tilts the child camera from
 * straight down toward 45 degrees as it descends and pulls it back along its own axis.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker;

namespace com.drarezo.operator112.cameras
{
  public class GameCamera : CityMapCamera
  {
    public const string SCROLLWHELL_INPUT = "Mouse ScrollWheel";
    public const float ZERO_ROUNDING = 0.01f;
    [SerializeField]
    private float minPositionY;
    [SerializeField]
    private float inputScrollMultiplier = 0.5f;
    [SerializeField]
    private float scrollLerp = 0.75f;
    [SerializeField]
    private float scrollClamp = 1f;
    private int tagLayer;
    private Vector3 scrollSpeed;
    private float scroll;
    private Vector3 lastMousePositionForSelection;
    public static bool mouseScrollWheelActive = true;
    protected bool moving3;
    private Vector3 lastFramePosition = Vector3.zero;
    private bool clickDownUpSteamDeck;
    private Vector3 lastMousePosition2;
    /// <summary>
    /// Compared with a squared screen distance, so 10 means a move of about 3.2 pixels.
    /// </summary>
    public static float moveDistance = 10f;

    private void Start()
    {
      this.tagLayer = LayerMask.NameToLayer("Tag");
      // Subscribed here and removed in OnDestroy, so the tilt follows every zoom event, including
      // MoveTo steps.
      this.OnZoomChanged += new MapCamera.ZoomChanged(this.RotateView);
    }

    private void OnDestroy() => this.OnZoomChanged -= new MapCamera.ZoomChanged(this.RotateView);

    /// <summary>
    /// The base Init sets minHeight from the near clip plane, so the serialized minimum must be set
    /// after it and before ResetPosition.
    /// </summary>
    public void Init()
    {
      this.InitScroll();
      CityTileMap cityGameObject = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
      this.Init(cityGameObject.gridSpanW, cityGameObject.gridSpanH, Config.instance.devConfig.cityGeometry.quadSize, 1);
      this.minHeight = this.minPositionY;
      this.ResetPosition();
    }

    public override void Enable()
    {
      base.Enable();
      this.ResetPosition();
    }

    private void Scroll()
    {
      // Wheel input is ignored over UI; zoom keys give ±0.02 per frame only when the wheel reads
      // exactly zero.
      float currentScroll = 0.0f;
      if (!EventSystem.current.IsPointerOverGameObject())
        currentScroll = InputManager.GetAxis("Mouse ScrollWheel");
      if (currentScroll == 0.0)
      {
        if (InputManager.GetKey((KeyCode) this.controlsSettings.zoomOut))
          currentScroll = -0.02f;
        else if (InputManager.GetKey((KeyCode) this.controlsSettings.zoomIn))
          currentScroll = 0.02f;
      }
      this.SetScroll(currentScroll);
      float x = 0.0f;
      float z = 0.0f;
      // The step scales with the current height, so zoom speed grows with altitude, and positive
      // scroll moves down. Example: scroll 0.5, height 100, frame 0.02 s and scrollSpeed 1 give y
      // = -1.
      float y = -(this.scroll * this.transform.position.y * Time.deltaTime * this.controlsSettings.scrollSpeed);
      // The sideways shift applies only while the new height stays strictly inside the limits; it
      // moves toward the cursor's ground offset by the same fraction as the height change.
      if ((double) this.transform.position.y + y < this.maxHeight && (double) this.transform.position.y + y > this.minHeight)
      {
        Vector2 vector2WithoutY = (this.mousePosition - this.transform.position).ToVector2WithoutY();
        x = (float) ((double) -y * vector2WithoutY.x / this.Cam.transform.position.y);
        z = (float) ((double) -y * vector2WithoutY.y / this.Cam.transform.position.y);
      }
      this.scrollSpeed = new Vector3(x, y, z);
      this.transform.Translate(this.scrollSpeed);
    }

    /// <summary>
    /// Input in the same direction adds, opposite input replaces, and no input decays by scrollLerp
    /// each frame. Example: 0.5 with lerp 0.75 becomes 0.375, then 0.281. Values under 0.01 snap to
    /// zero, and the result is bounded by ±scrollClamp.
    /// </summary>
    private void SetScroll(float currentScroll)
    {
      currentScroll *= this.inputScrollMultiplier;
      if (this.scroll > 0.0)
      {
        if (currentScroll > 0.0)
          this.scroll += currentScroll;
        else if (currentScroll < 0.0)
          this.scroll = currentScroll;
        else
          this.scroll *= this.scrollLerp;
      }
      else if (this.scroll < 0.0)
      {
        if (currentScroll < 0.0)
          this.scroll += currentScroll;
        else if (currentScroll > 0.0)
          this.scroll = currentScroll;
        else
          this.scroll *= this.scrollLerp;
      }
      else
        this.scroll = currentScroll;
      this.scroll = Mathf.Abs(this.scroll) < 0.0099999997764825821 ? 0.0f : this.scroll;
      this.scroll = Mathf.Clamp(this.scroll, -this.scrollClamp, this.scrollClamp);
    }

    public void SetLastPostionOnMousePosition()
    {
      this.lastMousePosition = new Vector3?(this.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.Cam.transform.position.y)));
    }

    public bool Moving3 => this.moving3;

    public bool Moving => this.moving;

    private void Update()
    {
      // Updated before the early return so the button state stays current while movement is
      // blocked.
      if (Input.GetMouseButtonDown(0))
        this.clickDownUpSteamDeck = true;
      if (Input.GetMouseButtonUp(0))
        this.clickDownUpSteamDeck = false;
      if (!this.Cam.enabled || this.DisableMoving)
        return;
      this.mousePosition = this.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.Cam.transform.position.y));
      // A drag starts only if the press is not over UI and the ray does not hit a Tag-layer
      // object.
      if (Input.GetMouseButtonDown(0) && this.IsMouseOverCity() && !EventSystem.current.IsPointerOverGameObject())
      {
        this.moving = true;
        this.lastMousePosition = new Vector3?(this.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.Cam.transform.position.y)));
        this.lastMousePosition2 = Input.mousePosition;
      }
      if (Input.GetMouseButtonUp(0))
      {
        this.moving = false;
        if ((bool) MonoBehaviourSingleton<SelectionManager>.instance)
          MonoBehaviourSingleton<SelectionManager>.instance.FinishSelecting();
      }
      // With the select key held, a press cancels the drag started above and begins a box
      // selection unless a UnitTag is under the cursor.
      if (SelectionManager.IsHoldsKeyToSelect())
      {
        if (Input.GetMouseButtonDown(0))
        {
          this.moving = false;
          this.lastMousePositionForSelection = this.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.Cam.transform.position.y));
          if ((MonoBehaviourSingleton<GameManager>.instance.userInput.objectOnCursor as UnitTag) == null)
            MonoBehaviourSingleton<SelectionManager>.instance.StartSelect();
        }
        else if (Input.GetMouseButton(0) || UserInput.steamDeckStatic && this.clickDownUpSteamDeck)
        {
          bool movedEnough;
          // With no stored drag start this counts as moved; otherwise the cursor must have moved
          // slightly in world space since the selection began.
          if (!this.lastMousePosition.HasValue)
          {
            movedEnough = true;
          }
          else
          {
            Vector3 vector3 = this.lastMousePositionForSelection - this.mousePosition;
            movedEnough = Vector3.SqrMagnitude(vector3) > 9.9999999747524271E-06;
          }
          if (!this.moving && movedEnough)
            MonoBehaviourSingleton<SelectionManager>.instance.Selecting();
        }
        else if (SelectionManager.IsDigitKeyDown() > 0)
          MonoBehaviourSingleton<GameManager>.instance.CreateUnitGroup(SelectionManager.IsDigitKeyDown() - 1);
      }
      this.Move();
      if (GameCamera.mouseScrollWheelActive)
        this.Scroll();
      // lastMousePosition2 changes only when a drag starts, so moving3 reports whether the cursor
      // has moved past moveDistance since then.
      bool dragged = false;
      float sqrMagnitude = Vector3.SqrMagnitude(this.lastMousePosition2 - Input.mousePosition);
      if (this.lastMousePosition.HasValue)
        dragged = (double) sqrMagnitude > (double) GameCamera.moveDistance;
      this.moving3 = dragged;
    }

    private void LateUpdate()
    {
      if (!this.Cam.enabled || this.DisableMoving)
        return;
      this.ClampCamera();
      // Events fire after clamping, so listeners see the final position; the zoom event fires only
      // when the height changed.
      if (this.transform.position != this.lastFramePosition)
        this.TriggerOnPositionChanged(this.CameraView, this.transform.position);
      if ((double) this.transform.position.y != (double) this.lastFramePosition.y)
        this.TriggerOnZoomChanged(this.transform.position.y);
      this.lastFramePosition = this.transform.position;
    }

    public override void ResetPosition()
    {
      // The rig and child camera are set back to straight down before centering; RotateView tilts
      // again on the next zoom event.
      this.transform.localRotation = Quaternion.Euler(Vector3.zero);
      this.Cam.transform.localPosition = Vector3.zero;
      this.Cam.transform.localRotation = Quaternion.Euler(new Vector3(90f, 0.0f, 0.0f));
      base.ResetPosition();
    }

    /// <summary>
    /// The angle is linear in height: 90 degrees at quadSize and 45 at quadSize / 8, clamped
    /// outside that range. Example: quadSize 80 gives slope 45/70 ≈ 0.643 and angleAtZero ≈ 38.6,
    /// so height 45 gives 67.5 degrees.
    /// </summary>
    private void RotateView(float y)
    {
      int height90 = Config.instance.devConfig.cityGeometry.quadSize;
      float height45 = Config.instance.devConfig.cityGeometry.quadSize / 8f;
      float slope = 45f / (height90 - height45);
      float angleAtZero = (float) (90.0 - height90 * (double) slope);
      float unclampedAngle = (float) ((double) slope * this.transform.position.y + angleAtZero);
      float angle = Mathf.Clamp(unclampedAngle, 45f, 90f);
      this.Cam.transform.localRotation = Quaternion.Euler(angle, 0.0f, 0.0f);
      // The camera moves back along local z by height × tan of its tilt from vertical, so at 45
      // degrees it sits back by the full height.
      float tiltTan = Mathf.Tan((90f - angle) * Mathf.Deg2Rad);
      float pullBack = tiltTan * this.transform.position.y;
      this.Cam.transform.localPosition = new Vector3(0.0f, 0.0f, -pullBack);
    }

    private bool IsMouseOverCity()
    {
      RaycastHit hitInfo;
      // True when nothing is hit or the hit object is not on the Tag layer.
      return !Physics.Raycast(this.Cam.ScreenPointToRay(Input.mousePosition), out hitInfo, float.PositiveInfinity) || hitInfo.collider.gameObject.layer != this.tagLayer;
    }

    private void DestroyColliders()
    {
      foreach (Collider component in this.GetComponents<Collider>())
        Object.Destroy(component);
    }
  }
}
