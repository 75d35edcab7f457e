/*
 * Renders one mail entry in a list and reacts to clicks on it. UpdateElementData fills the
 * subject, sender, body preview, duty day, month, importance marker, background alpha, answer
 * buttons and sender picture from a MailInstance, then CheckIfOpened expands or collapses the
 * body. On first expansion of an opened mail it spawns pooled attachment prefabs and stacks them
 * vertically, and the collapse height is recomputed from the body text and the attachment block.
 * Choosing an answer stores the option number on the mail, hides the buttons and runs the option's
 * send action through a shared MailGenerator. The InfoToggled subscription is added in setup and
 * removed on despawn, where spawned attachments return to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.utilities;
using TMPro;
using com.drarezo.operator112.gamelogic.mails;
using System.Linq;
using UnityEngine.UI;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using UnityEngine.TextCore;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.UI.mails
{
	public class MailLabel : ClickableListElement<MailInstance>
	{
		/// <summary>
		/// Tint of the importance sprite: fully opaque for an unread mail, a quarter alpha once it
		/// has been seen.
		/// </summary>
		public static readonly Color UNREAD_IMPORTANT_COLOR = Color.white;
		public static readonly Color READ_IMPORTANT_COLOR = new Color(1f, 1f, 1f, 0.25f);

		/// <summary>
		/// Pool key passed to PrefabsDatabase.Spawn for every attachment instance.
		/// </summary>
		public const string ATTACHMENT_PREFAB = "Attachment";
        /// <summary>
        /// Gap added only between consecutive attachments, never before the first one.
        /// </summary>
        public const float ATTACHMENT_SPACING = 5f;
        public const float OBJECTS_SPACING = 5f;
        
        /// <summary>
        /// Mail bound by the last UpdateElementData call; the option handlers, DeleteMail and
        /// GetMail all read it.
        /// </summary>
        private MailInstance mail;
        public TextMeshProUGUI subject;
        public TextMeshProUGUI from;
        public TextMeshProUGUI contentPreview;
        public TextMeshProUGUI dutyDayTxt;
        public TextMeshProUGUI monthTxt;
        public Image spriteObject;
        public Image mailBackground;
        public UiCollapse collapseCtrl;
        public PersonImageProxy PersonImage;
        public LayoutElement attachmentElement;
        public Button deleteBtn;

        public RectTransform answersPanelRectTransform;
        public LayoutElement answersLayoutElement;

        public Button nextTipButton;
        public GameObject nextTipGO;
        
        /// <summary>
        /// Attachments spawned for the current binding; a non-empty list means they already exist,
        /// and OnDespawnElementData empties it.
        /// </summary>
        private List<Attachment> attachments = new List<Attachment>();
        /// <summary>
        /// Static, so one generator serves every label for both text sections and send actions.
        /// </summary>
        private static MailGenerator mailGen = new MailGenerator();
        /// <summary>
        /// Prefab alpha captured in Awake, because a seen mail overwrites the alpha with 0.2 and an
        /// unseen one must get the original back.
        /// </summary>
        private float backgroundAlpha = 1f;

        /// <summary>
        /// Height counted per visible answer button; spacingButton is added only between two
        /// buttons.
        /// </summary>
        public const float buttonHeight = 35f;
        public const float spacingButton = 5f;

        protected override void ButtonAction()
        {
            // Clicking the label only flags the mail as seen; the dimmed look appears the next
            // time UpdateElementData runs with seen set.
            LevelDataHelper.SetMailSeen(mail);
        }

        private void Awake()
        {
            // The preview uses the mail sprite asset so inline sprite tags in body text can
            // resolve.
            contentPreview.spriteAsset = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailSprites;
            // Must be read before any UpdateElementData call changes the alpha.
            backgroundAlpha = mailBackground.color.a;
            ButtonAssignment.Assign(this.deleteBtn, new UnityEngine.Events.UnityAction(DeleteMail), ClickType.NORMAL);
            ButtonAssignment.Assign(this.nextTipButton, new UnityEngine.Events.UnityAction(SendNextTip), ClickType.NORMAL);
        }

        public void SendNextTip()
        {
            LevelDataHelper.SendNewTip();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // During teardown the pool singleton may already be gone, so despawning is skipped
            // then.
            if (MonoBehaviourSingleton<PrefabsDatabase>.instance != null)
            {
                foreach (Attachment attachment in attachments)
                {
                    PrefabsDatabase.Despawn(attachment.gameObject);
                }
            }
        }

        private void SelectOption1()
        {
            // Option numbers 1 to 3 map to option1 to option3; usedOption 0 means the mail is
            // still unanswered, which ShowOptions relies on.
            mail.usedOption = 1;
            MailType mailType = GameContent.instance.GetMailOfType(mail.id);
            ExecOption(mailType.option1);
        }

        private void SelectOption2()
        {
            mail.usedOption = 2;
            MailType mailType = GameContent.instance.GetMailOfType(mail.id);
            ExecOption(mailType.option2);
        }

        private void SelectOption3()
        {
            mail.usedOption = 3;
            MailType mailType = GameContent.instance.GetMailOfType(mail.id);
            ExecOption(mailType.option3);
        }

        private void AddOption(int optionId, Button button, TextMeshProUGUI textButton, MailType type)
        {
            button.gameObject.SetActive(true);
            // Localization key takes the form "mailTypes.<type id>.option<n>", for example option
            // 2 gives "mailTypes.<id>.option2".
            string text = LocalizationEditor.LEManager.Get(string.Format("{0}.{1}.option{2}", "mailTypes", type.id, optionId));
            textButton.text = text;
        }

        /// <summary>
        /// Shows a button for each option of an unanswered mail, with the option's text; the others
        /// stay hidden.
        /// </summary>
        private void ShowOptions(MailType type)
        {
            // Fixed order: index i uses child i of the answers panel and option number i + 1, so
            // the panel needs at least three children.
            MailOption[] options = { type.option1, type.option2, type.option3 };
            for (int i = 0; i < options.Length; i++)
            {
                Transform answer = answersPanelRectTransform.GetChild(i);
                answer.gameObject.SetActive(false);
                // Every button is hidden first; one is shown again only if the mail is unanswered
                // and that option exists, so after an answer all stay hidden.
                if (mail.usedOption == 0 && options[i] != null)
                {
                    AddOption(i + 1, answer.GetComponent<Button>(), answer.GetComponentInChildren<TextMeshProUGUI>(true), type);
                }
            }
        }

        private void ExecOption(MailOption option)
        {
            // The caller has already set usedOption, so this call hides every answer button before
            // the heights are recomputed.
            ShowOptions(GameContent.instance.GetMailOfType(mail.id));
            CalculateAnswersLayoutElementPreferredHeight();

            this.collapseCtrl.maxHeight = GetMaxHeight(mail);
            // Applying the new maximum at once resizes the expanded panel to the content left
            // after the buttons vanish.
            collapseCtrl.SetPerferredHeight(collapseCtrl.maxHeight);
            // An option without actionOnSend only changes the UI.
            if (option.actionOnSend != null)
            {
                mailGen.ExecActionOnSend(mail, option);
            }
        }

        public void HideAllAttachments()
        {
            for (int i = 0; i < attachments.Count; i++)
            {
                attachments[i].gameObject.SetActive(false);
            }
            // Zero preferred height lets the layout release the attachment area.
            attachmentElement.preferredHeight = 0;
        }

        protected override void OnDespawnElementData()
        {
            // Mirrors the subscription in OnSetupElementData so a despawned label stops reacting
            // to InfoToggled.
            ManagementController.InfoToggled -= CollapseMail;
            foreach (Attachment attachment in this.attachments)
            {
                // Unity's null check also catches attachment objects already destroyed.
                if (attachment.gameObject != null)
                {
                    PrefabsDatabase.Despawn(attachment.gameObject);
                }
            }
            // Emptying the list lets SpawnAttachmnents run again for the next mail bound to this
            // label.
            this.attachments.Clear();
        }

        protected override void OnSetupElementData()
        {
            ManagementController.InfoToggled += CollapseMail;
        }

        private void CollapseMail(InfoType infoType)
        {
            // Only toggling the mail info view collapses mails; other info types are ignored.
            if (infoType != InfoType.MAIL)
            {
                return;
            }

            if (this.collapseCtrl == null)
            {
                return;
            }
            this.collapseCtrl.CollapseImmediately();
        }

        protected override void UpdateElementData(MailInstance mail)
        {
            this.mail = mail;

            // A deleted mail hides the whole label and skips all rebinding, though this.mail is
            // still updated.
            if (mail.deleted)
            {
                gameObject.SetActive(false);
                return;
            }

            string mailId = mail.id;
            string versionId = mail.version;
            // Each section is looked up by mail id, section key ("title", "from", "body"), its
            // property list and the mail version.
            subject.text = mailGen.GetMailSection(mailId, "title", mail.subjectProperties.ToList(), versionId);
            from.text = mailGen.GetMailSection(mailId, "from", mail.fromProperties.ToList(), versionId);
            contentPreview.text = mailGen.GetMailSection(mailId, "body", mail.bodyProperties.ToList(), versionId);
            // The localized format string receives the duty number as its first argument.
            dutyDayTxt.text = string.Format(LocalizationEditor.LEManager.Get("text.descriptions.dutyNumber"), mail.dutyNr.ToString());
            monthTxt.text = DutyDateUtil.FormatMonthLong(mail.monthNr);
            spriteObject.gameObject.SetActive(mail.important);
            // The sprite is visible only for important mails; its alpha tells unread from read.
            spriteObject.color = !mail.seen ? UNREAD_IMPORTANT_COLOR : READ_IMPORTANT_COLOR;
            // The background is dimmed for a seen mail and restored to its original alpha for an
            // unseen one.
            if (mail.seen)
            {
                Color color = mailBackground.color;
                color = new Color(color.r, color.g, color.b, 0.2f);
                mailBackground.color = color;
            }
            else
            {
                Color color = mailBackground.color;
                mailBackground.color = new Color(color.r, color.g, color.b, backgroundAlpha);
            }
            // The mail type supplies both the answer options and the iconId used below.
            MailType mailType = GameContent.instance.GetMailOfType(mail.id);
            ShowOptions(mailType);

            CheckIfOpened(mail);

            PersonImage.gameObject.SetActive(true);
            Sprite mailIconById = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailIconLibrary.GetMailIconById(mailType.iconId);
            // With a sender, a mail-type icon takes precedence over the sender's portrait; without
            // a sender, a type that has no icon falls back to "unknown_icon".
            if (mail.mailData.sender != null)
            {
                if (mailIconById != null)
                {
                    PersonImage.Init(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailIconLibrary.GetBackground(), mailIconById, null);
                }
                else
                {
                    PersonImage.Init(mail.mailData.sender);
                }
            }
            else
            {
                if (mailIconById == null)
                {
                    mailIconById = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailIconLibrary.GetMailIconById("unknown_icon");
                }
                PersonImage.Init(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.mailIconLibrary.GetBackground(), mailIconById, null);
            }
        }

        /// <summary>
        /// Acts as a toggle: an opened mail whose panel is collapsed expands, an opened mail that
        /// is already expanded collapses, and a mail that is not opened collapses if expanded.
        /// </summary>
        private void CheckIfOpened(MailInstance mail)
        {
            if (mail.isOpened)
            {
                if (!collapseCtrl.IsExpanded)
                {
                    // Spawn attachments on first open
                    this.collapseCtrl.gameObject.SetActive(true);

                    // The Count check stops a second expansion of the same binding from spawning
                    // duplicates.
                    if (!ArrayExtensions.IsNullOrEmpty(mail.attachments) && attachments.Count == 0)
                    {
                        SpawnAttachmnents();
                    }

                    // The next-tip button is offered only on the tip mail, and only while tips
                    // remain to be sent.
                    nextTipGO.SetActive(mail.id == "mail_tip" && !LevelDataHelper.AllTipsSend());

                    collapseCtrl.Expand(null);
                }
                else
                {
                    nextTipGO.SetActive(false);

                    collapseCtrl.Collapse(true);
                }
            }
            else
            {
                nextTipGO.SetActive(false);
            }

            if (!mail.isOpened && collapseCtrl.IsExpanded)
            {
                collapseCtrl.Collapse(true);
            }

            // Recomputed on every call so the collapse target follows the current text and
            // attachments.
            this.collapseCtrl.maxHeight = GetMaxHeight(mail);
        }

        /// <summary>
        /// Called by MailPanel right after collapseCtrl.CollapseImmediately to also hide the tip
        /// button, which that collapse does not touch.
        /// </summary>
        public void MyCollapseImmediately()
        {
            if (nextTipGO != null)
            {
                nextTipGO.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only applies while the mail is unanswered. Three options give 35 + 5 + 35 + 5 + 35 =
        /// 115, one option gives 35, and none gives 0.
        /// </summary>
        private void CalculateAnswersLayoutElementPreferredHeight()
        {
            MailType mailType = GameContent.instance.GetMailOfType(mail.id);

            if (mail != null && mailType != null && mail.usedOption == 0)
            {
                float currentHeight = 0;
                if (mailType.option1 != null)
                {
                    if (currentHeight > 0)
                    {
                        currentHeight += spacingButton;
                    }
                    currentHeight += buttonHeight;
                }
                if (mailType.option2 != null)
                {
                    if (currentHeight > 0)
                    {
                        currentHeight += spacingButton;
                    }
                    currentHeight += buttonHeight;
                }
                if (mailType.option3 != null)
                {
                    if (currentHeight > 0)
                    {
                        currentHeight += spacingButton;
                    }
                    currentHeight += buttonHeight;
                }
                answersLayoutElement.preferredHeight = currentHeight;
            }
        }

        /// <summary>
        /// Marks the collapse control as expanded once, then sums the body's preferred height and
        /// one layout spacing, plus the attachment block and another spacing if that block is
        /// active. Example: body 200, spacing 10, attachments 90 gives 310.
        /// </summary>
        private float GetMaxHeight(MailInstance mail)
        {
            int spacingDelta = !this.collapseCtrl.ExpandedOnce? 100: 0;
            this.collapseCtrl.ExpandedOnce = true;

            float num = contentPreview.GetPreferredValues().y + collapseCtrl.verticalLayoutSpacing;
            if (attachmentElement.gameObject.activeSelf)
            {
                num += attachmentElement.preferredHeight + collapseCtrl.verticalLayoutSpacing;
            }

            return num;
        }

        /// <summary>
        /// The first pass spawns, parents and initialises each attachment and grows preferredHeight
        /// by each one's height plus spacing between items; the second pass positions them from the
        /// top down.
        /// </summary>
        private void SpawnAttachmnents()
        {
            if (mail.attachments == null || mail.attachments.Length == 0)
            {
                // Hiding the block keeps GetMaxHeight from counting it.
                attachmentElement.gameObject.SetActive(false);
                return;
            }
            attachmentElement.gameObject.SetActive(true);

            for (int i = 0; i < mail.attachments.Length; i++)
            {                
                Attachment attachment = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn(ATTACHMENT_PREFAB).GetComponent<Attachment>();
                // After reparenting, the local position and scale are reset so a reused pooled
                // instance sits correctly inside the block.
                attachment.transform.SetParent(attachmentElement.transform);
                attachment.transform.localPosition = Vector3.zero;
                attachment.transform.localScale = Vector3.one;
                attachments.Add(attachment);
                attachment.gameObject.SetActive(true);

                attachment.Init(mail.attachments[i].id);
                // Adds to the existing value, so heights 40 and 60 starting from 0 give 40 + 5 +
                // 60 = 105.
                attachmentElement.preferredHeight += ((i <= 0)? 0f : ATTACHMENT_SPACING) + attachment.Height;
            }

            for (int i = 0; i < mail.attachments.Length; i++)
            {
                if (i == 0)
                {
                    // The first item is centred on the upper half: with total 105 and height 40 it
                    // sits at 52.5 - 20 = 32.5.
                    attachments[i].parentTransform.anchoredPosition = 
                        new Vector2(attachments[i].rectTransform.anchoredPosition.x, (attachmentElement.preferredHeight * 0.50f) - (0.50f * attachments[i].Height));
                }
                else
                {
                    // Each next item goes below the previous centre by half the previous rect
                    // height, the spacing and half its own height: 32.5 - 20 - 5 - 30 = -22.5 when
                    // the previous rect is 40 high.
                    attachments[i].parentTransform.anchoredPosition = 
                        new Vector2(attachments[i].rectTransform.anchoredPosition.x, attachments[i - 1].parentTransform.anchoredPosition.y - (attachments[i - 1].rectTransform.rect.height * 0.50f) - ATTACHMENT_SPACING - (0.50f * attachments[i].Height));
                }
            }
        }

        public void DeleteMail()
        {
            // Does nothing when no mail is bound; otherwise the flag makes MailPanel filter the
            // mail out and UpdateElementData hide the label.
            if (!ReferenceEquals(mail, null))
            {
                mail.deleted = true;
                LevelDataHelper.MailDeleted();
            }
        }

        public MailInstance GetMail()
        {
            return mail;
        }
    }
}
