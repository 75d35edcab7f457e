/*
 * Asset holding the two transport seat sprites that UnitInfo chooses between by squad type.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    [CreateAssetMenuAttribute(fileName = "UnitInfoIcons", menuName = "ScriptableObjects/UnitInfoIcons")]
    public class UnitInfoIcons : ScriptableObject
    {
        public Sprite medicalTransport;
        public Sprite policeTransport;
    }
}
