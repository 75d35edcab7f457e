using UnityEngine;

namespace com.drarezo.operator112.UI.common
{
    /// <summary>
    /// this class is needed to mark this branch in scene as a one that contains a references
    /// </summary>
    public class HelpObjectForCustomEditor : MonoBehaviour
    {
        /// <summary>
        /// Holds a white-pixel sprite so that scene branch keeps the reference.
        /// </summary>
        [SerializeField]
        public Sprite spriteWhitePixel;
    }
}
