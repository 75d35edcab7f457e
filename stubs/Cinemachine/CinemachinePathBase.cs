// Stand-in for Cinemachine's CinemachinePathBase: a path's extent in its units and its length.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        public abstract float MaxPos { get; }
        public abstract float PathLength { get; }

        public float MaxUnit(PositionUnits units)
        {
            switch (units)
            {
                case PositionUnits.Distance: return PathLength;
                case PositionUnits.Normalized: return 1f;
                default: return MaxPos;
            }
        }
    }
}
