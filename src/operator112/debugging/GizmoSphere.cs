/*
 * Draws a wire sphere of the serialized radius at the object's position, as a scene-view gizmo.
 */
using UnityEngine;


namespace com.drarezo.operator112.debugging
{
    public class GizmoSphere : MonoBehaviour
    {
        [SerializeField] private float radius;
        public float Radius { get => radius; set => radius = value; }
        void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
