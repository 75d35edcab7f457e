// Stand-in for Cinemachine's CinemachinePath: waypoints in the path's local space; its length is measured along straight segments.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachinePath : CinemachinePathBase
    {
        [System.Serializable]
        public struct Waypoint
        {
            public Vector3 position;
        }

        public Waypoint[] m_Waypoints = new Waypoint[0];

        /// <summary>
        /// This stub has no looping, so MaxPos is always waypoint count minus one, unlike
        /// Cinemachine, where a looped path adds a closing segment.
        /// </summary>
        public override float MaxPos => m_Waypoints.Length == 0 ? 0f : m_Waypoints.Length - 1;

        public override float PathLength
        {
            get
            {
                float length = 0f;
                int segments = (int)MaxPos;
                for (int i = 0; i < segments; i++)
                    length += Vector3.Distance(transform.TransformPoint(m_Waypoints[i].position), transform.TransformPoint(m_Waypoints[(i + 1) % m_Waypoints.Length].position));
                return length;
            }
        }
    }
}
