// Stand-in for Cinemachine's CinemachineBlenderSettings: the custom blends between named cameras.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBlenderSettings : ScriptableObject
    {
        [System.Serializable]
        public struct CustomBlend
        {
            public CinemachineBlendDefinition m_Blend;
        }

        public CustomBlend[] m_CustomBlends = new CustomBlend[0];
    }
}
