/*
 * Makes the end marker of a drone route segment draggable. Holding the left button moves the
 * marker and its route point to the mouse and has the drone redraw its path.
 */
using com.drarezo.operator112.managers;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public class DroneLineEnding : MonoBehaviour, IClickable, IHoldable
    {
        private bool isDragged;
        private Drone drone;
        private Drone.DronePoint dronePoint;

        public void Initialize(Drone drone, ref Drone.DronePoint dronePoint)
        {
            this.drone = drone;
            // Keeps the same DronePoint object the drone holds, so setting Position here moves
            // that point in the drone's route.
            this.dronePoint = dronePoint;
        }


        public void LeftMouseButtonHeld()
        {
            transform.position = CameraManager.instance.GameCamera.GetMousePosition();
            dronePoint.Position = transform.position;
            // Redraws all segments and the closing line, including the next segment, which starts
            // at this point.
            drone.UpdatePath();
        }

        public void LeftMouseButtonReleased(IClickable newObjectOnCursor)
        {
            dronePoint.Position = transform.position;
        }

        public void LeftMouseButtonClick()
        {
        }

        public void RightMouseButtonClick()
        {
        }

        public void MouseOver()
        {
        }

        public void MouseOut()
        {
        }

        public float GetOrder()
        {
            return 200;
        }
    }
}
