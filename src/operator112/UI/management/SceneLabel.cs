/*
 * Displays one incident scene as an expandable list row. The collapsed row shows the scene name, a
 * reputation line and a scene-type icon. Clicking toggles a detail area with the after-action text
 * and, for caller scenes with a conversation, the dialogue. UpdateElementData resets the row
 * through Clean, then fills its texts and picks the text-area layout. ButtonAction resizes the row
 * to fit the after-action text and asks the parent IncidentLabelNew to recompute its height, and
 * GetCustomSizeY reports the current row height to the list.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class SceneLabel : ClickableListElement<IncidentScene>
    {
        [SerializeField]
        private GameObject detailHolder;
        [SerializeField]
        private TMPro.TextMeshProUGUI aarText;
        [SerializeField]
        private TMPro.TextMeshProUGUI dialogueText;
        [SerializeField]
        private TMPro.TextMeshProUGUI sceneNameText;
        [SerializeField]
        private TMPro.TextMeshProUGUI reputationText;
        [SerializeField]
        private ScrollRect aarTextScrollRect;
        [SerializeField]
        private ScrollRect dialogueTextScrollRect;
        [SerializeField]
        private RectTransform arrParent;
        [SerializeField]
        private RectTransform dialogParent;
        /// <summary>
        /// Layout template copied onto arrParent when the dialogue is shown; fullFake below is the
        /// template used when it is not.
        /// </summary>
        [SerializeField]
        private RectTransform arrFake;
        [SerializeField]
        private RectTransform dialogFake;
        [SerializeField]
        private RectTransform fullFake;
        [SerializeField]
        private UISceneIcon uiSceneIcon;
        /// <summary>
        /// The height of this rect is the row height: 83 when collapsed, at most 305 when expanded.
        /// </summary>
        [SerializeField]
        private RectTransform rectTransformThis;
        protected override void ButtonAction()
        {
            // Re-enabled on every click so the viewport check below starts from a scrolling state;
            // it is switched off again only when the text fits.
            aarTextScrollRect.enabled = true;
            detailHolder.SetActive(!detailHolder.activeSelf);

            // The preferred height of the after-action text at its current width drives the
            // expanded row height.
            Vector2 suggestedSize = aarText.GetPreferredValues();
            float textY = suggestedSize.y;
            if (!detailHolder.activeSelf)
            {
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, 83);
            }
            else if (textY > 0)
            {
                // Example: text 120 high gives 83 + 120 + 32 = 235; text 250 high would give 365,
                // which is clamped to 305, so the rest scrolls inside the row.
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, Mathf.Min(305, 83 + textY + 32)); // 32 is a pad and arrow height
            }
            else
            {
                Debug.Log("text textY=0");
                // With no measurable text the row keeps its collapsed height of 83.
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, Mathf.Min(305, 83));
            }

            // The text rect gets its full preferred height so the scroll rect can scroll through
            // all of it.
            aarText.rectTransform.sizeDelta = new Vector2(aarText.rectTransform.sizeDelta.x, suggestedSize.y);
            Rect viewportRect = aarTextScrollRect.viewport.rect;

            // When the whole text fits in the viewport, scrolling and its scrollbar are turned
            // off.
            if (viewportRect.height >= suggestedSize.y)
            {
                aarTextScrollRect.enabled = false;
                aarTextScrollRect.verticalScrollbar.gameObject.SetActive(false);

            }
            IncidentLabelNew incidentLabel = gameObject.GetComponentInParent<IncidentLabelNew>();
            if (incidentLabel != null)
            {
                // The row has just changed size, so its layout is marked dirty and the enclosing
                // incident label recomputes its own height.
                LayoutRebuilder.MarkLayoutForRebuild(rectTransformThis);
                incidentLabel.CustomUpdateHeight();
            }
            else
            {
                Debug.LogError("IncidentLabelNew is null");
            }
        }

        /// <summary>
        /// Resets the row to collapsed height with empty texts and the dialogue layout, so nothing
        /// from a previously shown scene remains.
        /// </summary>
        private void Clean()
        {
            aarText.text = string.Empty;
            dialogueText.text = string.Empty;
            arrParent.anchoredPosition = arrFake.anchoredPosition;
            arrParent.sizeDelta = arrFake.sizeDelta;
            arrParent.pivot = arrFake.pivot;
            arrParent.anchorMax = arrFake.anchorMax;

            aarTextScrollRect.verticalScrollbar.gameObject.SetActive(false);

            detailHolder.SetActive(false);
            rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, 83);
        }

        protected override void UpdateElementData(IncidentScene element)
        {
            Clean();

            // Only caller scenes whose incident has a conversation use the arrFake layout with
            // dialogue; every other scene uses the fullFake layout.
            if (element.incident.conversation != null && element.isCallerScene)
            {                
                arrParent.anchoredPosition = arrFake.anchoredPosition;
                arrParent.sizeDelta = arrFake.sizeDelta;
                arrParent.pivot = arrFake.pivot;
                arrParent.anchorMax = arrFake.anchorMax;

                // A null or empty conversation text leaves the dialogue blank; any other text is
                // trimmed.
                if (!string.IsNullOrEmpty(element.incident.conversation.text))
                {
                    dialogueText.text = element.incident.conversation.text.Trim();
                }
                else
                {
                    dialogueText.text = string.Empty;
                }
            }
            else
            {

                arrParent.anchoredPosition = fullFake.anchoredPosition;
                arrParent.sizeDelta = fullFake.sizeDelta;
                arrParent.pivot = fullFake.pivot;
                arrParent.anchorMax = fullFake.anchorMax;
            }

            aarText.text = element.GenerateAAR();
            // Tries a scene key built as incident.{type}.{scene}.{scene}, e.g. type fire and scene
            // s1 give incident.fire.s1.s1; if that comes back empty, the type key
            // incident.fire.fire is used.
            sceneNameText.text = LEManager.Get(string.Format("incident.{0}.{1}.{1}", element.incident.Type.id, element.id));
            if (string.IsNullOrEmpty(sceneNameText.text))
            {
                sceneNameText.text = LEManager.Get(string.Format("incident.{0}.{1}", element.incident.Type.id, element.incident.Type.id));
            }

            // Produces "<solve type name> (<points>/<maximum>)", where the name comes from the key
            // text.descriptions.SolveType_<solveType>.
            reputationText.text = string.Format("{0} ({1}/{2})",
                LEManager.Get(string.Concat("text.descriptions.SolveType_", element.solveType)),
                IncidentLabelNew.GetPointsString(element.finalOpinionEffect),
                element.maximumOpinionEffect);

            // A negative final opinion effect is shown in red; zero or positive in white.
            reputationText.color = element.finalOpinionEffect < 0f ? Color.red : Color.white;

            Scene.ResponseSceneTypeIcons icon = Scene.GetSceneTypeIconStatic(element.finalSceneType, element);
            uiSceneIcon.UpdateIcon(icon);
        }

        public override float GetCustomSizeY()
        {
            return rectTransformThis.sizeDelta.y;
        }

    }
}
