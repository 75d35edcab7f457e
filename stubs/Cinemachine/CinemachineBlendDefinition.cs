// Stand-in for Cinemachine's CinemachineBlendDefinition: how and how long one camera blends into another.
namespace Cinemachine
{
    [System.Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }

        public Style m_Style;
        public float m_Time;
    }
}
