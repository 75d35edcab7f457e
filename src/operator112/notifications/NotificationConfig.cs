/*
 * Asset holding the color and icon for each notification type, plus the duty number from which
 * notifications are shown.
 */
using UnityEngine;

namespace com.drarezo.operator112.notifications
{
    [CreateAssetMenu(fileName = "NotificationConfig", menuName = "ScriptableObjects/NotificationConfig")]
    public class NotificationConfig : ScriptableObject
    {
        public NotificationMessage Info;
        public NotificationMessage Success;
        public NotificationMessage Failure;

        /// <summary>
        /// While a level is loaded, Notifications.Show drops notifications if the duty number is
        /// below this value.
        /// </summary>
        public int ShowNotificationFromDutyNumber;
        public float DimAlpha;

        /// <summary>
        /// INFO, SUCCESS and FAILURE map to their messages; any other value logs a warning and
        /// returns null.
        /// </summary>
        public NotificationMessage GetByType(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.INFO: return Info;
                case NotificationType.SUCCESS: return Success;
                case NotificationType.FAILURE: return Failure;
                default: break;
            }
            Debug.LogWarningFormat("Unsupported notification type {0}", type);
            return null;
        }
    }
    
    [System.Serializable]
    public class NotificationMessage
    {
        public Color color;
        public Sprite sprite;
    }
}
