// Stand-in for Cinemachine's CinemachineTrackedDolly: the camera's place on a path (state only).
namespace Cinemachine
{
    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public CinemachinePathBase m_Path;
        public float m_PathPosition;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
    }
}
