using UnityEngine;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Associates the tutorial window position with a container of transform
    /// </summary>
    public class TutorialScreenContainer : MonoBehaviour
    {
        /// <summary>
        /// Read by TutorialPanel.InitContainers; each position may be set on only one container
        /// child.
        /// </summary>
        [SerializeField]
            private TutorialPanelScreenPositions screenPosition;

        private void Awake()
        {
            // nothing to do here
        }

        internal TutorialPanelScreenPositions GetScreenPosition()
        {
            return screenPosition;
        }
    }
}
