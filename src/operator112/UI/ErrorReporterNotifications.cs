/*
 * Shows a localized notification for 30 seconds after an error report is sent: info on success,
 * failure otherwise. NotifyFailure does not read its WWW argument.
 */
using com.drarezo.operator112.notifications;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
	public class ErrorReporterNotifications : MonoBehaviour {
		public void NotifySuccess()
		{
			string text = LEManager.Get("text.descriptions.notif_error_sent");
			Notifications.instance.Show(text, NotificationType.INFO, 30f);

        }

		public void NotifyFailure(WWW data)
		{
			string text = LEManager.Get("text.descriptions.notif_error_error");
			Notifications.instance.Show(text, NotificationType.FAILURE, 30f);
		}
	}
}
