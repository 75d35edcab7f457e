/*
 * Shows a single floating tooltip that follows the mouse. Awake stores the instance in a static
 * field, so DisableTooltips and EnableTooltips act on the last tooltip to wake. The long Show
 * overload fills the title, text, icons, status, skill list, team-member list, transported list
 * and blocked line, hiding each section whose input is null or empty. It then sets the width,
 * forces layout rebuilds unless the optimization flag in Config is set, places the tooltip and
 * shows it. Update keeps repositioning it each frame until Close clears updatePosition, and
 * GameManager's DutyEnded event also closes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unitycoding.UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.UI.common
{
    public class Tooltip : UIWidget
    {
        public enum StatusType { GREEN, RED }

        [Header("Reference")]
        [SerializeField] private RectTransform backgroundRectTransform;
        public TextMeshProUGUI title;
        public TextMeshProUGUI text;
        public TextMeshProUGUI status;
        public TextMeshProUGUI blocked;
        public GameObject statusGO;

        /// <summary>
        /// The parent and grandparent of this image are switched on and off together as the primary
        /// icon group.
        /// </summary>
        public Image primaryIconPartOne;
        public Image primaryIconPartTwo;
        public Image primaryIconPartThree;
        public Image secondaryIconPartOne;
        public Image rankImage;

        public ingame.SkillList skillList;
        public RectTransform skillListRT;
        public RectTransform backgroundRT;

        public RectTransform teamMemberRT;
        public RectTransform transportedRT;

        public RectTransform teamMemberGridRT;
        public RectTransform transportedGridRT;

        public RectTransform teamMemberBackgroundRT;
        public RectTransform transportedBackgroundRT;

        public ingame.TooltipTeamMemberTagList teamMemberList;
        public ingame.PhotoProxyList transportedList;

        public GameObject teamMemberPadding;
        public GameObject transportedPadding;

        //Custom variables
        private Canvas canvas = null;

        /// <summary>
        /// Overwritten in OnEnable with the current sizeDelta.x, so 300 holds only until the first
        /// enable.
        /// </summary>
        private float width = 300;
        /// <summary>
        /// Set by the long Show overload and cleared by Close. Update moves the tooltip only while
        /// this is true and the canvas group alpha is above zero.
        /// </summary>
        private bool updatePosition = false;
        /// <summary>
        /// Captured once in OnEnable, so a later change in screen size is only picked up after the
        /// tooltip is re-enabled.
        /// </summary>
        private Rect screenRect;

        /// <summary>
        /// Each Awake overwrites this, so when several tooltips exist the last one to wake is the
        /// one the static methods control.
        /// </summary>
        private static Tooltip curentInstanceTooltip;
        public static Tooltip CurentInstanceTooltip => curentInstanceTooltip;

        public bool isEnable = true;
        /// <summary>
        /// Clearing isEnable makes the long Show overload return at once. The parameterless Show
        /// does not check the flag.
        /// </summary>
        public static void DisableTooltips()
        {
            if (CurentInstanceTooltip == null)
                return;

            CurentInstanceTooltip.isEnable = false;
            CurentInstanceTooltip.Close();
        }

        /// <summary>
        /// Only allows later Show calls again; it does not reopen a tooltip that was closed.
        /// </summary>
        public static void EnableTooltips()
        {
            if (CurentInstanceTooltip != null)
                CurentInstanceTooltip.isEnable = true;
        }

        private void Awake()
        {
            curentInstanceTooltip = this;
        }
        private void Start()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.DutyEnded += Close;
            }
        }

        /// <summary>
        /// Removes the handler added in Start so DutyEnded stops calling Close on this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.DutyEnded -= Close;
            }
        }

        /// <summary>
        /// Caches the screen rect, the parent canvas and the current width, then closes the tooltip
        /// if it is still visible so it starts hidden.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            screenRect = new Rect(0, 0, Screen.width, Screen.height);
            canvas = GetComponentInParent<Canvas>();

            width = rectTransform.sizeDelta.x;

            if (IsVisible)
                Close();
        }

        protected virtual void Update()
        {
            if (canvasGroup.alpha > 0.0f && updatePosition)
                UpdatePosition();
        }

        /// <summary>
        /// Converts the mouse position to a local point on the canvas, using the canvas camera,
        /// then moves it left by half the tooltip width. With width 300, a cursor at local (100,
        /// 50) becomes (-50, 50). The position is applied before CorrectOutOfScreen so the corners
        /// it reads reflect the new place.
        /// </summary>
        private void UpdatePosition()
        {
            Vector2 lPos;
            RectTransform lRectTransform = canvas.transform as RectTransform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(lRectTransform, Input.mousePosition, canvas.worldCamera, out lPos);

            Vector2 correctAnchorPoisition = Vector2.zero;
            correctAnchorPoisition += new Vector2(-rectTransform.sizeDelta.x * 0.5f, 0);

            lPos = lPos + correctAnchorPoisition;

            transform.position = canvas.transform.TransformPoint(lPos);

            CorrectOutOfScreen(lPos);

            Focus();
        }

        /// <summary>
        /// The world corners are compared with a rect measured in screen pixels, and the two line
        /// up when the canvas's world units are screen pixels. Every corner outside that rect adds
        /// to the correction, and the position is always applied at the end, even when nothing
        /// moved.
        /// </summary>
        private void CorrectOutOfScreen(Vector2 pos)
        {
            var lWorldCorners = new Vector3[4];
            backgroundRectTransform.GetWorldCorners(lWorldCorners);
            var lOutsideCorners = lWorldCorners.Where(c => !screenRect.Contains(c));        
            if (lOutsideCorners.Any())
            {
                var lMinX = lOutsideCorners.Min(c => c.x);
                // Any corner left of the screen moves the tooltip right by the full background
                // width: with width 300, an x of -150 becomes 150.
                if (lMinX < 0)
                    pos = pos + new Vector2(backgroundRectTransform.sizeDelta.x, 0);

                float lMaxY = lOutsideCorners.Max(c => c.y);
                float lMinY = lOutsideCorners.Min(c => c.y);
                // Overflow at the top moves the tooltip down by half the background height, and
                // overflow at the bottom moves it up by the same amount. With height 200 the shift
                // is 100, and if both edges overflow the two shifts cancel.
                if (lMaxY > screenRect.height)
                    pos = pos + new Vector2(0, -backgroundRectTransform.sizeDelta.y * 0.5f);

                if (lMinY < 0)
                    pos = pos + new Vector2(0, backgroundRectTransform.sizeDelta.y * 0.5f);
            }
            transform.position = canvas.transform.TransformPoint(pos);
        }

        public override void Show()
        {
            base.Show();

            // The tooltip sits under the cursor, so it must not take input or block raycasts from
            // the element being hovered.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                LayoutRebuilder.ForceRebuildLayoutImmediate(backgroundRT);
        }

        public virtual void Show(string nameText, TooltipText tooltipText, Sprite primaryIconPart1 = null, Sprite primaryIconPart2 = null, Sprite primaryIconPart3 = null, Sprite secondaryIconPart1 = null, float width = 200,
            string status = null, StatusType statusType = StatusType.GREEN, List<Skill> skills = null, Sprite secondaryIcon = null,
            Color iconColor = default(Color), List<TeamMember> teamMembers = null, List<PersonDetails> transportedDetails = null, string blockedBy = null, Sprite rankIcon = null)
        {
            // DisableTooltips clears this flag; while it is false, nothing is updated and the
            // tooltip stays hidden.
            if (!isEnable)
            {
                return;
            }

            // Setting texts
            if (string.IsNullOrEmpty(nameText))
            {
                title.gameObject.SetActive(false);
            }
            else
            {
                title.gameObject.SetActive(true);
                title.text = nameText;
            }
            
            if (tooltipText == null || string.IsNullOrEmpty(tooltipText.text))
            {
                text.gameObject.SetActive(false);
            }
            else
            {
                text.gameObject.SetActive(true);
                string tempText = tooltipText.text;
                // Builds the localized Bonuses header in the same rich-text form used inside the
                // text, centre-aligned at size 120, so an exact Replace can remove it. The header
                // is stripped only when skills is an empty list; when skills is null it stays.
                string missingSkillsRichText = new TmpRichTextBuilder(LocalizationEditor.LEManager.Get("text.descriptions.Bonuses")).ChangeLineAlignment("center").ChangeSize(120).GetResult();
                if (skills != null && skills.Count == 0)
                {
                    tempText = tempText.Replace(missingSkillsRichText, string.Empty);
                }
                text.text = tempText;

                // The opening color tag uses the TooltipText's hex color and is added after the
                // header has been removed.
                text.text = string.Format("<color={0}>{1}", tooltipText.HexTextColor, text.text);
                text.alignment = tooltipText.TextAlignmentOptions;
                text.fontSize = tooltipText.textSize;
            }

            #region ICONS
            // Parts two and three are looked at only when part one is given, and iconColor tints
            // part one only.
            if (primaryIconPart1 != null)
            {
                primaryIconPartOne.sprite = primaryIconPart1;
                primaryIconPartOne.transform.parent.parent.gameObject.SetActive(true);
                primaryIconPartOne.transform.parent.gameObject.SetActive(true);
                primaryIconPartOne.SetNativeSize();
                primaryIconPartOne.color = iconColor;
                if (primaryIconPart2 != null)
                {
                    primaryIconPartTwo.sprite = primaryIconPart2;
                    primaryIconPartTwo.gameObject.SetActive(true);
                    primaryIconPartTwo.SetNativeSize();
                }
                else
                    primaryIconPartTwo.gameObject.SetActive(false);

                if (primaryIconPart3 != null)
                {
                    primaryIconPartThree.sprite = primaryIconPart3;
                    primaryIconPartThree.gameObject.SetActive(true);
                    primaryIconPartThree.SetNativeSize();
                }
                else
                    primaryIconPartThree.gameObject.SetActive(false);
            }
            else
            {
                primaryIconPartOne.transform.parent.parent.gameObject.SetActive(false);
                primaryIconPartOne.transform.parent.gameObject.SetActive(false);
            }
            
            // A null or empty status leaves the previous text in place, so a status from an
            // earlier Show stays on screen.
            if (!string.IsNullOrEmpty(status))
            {
                this.status.text = status;
            }

            // The literal text "hide" or an empty text hides the status object.
            statusGO.SetActive(this.status.text != "hide" && !string.IsNullOrEmpty(this.status.text));

            // A secondary sprite named e_dogbite is treated like no sprite and hides its slot.
            if (secondaryIcon != null && secondaryIcon.name != "e_dogbite")
            {
                secondaryIconPartOne.sprite = secondaryIcon;
                secondaryIconPartOne.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                secondaryIconPartOne.transform.parent.gameObject.SetActive(false);
            }
            if (rankIcon != null)
            {
                rankImage.sprite = rankIcon;
                rankImage.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                rankImage.transform.parent.gameObject.SetActive(false);
            }
            #endregion

            #region SKILLLIST

            // A null list hides the skill list, but an empty list keeps it shown.
            UpdateSkillList(skills);
            #endregion

            #region TEAM MEMBERS
            // A null list and an empty list both hide the team-member list and its padding.
            if (teamMembers != null)
            {
                if (teamMembers.Count > 0)
                {
                    teamMemberList.gameObject.SetActive(true);
                    teamMemberPadding.gameObject.SetActive(true);
                    teamMemberList.UpdateList(teamMembers);
                }
                else
                {
                    teamMemberList.gameObject.SetActive(false);
                    teamMemberPadding.gameObject.SetActive(false);
                }
            }
            else
            {
                teamMemberList.gameObject.SetActive(false);
                teamMemberPadding.gameObject.SetActive(false);
            }

            // Rebuilds the grid first, then its background, then the outer container, so each
            // parent measures children that already have their new size.
            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberGridRT);
                teamMemberGridRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberBackgroundRT);
                teamMemberBackgroundRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberRT);
                teamMemberRT.ForceUpdateRectTransforms();
            }
            #endregion

            #region TRANSPORTED
            // Handled the same way as the team members: a null list and an empty list both hide
            // the list and its padding.
            if (transportedDetails != null)
            {
                if (transportedDetails.Count > 0)
                {
                    transportedList.gameObject.SetActive(true);
                    transportedPadding.gameObject.SetActive(true);
                    transportedList.UpdateList(transportedDetails);
                }
                else
                {
                    transportedList.gameObject.SetActive(false);
                    transportedPadding.gameObject.SetActive(false);
                }
            }
            else
            {
                transportedList.gameObject.SetActive(false);
                transportedPadding.SetActive(false);
            }
            #endregion

            #region INFO BLOCKED
            if (string.IsNullOrEmpty(blockedBy))
            {
                blocked.gameObject.SetActive(false);
            }
            else
            {
                blocked.gameObject.SetActive(true);
                blocked.text = blockedBy;
            }
            #endregion

            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(transportedGridRT);
                transportedGridRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(transportedBackgroundRT);
                transportedBackgroundRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(transportedRT);
                transportedRT.ForceUpdateRectTransforms();
            }

            // setting size
            SetTooltipWidth(width);

            //Position
            updatePosition = true;

            // The rebuild comes before UpdatePosition so CorrectOutOfScreen reads the final
            // background size.
            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                LayoutRebuilder.ForceRebuildLayoutImmediate(backgroundRT);

            UpdatePosition();
            Show();
            // Repeats the team-member rebuilds after this frame has ended.
            StartCoroutine(UpdateLayout());
        }

        /// <summary>
        /// Applies the same width to the root, the background, the text, the skill list and each
        /// direct child row of the skill list; heights are left unchanged.
        /// </summary>
        private void SetTooltipWidth(float width)
        {
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
            backgroundRectTransform.sizeDelta = new Vector2(width, backgroundRectTransform.sizeDelta.y);
            // Setting text position
            text.rectTransform.sizeDelta = new Vector2(width, text.rectTransform.sizeDelta.y);
            skillListRT.sizeDelta = new Vector2(width, skillListRT.sizeDelta.y);
            foreach (RectTransform row in skillListRT)
            {
                row.sizeDelta = new Vector2(width, row.sizeDelta.y);
            }
        }

        /// <summary>
        /// A null list hides the skill list. Any list, including an empty one, shows it and
        /// refreshes its rows.
        /// </summary>
        public void UpdateSkillList(List<Skill> skills)
        {
            if (skills != null)
            {
                skillList.gameObject.SetActive(true);
                skillList.UpdateList(skills);
                if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(skillListRT);
            }
            else
            {
                skillList.gameObject.SetActive(false);
            }
        }
        IEnumerator UpdateLayout()
        {
            yield return new WaitForEndOfFrame();

            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberGridRT);
                teamMemberGridRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberBackgroundRT);
                teamMemberBackgroundRT.ForceUpdateRectTransforms();
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamMemberRT);
                teamMemberRT.ForceUpdateRectTransforms();
            }
        }

        /// <summary>
        /// Clearing updatePosition stops Update from moving the tooltip after it closes.
        /// </summary>
        public override void Close()
        {
            base.Close();
            updatePosition = false;
        }

        /// <summary>
        /// Unlike the long Show overload, a null or empty value here does replace the text, and it
        /// hides the status object.
        /// </summary>
        public void SetStatus(string statusText)
        {
            status.text = statusText;
            statusGO.SetActive(status.text != "hide" && !string.IsNullOrEmpty(status.text));

        }
    }
}
