/*
 * A list entry for one mail. It fills the subject, sender, preview text, importance marker and
 * sender portrait from a MailInstance, and marks the mail seen when clicked. Pointer hover drives
 * an Animator highlight. All text comes from one static MailGenerator keyed by mail id, section
 * name, properties and version. The preview's preferred height becomes the collapse control's
 * maximum height, and the collapse state follows whether the mail is opened.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.UI.common;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace com.drarezo.operator112.UI.mails
{
    public class MailHeadlineLabel : ClickableListElement<MailInstance>, IPointerEnterHandler, IPointerExitHandler
    {
        private MailInstance mail;
        public TextMeshProUGUI subject;
        public TextMeshProUGUI from;
        public TextMeshProUGUI contentPreview;
        public GameObject spriteObject;
        public UiCollapse collapseCtrl;
        public PersonImageProxy PersonImage;

        /// <summary>
        /// Bit flags; hovering adds or removes only MOUSEOVER, so any other bits such as SELECTED
        /// survive.
        /// </summary>
        private MailHedlineHighlightState currentAnimationState;
        private Animator animator;
        /// <summary>
        /// Animator parameter id, hashed once and shared by all instances.
        /// </summary>
        private static int HIGHLIGHT_STATE = Animator.StringToHash("highlightState");

        private static MailGenerator mailGen = new MailGenerator();

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// A click only records the mail as seen through LevelDataHelper.
        /// </summary>
        protected override void ButtonAction()
        {
            LevelDataHelper.SetMailSeen(mail);
        }

        protected override void UpdateElementData(MailInstance mail)
        {
            
            this.mail = mail;
            subject.text = mailGen.GetMailSection(mail.id, "title", mail.subjectProperties.ToList(), mail.version);
            from.text = mailGen.GetMailSection(mail.id, "from", mail.fromProperties.ToList(), mail.version);
            contentPreview.text =
                mailGen.GetMailSection(mail.id, "body", mail.bodyProperties.ToList(), mail.version);
            spriteObject.SetActive(mail.important);
            // Measured after the preview text is set, so maxHeight matches this mail's text.
            var collapsedSize = contentPreview.GetPreferredValues();
            collapseCtrl.maxHeight = collapsedSize.y;
            // The collapse state changes only when it disagrees with isOpened, so repeated updates
            // do not replay an expand or collapse.
            if (mail.isOpened && !collapseCtrl.IsExpanded) {
                collapseCtrl.Expand();
            }
            if (!mail.isOpened && collapseCtrl.IsExpanded) {
                collapseCtrl.Collapse(false);
            }
            
            // Mails without a sender hide the portrait, so a reused entry does not keep showing a
            // previous mail's image.
            if (mail.mailData.sender != null)
            {
                PersonImage.gameObject.SetActive(true);
                PersonImage.Init(mail.mailData.sender);
            }
            else
            {
                PersonImage.gameObject.SetActive(false);
            }
            
        }

        public MailInstance GetMail()
        {
            return mail;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetHighlightState(currentAnimationState | MailHedlineHighlightState.MOUSEOVER);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetHighlightState(currentAnimationState & ~MailHedlineHighlightState.MOUSEOVER);
        }

        /// <summary>
        /// SELECTED takes priority over MOUSEOVER: for example, SELECTED with MOUSEOVER plays
        /// SELECTED, MOUSEOVER alone plays MOUSEOVER, and neither plays IDLE.
        /// </summary>
        private void SetHighlightState(MailHedlineHighlightState state)
        {
            currentAnimationState = state;
            if ((currentAnimationState & MailHedlineHighlightState.SELECTED) > 0)
            {
                animator.SetInteger(HIGHLIGHT_STATE, (int) MailHedlineAnimationState.SELECTED);
            }
            else if ((currentAnimationState & MailHedlineHighlightState.MOUSEOVER) > 0)
            {
                animator.SetInteger(HIGHLIGHT_STATE, (int) MailHedlineAnimationState.MOUSEOVER);
            }
            else
            {
                animator.SetInteger(HIGHLIGHT_STATE, (int) MailHedlineAnimationState.IDLE);
            }
        }
    }
}
