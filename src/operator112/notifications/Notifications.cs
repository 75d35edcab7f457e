/*
 * Singleton notification popup. Show queues a ShowNotificationTask on the TaskExecuter, which
 * later calls back into DisplayUI, SetBackgroundColor and SetIcon. The accept button ends the
 * current task, which hides the popup through HideUI. Queuing leaves the display timing to the
 * executor.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.notifications
{
    public class Notifications : MonoBehaviourSingleton<Notifications>
    {
        [SerializeField] private Transform mainPanel;
        [SerializeField] private Image icon;
        [SerializeField] private Image background;
        [SerializeField] private TextMeshProUGUI mainText;
        [SerializeField] private Button acceptButton;
        [SerializeField] private TaskExecuter exec;
        [SerializeField] private Animator anim;

        [SerializeField] private NotificationConfig config;

        private void Start()
        {
            // Falls back to components on this GameObject when the fields are not set in the
            // inspector.
            if (exec == null)
            {
                exec = GetComponent<TaskExecuter>();
            }
            
            if (anim == null)
            {
                anim = GetComponent<Animator>();
            }
            
            ButtonAssignment.Assign(acceptButton, Close, ClickType.NORMAL, null);
        }

        protected override void OnDestroy()
        {

        }

        public void Show(string text, NotificationType type, float autoQuitTime = 0)
        {
            if (LevelDataHelper.GetLevelData() != null)
            {
                // E.g. with ShowNotificationFromDutyNumber set to 3, duty 2 drops the notification
                // and duty 3 queues it.
                if (config.ShowNotificationFromDutyNumber <= LevelDataHelper.DutyNumber)
                {
                    exec.EnqueueTask(new ShowNotificationTask(text, config.GetByType(type), autoQuitTime));
                }
            }
            else
            {
                // Without level data, every notification is queued.
                exec.EnqueueTask(new ShowNotificationTask(text, config.GetByType(type), autoQuitTime));
            }
        }

        public void DisplayUI(string text)
        {
            mainPanel.gameObject.SetActive(true);
            anim.SetBool(NotificationsAnimation.Show, true);
            mainText.text = text;
        }

        private void Close()
        {
            // Ends whatever task the executor is running; the accept button uses this to dismiss
            // the notification on screen.
            if (exec && exec.CurrentTask != null)
            {
                exec.CurrentTask.TaskEnded();
            }
        }

        public void DisableUI()
        {
            mainPanel.gameObject.SetActive(false);
        }

        public void HideUI()
        {
            // Only clears the animator's show flag; the panel object itself stays active.
            anim.SetBool(NotificationsAnimation.Show, false);
        }

        public void SetBackgroundColor(Color color)
        {
            background.color = color;
        }

        public void SetIcon(Sprite sprite)
        {
            icon.sprite = sprite;
            // Resizes the icon to the sprite's native pixel size.
            icon.SetNativeSize();
        }
        
        protected override void Awake()
        {
            base.Awake();
            // The panel starts hidden until DisplayUI activates it.
            DisableUI();
        }
    }
}
