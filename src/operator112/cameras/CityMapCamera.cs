/*
 * Top-down map camera over a grid of gridW by gridH quads, with two clamp modes, management and
 * duty, each with its own maximum height, x/z bounds and centre function. Init turns the field of
 * view into two tangents that convert a camera height into half the visible depth and width on the
 * ground. The clamp setters use them to fix the bounds, store a centre function and start a MoveTo
 * coroutine to the new centre. ClampCamera keeps the position inside the current bounds and
 * publishes the visible ground rectangle. DisableMoving blocks user movement while MoveTo runs.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.cameras
{
  public class CityMapCamera : MapCamera
  {
    [SerializeField]
    private float transitionTime = 1f;
    [SerializeField]
    [Range(-100f, 0.0f)]
    private float offsetAdjustment = -5f;
    public float add = 6f;
    public float add2 = 3f;
    protected int gridW;
    protected int gridH;
    protected float quadSize;
    protected float aTan;
    protected float bTan;
    protected float minHeight;
    protected float maxHeight;
    protected int border;
    private float minX;
    private float maxX;
    private float minZ;
    private float maxZ;
    private float idleDutyHeight;
    private float maxDutyHeight;
    private bool isManagement;
    private bool disableMoving;
    private Vector3 positionBeforeClamp;
    private Func<bool, Vector3> centerFunction;
    [SerializeField]
    private AnimationCurve switchMovement;
    public int addMinX;
    public int addMaxX;
    public int addMinZ;
    public int addMaxZ;

    /// <summary>
    /// Setting it true also clears moving, so a drag in progress stops at once.
    /// </summary>
    public bool DisableMoving
    {
      get => this.disableMoving;
      set
      {
        if (value)
          this.moving = false;
        this.disableMoving = value;
      }
    }

    /// <summary>
    /// Must run before the clamp setters: aTan and bTan are zero until then, and SetManagementClamp
    /// does nothing while aTan is zero. Example: a 60 degree vertical field of view gives aTan =
    /// tan 30° ≈ 0.577, and with aspect 16/9 bTan ≈ 1.026.
    /// </summary>
    protected virtual void Init(int gridW, int gridH, float quadSize, int border)
    {
      this.controlsSettings = Config.instance.playerConfig.options.controls;
      this.gridW = gridW;
      this.gridH = gridH;
      this.quadSize = quadSize;
      this.border = border;
      float halfFieldOfView = this.Cam.fieldOfView / 2f;
      this.aTan = Mathf.Tan(halfFieldOfView * ((float) Math.PI / 180f));
      this.bTan = this.aTan * this.Cam.aspect;
      this.minHeight = this.Cam.nearClipPlane + 1f;
      this.SetManagementClamp(true);
    }

    /// <summary>
    /// StopAllCoroutines cancels any transition still running before the bounds change.
    /// </summary>
    public void SetDutyClamp(bool instant = false, bool idleHeight = true)
    {
      this.StopAllCoroutines();
      // Height at which the whole grid plus border just fills the width (heightToFitWidth) or the
      // height (heightToFitHeight); for example a width of 100 with bTan 0.5 gives 100.
      float heightToFitWidth = (float) ((this.gridW + this.border * 2) * (double) this.quadSize / 2.0) / this.bTan;
      float heightToFitHeight = (float) ((this.gridH + this.border * 2) * (double) this.quadSize / 2.0) / this.aTan;
      // idleDutyHeight takes the smaller height, which fills only one axis, and maxHeight and
      // maxDutyHeight take the larger, at which the whole grid fits on both axes. Example: 100 and
      // 80 give idle 80 and max 100.
      float largerHeight = (double) heightToFitWidth <= (double) heightToFitHeight ? heightToFitHeight : heightToFitWidth;
      this.idleDutyHeight = (double) heightToFitWidth >= (double) heightToFitHeight ? heightToFitHeight : heightToFitWidth;
      this.maxDutyHeight = (double) heightToFitWidth <= (double) heightToFitHeight ? heightToFitHeight : heightToFitWidth;
      this.maxHeight = largerHeight;
      // Bounds reach border plus two quads past each grid edge; z is negative because the grid
      // spans z from 0 down to -gridH * quadSize.
      this.maxX = (float) ((this.gridW + this.border + 2) * this.quadSize);
      this.minX = (float) ((-this.border - 2) * this.quadSize);
      this.minZ = (float) ((-this.gridH - this.border - 2) * this.quadSize);
      this.maxZ = (float) ((this.border + 2) * this.quadSize);
      this.isManagement = false;
      this.centerFunction = new Func<bool, Vector3>(this.GetCameraCenterDuty);
      // The target is computed here, so idleHeight chooses whether the move ends at idleDutyHeight
      // or maxDutyHeight.
      this.StartCoroutine(this.MoveTo(this.centerFunction(idleHeight), instant));
    }

    public void SetManagementClamp(bool instant = false)
    {
      Debug.Log("SetManagementClamp");
      // aTan is still zero before Init has run; this branch leaves the bounds and position
      // unchanged.
      if (this.aTan != 0.0)
      {
        // Saved so MoveToPositionBeforeClamp can later return to where the camera was before
        // management mode.
        this.positionBeforeClamp = this.transform.position;
        this.StopAllCoroutines();
        // The width counts gridW plus one border, doubled, while the height adds a border on both
        // sides of gridH.
        float viewWidth = (float) ((this.gridW + (double) this.border) * 2.0 * this.quadSize);
        float viewHeight = (float) ((this.gridH + this.border * 2) * (double) this.quadSize);
        float heightToFitWidth = (float) (viewWidth / 2.0 / this.bTan);
        float heightToFitHeight = (float) (viewHeight / 2.0 / this.aTan);
        // Management uses the smaller height as its zoom-out limit, so one axis is always filled.
        // Example: width needs 120 and height 90, so the limit is 90.
        float smallerHeight = (double) heightToFitWidth >= (double) heightToFitHeight ? heightToFitHeight : heightToFitWidth;
        this.maxHeight = smallerHeight;
        // minX is only the addMinX offset, and the z bounds are centred on the grid's middle row
        // at -gridH * quadSize / 2; each bound is shifted by its add offset.
        this.maxX = (float) (viewWidth / 2.0) + this.addMaxX;
        this.minX = this.addMinX;
        this.minZ = (float) (-(double) this.gridH * this.quadSize / 2.0 - viewHeight / 2.0) + this.addMinZ;
        this.maxZ = (float) (-(double) this.gridH * this.quadSize / 2.0 + viewHeight / 2.0) + this.addMaxZ;
        this.isManagement = true;
        this.centerFunction = new Func<bool, Vector3>(this.GetCameraCenterManagement);
        this.StartCoroutine(this.MoveTo(this.centerFunction(true), instant));
      }
      else
        Debug.Log("SetManagementClamp aTan == 0 return");
    }

    public override void ClampCamera()
    {
      // Development switch: with it on, neither the position nor CameraView is updated.
      if (Config.instance.devConfig.validation.cameraClampOff)
        return;
      // Height is clamped first because the half depth and half width scale with it; the negative
      // offsetAdjustment shrinks both, letting the view pass the bounds by that many units.
      float height = Mathf.Clamp(this.transform.position.y, this.minHeight, this.maxHeight);
      float halfDepth = this.aTan * height + this.offsetAdjustment;
      float halfWidth = this.bTan * height + this.offsetAdjustment;
      float x;
      float min1;
      float max1;
      if (this.isManagement)
      {
        // In management mode x stays between 0 and maxX less 30% of the half width, not the full
        // half width.
        x = Mathf.Clamp(this.transform.position.x, 0.0f, this.maxX - halfWidth * 0.3f);
      }
      else
      {
        // Example: minX -20, maxX 120 and halfWidth 50 give 30..70; with halfWidth 80 the ends
        // cross (60 and 40), and SwapValues reorders them so Clamp gets a valid range.
        min1 = this.minX + halfWidth;
        max1 = this.maxX - halfWidth;
        this.SwapValues(ref min1, ref max1);
        x = Mathf.Clamp(this.transform.position.x, min1, max1);
      }
      float min2 = this.minZ + halfDepth;
      float max2 = this.maxZ - halfDepth;
      this.SwapValues(ref min2, ref max2);
      float z = Mathf.Clamp(this.transform.position.z, min2, max2);
      this.transform.position = new Vector3(x, height, z);
      // The ground rectangle under the camera at the clamped height, built from the tangents
      // without offsetAdjustment; GameCamera passes it to position listeners.
      this.CameraView = new Rect(x - this.bTan * height, z - this.aTan * height, this.bTan * height * 2f, this.aTan * height * 2f);
    }

    private void SwapValues(ref float min, ref float max)
    {
      float oldMin = min;
      if ((double) min < (double) max)
        return;
      min = max;
      max = oldMin;
    }

    /// <summary>
    /// A clamp setter must have stored centerFunction first.
    /// </summary>
    public override void ResetPosition()
    {
      this.CenterCamera();
      this.ClampCamera();
    }

    public void CenterCamera()
    {
      this.transform.position = this.centerFunction(true);
    }

    /// <summary>
    /// Uses the lower of the two fitting heights; idleHeight is ignored. Example: gridW * quadSize
    /// 100, bTan 1, half grid height 40 and aTan 0.5 give heights 100 and 80, so height 80 and x =
    /// min(100 - 80, 50) = 20, then add and add2 raise the height and shift z.
    /// </summary>
    public Vector3 GetCameraCenterManagement(bool idleHeight = true)
    {
      float x = this.gridW * this.quadSize;
      float halfHeight = this.gridH * this.quadSize / 2f;
      float heightToFitWidth = x / this.bTan;
      float heightToFitHeight = halfHeight / this.aTan;
      float height;
      if ((double) heightToFitWidth < (double) heightToFitHeight)
      {
        height = heightToFitWidth;
        x = 0.0f;
      }
      else
      {
        height = heightToFitHeight;
        x = Mathf.Min((float) (this.gridW * (double) this.quadSize - this.bTan * (double) height), (float) (this.gridW * (double) this.quadSize / 2.0));
      }
      return new Vector3(x, height + this.add, -halfHeight + this.add2);
    }

    /// <summary>
    /// Grid centre in x and z; the height comes from the last SetDutyClamp, the smaller one when
    /// idleHeight is true.
    /// </summary>
    public Vector3 GetCameraCenterDuty(bool idleHeight = true)
    {
      return new Vector3(this.gridW * this.quadSize / 2f, idleHeight ? this.idleDutyHeight : this.maxDutyHeight, -this.gridH * this.quadSize / 2f);
    }

    public void MoveToPositionBeforeClamp(bool instant)
    {
      this.StopAllCoroutines();
      this.StartCoroutine(this.MoveTo(this.positionBeforeClamp, instant));
    }

    /// <summary>
    /// The curve is sampled by elapsed seconds, not by the fraction of transitionTime.
    /// </summary>
    public IEnumerator MoveTo(Vector3 target, bool instant = false)
    {
      CityMapCamera cityMapCamera = this;
      Vector3 startPosition = cityMapCamera.transform.position;
      float time = 0.0f;
      cityMapCamera.DisableMoving = true;
      cityMapCamera.target = null;
      if (!instant)
      {
        while ((double) time < (double) cityMapCamera.transitionTime)
        {
          time += Time.deltaTime;
          cityMapCamera.transform.position = Vector3.Lerp(startPosition, target, cityMapCamera.switchMovement.Evaluate(time));
          // Listeners get every intermediate height; GameCamera re-tilts its view from this event.
          cityMapCamera.TriggerOnZoomChanged(cityMapCamera.transform.position.y);
          yield return null;
        }
      }
      // Snaps to the exact target, and this is the only step when instant. Movement is turned back
      // on only here, so a MoveTo stopped by StopAllCoroutines leaves DisableMoving true until a
      // later MoveTo finishes.
      cityMapCamera.transform.position = target;
      cityMapCamera.DisableMoving = false;
    }

    public override Vector3 GetMousePosition()
    {
      // The camera's height is used as the screen-to-world depth, which equals the distance to the
      // ground only when the camera looks straight down.
      return this.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.Cam.transform.position.y));
    }

    /// <summary>
    /// Shifts x and z by part of the height; the part is all of it at the left or bottom screen
    /// edge and none at the right or top. Example: height 50 with the cursor at 25% of the width
    /// gives xOffset 37.5; y is set to 0.
    /// </summary>
    public Vector3 GetMousePositionWithoutY()
    {
      Vector3 mousePosition = this.GetMousePosition();
      float xPercent = Input.mousePosition.x * 100f / Screen.width;
      float xOffset = mousePosition.y - mousePosition.y * xPercent / 100f;
      float yPercent = Input.mousePosition.y * 100f / Screen.height;
      float zOffset = mousePosition.y - mousePosition.y * yPercent / 100f;
      return new Vector3(mousePosition.x - xOffset, 0.0f, mousePosition.z + zOffset);
    }
  }
}
