// Stand-in for Cinemachine's CinemachineComposer: the aim offset from the tracked object (state only).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
    }
}
