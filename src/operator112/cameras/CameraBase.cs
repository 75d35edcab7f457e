/*
 * Camera behaviour base: the camera is looked up lazily, first on this object, then on its
 * children, and one is added if neither has it.
 */
using UnityEngine;

namespace com.drarezo.operator112.cameras
{
  public class CameraBase : MonoBehaviour
  {
    private Camera cam;

    public Camera Cam
    {
      get
      {
        // Unity's bool conversion is also false for destroyed objects, so a destroyed camera is
        // looked up again.
        if (!(bool) this.cam)
        {
          this.cam = this.GetComponent<Camera>();
          if (!(bool) this.cam)
          {
            this.cam = this.GetComponentInChildren<Camera>();
            if (!(bool) this.cam)
              this.cam = this.gameObject.AddComponent<Camera>();
          }
        }
        return this.cam;
      }
    }

    public virtual void Enable()
    {
      this.Cam.enabled = true;
    }

    public virtual void Disable()
    {
      this.Cam.enabled = false;
    }
  }
}
