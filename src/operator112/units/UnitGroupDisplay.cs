/*
 * Only holds a TextMeshPro text field; it has no behavior of its own.
 */
using com.drarezo.operator112.gamelogic.tasks;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.units
{
    public class UnitGroupDisplay : MonoBehaviour
    {
        public TextMeshPro unitGroupText;
    }
}
