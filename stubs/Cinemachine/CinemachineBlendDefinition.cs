// Stand-in for Cinemachine's CinemachineBlendDefinition: how long one camera blends into another.
namespace Cinemachine
{
    [System.Serializable]
    public struct CinemachineBlendDefinition
    {
        public float m_Time;
    }
}
