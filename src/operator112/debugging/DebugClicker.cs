/*
 * Moves the object along world X and Z with the W, A, S and D keys, at cameraSpeed units per
 * second.
 */
using com.drarezo.operator112.managers_;
using UnityEngine;

namespace com.drarezo.operator112.debugging
{
    public class DebugClicker : MonoBehaviour
    {
        /// <summary>
        /// In world units per second. Multiplying by Time.deltaTime makes the movement frame-rate
        /// independent; at 2 and 60 fps that is about 0.033 units per frame.
        /// </summary>
        public float cameraSpeed = 2.0f;

        // Update is called once per frame
        void Update()
        {

            // Because of the else-if, W wins when W and S are both held.
            if (InputManager.GetKey(KeyCode.W))
            {
                transform.position += new Vector3(0, 0, cameraSpeed * Time.deltaTime);
            }
            else if (InputManager.GetKey(KeyCode.S))
            {
                transform.position -= new Vector3(0, 0, cameraSpeed * Time.deltaTime);
            }

            // This check is separate from the W/S check, so diagonal moves combine. In the A/D
            // pair, A wins when both are held.
            if (InputManager.GetKey(KeyCode.A))
            {
                transform.position -= new Vector3(cameraSpeed * Time.deltaTime, 0, 0);
            }
            else if (InputManager.GetKey(KeyCode.D))
            {
                transform.position += new Vector3(cameraSpeed * Time.deltaTime, 0, 0);
            }
        }

    }

}
