/*
 * Holds an inspector-assigned vehicle Image reference and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class ReinforcementsCursorVariable : MonoBehaviour
    {
        [SerializeField] public Image vehicleImage;
    }
}
