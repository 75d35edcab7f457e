/*
 * Shows or hides this object and its children whenever the highway map layer is toggled, listening
 * to the layer visibility event from Awake until the object is destroyed.
 */
using UnityEngine;
using com.drarezo.operator112.UI;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data.traffic;
using Pathfinding;

namespace com.drarezo.worldmaker.data
{
    public class HighwaysParent : MonoBehaviour
    {
        void Awake()
        {
            ViewData.LayerVisibilityChanged += HandleLayerChange;
        }
        void OnDestroy()
        {
            // Unsubscribing here keeps the event from holding on to this destroyed component and
            // calling into it.
            ViewData.LayerVisibilityChanged -= HandleLayerChange;
        }
        private void HandleLayerChange(MapLayer layer, bool isEnabled)
        {
            switch (layer)
            {
                // Changes to any other layer fall through and leave this object as it is.
                case MapLayer.HIGHWAY:
                    gameObject.SetActive(isEnabled);
                    break;
            }
        }
    }
}
