/*
 * Viewport camera for the districts panel. InitCamera takes the shared viewport camera from the
 * camera manager, stores the viewport, grid, panel and district bounding box, activates it and
 * frames the districts. Each frame a ray is cast from the camera toward the cursor's world point;
 * the panel shows the tooltip of the district tag hit, or hides it when none is hit. The tag under
 * the cursor when the button is pressed is handed to the panel on release. The two centering
 * methods set Size and targetZoom to the same value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.webservices;

namespace com.drarezo.operator112.cameras
{
  public class DistrictsViewportCamera : ViewportCamera
  {
    private bool showBackGround = true;
    private DistrictsViewPanel panel;
    private DistrictDataTag currentTag;
    private Bbox bbox;

    protected void Init(
      Viewport viewport,
      int gridW,
      int gridH,
      float quadSize,
      DistrictsViewPanel panel,
      Bbox bbox)
    {
      this.Init(viewport, gridW, gridH, quadSize);
      this.bbox = bbox;
      this.panel = panel;
    }

    public static DistrictsViewportCamera InitCamera(
      Viewport viewport,
      int gridW,
      int gridH,
      float quadSize,
      DistrictsViewPanel panel,
      Bbox districtsBbox)
    {
      DistrictsViewportCamera viewportCamera = MonoBehaviourSingleton<CameraManager>.instance.ViewportCamera;
      viewportCamera.Init(viewport, gridW, gridH, quadSize, panel, districtsBbox);
      viewportCamera.gameObject.SetActive(true);
      viewportCamera.CenterOnDistricts();
      return viewportCamera;
    }

    protected override void Update()
    {
      // Nothing runs, not even the base update, until Init has supplied a viewport.
      if (!(bool) this.viewport)
        return;
      base.Update();
      this.GetAreaOnCursor(this.mousePosition);
    }

    private DistrictDataTag GetAreaOnCursor(Vector3 mousePosition)
    {
      RaycastHit hitInfo;
      // The ray is limited to the camera's culling mask, and the district tag may sit on a parent
      // of the collider that was hit.
      if (!this.panel.NotShowToolTip && this.viewport.IsMouseOver && !PopUpWindow.IsPopUpWindowActive && Physics.Raycast(this.transform.position, mousePosition - this.transform.position, out hitInfo, float.PositiveInfinity, this.Cam.cullingMask))
      {
        DistrictDataTag componentInParent = hitInfo.collider.transform.GetComponentInParent<DistrictDataTag>();
        if (componentInParent != null)
        {
          this.panel.ShowTooltip(componentInParent.GetNameText(), componentInParent.GetInfoText());
          return componentInParent;
        }
      }
      this.panel.HideTooltip();
      return null;
    }

    protected override void LmbClicked()
    {
      base.LmbClicked();
      // The tag found at press time, or null, is what LmbReleased passes on, even if the cursor
      // has moved since.
      this.currentTag = this.GetAreaOnCursor(this.mousePosition);
    }

    protected override void LmbReleased()
    {
      base.LmbReleased();
      this.panel.DistrictClicked(this.currentTag);
    }

    /// <summary>
    /// Frames the bounding box of the points: Size is the larger of half the height and half the
    /// width divided by aspect, plus 10%. Example: 60 wide, 20 tall, aspect 2 give 10 and 15, so
    /// Size is 16.5. An empty sequence makes Max throw.
    /// </summary>
    public void CenterOnGeometry(IEnumerable<Vector2> points)
    {
      float maxY = points.Max<Vector2>(p => p.y);
      float minY = points.Min<Vector2>(p => p.y);
      float maxX = points.Max<Vector2>(p => p.x);
      float minX = points.Min<Vector2>(p => p.x);
      float sizeForHeight = (float) (((double) maxY - minY) / 2.0);
      float sizeForWidth = (float) (((double) maxX - minX) / 2.0 / this.Cam.aspect);
      this.Size = (double) sizeForHeight <= (double) sizeForWidth ? sizeForWidth * 1.1f : sizeForHeight * 1.1f;
      this.transform.position = new Vector3(minX + (maxX - minX) / 2f, this.transform.position.y, minY - (minY - maxY) / 2f);
      this.ClampCamera();
      this.targetZoom = this.Size;
    }

    public void CenterOnDistricts()
    {
      // There is no 10% margin here and the width is not divided by aspect; the bbox y axis maps
      // to world z, and the panel offset moves the centre by a fraction of Size * aspect on both
      // axes.
      float halfHeight = (float) ((double) this.bbox.yMax - this.bbox.yMin) / 2f;
      float halfWidth = (float) ((double) this.bbox.xMax - this.bbox.xMin) / 2f;
      this.Size = (double) halfHeight <= (double) halfWidth ? halfWidth : halfHeight;
      this.transform.position = new Vector3(this.bbox.xMin + (this.bbox.xMax - this.bbox.xMin) / 2f + this.panel.GetCameraOffset().x * this.Size * this.Cam.aspect, this.transform.position.y, this.bbox.yMin - (this.bbox.yMin - this.bbox.yMax) / 2f + this.panel.GetCameraOffset().y * this.Size * this.Cam.aspect);
      this.ClampCamera();
      this.targetZoom = this.Size;
    }

    public void SetShowBackGround(bool _showBackGround)
    {
      this.showBackGround = _showBackGround;
      this.background.SetActive(this.showBackGround);
    }
  }
}
