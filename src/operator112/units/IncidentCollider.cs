/*
 * Receives trigger-enter callbacks for its collider and takes no action on them.
 */
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class IncidentCollider : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
        }
    }
}
