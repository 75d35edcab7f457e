/*
 * Hides the left and right objects while the city area's merged-scenes toggle reports true and
 * shows them when it reports false. It subscribes in Start and unsubscribes in OnDestroy.
 */
using com.drarezo.worldmaker.data;

using UnityEngine;

namespace com.drarezo.utilities.visual
{
    public class EmergencyBlinker : MonoBehaviour
    {
        public GameObject left;
        public GameObject right;

        // Start is called before the first frame update
        void Start()
        {
            CityArea.OnToggleMergedScenes += SetIsActive;
        }

        private void OnDestroy()
        {
            CityArea.OnToggleMergedScenes -= SetIsActive;
        }


        private void SetIsActive(bool isActive)
        {
            left.SetActive(!isActive);
            right.SetActive(!isActive);
        }
    }
}
