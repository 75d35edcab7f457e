/*
 * Forwards a mouse click on this object's collider to the tagged unit's DeployPoi call.
 */
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.units
{
    public class UnitDeployButton : MonoBehaviour
    {
        [SerializeField] private UnitTag myTag;

        private void OnMouseDown()
        {
            myTag.unit.DeployPoi();
        }
    }
}
