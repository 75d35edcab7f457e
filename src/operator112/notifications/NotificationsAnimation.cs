/*
 * Caches the Animator hash of the notifications' "show" parameter.
 */
using UnityEngine;

namespace com.drarezo.operator112.notifications
{
    public static class NotificationsAnimation
    {
        public static readonly int Show = Animator.StringToHash("show");
    }
}
