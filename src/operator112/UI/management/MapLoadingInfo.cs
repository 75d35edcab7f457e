/*
 * Spins the loading icon clockwise at 200 degrees per second, scaled by the frame time so the
 * speed does not depend on the frame rate.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class MapLoadingInfo : MonoBehaviour
    {
        [SerializeField] private RectTransform loadingIcon;


        void Start()
        {


        }

        // Update is called once per frame
        void Update()
        {
            loadingIcon.Rotate(0f, 0f, -200 * Time.deltaTime);
        }
    }
}
