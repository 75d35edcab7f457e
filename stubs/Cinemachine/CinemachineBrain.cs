// Stand-in for Cinemachine's CinemachineBrain: sits on the real camera; nothing is blended or moved.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
    }
}
